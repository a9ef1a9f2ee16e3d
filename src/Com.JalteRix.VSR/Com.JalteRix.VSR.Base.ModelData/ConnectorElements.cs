/*
 * Enums that connectors use for execution mode, module, e-mail protocol, password server and
 * source, authentication method, cloud environment and claim scope. Each alias reuses an existing
 * member's integer, so it parses to and compares equal with its target.
 */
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
        // names the connectors and SRXPSHost use
        none = None,
        Pleasant = PleasantV4,
        Thycotic = ThycoticSecretServer,
        ThycoticSSUP = ThycoticSecretServer,
        Thycoticv4Secrets = ThycoticSecretServer,
        ThycoticRAW = ThycoticWinIntegrated,
        ThycoticSSI = ThycoticWinIntegrated,
        AIM = CyberArkAIM,
        CyberArkV10 = CyberArkAIM,
        CyberarkAIM = CyberArkAIM,
    }

    public enum PwdSource
    {
        /// <summary>
        /// CredMan, not None, is 0, so an unset PwdSource field reads as CredMan; None is 1.
        /// </summary>
        CredMan = 0,
        None = 1,
        PwdServer = 2,
        // names the service uses
        CREDMAN_LOCAL = CredMan,
        CredentialManager = CredMan,
        ConfigEncrypted = CredMan,
        SandboxEncrypted = CredMan,
        CleartextDB = None,
        REFERENCE = PwdServer,
        credstore = PwdServer,
    }

    public enum AuthMethod
    {
        /// <summary>
        /// Basic is 0, so an unset AuthMethod field reads as Basic, not Default, which is 2.
        /// </summary>
        Basic = 0,
        Credssp = 1,
        Default = 2,
        Digest = 3,
        Kerberos = 4,
        Negotiate = 5,
        NegotiateWithImplicitCredential = 6,
        // names the service and SRXPSHost use
        wsManDefault = Default,
        ClientDefault = Default,
        UseKerberos = Kerberos,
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
        // names the service and ASRAdmin use
        Anyone = ClaimsBased,
        Computer = LocalGroups,
        Local = LocalGroups,
        Directory = ActiveDirectory,
        Domain = ActiveDirectory,
    }
}
