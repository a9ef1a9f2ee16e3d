// Namespaces that files of the service contracts import, and that hold no type in this build.
namespace Com.JalteRix.Util.Timing { }
namespace Com.JalteRix.Util.Machine { }
namespace Com.JalteRix.Util.Statistics { }
