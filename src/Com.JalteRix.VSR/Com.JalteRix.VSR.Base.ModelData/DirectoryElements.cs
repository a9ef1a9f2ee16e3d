/*
 * Enums for directory display format, search scope, key attribute, filtered element types and user
 * and group filters, each with aliases that reuse an existing member's integer.
 */
namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>
    /// No member is 0, so an unset field of this type holds a value with no name and prints as 0.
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
        dirDspDN = disNameDn,
        // names the directory queries use
        NameOnly = disName,
        PlugNChug = disNameDn,
        CustomFormat = disCustom,
        UserPicker_SN_GN_Mail = disLastFirstMail,
        UserPicker_SN_GN_Account = disLastFirstSam,
        SAM_PlugNChug = disSamDn,
        SAMCNPlugNChug = disSamNameMail,
        UPN_CNPlugNChug = disMailNameUpn,
    }

    public enum DirSearchOptions
    {
        dirOptBaseOUs = 0,
        dirOptBaseUsers = 1,
        dirOptBaseGroups = 2,
        dirOptMembers = 3,
        dirOptBaseComputers = 4,
        dirOptBasePrinters = 5,
        dirOptMemberOf = 6,
        dirOptCategory = 7,
        dirOptLDAPFilter = 8,
        ADContacts = 9,
        SimpleAlias = 10,
        Thorough = 11,
        // names the directory queries use
        ADOrgUnits = dirOptBaseOUs,
        ADUsers = dirOptBaseUsers,
        ADGroups = dirOptBaseGroups,
        ADComputers = dirOptBaseComputers
    }

    /// <summary>
    /// As in DirDisplayOptions, no member is 0; values are explicit, so listing keyUpn (5) before
    /// keyAdsPath (3) changes nothing.
    /// </summary>
    public enum DirKeyOptions
    {
        keyDn = 1,
        keySam = 2,
        keyUpn = 5,
        keyAdsPath = 3,
        keyCustom = 4,
        keyObjectGUID = 6,
        /// <summary>
        /// dirKeyDN and LDAPString both alias keyDn, 1.
        /// </summary>
        dirKeyDN = keyDn,
        SimpleName = keySam,
        UPN = keyUpn,
        LDAPString = keyDn,
        Custom = keyCustom,
        ObjectGUID = keyObjectGUID,
    }

    public enum DirFltElemTypes
    {
        fltElemAll = 0,
        fltElemUser = 1,
        fltElemGroup = 2,
        fltElemComputer = 3,
        AD_Contacts = 4,
        AD_Users = fltElemUser,
        AD_Groups = fltElemGroup,
        AD_Computers = fltElemComputer,
    }

    /// <summary>
    /// DirFltUserProps and DirFltGroupProps each name 0 fltAll; they are separate types, so the
    /// names do not clash.
    /// </summary>
    public enum DirFltUserProps
    {
        fltAll = 0,
        fltEnabled = 1,
        fltOnlyDisabled = 2,
        fltOnlyLocked = 3,
    }

    public enum DirFltGroupProps
    {
        fltAll = 0,
        fltSecurityGroup = 1,
        fltDistributionGroup = 2,
    }
}
