/*
 * Abstract factory that Log.InitializeLogging calls once per Category value.
 */
namespace Com.JalteRix.Util.Logging
{
  public abstract class ILoggerFactory
  {
    abstract public ILog CreateLogger(Log.Category category);
  }
}
