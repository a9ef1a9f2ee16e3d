/*
 * Holds the fixed product names, file and folder names, INI section and key names, role names,
 * claim identifiers, user-facing messages and numeric defaults that the settings code reads by
 * name. Every field is readonly or const except Variant, which is created last from
 * VarStrings.AsDefaults and can be replaced by the four Set...Variant methods. ProductName reads
 * through Variant, and SetOEMName writes onto whichever Variant object is current, so a caller
 * should pick the variant before applying an OEM name. Nested static classes group related names:
 * RBAC holds roles, authentication modes and claims, and INI has one class per configuration
 * section.
 */
using System;

namespace Com.JalteRix.VSR.Base.Settings
{
    public static class AppStrings
    {
        /// <summary>
        /// Returns Variant.ProductName when a variant object is present, otherwise ProductRaw
        /// ("ScriptRunner"). Variant is null until its initializer runs, and that initializer is
        /// the last one in the class. Variant is also a public field that any code may set to null.
        /// The fallback covers both cases, so a read during type initialization or after Variant is
        /// cleared still yields a name.
        /// </summary>
        public static string ProductName { get {
                if (Variant != null)
                    return Variant.ProductName;
                return ProductRaw;
            } }

        /// <summary>
        /// Renames the product on the current Variant object only. With Variant null the call does
        /// nothing, and ProductName keeps returning ProductRaw. A later Set...Variant call makes
        /// ProductName read from the object that factory returns, so apply the OEM name after
        /// choosing the variant.
        /// </summary>
        public static void SetOEMName(string newname)
        {
            if (Variant != null)
                Variant.ProductName = newname;
        }

        /// <summary>
        /// Replaces Variant with the object VarStrings.AsServiceApp returns, and the next three
        /// methods do the same with their own factories. Each call swaps the whole object, so
        /// ProductName afterwards reads whatever name the new object carries, not a name set on the
        /// previous one.
        /// </summary>
        public static void SetServiceVariant()
        {
            Variant = VarStrings.AsServiceApp();
        }

        public static void SetNetworkServiceVariant()
        {
            Variant = VarStrings.AsNetworkServiceApp();
        }

        public static void SetAdminTeamEditionVariant()
        {
            Variant = VarStrings.AsAdminTeamEditionApp();
        }

        public static void SetOperatorTeamEditionVariant()
        {
            Variant = VarStrings.AsOperatorTeamEditionApp();
        }


        /// <summary>
        /// ProductRaw is the ProductName fallback used when Variant is null. Company holds the same
        /// text but is a separate field, so changing one does not change the other.
        /// </summary>
        public static readonly string Company = "ScriptRunner";
        public static readonly string ProductRaw = "ScriptRunner";

        public static readonly string ProductName_Team = "ScriptRunner Client App";
        public static readonly string ProductName_AdminApp = "Admin App";
        public static readonly string ProductName_DelegateApp = "Delegate App";
        public static readonly string ProductName_SelfApp = "Self-Service App";

        /// <summary>
        /// These internal names are visible only inside this assembly, unlike the public names
        /// above. ProductName_SUA and ProductName_SVC repeat the text of ProductRaw as separate
        /// literals rather than referring to it.
        /// </summary>
        internal static readonly string ProductName_SUA = "ScriptRunner";

        internal static readonly string ProductName_Admin = "ScriptRunner Admin App";

        internal static readonly string ProductName_Operator = "ScriptRunner Delegate App";

        internal static readonly string ProductName_SVC = "ScriptRunner";

        internal static readonly string ServiceName_SVC = "ScriptRunnerService";

        /// <summary>
        /// The doubled backslashes are C# escapes, so the stored value is
        /// Software\ScriptRunner\Service, a key path with no hive prefix in the string.
        /// </summary>
        internal static readonly string Registry_SVC = "Software\\ScriptRunner\\Service";
        internal static readonly bool Registry_SVC32 = false;

