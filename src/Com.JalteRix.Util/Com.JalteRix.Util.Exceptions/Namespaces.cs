// Namespaces that files of the framework import, and that hold no type in this build.
namespace Com.JalteRix.Util.Exceptions { }
namespace Com.JalteRix.Util.Entities.Query { }
