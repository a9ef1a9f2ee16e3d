// Namespaces that files of the model import, and that hold no type in this build.
namespace Com.JalteRix.Util { }
namespace Com.JalteRix.Util.Base { }
namespace Com.JalteRix.Util.DynDict { }
namespace Com.JalteRix.Util.Framework { }
namespace Com.JalteRix.Util.Entities { }
namespace Com.JalteRix.Util.Entities.Framework.Context { }
namespace Com.JalteRix.Util.Entities.Framework.EF6 { }
namespace Com.JalteRix.VSR.Base.ModelFramework { }
namespace Com.JalteRix.VSR.Base.ModelData.Fields { }
