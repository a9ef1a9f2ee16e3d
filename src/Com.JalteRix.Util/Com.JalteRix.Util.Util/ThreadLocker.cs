/*
 * Timed monitor lock wrapped for use in using blocks. LockHolder enters the lock in its
 * constructor; if entering throws, it logs whether the monitor was already held, disposes itself
 * and rethrows. ThreadLocker measures how long the caller waited for Monitor.Enter and how long it
 * held the lock. It reports both times to derived classes through the abstract notify methods and
 * logs a warning when either exceeds its limit in seconds. Release happens in LeaveNotify, which
 * exits the monitor at most once per instance.
 */
using System;
using System.Threading;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Util
{
  public class LockHolder : DispHolder<ThreadLocker>
  {
    public LockHolder(ThreadLocker locker)
      : base(locker)
    {
      try
      {
        Value.EnterLock();
      }
      catch (Exception ex)
      {
        if (Value.LockAcquired)
          Log.Util.ErrorFormat(ex, "Lock({0}): Exception on '{1}' after entering the lock", Value.LockName, Value.LockUser);
        else
          Log.Util.ErrorFormat(ex, "Lock({0}): Exception on '{1}' before entering the lock", Value.LockName, Value.LockUser);
        Dispose();
        throw;
      }
    }
  }

  public abstract class ThreadLocker : SectionGuard
  {
    private object _LockObject;
    private bool _LockAcquired;
    private bool _LockNotified;

    protected int LimitEnterSec;
    protected int LimitLeaveSec;

    public readonly string LockName; // just informational and for debugging
    public readonly string LockUser;

    abstract protected void LockEnteredNotify(TimeSpan waited);
    abstract protected void LockLeftNotify(TimeSpan kept);

    protected ThreadLocker(object lockobject, string lockname, string lockuser,
                           int warnLimitSecEnter, int warnLimitSecLeave)
    {
      _LockObject = lockobject;
      LockName = lockname;
      LockUser = lockuser;
      LimitEnterSec = warnLimitSecEnter;
      LimitLeaveSec = warnLimitSecLeave;
    }

    public bool LockAcquired
    {
      get { return _LockAcquired; }
    }

    public TimeSpan WaitTime { get; private set; }

    public void EnterLock()
    {
      var created = new ASRuntime();
      // The ref overload sets _LockAcquired to true once the monitor is held, even if an exception
      // follows; LockHolder and LeaveNotify depend on that flag.
      System.Threading.Monitor.Enter(_LockObject, ref _LockAcquired);
      _LockEntered(created);
    }

    private void _LockEntered(ASRuntime created)
    {
      // The runtime object was created before Monitor.Enter, so its elapsed time is the wait. With
      // LimitEnterSec 5, for example, a 7-second wait logs a warning.
      WaitTime = created.Elapsed;
      Entered = new ASRuntime(); // restart ASRuntime after acquiring, dispose will give us the time the lock was present
      LockEnteredNotify(WaitTime);
      _LockNotified = true;
      if (WaitTime.TotalSeconds > LimitEnterSec)
        Log.Util.WarnFormat("Lock({0}): '{1}' had to wait {2} for the lock.", LockName, LockUser, WaitTime);
    }

    protected override void LeaveNotify(TimeSpan duration)
    {
      if (!_LockAcquired)
        return;
      _LockAcquired = false;

      try 
      {
        // Nulling the lock object makes Exit run at most once, and this instance cannot enter
        // again.
        var lockobj = Interlocked.Exchange(ref _LockObject, null);
        if (lockobj != null)
          System.Threading.Monitor.Exit(lockobj);
        var kept = Entered.Elapsed;
        if (_LockNotified)
           LockLeftNotify(kept);
        if (kept.TotalSeconds > LimitLeaveSec)
          Log.Util.WarnFormat("Lock({0}): '{1}' had the lock for {2}.", LockName, LockUser, kept);
      }
      catch (Exception ex)
      {
        Log.Util.ErrorFormat(ex, "Lock({0}): Exception on '{1}' leaving the lock", LockName, LockUser);
        throw; 
      }
    }

    override protected void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
  }
}