        public static readonly string EventlogSource = "ScriptRunner";
        public static readonly string DevVersion = "0.0.111.0";
        public static readonly string LicFile = "ScriptRunner.lic";
        public static readonly string LicFixed = "licfixed.lic";

        public static readonly string HttpHeaderName = "X-ASRAppID";
        /// <summary>
        /// Initialized from ProductName_Operator, which works because that field is declared
        /// earlier in the class. Static field initializers run in textual order, so a field
        /// declared below this line would still be null here. This field would then stay null for
        /// good, since it is readonly.
        /// </summary>
        public static readonly string HttpHeaderAppOP = AppStrings.ProductName_Operator;
        /// <summary>
        /// A literal rather than a reference: no ProductName_* field above holds this exact text,
        /// so the two header values are maintained differently.
        /// </summary>
        public static readonly string HttpHeaderAppEU = "ScriptRunner Self-Service App";

        public static readonly int DBVersion = 9;
        public static readonly int DBMinVersion = 5;

        public static readonly int SchemaVersionMaj = 1; public static readonly int SchemaVersionMin = 0;
        public static readonly int LicCheckIntervalHours = 6;
        /// <summary>
        /// The NW_ fields parallel ServiceName_SVC, EventlogSource and LogFileTpl with separate
        /// values. For example, the network log file name scr_nwlog.log differs from the main
        /// scr_log.log.
        /// </summary>
        public static readonly string NW_ProductName = "ASR Network Services";
        public static readonly string NW_ServiceName = "NetworkSvc";
        public static readonly string NW_EventlogSource = "ScriptRunner Network";
        public static readonly string NW_LogFileTpl = "scr_nwlog.log";
        public static readonly string ODataRoute = "ScriptRunner";
        public static readonly string LOCAL_TAGNAME = "Local_Execution";
        public static readonly string LOCAL_TARGET_DISPLAYNAME = "Direct Local Execution";
        public static readonly string LOCALHOST_TARGET_DISPLAYNAME = "PS Loopback Remoting";
        public static readonly string SCHEDULER_OWNER = "ScriptRunner-Scheduler";
        public static readonly string LIB_TAG_DISPLAYNAME = "_LIB_";
        public static readonly string DEV_TAG_DISPLAYNAME = "_DEV_";
        public static readonly string UPLOAD_TAG_DISPLAYNAME = "_UPLOAD_";
        public static readonly string QUERY_TAG_DISPLAYNAME = "_QUERY_";
        /// <summary>
        /// Reuses the text of UPLOAD_TAG_DISPLAYNAME, "_UPLOAD_", as a folder name. Like
        /// HttpHeaderAppOP, it depends on the referenced field being declared above it.
        /// </summary>
        public static readonly string UPLOAD_FOLDERNAME = UPLOAD_TAG_DISPLAYNAME;

        public static readonly string FolderNotExist = "Folder does not exist";
        public static readonly string CredNotExist = "Credential does not exist in Windows CredentialManager";
        public static readonly string InternalError = "Internal error";

        public static readonly string ScriptLibraryMissing = "Script library missing - unable to use any actions";
        /// <summary>
        /// These notification prefixes end in ": " so that a name can be appended directly, as in
        /// "Result HTML created: " followed by a file name.
        /// </summary>
        public static readonly string ReportNotified = "Detailed email notification generated for: ";
        public static readonly string ResultNotified = "Result email notification generated for: ";
        public static readonly string ResultHtmlCreated = "Result HTML created: ";

        public static readonly string NotLicensed = "Not licensed.";
        public static readonly string PermissionDenied = "Permission denied.";
        public static readonly string UserNotLicensed = "User not licensed";
        public static readonly string TargetRequired = "Target required.";
        public static readonly string OutOfUserLicenses = "Out of user licenses.";
        public static readonly string FunctionDeprecated = "The version of your App is outdated. Use a newer version for full functionality.";
        public static readonly string NoPasswordServer = "No Password Server connection.";
        public static readonly string PasswordServerNotLicensed = "Password Server connection not licensed.";

