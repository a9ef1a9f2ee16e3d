// Namespaces that files of the add-on import, and that hold no type in this build.
namespace Com.JalteRix.VSR.Base { }
