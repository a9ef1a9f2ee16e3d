namespace Com.JalteRix.VSR.Base.ModelData
{
    public enum VCExecutionMode
    {
        None = 0,
        Toolbox = 1,
        VCShell = 2,
        VCEmbedded = 3,
        XchgCmdlets = 4,
        WinPowershell = 5
    }

    public enum VCModule
    {
        None = 0,
        CMDLETtBox = 1,
        VMware = 2,
        XchgSnapin = 3
    }

    public enum EmailProtocol
    {
        SMTP = 0,
        SMTPvsr = 1,
        ESPsecure = 2
    }

    public enum PwdServer
    {
        None = 0,
        PleasantV4 = 1,
        ThycoticSecretServer = 2,
        CyberArkAIM = 3,
        ThycoticWinIntegrated = 4,
    }

    public enum PwdSource
    {
        CredMan = 0,
        None = 1,
        PwdServer = 2,
    }

    public enum AuthMethod
    {
        Basic = 0,
        Credssp = 1,
        Default = 2,
        Digest = 3,
        Kerberos = 4,
        Negotiate = 5,
        NegotiateWithImplicitCredential = 6,
    }

    public enum AzureADEnv
    {
        AzureCloud = 0,
        AzureChinaCloud = 1,
        AzureUSGovernment = 2,
        AzureGermanyCloud = 3,
    }

    public enum ClaimScope
    {
        ClaimsBased = 0,
        LocalGroups = 1,
        ActiveDirectory = 2,
    }
}