        public static readonly string ReasonQueryTest = "Query test execution.";
        public static readonly string ReasonQuerySched = "Query execution for cache refresh.";
        public static readonly string ReasonActionSched = "Scheduled execution.";

        /// <summary>
        /// The subject prefixes also end in ": ", leaving room for text to be appended after them.
        /// </summary>
        public static readonly string EmailSubjectSuccess = "ScriptRunner Success: ";
        public static readonly string EmailSubjectError = "ScriptRunner Error: ";

        /// <summary>
        /// Relative directory paths with escaped backslashes. ProductDir_SVC holds
        /// ScriptRunner\Service, which is Registry_SVC without its Software\ prefix.
        /// </summary>
        internal static readonly string ProductDir_SVC = "ScriptRunner\\Service";
        internal static readonly string ProductDir_Admin = "ScriptRunner\\ScriptRunnerTeamApps\\AdminUI";
        internal static readonly string ProductDir_Operator = "ScriptRunner\\ScriptRunnerTeamApps\\OperatorUI";

        internal static readonly string CodeDir = "Bin";
        public static readonly string SRXPSHost = "SRXPSHost.exe";
        public static readonly string ASRPSHost = "ASRPSHost.exe";

        /// <summary>
        /// DefaultAppDir and DelegateAppDir differ only in the final letter ("html" versus "htm"),
        /// so they name two different folders.
        /// </summary>
        public static readonly string DefaultAppDir = "html";
        public static readonly string DelegateAppDir = "htm";
        public static readonly string AppFile = "index.htm";
        public static readonly string AppUriFile = "uri.js";
        public static readonly string DefaultConfigFile = "scrEntities.xml";
        public static readonly string SecondaryConfigFile = "scrEntities.sec.xml";
        /// <summary>
        /// The backup names are literals that equal their base names plus ".bak". They are not
        /// computed from the base names, so renaming a config file means editing its backup name
        /// too.
        /// </summary>
        public static readonly string ConfigFileBackup = "scrEntities.xml.bak";
        public static readonly string ConfigFileAddon = "scrAddon.xml";
        public static readonly string ConfigFileAddonBackup = "scrAddon.xml.bak";
        public static readonly string ReportDBBase = "ActionReportDB";
        public static readonly string SqlCeDBExt = ".sdf";
        /// <summary>
        /// Concatenated during type initialization to "ActionReportDB.sdf". Both parts are declared
        /// above this line. If this line came first, both parts would still be null, and C# string
        /// concatenation treats null as empty, so the result would be "" rather than an exception.
        /// </summary>
        public static readonly string ReportDBFile = ReportDBBase + SqlCeDBExt;
        public static readonly string EndUserDBFile = "ScriptRunner.dat";
        public static readonly string AdminUserDBFile = "ScriptRunner_01.dat";

        /// <summary>
        /// A verbatim string, so the single backslash is literal. The path is a fixed drive and
        /// folder written into the string, not one looked up from the environment.
        /// </summary>
        internal static readonly string ProgramData = @"C:\ProgramData";
        internal static readonly string ProgramDataDir = "ScriptRunner";
        internal static readonly string AppDataBaseDir = "Service";
        internal static readonly string AppDataSettingsDir = "Settings";
        internal static readonly string AppDataLocalDir = "Local";

        internal static readonly string DefaultReposDir = "Repos";
        internal static readonly string ModulesDir = "Modules";
        /// <summary>
        /// LocalSettingsDir and AppDataSettingsDir both hold "Settings". Which one applies depends
        /// on the base folder each is combined with.
        /// </summary>
        internal static readonly string LocalSettingsDir = "Settings";

