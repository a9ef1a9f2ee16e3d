/*
 * Licence features and licence types as enums, where features, licence states and several alias
 * spellings share one integer space.
 */
namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>
    /// Not a Flags enum: features run 0 to 9 and states 10 to 13, so one value holds either a
    /// single feature or a single state.
    /// </summary>
    public enum LicenseFeature
    {
        LFSched = 0,
        LFAuthz = 1,
        LFRemote = 2,
        LFWebSvcConnect = 3,
        LFSQLConnect = 4,
        LFEOutConnect = 5,
        LFEInConnect = 6,
        LFEndUser = 7,
        LFPwdServer = 8,
        LFOEM = 9,
        // licence states, set with every licence
        Full = 10,
        Trial = 11,
        ReadOnly = 12,
        Maintenance = 13,
        // names the licence code uses
        Web = LFWebSvcConnect,
        WebService = LFWebSvcConnect,
        lf_WEBSVC = LFWebSvcConnect,
        SQL = LFSQLConnect,
        MSSQLConnect = LFSQLConnect,
        lf_SQLDB = LFSQLConnect,
        EmailIn = LFEInConnect,
        EMailIn = LFEInConnect,
        EmailOut = LFEOutConnect,
        Password = LFPwdServer,
        PWSConnect = LFPwdServer,
    }

    public enum LicenseTypes
    {
        Evaluation = 1,
        Freeware = 2,
        Fullversion = 3,
        FullversionOverdue = 4,
        LicenseErroneous = 5,
        /// <summary>
        /// NotAssigned is 0 and so the value of an unset field, though listed after 5; None aliases
        /// it.
        /// </summary>
        NotAssigned = 0,
        Metered = 6,
        ltBackupService = 7,
        // names the licence code uses
        None = NotAssigned,
        Invalid = LicenseErroneous,
        Demo = Evaluation,
        ltDemo = Evaluation,
        Standard = Fullversion,
        ltFull = Fullversion,
        ltDeveloper = Freeware,
    }
}
