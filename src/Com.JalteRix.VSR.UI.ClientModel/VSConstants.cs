/*
 * Declares the enums shared by the client model for connections, scripts, scheduling, licensing
 * and directory queries. Most members take implicit values counting up from 0 in declaration
 * order, so reordering them changes their numbers. A few enums set explicit numbers, aliases or
 * [Flags] combinations.
 */
using System;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    #region Connectors and Settings

    public enum ConnectionType
    {
        WSMAN,
        LOCAL,
        CUSTOM,
        EXCHANGE,
    }

    public enum LocalExecutionType
    {
        LocalNone,
        LocalRunAs,
        LocalLoopback,
        LocalImpersonate
    }

    public enum PayloadKind
    {
        pldPSScript,
        pldScriptRef,
        pldScriptBlock,
        pldScriptFunction
    }

    /// <summary>
    /// Values are explicit and run from 0 to 9 without gaps.
    /// </summary>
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

    public enum PwdSource
    {
        CredMan,
        None,
        PwdServer
    }

    public enum PwdServer
    {
        None,
        PleasantV4,
        ThycoticSecretServer,
        CyberArkAIM,
        ThycoticWinIntegrated
    }

    /// <summary>
    /// Declared with int as its base type. Basic is 0, so it is the value of an unset AuthMethod
    /// field.
    /// </summary>
    public enum AuthMethod : int
    {
        Basic,
        Credssp,
        Default,
        Digest,
        Kerberos,
        Negotiate,
        NegotiateWithImplicitCredential
    }

    public enum ActionSyncAction
    {
        asaCancel,
        asaCancelSuccess,
        asaQueue
    }

    public enum ActionSyncMode
    {
        asmOff,
        asmSameAction,
        asmSameScript
    }

    #endregion
    #region BusinessLogic

    public enum ScriptType
    {
        Unknown = 0,
        PowerShell = 1,
        VBScript = 2,
        JScript = 3,
        /// <summary>
        /// An alias, not a new value. PSScript equals PowerShell (1), so the two compare equal and
        /// ToString may return either name.
        /// </summary>
        PSScript = PowerShell
    }

    public enum ParamType
    {
        ptDefault,
        ptCredentials,
        ptString,
        ptBool,
        ptSwitch,
        ptNumber,
        ptDate,
        ptSecureString
    }

    /// <summary>
    /// Members combine bitwise. For example, Password | Multiline is 3.
    /// </summary>
    [Flags]
    public enum ASRDisplayAttributes
    {
        None = 0,
        Password = 1,
        Multiline = 2,
    }

    public enum TargetContainerMode
    {
        tcAllParallel,
        tcAllSequential,
        tcOneRoundRobin,
        tcOneRetry
    }

    public enum ScheduleFeedback
    {
        schOK,
        schOFFLic,
        schOFFNone,
        schOFFEnd,
        schOFFOther
    }

    public enum ScheduleMode
    {
        modeDaily,
        modeMinutes,
        modeXMonth
    }

    /// <summary>
    /// Combined with bitwise OR. For example, RunOnce | RunStartup gives 5, and None is 0.
    /// </summary>
    [Flags]
    public enum ActionAutoRunFlags
    {
        None = 0,
        RunOnce = 1,
        RunInitially = 2,
        RunStartup = 4,
    }

    public enum TileColors
    {
        colChewbacca,
        colGolden,
        colCobalt,
        colObiWan,
        colYoda,
        colLeia,
        colLuke,
        colR2D2,
        colLightgrey,
        colToyo,
        /// <summary>
        /// Aliases that add no new values: Blue equals colCobalt (2) and Slate equals colLightgrey
        /// (8).
        /// </summary>
        Blue = colCobalt,
        Slate = colLightgrey
    }
    #endregion
    #region Licensing

    public enum LicenseTypes
    {
        Evaluation = 1,
        Freeware = 2,
        Fullversion = 3,
        FullversionOverdue = 4,
        LicenseErroneous = 5,
        /// <summary>
        /// NotAssigned is listed last but holds 0, so it is the default value of a LicenseTypes
        /// field.
        /// </summary>
        NotAssigned = 0,
    }

    public enum LicenseFeature
    {
        LFSched,
        LFAuthz,
        LFRemote,
        LFWebSvcConnect,
        LFSQLConnect,
        LFEOutConnect,
        LFEInConnect,
        LFEndUser,
        LFPwdServer,
        LFOEM
    };

    public enum ImplicationType
    {
        Never = 0,
        OnError = 1,
        OnSuccess = 2,
        /// <summary>
        /// Not marked [Flags], yet Always (3) equals OnError | OnSuccess, that is 1 | 2.
        /// </summary>
        Always = 3
    }

    public enum ClaimScope
    {
        ClaimsBased,
        LocalGroups,
        ActiveDirectory
    }

    public enum AzureADEnv
    {
        AzureCloud,
        AzureChinaCloud,
        AzureUSGovernment,
        AzureGermanyCloud
    }

    #endregion
    #region distinctive PRODUCT ... AD content/user

    public enum DirFltElemTypes
    {
        fltElemAll, fltElemUser, fltElemGroup, fltElemComputer
    }

    public enum DirFltUserProps
    {
        fltAll, fltEnabled, fltOnlyDisabled, fltOnlyLocked
    }

    public enum DirFltGroupProps
    {
        fltAll, fltSecurityGroup, fltDistributionGroup
    }

    public enum DirSearchOptions
    {
        dirOptBaseOUs, dirOptBaseUsers, dirOptBaseGroups, dirOptMembers, dirOptBaseComputers, dirOptBasePrinters, dirOptMemberOf, dirOptCategory, dirOptLDAPFilter
    }

    /// <summary>
    /// Numbers are explicit and not in declaration order. No member is 0, so default(DirKeyOptions)
    /// matches none of them. dirKeyDN is an alias of keyDn (1).
    /// </summary>
    public enum DirKeyOptions
    {
        keyDn = 1,
        keySam = 2,
        keyUpn = 5,
        keyAdsPath = 3,
        keyCustom = 4,
        keyObjectGUID = 6,
        dirKeyDN = keyDn
    }

    /// <summary>
    /// Values start at 1, so 0 names no member.
    /// </summary>
    public enum DirDisplayOptions
    {
        disName = 1,
        disNameDn = 2,
        disCustom = 3,
        disLastFirstMail = 4,
        disLastFirstSam = 5,
        disSamDn = 6,
        disSamNameMail = 7,
        disMailNameUpn = 8,
        /// <summary>
        /// Alias: dirDspDN equals disNameDn, 2.
        /// </summary>
        dirDspDN = disNameDn
    }

    #endregion
}