        public static readonly string DefaultLogDir = "Log";
        /// <summary>
        /// MainLog uses LogFileTpl when no basename is passed. It uses LogFileCountDefault as the
        /// fallback for the Logging KeepLogs key, but only when the caller passed a count of 0.
        /// </summary>
        public static readonly string LogFileTpl = "scr_log.log";
        public static readonly int LogFileCountDefault = 24;
        public static readonly string DefaultEnginesDir = "Engines";
        public static readonly string DefaultLicenseDir = "License";
        public static readonly string DefaultParamsDir = "Params";
        public static readonly string DefaultParamsINI = "params.ini";
        public static readonly string DefaultChoicesDir = "Choices";
        public static readonly int ChoiceFileMaxMBDefault = 32;
        public static readonly int PingTimeoutMSDefault = 250;
        public static readonly string DefaultQueuesDir = "Queues";
        public static readonly string QueueExtDB = "ExtDB";
        public static readonly string QueueDeadDB = "Dead";
        /// <summary>
        /// DefaultDBQueueMax (10,000) is one hundredth of MaxDBQueueMax (1,000,000). They are
        /// separate literals, so changing one does not move the other.
        /// </summary>
        public static readonly int DefaultDBQueueMax = 10000;
        public static readonly int MaxDBQueueMax = 1000000;
        public static readonly string DefaultStagingDir = "Staging";
        public static readonly string CheckoutDir = "checkout";
        public static readonly string ArchiveDir = "archive";

        public static readonly string DefaultSMgrDir = "ScriptMgr";
        public static readonly string EUExportFile = "EUExport.txt";

        public static readonly string SQLConnector = "SQL Report/Audit Database Connector";
        public static readonly string VCConnector = "Script Library Connector";
        public static readonly string EOutConnector = "Email Notification Connector";
        public static readonly string EInConnector = "Email Inbound Connector";
        public static readonly string PasswordConnector = "Password Server Connector";
        public static readonly string WebSvcConnector = "Web Service Connector";
        public static readonly string WebSvcConnectorSelf = "Local Loopback Web Service Connector";
        /// <summary>
        /// Holds the host name localhost rather than a numeric address.
        /// </summary>
        public static readonly string WebSvcConnectorSelfIP = "localhost";
        public static readonly string WebSvcConnectorClaim = "ScriptRunner-WebServiceConnector-Claim";

        public static readonly string EOutDefaultSender = "ScriptRunner@mailsender.example";
        public static readonly string IMAPDoneStringDefault = "SRDone";
        public static readonly string IMAPInStringDefault = "SRIn";
        public static readonly int IMAPIdleDefault = 9;

        public static readonly string SQLConnect = "SQLConnect";
        public static readonly string SQLUser = "SQLUser";
        public static readonly string SQLPwd = "SQLPwd";

        public static readonly string RT_ResultsDir = "RES";

        public static readonly int DefaultIPPort = 8091;
        public static readonly bool DefaultSSL = false;
        public static readonly string DefaultServerHost = "+";
        public static readonly string DefaultUIHost = "localhost";
        public static readonly int ScriptReloadIntervalMins = 5;
        public static readonly int ScriptReloadIntervalOFF = 0;

        public static readonly int OpHistoryNumDefault = 20;
        public static readonly int EUActionNumDefault = 20;
        public static readonly int PSEnginesDefault = 10;
        public static readonly int PSEnginesMax = 255;
        public static readonly int QueryMaxCountDefault = 500;
        public static readonly int QueryMaxSecsDefault = 60;
        public static readonly int TokenCacheLimitSecsDefault = 60;
        /// <summary>
        /// Role names are const, so their text is compiled into every calling assembly and can
        /// appear in switch labels and attribute arguments. Changing one means rebuilding each
        /// assembly that uses it. The readonly fields further down are read at run time instead.
        /// </summary>
        public static class RBAC
        {
            public const string ActionOperator = "ActionOperator";
            public const string ActionEditor = "ActionEditor";
            public const string CredsEditor = "CredsEditor";
            public const string LicEditor = "LicEditor";
            public const string RoleEditor = "RoleEditor";
            public const string ScriptEditor = "ScriptEditor";
            public const string TagEditor = "TagEditor";
            public const string TargetEditor = "TargetEditor";
            public const string ConnectEditor = "ConnectEditor";
            public const string SelectionEditor = "SelectionEditor";
            public const string Everyone = "Everyone";

