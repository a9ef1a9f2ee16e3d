/*
 * Holds fixed values the client model treats as known: reserved entity IDs grouped by kind, plus
 * two fixed strings.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class _WellknownIDs
    {
        public static readonly long NullID = 0;
        public static readonly long AppStatsID = 1;
        public static readonly long LocalhostExecutionID = -1;
        public static readonly long DirectLocalExecutionID = -2;

        /// <summary>
        /// Role IDs reuse the numbers of other groups. For example, -1 is also
        /// LocalhostExecutionID, DevTagID and ConnectSQLID, so an ID has meaning only together with
        /// its kind.
        /// </summary>
        public static readonly long AdminRoleID = -1;
        public static readonly long OperatorRoleID = -2;
        public static readonly long TeamRoleID = -3;
        public static readonly long EndUserRoleID = -4;

        public static readonly long DevTagID = -1;
        public static readonly long LibTagID = -2;
        public static readonly long UploadTagID = -3;
        public static readonly long QueryTagID = -4;

        public static readonly long ConnectSQLID = -1;
        public static readonly long ConnectWSelfID = -2;
        public static readonly long ConnectVCID = -3;
        public static readonly long ConnectEOutID = -4;
        public static readonly long ConnectEInID = -5;
        public static readonly long ConnectPwdID = -6;
    }

    /// <summary>
    /// These are static readonly fields, not const, so they are read at run time rather than copied
    /// into calling assemblies.
    /// </summary>
    public class _WellknownStrings
    {
        public static readonly string SchedulerOwner = "ScriptRunner-Scheduler";
        public static readonly string QueryParameterHint = "query";
    }
}
