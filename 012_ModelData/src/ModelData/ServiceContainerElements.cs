namespace Com.JalteRix.VSR.Base.ModelData
{
    public enum TargetContainerMode
    {
        tcAllParallel = 0,
        tcAllSequential = 1,
        tcOneRoundRobin = 2,
        tcOneRetry = 3,
    }
}