            /// <summary>
            /// The stored text is what callers compare against, and it does not always match the
            /// field name. For example, AuthModeTOK holds "TOKEN" and AuthModeWINX holds
            /// "WINBasic".
            /// </summary>
            public static readonly string AuthModeOFF = "OFF";
            public static readonly string AuthModeWIN = "WIN";
            public static readonly string AuthModeAAD = "AAD";
            public static readonly string AuthModeADFS = "ADFS";
            public static readonly string AuthModeTOK = "TOKEN";
            public static readonly string AuthModeWINX = "WINBasic";

            public static readonly string ROLE_ADMIN_DISPLAYNAME = "Admin";
            public static readonly string ROLE_OPERATOR_DISPLAYNAME = "Operators";
            public static readonly string ROLE_TEAM_DISPLAYNAME = "AdminTeam";
            public static readonly string ROLE_ENDUSER_DISPLAYNAME = "EndUser";
            /// <summary>
            /// The groupsid, primarysid and role URIs are the same strings as the .NET
            /// ClaimTypes.GroupSid, PrimarySid and Role constants. CLAIMTYPE_GROUP uses the
            /// separate xmlsoap.org namespace.
            /// </summary>
            public static readonly string CLAIMTYPE_WINGROUP = "http://schemas.microsoft.com/ws/2008/06/identity/claims/groupsid";
            public static readonly string CLAIMTYPE_PRIMARYSID = "http://schemas.microsoft.com/ws/2008/06/identity/claims/primarysid";
            public static readonly string CLAIMTYPE_GROUP = "http://schemas.xmlsoap.org/claims/Group";
            public static readonly string CLAIMTYPE_WINROLE = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";
            /// <summary>
            /// Well-known Windows SIDs that match the field names: S-1-5-32-544 is
            /// BUILTIN\Administrators, S-1-5-32-580 is Remote Management Users, S-1-5-11 is
            /// Authenticated Users and S-1-5-32-545 is BUILTIN\Users.
            /// </summary>
            public static readonly string CLAIMVALUE_WINADMINS = "S-1-5-32-544";
            public static readonly string CLAIMVALUE_WINREMOTEMGMT = "S-1-5-32-580";
            public static readonly string CLAIMVALUE_AUTHENTICATED = "S-1-5-11";
            public static readonly string CLAIMVALUE_USERS = "S-1-5-32-545";
            /// <summary>
            /// An LDAP distinguished name rather than a SID. Its domain components are fixed in the
            /// string and do not follow the machine's actual domain.
            /// </summary>
            public static readonly string CLAIMVALUE_ADMINISTRATORS = @"CN=Administrators,CN=Builtin,DC=mydomain,DC=com";

        }

        public static class WebApiProperties
        {
            public static readonly string CurrentRolesKey = "ASR_Roles";
        }

