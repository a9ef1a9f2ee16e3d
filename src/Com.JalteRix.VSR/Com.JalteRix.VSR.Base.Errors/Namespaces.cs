// Namespaces that files of the PowerShell module import, and that hold no type in this build.
namespace Com.JalteRix.VSR.Base.Errors { }
namespace Com.JalteRix.VSR.Base.ModelData.Helper { }
