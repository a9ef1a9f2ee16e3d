// Namespaces that files of the backend import, and that hold no type in this build.
namespace Com.JalteRix.Util.ExceptionHandling { }
namespace Com.JalteRix.Util.Entities.CliParser.Errors { }
namespace Com.JalteRix.Util.Entities.Framework.Exceptions { }
namespace Com.JalteRix.VSR.BE.Backend.BeHandler { }
