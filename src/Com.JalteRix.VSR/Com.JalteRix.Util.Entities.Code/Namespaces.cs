// Namespaces that files of the web host import, and that hold no type in this build.
namespace Com.JalteRix.Util.Entities.Code { }
namespace Com.JalteRix.Util.EntityFramework { }
namespace Com.JalteRix.VSR.Base.Serialization { }
namespace Microsoft.Owin.Security.OAuth { }
