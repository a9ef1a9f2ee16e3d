using System;

namespace Com.JalteRix.Util.DirectoryServices
{
  /// <summary>
  /// Well known categories for AD objects.
  /// </summary>
  public enum ADCategory
  {
    Unknown = 0,
    /// <summary>
    /// A domain user account.
    /// </summary>
    Person,
    /// <summary>
    /// A domain group account.
    /// </summary>
    Group,
    OrganizationalUnit,
    Computer,
    /// <summary>
    /// A print queue
    /// </summary>
    Printer,
    Container,
    /// <summary>
    /// AD domain
    /// </summary>
    Domain,
    ForeignSecurityPrincipal,
    BuiltinDomain,
    /// <summary>
    /// Dummy placeholder if nothing else fits.
    /// </summary>
    Dummy,
    // names the directory queries use
    User = Person,
    OrgUnit = OrganizationalUnit,
    Contact = Person
  }

  [Flags]
  public enum ADS_UserAccountControl : uint
  {
    SCRIPT = 0x00000001,
    ACCOUNTDISABLE = 0x00000002,
    HOMEDIR_REQUIRED = 0x00000008,
    LOCKOUT = 0x00000010,
    PASSWD_NOTREQD = 0x00000020,
    PASSWD_CANT_CHANGE = 0x00000040,
    ENCRYPTED_TEXT_PASSWORD_ALLOWED = 0x00000080,
    TEMP_DUPLICATE_ACCOUNT = 0x00000100,
    NORMAL_ACCOUNT = 0x00000200,
    INTERDOMAIN_TRUST_ACCOUNT = 0x00000800,
    WORKSTATION_TRUST_ACCOUNT = 0x00001000,
    SERVER_TRUST_ACCOUNT = 0x00002000,
    DONT_EXPIRE_PASSWD = 0x00010000,
    MNS_LOGON_ACCOUNT = 0x00020000,
    SMARTCARD_REQUIRED = 0x00040000,
    TRUSTED_FOR_DELEGATION = 0x00080000,
    NOT_DELEGATED = 0x00100000,
    USE_DES_KEY_ONLY = 0x00200000,
    DONT_REQUIRE_PREAUTH = 0x00400000,
    PASSWORD_EXPIRED = 0x00800000,
    TRUSTED_TO_AUTHENTICATE_FOR_DELEGATION = 0x01000000
  }

  [Flags]
  public enum ADS_GroupType : uint
  {
    System = 0x00000001,
    Global = 0x00000002,
    Domain = 0x00000004,
    Universal = 0x00000008,
    APP_Basic = 0x00000010,
    APP_Query = 0x00000020,
    Security = 0x80000000
  }

  /// <summary>
  /// Represents the kind of search for a search of an entry and its subordinates.
  /// </summary>
  public enum ADSearchScope
  {
    /// <summary>
    /// Search only the specified object.
    /// </summary>
    Base = 0,
    /// <summary>
    /// Search the entries one level below the object specified.
    /// </summary>
    OneLevel = 1,
    /// <summary>
    /// Search the whole subtree, starting with the specified object.
    /// </summary>
    SubTree = 2,
  }
}