        /// <summary>
        /// Each nested class names one INI section. Section holds the section name and the other
        /// strings are key names, used in pairs such as ini.GetLong(Logging.Section,
        /// Logging.KeepLogs, default) in MainLog. Key names are plain strings not bound to their
        /// class, so one can be read under another section; MainLog does this by reading
        /// Logging.TailLog under General.Section as well.
        /// </summary>
        public static class INI
        {
            public static class General
            {
                public static readonly string Section = "General";
                public static readonly string Version = "Version";
                public static readonly string Product = "Product";
                public static readonly string AppData = "AppData";
                public static readonly string ScriptMgr = "ScriptMgr";
                public static readonly string ProgramData = "ProgramData";
                public static readonly string Data = "Data";
                public static readonly string LocalData = "LocalData";
                public static readonly string License = "License";
                public static readonly string Install = "Install";
                public static readonly string IPPort = "IPPort";
                public static readonly string UseSSL = "UseSSL";
                public static readonly string ServerHost = "ServerHost";
                public static readonly string UIHost = "UIHost";
                public static readonly string CorsOrigins = "CorsOrigins";
                public static readonly string LocalOnly = "LocalOnly";
                public static readonly string Config = "Config";
                public static readonly string Repos = "Repos";
                public static readonly string Log = "Log";
                public static readonly string Engines = "Engines";
                public static readonly string Queues = "Queues";
                public static readonly string Staging = "Staging";
                public static readonly string RoamingData = "RoamingData";
                public static readonly string ResultFiles = "ResultFiles";
                public static readonly string ResultAge = "ResultAge";
                /// <summary>
                /// Unlike the strings around it, this is a value (30) rather than a key name. It is
                /// placed next to the ResultAge key.
                /// </summary>
                public static readonly long ResultAgeDefault = 30;
                public static readonly string ScriptReload = "ScriptReload";
                public static readonly string ScriptFunctions = "ScriptFunctions";
                public static readonly string MonitorScriptLib = "MonitorScriptLib";
                public static readonly string ImportModules = "ImportModules";
                public static readonly string OpHistoryNum = "OpHistoryNum";
                public static readonly string EUActionNum = "EUActionNum";
                public static readonly string PSEngines = "PSEngines";
                public static readonly string QueryMaxCount = "QueryMaxCount";
                public static readonly string QueryMaxSecs = "QueryMaxSecs";
                public static readonly string ChoiceFileMaxMB = "ChoiceFileMaxMB";
                public static readonly string PingTimeoutMS = "PingTimeoutMS";
                public static readonly string LicUserMode = "LicUserMode";
                public static readonly string InternetProxy = "InternetProxy";
                public static readonly string InternetProxyUpdated = "InternetProxyUpdated";
                public static readonly string HKLMProxy = "HKLMProxy";
                public static readonly string SRXImpersonate = "SRXImpersonate";
                public static readonly string SRXLogonType = "SRXLogonType";
                public static readonly string SRXLogonProvider = "SRXLogonProvider";
                public static readonly string SRXLogonProfile = "SRXLogonProfile";
                public static readonly string SRXLogonNetOnly = "SRXLogonNetOnly";
                public static readonly string SRXRunCmd = "SRXRunCmd";
                public static readonly string SRXStdIN = "SRXStdIN";
                public static readonly string SRXLocalCredSSP = "SRXLocalCredSSP";
                public static readonly string LicFixed = "LicFixed";
                public static readonly string ForceFIPS = "ForceFIPS";
                public static readonly string ArchiveVersions = "ArchiveVersions";
                public static readonly string RoleCacheSeconds = "RoleCacheSeconds";
                public static readonly string TokenCacheLimitSecs = "TokenCacheLimitSecs";
                public static readonly string IMAPIntervalMS = "IMAPIntervalMS";
                public static readonly string IMAPLimit = "IMAPLimit";
                public static readonly string IMAPErrorSkip = "IMAPErrorSkip";
                public static readonly string SMTPIntervalMS = "SMTPIntervalMS";
                public static readonly string SMTPErrorSkip = "SMTPErrorSkip";
                public static readonly string SMTPTestAlt = "SMTPTestAlt";

                /// <summary>
                /// ISEMode values run from 0 (ISEOFF) to 3 (ISEDEVTagOFF), and ISEMode_MAX equals
                /// the top one, so a bound check against ISEMode_MAX admits all four. Adding a
                /// fifth mode means raising ISEMode_MAX to 4.
                /// </summary>
                public static readonly string ISEMode = "ISEMode";
                public static readonly long ISEOFF = 0;
                public static readonly long ISEDEVTagON = 1;
                public static readonly long ISEDEVTagCIO = 2;
                public static readonly long ISEDEVTagOFF = 3;
                public static readonly long ISEMode_MAX = 3;
                public static readonly string ISERequireComment = "ISERequireComment";

