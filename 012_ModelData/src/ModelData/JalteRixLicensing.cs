namespace Com.JalteRix.VSR.Base.ModelData
{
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
    }

    public enum LicenseTypes
    {
        Evaluation = 1,
        Freeware = 2,
        Fullversion = 3,
        FullversionOverdue = 4,
        LicenseErroneous = 5,
    }
}
