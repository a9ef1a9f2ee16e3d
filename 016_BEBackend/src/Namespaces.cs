// Namespaces that files of the backend import, and that hold no type in this build.
namespace Com.JalteRix.Util.ExceptionHandling { }
