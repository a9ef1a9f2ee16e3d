/*
 * Gives integer codes to where an execution started; the aliases after the first block reuse those
 * codes, so either spelling parses to the same value and compares equal.
 */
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
        // names the service uses
        AppAdmin = exsAppAdmin,
        AppDelegate = exsAppDelegate,
        AppSelf = exsAppSelf,
        ConnectorWeb = exsConnectorWeb,
        ConnectorEIn = exsConnectorEIn,
        /// <summary>
        /// Scheduler equals exsActionScheduled (6), while Iteration equals exsQueryScheduled (7).
        /// </summary>
        Scheduler = exsActionScheduled,
        QueryScheduler = exsQueryScheduled,
        QueryInteractive = exsQueryInteractive,
        QueryTest = exsQueryTest,
        Interactive = exsQueryInteractive,
        Test = exsQueryTest,
        Iteration = exsQueryScheduled,
        ExecSourStartAction = exsConnectorWeb,
        ExecSourAdapter = exsAppDelegate,
    }
}
