// Namespaces that files of the report database import, and that hold no type in this build.
namespace Com.JalteRix.VSR.Base.ModelData.Contracts { }
namespace Com.JalteRix.VSR.Base.Services.Helper { }