                public static readonly string DbMaxSize = "DbMaxSize";
                public static readonly string DbReportLifetime = "DbReportLifetime";
                public static readonly string DbMaxReportItems = "DbMaxReportItems";
                public static readonly string DbCleanupCycle = "DbCleanupCycle";
                public static readonly string DbQueueLimit = "DbQueueLimit";

                /// <summary>
                /// DbRepoMode values also run from 0 to 3, but unlike ISEMode and DynTargetMode
                /// there is no _MAX field for them.
                /// </summary>
                public static readonly string DbRepoMode = "DbRepoMode";
                public static readonly long DbRepoOFF = 0;
                public static readonly long DbRepoMem = 1;
                public static readonly long DbRepoFS = 2;
                public static readonly long DbRepoSafe = 3;
            }

            public static class StartASR
            {
                public static readonly string Section = "StartASR";
                public static readonly string Enabled = "Enabled";
                public static readonly string DynTargetForce = "DynTargetForce";
                /// <summary>
                /// DynTargetMode values run from 0 (DynTargetOFF) to 3 (DynTargetCreate), and
                /// DynTargetMode_MAX tracks the highest. Keep the two in step when adding a mode.
                /// </summary>
                public static readonly string DynTargetMode = "DynTargetMode";
                public static readonly long DynTargetOFF = 0;
                public static readonly long DynTargetRef = 1;
                public static readonly long DynTargetNew = 2;
                public static readonly long DynTargetCreate = 3;
                public static readonly long DynTargetMode_MAX = 3;
                public static readonly string RegisteredIP = "RegisteredIP";
            }

            public static class STS
            {
                public static readonly string Section = "STS";
                public static readonly string LocalPort = "LocalPort";
                public static readonly string AuthMode = "AuthMode";
                public static readonly string AADAudience = "AADAudience";
                public static readonly string AADTenant = "AADTenant";
                public static readonly string ADFSAudience = "ADFSAudience";
                public static readonly string ADFSMetadata = "ADFSMetadata";
                public static readonly string ADFSIssuer = "ADFSIssuer";
                /// <summary>
                /// Same key text as General.LocalOnly. Only the section (STS versus General) tells
                /// the two settings apart.
                /// </summary>
                public static readonly string LocalOnly = "LocalOnly";
                public static readonly string BasicLocalAccounts = "BasicLocalAccounts";
                public static readonly string BasicConnectorOnly = "BasicConnectorOnly";
                public static readonly string ForceHttp = "ForceHttp";
                public static readonly string UseRoleClaims = "UseRoleClaims";
            }

            public static class Logging
            {
                /// <summary>
                /// MainLog reads KeepLogs, DailyLogs and TailLog from this section when it logs to
                /// a file.
                /// </summary>
                public static readonly string Section = "Logging";
                public static readonly string Enabled = "Enabled";
                public static readonly string Logger = "Logger";
                public static readonly string KeepLogs = "KeepLogs";
                public static readonly string DailyLogs = "DailyLogs";
                public static readonly string TailLog = "TailLog";
                public static readonly string LogLevel = "LogLevel";
                public static readonly string UtilLogLevel = "UtilLogLevel";
                public static readonly string ASRLogLevel = "ASRLogLevel";
                public static readonly string JobOLogLevel = "JobOLogLevel";
                public static readonly string WebAPILogLevel = "WebAPILogLevel";
                public static readonly string ODataLogLevel = "ODataLogLevel";
                public static readonly string FrmWrkLogLevel = "FrmWrkLogLevel";
            }

            public static class Test
            {
                public static readonly string Section = "Test";
                public static readonly string DebugMode = "DebugMode";
                public static readonly string VSDebug = "VSDebug";
                public static readonly string SQLDebug = "SQLDebug";
                public static readonly string LicTest = "LicTest";
                public static readonly string InitSplash = "InitSplash";
                public static readonly long InitSplashError = 999;
                public static readonly string ConfigMode = "ConfigMode";
            }
        }

        // last: the defaults read the product strings above, which must be initialized first
        public static VarStrings Variant = VarStrings.AsDefaults();
    }
}
