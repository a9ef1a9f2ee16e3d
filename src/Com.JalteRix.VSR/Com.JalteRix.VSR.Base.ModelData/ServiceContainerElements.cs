/*
 * Modes for a target container; preferFirst and AS_ABORT both equal 3, while AS_BACKUP (4) has no
 * alias.
 */
namespace Com.JalteRix.VSR.Base.ModelData
{
    public enum TargetContainerMode
    {
        tcAllParallel = 0,
        tcAllSequential = 1,
        tcOneRoundRobin = 2,
        tcOneRetry = 3,
        AS_BACKUP = 4,
        // names the service uses
        fanout = tcAllParallel,
        fanoutSequential = tcAllSequential,
        cycleFirst = tcOneRoundRobin,
        preferFirst = tcOneRetry,
        AS_ABORT = tcOneRetry,
    }
}
