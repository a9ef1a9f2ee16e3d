/*
 * Builds schema locks and wraps each one in a LockHolder, with LockerFactory as the entry point.
 * LockerFactory picks a sealed ThreadLocker subclass from the schema. Each subclass hands the
 * schema's GetSchemaLock() object to ThreadLocker, under the name "<ClassName> Schema Lock",
 * together with the caller's lock user and its two warning limits. Each subclass also overrides
 * the enter and leave notifications to update its PerfMon.SCRStatus counters. The Locked counter
 * rises on entry and falls on leave. The rate and wait-average counters are only fed on entry.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using System;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;

namespace Com.JalteRix.VSR.Base.Services
{
  /// <summary>
  /// Static Wrapper class harmonizing ObjectLocker usage is various parts of the VSR.
  /// SchemaLock usage took place at a handfull of different places  until now. ObjectLocker was used in most of those cases.
  /// In the course of the introduction of this new locker interface we take the chance to have a single point where
  /// all locks are retrieved.
  /// </summary>
  public static class LockerFactory
  {
    /// <summary>
    /// Dispatches on schema.BaseSchema, not on the schema itself. Any schema whose base is one of
    /// the four known schemas gets that schema's dedicated locker and counters. For example, a
    /// schema whose BaseSchema is TagItem.Schema goes to TagItemLocker.
    /// </summary>
    public static LockHolder GetLocker(EntitySchema schema, string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
    {
      if (schema.BaseSchema == ActionContextItem.Schema)
      {
        return GetActionLocker(lockuser, warnLimitSecEnter, warnLimitSecLeave);
      }
      else if (schema.BaseSchema == TagItem.Schema)
      {
        return GetTagItemLocker(lockuser, warnLimitSecEnter, warnLimitSecLeave);
      }
      else if (schema.BaseSchema == TargetItem.Schema)
      {
        return GetTargetLocker(lockuser, warnLimitSecEnter, warnLimitSecLeave);
      }
      else if (schema.BaseSchema == ISelection.Schema)
      {
        return GetSelectionLocker(lockuser, warnLimitSecEnter, warnLimitSecLeave);
      }
      else 
      {
        // Any other base schema falls back to OtherSchemaLocker on the base schema, so derived
        // schemas share their base's lock and the generic Entities counters.
        return new LockHolder(new OtherSchemaLocker(schema.BaseSchema, lockuser, warnLimitSecEnter, warnLimitSecLeave));                 
      }
    }


    //We use the schemas without holding the application lock
    public static LockHolder GetMNLocker(EntitySchema schema, string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
    {
      // Unlike GetLocker, this passes the given schema itself rather than its BaseSchema. It also
      // always builds OtherSchemaLocker, even for the four known schemas, so their dedicated
      // counters are not touched.
      return new LockHolder(new OtherSchemaLocker(schema, lockuser, warnLimitSecEnter, warnLimitSecLeave));
    }

    /// <summary>
    /// Each Get*Locker method builds one specific locker and wraps it. The warning limits, which
    /// default to 1 and 5, are passed unchanged to ThreadLocker.
    /// </summary>
    public static LockHolder GetActionLocker(string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
    {
      return new LockHolder(new ActionContextItemLocker(lockuser, warnLimitSecEnter, warnLimitSecLeave));
    }
    public static LockHolder GetTargetLocker(string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
    {
      return new LockHolder(new TargetItemLocker(lockuser, warnLimitSecEnter, warnLimitSecLeave));
    }
    public static LockHolder GetTagItemLocker(string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
    {
      return new LockHolder(new TagItemLocker(lockuser, warnLimitSecEnter, warnLimitSecLeave));
    }
    public static LockHolder GetSelectionLocker(string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
    {
      return new LockHolder(new ISelectionLocker(lockuser, warnLimitSecEnter, warnLimitSecLeave));
    }
  }

  /// <summary>
  /// Locks ActionContextItem.Schema's schema lock and reports into the Actions counters of
  /// PerfMon.SCRStatus.
  /// </summary>
  public sealed class ActionContextItemLocker : ThreadLocker
  {
    public ActionContextItemLocker(string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
      : base(ActionContextItem.Schema.GetSchemaLock(), ActionContextItem.Schema.ClassName + " Schema Lock", lockuser, warnLimitSecEnter, warnLimitSecLeave) {
    }

    /// <summary>
    /// The waited time feeds the average wait, and the rate counts entries. ActionsLocked is raised
    /// here and lowered in LockLeftNotify, so it tracks how many holders are currently inside.
    /// </summary>
    protected override void LockEnteredNotify(TimeSpan waited) {
      PerfMon.SCRStatus.ActionsLocked.Inc();
      PerfMon.SCRStatus.ActionsLockedRate.Inc();
      PerfMon.SCRStatus.ActionsLockedWaitAvg.Inc(waited);
    }
    protected override void LockLeftNotify(TimeSpan kept) {
      PerfMon.SCRStatus.ActionsLocked.Dec();
    }
  }

  public sealed class TagItemLocker : ThreadLocker
  {
    public TagItemLocker(string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
        : base(TagItem.Schema.GetSchemaLock(), TagItem.Schema.ClassName + " Schema Lock", lockuser, warnLimitSecEnter, warnLimitSecLeave) {
    }
    protected override void LockEnteredNotify(TimeSpan waited) {
      PerfMon.SCRStatus.TagsLocked.Inc();
      PerfMon.SCRStatus.TagsLockedRate.Inc();
      PerfMon.SCRStatus.TagsLockedWaitAvg.Inc(waited);
    }
    protected override void LockLeftNotify(TimeSpan kept) {
      PerfMon.SCRStatus.TagsLocked.Dec();
    }
  }


  public sealed class TargetItemLocker : ThreadLocker
  {
    public TargetItemLocker(string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
      : base(TargetItem.Schema.GetSchemaLock(), TargetItem.Schema.ClassName + " Schema Lock", lockuser, warnLimitSecEnter, warnLimitSecLeave) {

    }
    protected override void LockEnteredNotify(TimeSpan waited) {
      PerfMon.SCRStatus.TargetsLocked.Inc();
      PerfMon.SCRStatus.TargetsLockedRate.Inc();
      PerfMon.SCRStatus.TargetsLockedWaitAvg.Inc(waited);
    }
    protected override void LockLeftNotify(TimeSpan kept) {
      PerfMon.SCRStatus.TargetsLocked.Dec();
    }
  }
  /// <summary>
  /// Uses the same Entities counters as OtherSchemaLocker, so these figures do not separate
  /// selection locks from other schema locks.
  /// </summary>
  public sealed class ISelectionLocker : ThreadLocker
  {
    public ISelectionLocker(string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
      : base(ISelection.Schema.GetSchemaLock(), ISelection.Schema.ClassName + " Schema Lock", lockuser, warnLimitSecEnter, warnLimitSecLeave) {
    }
    protected override void LockEnteredNotify(TimeSpan waited) {
      PerfMon.SCRStatus.EntitiesLocked.Inc();
      PerfMon.SCRStatus.EntitiesLockedRate.Inc();
      PerfMon.SCRStatus.EntitiesLockedWaitAvg.Inc(waited);
    }
    protected override void LockLeftNotify(TimeSpan kept) {
      PerfMon.SCRStatus.EntitiesLocked.Dec();
    }
  }

  public sealed class OtherSchemaLocker : ThreadLocker
  {
    public OtherSchemaLocker(EntitySchema schema, string lockuser, int warnLimitSecEnter = 1, int warnLimitSecLeave = 5)
        : base(schema.GetSchemaLock(), schema.ClassName + " Schema Lock", lockuser, warnLimitSecEnter, warnLimitSecLeave) {
    }
    protected override void LockEnteredNotify(TimeSpan waited) {
      PerfMon.SCRStatus.EntitiesLocked.Inc();
      PerfMon.SCRStatus.EntitiesLockedRate.Inc();
      PerfMon.SCRStatus.EntitiesLockedWaitAvg.Inc(waited);
    }
    protected override void LockLeftNotify(TimeSpan kept) {
      PerfMon.SCRStatus.EntitiesLocked.Dec();
    }
  }
}
