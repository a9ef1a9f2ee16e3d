// Namespaces that files of the Windows helpers import, and that hold no type in this build.
namespace Com.JalteRix.Base { }
namespace Com.JalteRix.Util.Conversions { }
