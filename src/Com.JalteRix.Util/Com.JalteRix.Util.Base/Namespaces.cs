// Namespaces that files of the REST clients import, and that hold no type in this build.
namespace Com.JalteRix.Util.Base { }
