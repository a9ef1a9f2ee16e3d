namespace Com.JalteRix.VSR.Base.ModelData
{
    public enum ExecutionSource
    {
        exsUnknown = 0,
        exsAppAdmin = 1,
        exsAppDelegate = 2,
        exsAppSelf = 3,
        exsConnectorWeb = 4,
        exsConnectorEIn = 5,
        exsActionScheduled = 6,
        exsQueryScheduled = 7,
        exsQueryInteractive = 8,
        exsQueryTest = 9,
    }
}
