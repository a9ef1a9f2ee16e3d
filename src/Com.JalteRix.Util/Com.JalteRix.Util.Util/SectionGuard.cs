using System;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Base class to create C#-style "using(...)" stack guards.
    /// 
    /// example 1:
    /// using(var util = new UtilityGuard()) {
    ///   if (!util.IsValid())
    ///        return null;
    ///   util.DoSomethingSpecial();
    /// }
    /// 
    /// example 2:
    /// using(new LoggingGuard()) {
    ///   Console.WriteLine("message");
    /// }
    /// </summary>
    public abstract class SectionGuard : IDisposable {
        /// <summary>
        /// The field initializer runs before any derived constructor body, so the timing includes
        /// construction.
        /// </summary>
        protected ASRuntime Entered = new ASRuntime();

        protected abstract void LeaveNotify(TimeSpan duration);

        /// <summary>
        /// LeaveNotify runs on every Dispose call, with the time since construction; nothing here
        /// stops a second call from notifying again.
        /// </summary>
        public void Dispose() {
            LeaveNotify(Entered.Elapsed);
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
