// Namespaces that files of the business layer import, and that hold no type in this build.
namespace Com.JalteRix.Util.Base.IExtensions { }
