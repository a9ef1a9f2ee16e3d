// Namespaces that files of the client model import, and that hold no type in this build.
namespace Com.JalteRix.Extensions { }
namespace Com.JalteRix.Util.Extensions { }
namespace Com.JalteRix.Util.Extensions.Pub { }
namespace Com.JalteRix.Util.Entities.Query { }
namespace Com.JalteRix.Util.Entities.Collections { }
namespace Com.JalteRix.Util.Entities.CustomCollections { }
namespace Com.JalteRix.Util.Entities.Framework.Pub { }
namespace Com.JalteRix.Util.Entities.Framework.EntityLinq { }
