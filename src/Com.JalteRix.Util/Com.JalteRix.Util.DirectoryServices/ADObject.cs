/*
 * Wraps one Active Directory entry, opened through System.DirectoryServices, and runs LDAP
 * searches below it. Constructors bind to an ADsPath, or to the default naming context, and read
 * the path, name, domain, category and whether the entry has children; internal constructors take
 * these values from the caller instead. Searches build a filter from a category template, an
 * optional bit-flag test and optional attribute tests, run a DirectorySearcher, and wrap each hit
 * through ADObjectFactory into dictionaries keyed by KeyString. All instances share static state:
 * an error-message stack, the ErrorExceptions switch that turns swallowed exceptions into
 * rethrows, and one ADSearchHelper per domain, which GetGroups uses.
 */
using System;
using System.DirectoryServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Principal;

using Com.JalteRix.Util;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;


namespace Com.JalteRix.Util.DirectoryServices
{
    /// <summary>
    /// Instances compare equal when Path and Name match ignoring case, and hash by Name alone.
    /// Disposing an instance releases the credential item it holds and drops its Parent reference.
    /// The two public constructors read from the directory; the two internal ones only store the
    /// values they are given.
    /// </summary>
    public class ADObject : IDisposable
    {

        #region MEMBER

        /// <summary>
        /// Attribute lists a caller can pass as propertiesToFilter to FindAll. GetFilter adds one
        /// OR term for each name that is not in DEFAULT_PROPERTIES_TO_FILTER, and FindAll also adds
        /// the names to the properties it loads.
        /// </summary>
        public static readonly string[] USER_PROPERTIES_TO_FILTER = new string[]
        {
            "CN",
            "name",
            "sAMAccountName",
            "objectSid",
            "userPrincipalName",
            "sn",
            "givenName",
            "mail"
        };

        public static readonly string[] GROUP_PROPERTIES_TO_FILTER = new string[]
        {
            "CN",
            "name",
            "sAMAccountName",
            "objectSid"
        };

        /// <summary>
        /// LDAP attribute names are matched case-insensitively by the directory, so 'dNSHostname'
        /// here selects the same attribute as AD_PROP_DNS_HOST_NAME.
        /// </summary>
        public static readonly string[] COMPUTER_PROPERTIES_TO_FILTER = new string[]
        {
            "CN",
            "name",
            "sAMAccountName",
            "objectSid",
            "dNSHostname"
        };

        public static readonly string[] PRINTER_PROPERTIES_TO_FILTER = new string[]
        {
            "CN",
            "name",
            "printerName",
            "uNCName"
        };

        public static readonly string[] OU_PROPERTIES_TO_FILTER = new string[]
        {
            "OU",
            "name"
        };

        /// <summary>
        /// The category templates in GetFilter already test CN or OU together with name. GetFilter
        /// skips these names when it adds extra attribute terms, so the OR holds no duplicate
        /// clauses.
        /// </summary>
        public static readonly string[] DEFAULT_PROPERTIES_TO_FILTER = new string[] 
        {
            "CN",
            "OU",
            "name"
        };

        /// <summary>
        /// Array positions double as ADCategory values. GetCategory and EvaluateCategory cast the
        /// matching index to ADCategory, and GetCategoryName indexes this array with (int)category,
        /// so entries must stay in the enum's numeric order. The matching loops pre-increment their
        /// index, so the first entry is never tested.
        /// </summary>
        private static string[] mCategories = new string[]
        {
            "CN=Unknown",
            "CN=Person",
            "CN=Group",
            "CN=Organizational-Unit",
            "CN=Computer",
            "CN=Print-Queue",
            "CN=Container",
            "CN=Domain",
            "CN=Foreign-Security-Principal",
            "CN=Builtin-Domain"
        };

        /// <summary>
        /// Process-wide message stack. AddError fills it whenever a caught exception is not
        /// rethrown, and GetLastError pops from its end. One list serves every instance.
        /// </summary>
        protected static List<string> errors = new List<string>();
        /// <summary>
        /// Holds one ADSearchHelper per domain name. ManageSearchHelpers creates it lazily, and
        /// GetGroups reads it through mSearchHelpers[Domain]. Because it is static, each helper
        /// outlives the instance that created it.
        /// </summary>
        protected static Dictionary<string, ADSearchHelper> mSearchHelpers = null;

        /// <summary>
        /// When true, the catch blocks rethrow the original exception. When false, the default,
        /// they record the message through AddError and return null, false or a partial result.
        /// EnableErrorExceptions toggles it.
        /// </summary>
        internal static bool ErrorExceptions = false;

        #endregion

        #region CONST

        /// <summary>
        /// Paths returned by NormalizeToAdsPath begin with this prefix. BuildPathName, GetDomain,
        /// GetDomainFromPath and GetDN skip its length of 7 characters without checking that it is
        /// present.
        /// </summary>
        internal const string LDAP_PREFIX = "LDAP://";
        /// <summary>
        /// Serverless rootDSE path. GetDefaultLdapRoot binds to it to read defaultNamingContext.
        /// </summary>
        protected const string LDAP_ROOTDSE = "LDAP://rootDSE";
        /// <summary>
        /// All three RDN prefixes are three characters long, which lets the Name setter strip any
        /// of them with PREFIX_CN.Length.
        /// </summary>
        protected const string PREFIX_CN = "CN=";
        protected const string PREFIX_DC = "DC=";
        protected const string PREFIX_OU = "OU=";
        protected const string USERS_BUILTIN = ",CN=Users,DC=";

        internal const string AD_PROP_DEFAULT_NAMING_CONTEXT = "defaultNamingContext";
        internal const string AD_PROP_DISTINGUISHED_NAME = "distinguishedName";
        internal const string AD_PROP_DNS_HOST_NAME = "dNSHostName";
        internal const string AD_PROP_GIVEN_NAME = "givenName";
        internal const string AD_PROP_MEMBER = "member";
        internal const string AD_PROP_MEMBER_OF = "memberOf";
        internal const string AD_PROP_NAME = "name";
        internal const string AD_PROP_OBJECT_CATEGORY = "objectCategory";
        internal const string AD_PROP_OBJECT_SID = "objectSid";
        internal const string AD_PROP_PATH = "adspath";
        internal const string AD_PROP_PRINTER_NAME = "printerName";
        internal const string AD_PROP_SAM_ACCOUNT_NAME = "sAMAccountName";
        internal const string AD_PROP_SECURITY_DESCRIPTOR = "ntSecurityDescriptor";
        internal const string AD_PROP_SERVER_NAME = "serverName";
        internal const string AD_PROP_SHORT_SERVER_NAME = "shortServerName";
        internal const string AD_PROP_SUR_NAME = "sn";
        internal const string AD_PROP_TOKEN_GROUPS = "tokenGroups";
        internal const string AD_PROP_USER_ACCOUNT_CONTROL = "userAccountControl";
        internal const string AD_PROP_GROUP_TYPE = "groupType";
        internal const string AD_PROP_UNC_NAME = "uNCName";
        internal const string AD_PROP_PRINT_SHARE_NAME = "printShareName";
        internal const string AD_PROP_PRINT_NETWORK_ADDRESS = "printNetworkAddress";
        internal const string AD_PROP_PRINT_MAC_ADDRESS = "printMACAddress";
        internal const string AD_PROP_LOCATION = "location";

        /// <summary>
        /// Matching-rule identifier placed between colons in the '(attr:rule:=value)' term built by
        /// AddFilterConjunction. Only the bitwise AND rule is used in this class.
        /// </summary>
        protected const string LDAP_MATCHING_RULE_BIT_AND = "1.2.840.113556.1.4.803";
        protected const string LDAP_MATCHING_RULE_BIT_OR = "1.2.840.113556.1.4.804";

        /// <summary>
        /// Well-known SIDs recognised by the pseudo-object constructor. Each one maps to the
        /// display-name constant of the same stem below.
        /// </summary>
        internal const string SID_UNKNOWN = "S-1-0-0";
        internal const string SID_EVERYONE = "S-1-1-0";
        internal const string SID_CREATOR_OWNER = "S-1-3-0";
        internal const string SID_PRINCIPAL_SELF = "S-1-5-10";
        internal const string SID_AUTHENTICATED_USERS = "S-1-5-11";
        internal const string SID_LOCAL_SYSTEM = "S-1-5-18";
        internal const string SID_PRINT_OPERATORS = "S-1-5-32-550";

        internal const string SID_UNKNOWN_NAME = "Unknown";
        internal const string SID_EVERYONE_NAME = "Everyone";
        internal const string SID_CREATOR_OWNER_NAME = "Creator Owner";
        internal const string SID_PRINCIPAL_SELF_NAME = "Principal Self";
        internal const string SID_AUTHENTICATED_USERS_NAME = "Authenticated Users";
        internal const string SID_LOCAL_SYSTEM_NAME = "Local System";
        internal const string SID_PRINT_OPERATORS_NAME = "Print Operators";

        #endregion

        #region VARIABLES

        /// <summary>
        /// Only the pseudo-object branch of the internal constructor clears this flag.
        /// ReadAttribute and WriteAttribute refuse to bind when it is false.
        /// </summary>
        protected bool _IsADObject = true;
        protected Guid _ItemID = Guid.Empty;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Credential item used for every DirectoryEntry this object opens. When it is null,
        /// GetDirectoryEntry binds under the current security context and checks that the path
        /// exists first. Every constructor path except the pseudo-object one assigns it, and
        /// Dispose disposes it.
        /// </summary>
        protected CItem CrItem { get; set; }

        /// <summary>The object's properties.</summary>
        public PropertyCollection Properties { get; private set; }

        /// <summary>ADSPath of object.</summary>
        protected string mAdsPath;

        /// <summary>ItemID of object's account entry.</summary>
        public Guid ItemID
        {
            get { return _ItemID; }
            internal set { _ItemID = value; }
        }

        /// <summary>ADSPath of object. (Read-only)</summary>
        public string AdsPath
        {
            get { return mAdsPath; }

            protected set
            {
                // Null or whitespace input is ignored and leaves both mAdsPath and Path unchanged.
                // Otherwise Path is recomputed from the new value, so the two never drift apart.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    this.mAdsPath = value;
                    this.Path = BuildPathName(this.mAdsPath);
                }
            }
        }

        /// <summary>ADSPath without leading part.</summary>
        public string Path { get; private set; }

        /// <summary>Name of object.</summary>
        protected string mName;

        /// <summary>Relative name of object without the 'CN=', 'OU=', 'DC=' part.</summary>
        public string Name
        {
            get { return mName; }

            internal set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // DirectoryEntry.Name returns an RDN such as 'CN=John Smith', which becomes
                    // 'John Smith'. The test is case-sensitive and only looks at position 0, so
                    // 'cn=John' is stored unchanged. Null or whitespace input keeps the previous
                    // name.
                    if (value.IndexOf(PREFIX_CN) == 0 || value.IndexOf(PREFIX_OU) == 0 || value.IndexOf(PREFIX_DC) == 0)
                    {
                        mName = value.Substring(PREFIX_CN.Length);
                    }
                    else
                    {
                        mName = value;
                    }
                }
            }
        }

        /// <summary>Category of object, member of ADCategory.</summary>
        protected ADCategory mCategory;

        /// <summary>ADCategory, member of ADCategory, is "ddCategory.Unknown" if not resolvable</summary>
        public ADCategory Category
        {
            get { return mCategory; }
            internal set { mCategory = value; }
        }

        /// <summary>Object has children</summary>
        protected bool mHasChildren;

        /// <summary>Does object have children? (Read-only)</summary>
        public bool HasChildren
        {
            get { return mHasChildren; }
            internal set { mHasChildren = value; }
        }

        /// <summary>ADObject representing direct parent object</summary>
        public ADObject Parent { get; internal set; }

        /// <summary>Name of domain.</summary>
        public string Domain { get; internal set; }

        /// <summary>Returns true if ADObject otherwise it is a pseudo object like print queue of of Sid "Everyone"</summary>
        public bool IsADObject 
        {
            get { return _IsADObject; }
            protected set { _IsADObject = value; }
        }

        /// <summary>Return SAMAccountName if set, otherwise the AdsPath</summary>
        public string KeyString
        {
            get
            {
                string key = null;
                // Objects implementing ISAMAccount are keyed by account name. Other objects, and
                // those with an empty account name, fall back to AdsPath, which stays null for
                // objects that were never given a path.
                if (this is ISAMAccount)
                {
                    key = ((ISAMAccount)this).SAMAccountName;
                }
                if (string.IsNullOrEmpty(key))
                {
                    key = AdsPath;
                }
                return key;
            }
        }

        #endregion

        #region CTOR

        public ADObject(CItem item = null)
        {
            // The stored value is whatever CItemSimple.Duplicate returns. Dispose disposes that
            // value, not the caller's argument.
            CrItem = CItemSimple.Duplicate(item);
            string rootDse = GetDefaultLdapRoot(null);
            if (rootDse != null)
            {
                try
                {
                    using (DirectoryEntry de = GetDirectoryEntry(rootDse, CrItem))
                    {
                        AdsPath = de.Path;
                        Name = de.Name;
                        Domain = GetDomain();
                        Log.Util.DebugFormat("ADSPath: '{0}', Name: '{1}', Domain: '{2}', RootDSE: '{3}'", AdsPath, Name, Domain, rootDse);
                        EvaluateCategory(de);
                        if (de.Children != null)
                        {
                            // fast check for children
                            IEnumerator subOrdEnumerator = de.Children.GetEnumerator();
                            if (subOrdEnumerator != null)
                            {
                                // One MoveNext on the Children enumerator is enough to set
                                // HasChildren, without walking the remaining children. Nothing
                                // sets HasChildren back to false; it just keeps its default when
                                // there are no children.
                                if (subOrdEnumerator.MoveNext())
                                {
                                    HasChildren = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the root path is logged here, not the exception object. With
                    // ErrorExceptions off, the message, with newlines flattened to spaces, goes
                    // onto the shared stack, and the object stays partly initialised.
                    Log.Util.ErrorFormat("RootDSE: '{0}'", rootDse);
                    if (ErrorExceptions) { throw; }
                    AddError(ex.Message.Replace(Environment.NewLine, " "));
                }
                // Registers a search helper for Domain if that domain has none yet. After a failed
                // bind Domain is still null, so nothing is registered.
                ManageSearchHelpers();
            }
        }

        public ADObject(string theAdsPath, CItem item = null)
        {
            CrItem = CItemSimple.Duplicate(item);
            // A null or empty path skips binding entirely and leaves AdsPath, Name, Domain and
            // Category unset. ManageSearchHelpers still runs but registers nothing without a
            // domain.
            if (!string.IsNullOrEmpty(theAdsPath))
            {
                try
                {
                    // Without credentials, a missing path throws from GetDirectoryEntry and lands
                    // in the catch below. With credentials, no existence check is made, so a bad
                    // path or logon surfaces from the first member that needs the bind.
                    using (DirectoryEntry de = GetDirectoryEntry(theAdsPath, CrItem))
                    {
                        AdsPath = de.Path;
                        Name = de.Name;
                        Domain = GetDomain();
                        // Category keeps its default value when objectCategory is missing or
                        // matches no mCategories entry.
                        EvaluateCategory(de);
                        if (de.Children != null)
                        {
                            // fast check for children
                            IEnumerator subOrdEnumerator = de.Children.GetEnumerator();
                            if (subOrdEnumerator != null)
                            {
                                if (subOrdEnumerator.MoveNext())
                                {
                                    HasChildren = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Util.ErrorFormat(ex, "ADSPath: '{0}'", theAdsPath);
                    if (ErrorExceptions) { throw; }
                    AddError(ex.Message.Replace(Environment.NewLine, " "));
                }
            }
            ManageSearchHelpers();
        }

        /// <summary>
        /// Builds an object from values the caller already knows, without touching the directory.
        /// The Dummy category makes a pseudo-object: IsADObject becomes false, theAdsPath is read
        /// as a SID string, and only Name is set. CrItem, AdsPath, Domain, ItemID and Properties
        /// stay unset in that case.
        /// </summary>
        internal ADObject(string theAdsPath, string theName, ADCategory theCategory, Guid ItemGuid, PropertyCollection props, CItem item = null)
        {
            // Special case, no real AD objects like print queue or Sid "Everyone"
            if (theCategory == ADCategory.Dummy)
            {
                IsADObject = false;
                // Each well-known SID gets its fixed display name. A SID outside this list leaves
                // Name null, and so does a null theAdsPath.
                switch (theAdsPath)
                {
                    case SID_EVERYONE:
                        Name = SID_EVERYONE_NAME;
                        break;
                    case SID_CREATOR_OWNER:
                        Name = SID_CREATOR_OWNER_NAME;
                        break;
                    case SID_LOCAL_SYSTEM:
                        Name = SID_LOCAL_SYSTEM_NAME;
                        break;
                    case SID_PRINCIPAL_SELF:
                        Name = SID_PRINCIPAL_SELF_NAME;
                        break;
                    case SID_AUTHENTICATED_USERS:
                        Name = SID_AUTHENTICATED_USERS_NAME;
                        break;
                    case SID_PRINT_OPERATORS:
                        Name = SID_PRINT_OPERATORS_NAME;
                        break;
                    case SID_UNKNOWN:
                        Name = SID_UNKNOWN_NAME;
                        break;
                }
            }
            else
            {
                // This branch needs a non-null, non-blank theAdsPath. Otherwise AdsPath stays
                // null, GetDomain throws on it, and this constructor has no catch. Category is
                // taken as given rather than read from objectCategory, and HasChildren stays
                // false.
                CrItem = CItemSimple.Duplicate(item);
                AdsPath = theAdsPath;
                Name = theName;
                Domain = GetDomain();
                this.Category = theCategory;
                // ManageSearchHelpers runs before ItemID and Properties are assigned, so a helper
                // created here receives the object without them.
                ManageSearchHelpers();
                ItemID = ItemGuid;
                Properties = props;
            }
        }

        /// <summary>Internal ctor</summary>
        /// <param name="theDomain">Domain name</param>
        /// <param name="theCategory">AD category</param>
        internal ADObject(string theDomain, ADCategory theCategory, CItem item = null)
        {
            // Stores only the domain and category. No path or name is set and nothing is bound;
            // the only other work is registering an ADSearchHelper for theDomain if it has none.
            CrItem = CItemSimple.Duplicate(item);
            Domain = theDomain;
            this.Category = theCategory;
            ManageSearchHelpers();
        }

        #endregion

        #region PUBLIC METHODS

        #region STATIC

        /// <summary>
        /// Opens an entry for theADsPath. Without an item it binds under the current security
        /// context and first calls DirectoryEntry.Exists, throwing a plain Exception for a missing
        /// path. With an item it passes the user name and password and makes no existence check.
        /// Every caller in this class disposes the returned entry with using.
        /// </summary>
        protected static DirectoryEntry GetDirectoryEntry(string theADsPath, CItem item = null)
        {
            if (item == null)
            {
                if (DirectoryEntry.Exists(theADsPath))
                {
                    return new DirectoryEntry(theADsPath);
                }
                else
                {
                    throw new Exception(string.Format("The path '{0}' does not exist.", theADsPath));
                }
            }
            else
            {
                // The SecureString password is converted to a plain string because the
                // DirectoryEntry constructor takes string credentials.
                return new DirectoryEntry(theADsPath, item.UserName, Windows.Crypto.DPUtils.SecureStringToString(item.Password));
            }
        }

        public string NormalizeToAdsPath(string DNOrAds)
        {
            DNOrAds = DNOrAds.Trim();

            // Remove blanks around '=' unless the path contains an escaped '=' ("ABC\=DEF")
            if (!DNOrAds.Contains(@"\="))
            {
                // The loops repeat because one Replace pass can leave a new match behind: ' ='
                // with two blanks becomes ' =' after the first pass and needs another round.
                while (DNOrAds.Contains(" ="))
                {
                    DNOrAds = DNOrAds.Replace(" =", "=");
                }
                while (DNOrAds.Contains("= "))
                {
                    DNOrAds = DNOrAds.Replace("= ", "=");
                }
            }

            // Remove blanks around ',' unless the path contains an escaped ',' ("ABC\,DEF")
            if (!DNOrAds.Contains(@"\,"))
            {
                while (DNOrAds.Contains(", "))
                {
                    DNOrAds = DNOrAds.Replace(", ", ",");
                }
                while (DNOrAds.Contains(" ,"))
                {
                    DNOrAds = DNOrAds.Replace(" ,", ",");
                }
            }

            // Nothing to do
            if (DNOrAds.StartsWith(LDAP_PREFIX))
            {
                return DNOrAds;
            }

            // DN
            if (DNOrAds.Contains('=') && !DNOrAds.Contains("/CN") && !DNOrAds.Contains("/OU") && !DNOrAds.Contains("/DC"))
            {
                DNOrAds = Domain + "/" + DNOrAds;
            }

            return LDAP_PREFIX + DNOrAds;
        }

        /// <summary>
        /// Replaces backslash, '*', '(', ')', NUL and '/' with a backslash and two hex digits; for
        /// example, 'a*(b)' becomes 'a\2A\28b\29'. A string that is exactly '*' is returned as is
        /// and still matches everything. A null argument throws once Length is read.
        /// </summary>
        public static string EscapeLdapString(string ldapString)
        {
            // Do not escape single asterisk
            if (string.Compare("*", ldapString, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return ldapString;
            }
            // RFC 4515
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ldapString.Length; i++)
            {
                char current = ldapString[i];
                switch (current)
                {
                    case '\\':
                        sb.Append(@"\5C");
                        break;
                    case '*':
                        sb.Append(@"\2A");
                        break;
                    case '(':
                        sb.Append(@"\28");
                        break;
                    case ')':
                        sb.Append(@"\29");
                        break;
                    case '\0':
                        sb.Append(@"\00");
                        break;
                    case '/':
                        sb.Append(@"\2F");
                        break;
                    default:
                        sb.Append(current);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>Return default LDAP root for domain, if domain is undefined return default LDAP root of forest</summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        private string GetDefaultLdapRoot(string domain = null)
        {
            string rootDse = null;
            try
            {
                if (string.IsNullOrEmpty(domain))
                {
                    // The rootDSE is always read without credentials, whatever CrItem holds.
                    using (DirectoryEntry de = GetDirectoryEntry(LDAP_ROOTDSE, null))
                    {
                        rootDse = LDAP_PREFIX + de.Properties[AD_PROP_DEFAULT_NAMING_CONTEXT].Value.ToString();
                    }
                }
                else
                {
                    rootDse = NormalizeToAdsPath(domain);
                }
            }
            catch (Exception ex)
            {
                // On failure rootDse stays null, and the caller receives null.
                Log.Util.ErrorFormat(ex, "ADObject('{0}').GetDefaultLdapRoot({1})", AdsPath, string.IsNullOrEmpty(domain) ? "" : domain);
                if (ErrorExceptions) { throw; }
                AddError(ex.Message.Replace(Environment.NewLine, " "));
            }
            return rootDse;
        }

        private static string BuildPathName(string theAdsPath)
        {
            string pathName = null;
            if (!string.IsNullOrWhiteSpace(theAdsPath))
            {
                // The input must be at least seven characters long, because the prefix length is
                // cut off without checking.
                pathName = theAdsPath.Substring(LDAP_PREFIX.Length);
                int pos = pathName.LastIndexOf('/');
                if (pos >= 0)
                {
                    pathName = pathName.Substring(pos + 1);
                }

                string[] parts = pathName.Split(',');
                if (parts.Length == 1)
                {
                    pathName = parts[0];
                }
                else
                {
                    int i = parts.Length - 1;
                    int j = 0;
                    List<string> strList = new List<string>();
                    // Walks from the right while a part contains 'DC=', using StrHelper.Contains
                    // with OrdinalIgnoreCase. i ends on the last non-DC index, or -1 when every
                    // part is a DC component, as in 'DC=corp,DC=local', which gives just
                    // 'corp.local'.
                    while ((i >= 0) && StrHelper.Contains(parts[i], PREFIX_DC, StringComparison.OrdinalIgnoreCase))
                    {
                        string part = parts[i];
                        // Keeps the text after 'DC=', so 'DC=corp' yields 'corp'.
                        j = part.IndexOf(PREFIX_DC, StringComparison.OrdinalIgnoreCase) + PREFIX_DC.Length;
                        strList.Add(part.Substring(j));
                        i--;
                    }
                    strList.Reverse();
                    pathName = string.Join(".", strList);
                    // k stops above 0, so parts[0] is never appended. 'CN=x,DC=corp,DC=local'
                    // leaves i at 0 and yields only 'corp.local'.
                    for (int k = i; k > 0; k--)
                    {
                        pathName += "/" + parts[k];
                    }
                }
            }
            return pathName;
        }

        /// <summary>
        /// Maps an objectCategory DN to a category. For
        /// 'CN=Group,CN=Schema,CN=Configuration,DC=corp,DC=local', the tests start at index 1 and
        /// the first entry contained anywhere in the string wins; here that is 'CN=Group' at index
        /// 2, returned as (ADCategory)2. Null, whitespace or no match gives ADCategory.Unknown.
        /// </summary>
        internal static ADCategory GetCategory(string theObjectCategory)
        {
            // CN=Unknown
            if (!string.IsNullOrWhiteSpace(theObjectCategory))
            {
                int i = 0;
                bool Found = false;
                int iMaxCategories = mCategories.Length - 1;
                // The condition stops increments once i reaches Length - 1, so mCategories[++i]
                // never reads past the last entry.
                while (i < iMaxCategories && !Found)
                {
                    Found = theObjectCategory.Contains(mCategories[++i]);
                }
                if (Found)
                {
                    return (ADCategory)i;
                }
            }
            return ADCategory.Unknown;
        }

        /// <summary>
        /// Drops 'CN=' and removes hyphens, so Organizational-Unit becomes 'OrganizationalUnit' and
        /// Print-Queue becomes 'PrintQueue'. GetChildren and HasChild add the result to
        /// Children.SchemaFilter. A category whose numeric value is not a valid index throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static string GetCategoryName(ADCategory theCategory)
        {
            return mCategories[(int)theCategory].Substring(3).Replace("-", string.Empty);
        }

        /// <summary>
        /// Returns the previous setting so a caller can restore it: var old =
        /// EnableErrorExceptions(); … EnableErrorExceptions(old).
        /// </summary>
        public static bool EnableErrorExceptions(bool enable = true)
        {
            bool previous = ErrorExceptions;
            ErrorExceptions = enable;
            return previous;
        }

        /// <summary>
        /// Nothing trims the list, so messages accumulate until GetLastError pops them or
        /// ClearErrors empties the list.
        /// </summary>
        internal static void AddError(string errorMessage)
        {
            ADObject.errors.Add(errorMessage);
        }

        /// <summary>
        /// Pops the most recent message, last in first out. Repeated calls walk back through older
        /// errors, and an empty stack gives string.Empty rather than null.
        /// </summary>
        public static string GetLastError()
        {
            if (errors.Count > 0)
            {
                string output = errors.Last();
                errors.RemoveAt(errors.Count - 1);
                return output;
            }
            return string.Empty;
        }

        public static void ClearErrors()
        {
            ADObject.errors.Clear();
        }

        public static bool HasErrors()
        {
            return ADObject.errors.Count > 0;
        }

        #endregion

        /// <summary>
        /// Creates the shared dictionary on first use, then registers a helper built from this
        /// instance for its Domain unless one already exists. Keys use the default case-sensitive
        /// comparer, so 'corp.local' and 'CORP.LOCAL' get separate helpers. Later objects of a
        /// domain that is already registered never replace its helper.
        /// </summary>
        private void ManageSearchHelpers()
        {
            if (mSearchHelpers == null)
            {
                mSearchHelpers = new Dictionary<string, ADSearchHelper>();
            }
            if (!string.IsNullOrEmpty(Domain))
            {
                if (!mSearchHelpers.ContainsKey(Domain))
                {
                    ADSearchHelper searchHelper = new ADSearchHelper(this);
                    mSearchHelpers.Add(Domain, searchHelper);
                }
            }
        }

        /// <summary>
        /// Uses only the first value of objectCategory and the same matching loop as GetCategory.
        /// When nothing matches, Category is left as it was rather than set to Unknown.
        /// </summary>
        private void EvaluateCategory(DirectoryEntry theDirEntry)
        {
            if (theDirEntry.Properties[AD_PROP_OBJECT_CATEGORY] != null)
            {
                IEnumerator cateEnum = theDirEntry.Properties[AD_PROP_OBJECT_CATEGORY].GetEnumerator();
                if (cateEnum != null)
                {
                    if (cateEnum.MoveNext())
                    {
                        string cat = cateEnum.Current.ToString();
                        int i = 0;
                        bool Found = false;
                        int iMaxCategories = mCategories.Length - 1;
                        while (i < iMaxCategories && !Found)
                        {
                            Found = cat.Contains(mCategories[++i]);
                        }
                        if (Found)
                        {
                            Category = (ADCategory)i;
                        }
                    }
                }
            }
        }

        internal string GetDomainFromPath(string adsPath)
        {
            string domain = null;
            if (!string.IsNullOrWhiteSpace(adsPath) && (adsPath.Length > (LDAP_PREFIX.Length + 2)))
            {
                int posStart = LDAP_PREFIX.Length;
                int posEnd = adsPath.IndexOf("/", posStart);

                if (-1 == posEnd)
                {
                    string[] PREFIX_DCStr = new string[] { PREFIX_DC };
                    posStart = adsPath.IndexOf(PREFIX_DCStr[0], posStart); // Brute force, use RegEx if more separators needed
                    string[] strs = adsPath.Split(PREFIX_DCStr, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 1; i < strs.Length; i++)
                    {
                        strs[i] = strs[i].Replace(',', '.');
                        domain += strs[i];
                    }
                }
                else
                {
                    domain = adsPath.Substring(posStart, posEnd - posStart);
                }
            }
            return domain;
        }

        /// <summary>Create instance by category (internal).</summary>
        protected ADObject CreateObject(DirectoryEntry theEntry, CItem cItem)
        {
            // ADObjectFactory chooses the concrete type. A non-null result gets this instance as
            // its Parent; for search results that is the object that ran the search, not
            // necessarily the entry's directory parent.
            ADObject o = ADObjectFactory.CreateInstance(theEntry, cItem);
            if (o != null)
            {
                o.Parent = this;
            }
            return o;
        }

        #region GET FILTER

        /// <summary>Build LDAP filter for AD object search.</summary>
        /// <param name="theCategory">AD category</param>
        /// <param name="theSearchString">Search string</param>
        protected string GetFilter(ADCategory theCategory, string theSearchString, string[] attributeNames)
        {
            string str = null;
            string addFilter = string.Empty;
            // Extra attribute terms are added only for a specific search string; with '*' the
            // template alone already matches every object of the category.
            if (!string.Equals(theSearchString, "*", StringComparison.OrdinalIgnoreCase))
            {
                foreach (string attName in attributeNames)
                {
                    if (!DEFAULT_PROPERTIES_TO_FILTER.Contains(attName, StringComparer.OrdinalIgnoreCase))
                    {
                        // Example: Group, '*adm*' and GROUP_PROPERTIES_TO_FILTER give the
                        // addFilter '(sAMAccountName=*adm*)(objectSid=*adm*)'. The final filter is
                        // '(&(objectCategory=group)(|(CN=*adm*)(name=*adm*)(sAMAccountName=*adm*)(objectSid=*adm*)))'.
                        addFilter = string.Format("{0}({1}={2})", addFilter, attName, theSearchString);
                    }
                }
            }
            // theSearchString is inserted as given, without escaping; the public FindAll passes it
            // through NormalizeSearchString first.
            switch (theCategory)
            {
                case ADCategory.Person:
                    // Person also requires objectClass=user and excludes any sAMAccountName that
                    // contains '$'.
                    str = string.Format("(&(objectCategory=person)(objectClass=user)(|(CN={0})(name={0}){1})(!(sAMAccountName=*$*)))", theSearchString, addFilter);
                    break;
                case ADCategory.Group:
                    str = string.Format("(&(objectCategory=group)(|(CN={0})(name={0}){1}))", theSearchString, addFilter);
                    break;
                case ADCategory.Computer:
                    str = string.Format("(&(objectCategory=computer)(|(CN={0})(name={0}){1}))", theSearchString, addFilter);
                    break;
                case ADCategory.Printer:
                    str = string.Format("(&(objectCategory=printQueue)(|(CN={0})(name={0}){1}))", theSearchString, addFilter);
                    break;
                case ADCategory.OrganizationalUnit:
                    str = string.Format("(&(objectCategory=organizationalUnit)(|(OU={0})(name={0}){1}))", theSearchString, addFilter);
                    break;
                case ADCategory.BuiltinDomain:
                    // BuiltinDomain matches OUs by name, or any builtinDomain object whatever its
                    // name.
                    str = string.Format("(|(&(objectCategory=organizationalUnit)(|(OU={0})(name={0}){1}))(objectCategory=builtinDomain))", theSearchString, addFilter);
                    break;
                default:
                    str = string.Format("(|(CN={0})(name={0}){1})", theSearchString, addFilter);
                    break;
            }
            return str;
        }

        /// <summary>
        /// Fixed attribute sets per category, used by FindOne. The one search value is tested
        /// against all of them in a single OR, and the default case tests only CN.
        /// </summary>
        protected string GetFilter(ADCategory theCategory, string theSearchString)
        {
            string str = null;
            switch (theCategory)
            {
                case ADCategory.Person:
                    str = string.Format("(&(objectCategory=person)(objectClass=user)(|(sAMAccountName={0})(CN={0})(objectSid={0})(userPrincipalName={0})(name={0})(sn={0})(givenName={0})(mail={0}))(!(sAMAccountName=*$*)))", theSearchString);
                    break;
                case ADCategory.Group:
                    str = string.Format("(&(objectCategory=group)(|(CN={0})(objectSid={0})(sAMAccountName={0})(name={0})))", theSearchString);
                    break;
                case ADCategory.Computer:
                    str = string.Format("(&(objectCategory=computer)(|(dNSHostname={0})(CN={0})(sAMAccountName={0})(name={0})(objectSid={0})))", theSearchString);
                    break;
                case ADCategory.Printer:
                    str = string.Format("(&(objectCategory=printQueue)(|(CN={0})(name={0})(printerName={0})(uNCName={0})))", theSearchString);
                    break;
                case ADCategory.OrganizationalUnit:
                    str = string.Format("(&(objectCategory=organizationalUnit)(|(OU={0})(name={0})))", theSearchString);
                    break;
                case ADCategory.BuiltinDomain:
                    str = string.Format("(|(&(objectCategory=organizationalUnit)(|(OU={0})(name={0})))(objectCategory=builtinDomain))", theSearchString);
                    break;
                default:
                    str = string.Format("(CN={0})", theSearchString);
                    break;
            }
            return str;
        }

        /// <summary>AD ldap-filter composition util.</summary>
        /// <param name="baseFilter">LDAP filter string</param>
        /// <param name="filterFlags">ACEs LDAP flags</param>
        /// <param name="hasFlag">True = conjunction of baseFilter and ACE flags (exists flag in ACE is set), false = not</param>
        /// <returns></returns>
        protected static string AddFilterConjunction(string baseFilter, object filterFlags, bool hasFlag)
        {
            string prop = null;
            // The unbox to uint happens before the type tests, so any value passed here must unbox
            // to uint, even one that ends up ignored.
            uint uiFlag = (uint)filterFlags;

            string condition = hasFlag ?
                "(&{0}({1}:{2}:={3}))"
              : "(&{0}(!({1}:{2}:={3})))";

            // Only ADS_GroupType and ADS_UserAccountControl are recognised. Any other type leaves
            // prop null, and baseFilter comes back unchanged.
            if (filterFlags is ADS_GroupType)
            {
                prop = AD_PROP_GROUP_TYPE;
            }
            if (filterFlags is ADS_UserAccountControl)
            {
                prop = AD_PROP_USER_ACCOUNT_CONTROL;
            }

            if (string.IsNullOrEmpty(prop))
            {
                return baseFilter;
            }

            // Example: hasFlag false with ADS_UserAccountControl.ACCOUNTDISABLE gives
            // '(&base(!(userAccountControl:1.2.840.113556.1.4.803:=n)))', where n is the flag's
            // numeric value. That filter keeps objects whose userAccountControl does not have all
            // of n's bits set.
            return string.Format(condition, baseFilter, prop, LDAP_MATCHING_RULE_BIT_AND, uiFlag);
        }

        /// <summary>Normalize a search string: empty => "*", wildcards kept, "true"/"false" upper case, "&lt;NUL&gt;"/"&lt;NULL&gt;" => empty, otherwise escaped (and wrapped in wildcards unless raw).</summary>
        /// <param name="searchString">Search string</param>
        /// <param name="raw">Do not wrap the escaped search string in wildcards</param>
        private static string NormalizeSearchString(string searchString, bool raw = false)
        {
            // Examples: null or '' gives '*'; 'jo*n' stays 'jo*n'; 'false' gives 'FALSE'; '<null>'
            // gives ''; 'a(b' gives '*a\28b*', or 'a\28b' when raw. A whitespace-only string trims
            // to '', escapes to nothing, and comes out as '**'.
            string normalized;
            if (string.IsNullOrEmpty(searchString))
            {
                normalized = "*";
            }
            else
            {
                searchString = searchString.Trim();
                // Input that already has wildcards is never wrapped in more, even when raw is
                // false, so the caller's wildcard placement is kept.
                if (searchString.Contains('*'))
                {
                    normalized = EscapeLdapWildcardString(searchString);
                }
                else if (searchString.Equals("true", StringComparison.OrdinalIgnoreCase) || searchString.Equals("false", StringComparison.OrdinalIgnoreCase))
                {
                    // Boolean attributes are compared against the upper-case literals TRUE and
                    // FALSE.
                    normalized = searchString.ToUpperInvariant();
                }
                else if (searchString.Equals("<NUL>", StringComparison.OrdinalIgnoreCase) || searchString.Equals("<NULL>", StringComparison.OrdinalIgnoreCase))
                {
                    // An empty result is the marker that AddFilterConjunction turns into an
                    // attribute-absent test.
                    normalized = string.Empty;
                }
                else
                {
                    searchString = EscapeLdapString(searchString);
                    if (!raw)
                    {
                        searchString = string.Format("{0}{1}{0}", '*', searchString);
                    }
                    normalized = searchString;
                }
            }
            return normalized;
        }

        /// <summary>Escape a search string but keep its '*' wildcards.</summary>
        private static string EscapeLdapWildcardString(string searchString)
        {
            // Splitting on '*' and escaping each piece keeps the wildcards while escaping
            // everything else: 'a(*b' splits into 'a(' and 'b' and rejoins as 'a\28*b'. Empty
            // pieces from leading, trailing or doubled '*' escape to empty strings.
            string[] parts = searchString.Split('*');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = EscapeLdapString(parts[i]);
            }
            return string.Join("*", parts);
        }

        /// <summary>Append an attribute condition to the filter; an empty search string means the attribute is not set.</summary>
        private static string AddFilterConjunction(string baseFilter, string attribute, string theSearchString)
        {
            attribute = attribute.Trim();
            // raw is set for objectCategory and objectClass, so a value like 'person' matches
            // exactly instead of as '*person*'.
            bool raw = attribute.Equals(AD_PROP_OBJECT_CATEGORY, StringComparison.OrdinalIgnoreCase) || attribute.Equals("objectClass", StringComparison.OrdinalIgnoreCase);
            theSearchString = NormalizeSearchString(theSearchString, raw);
            // An empty normalized value, from '<NUL>' or '<NULL>', yields '(!(attr=*))', which
            // selects objects without the attribute. Empty or null input normalizes to '*' instead
            // and yields '(attr=*)', which selects objects that have it.
            if (string.IsNullOrEmpty(theSearchString))
            {
                baseFilter = string.Format("{0}(!({1}=*))", baseFilter.Trim(), attribute);
            }
            else
            {
                baseFilter = string.Format("{0}({1}={2})", baseFilter.Trim(), attribute, theSearchString);
            }
            return baseFilter;
        }

        /// <summary>
        /// Appends one term per dictionary entry and wraps the result in '(&amp;…)'. For example,
        /// base '(objectClass=user)' with {description: 'x'} gives
        /// '(&amp;(objectClass=user)(description=*x*))'. An empty dictionary still wraps the base
        /// once; the callers here only pass non-empty ones.
        /// </summary>
        protected string AddAttributeFilter(string baseFilter, Dictionary<string, string> attributeFilters)
        {
            foreach (KeyValuePair<string, string> kvp in attributeFilters)
            {
                baseFilter = AddFilterConjunction(baseFilter, kvp.Key, kvp.Value);
            }
            baseFilter = string.Format("(&{0})", baseFilter);
            return baseFilter;
        }

        #endregion

        /// <summary>Find all AD objects below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        /// <param name="theCategory">ADCategory to search for, e.g. ADCategory.Domain to search for users, groups, computers, OUs, ...</param>
        /// <param name="theScope">Searchscope, e.g. ADSearchScope.SubTree</param>
        /// <param name="limit">Max. number of returned objects, if 0 => no limitation</param>
        public Dictionary<string, ADObject> FindAll(string theSearchString, ADCategory theCategory, ADSearchScope theScope, int limit = 0, string[] propertiesToLoad = null, object filterFlag = null, bool? hasFlag = null)
        {
            // Searches under this object's own AdsPath with an empty propertiesToFilter, so only
            // the attributes of the category template are tested.
            return FindAll(theSearchString, this.AdsPath, new string[] { }, propertiesToLoad, theCategory, theScope, limit, filterFlag, hasFlag);
        }

        /// <summary>Find all AD objects below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        /// <param name="theSearchRoot">Searchroot of the form "LDAP://domain/CN=abc,OU=xa"</param>
        /// <param name="theCategory">ADCategory to search for, e.g. ADCategory.Domain to search for users, groups, computers, OUs, ...</param>
        /// <param name="theScope">Searchscope, e.g. ADSearchScope.SubTree</param>
        /// <param name="limit">Max. number of returned objects, if 0 => no limitation</param>
        /// <param name="propertiesToLoad">Additional properties to load, "name" is loaded by default</param>
        public Dictionary<string, ADObject> FindAll(string theSearchString, string theSearchRoot, string[] propertiesToFilter, string[] propertiesToLoad, ADCategory theCategory, ADSearchScope theScope, int limit = 0, object filterFlag = null, bool? hasFlag = null, Dictionary<string, string> attributeFilters = null)
        {
            // Builds the filter in three layers: the category template, an optional bit-flag test,
            // then optional attribute tests. Each later layer wraps the earlier ones in '(&…)'.
            theSearchString = NormalizeSearchString(theSearchString);

            string ldapFilter = GetFilter(theCategory, theSearchString, propertiesToFilter ?? new string[] { });
            if (filterFlag != null)
            {
                // A null hasFlag counts as true, meaning the flag bits must be set.
                ldapFilter = AddFilterConjunction(ldapFilter, filterFlag, hasFlag != null ? (bool)hasFlag : true);
            }
            List<string> propsToLoad = new List<string>();
            if (attributeFilters != null && attributeFilters.Count > 0)
            {
                ldapFilter = AddAttributeFilter(ldapFilter, attributeFilters);
                foreach (string key in attributeFilters.Keys)
                {
                    propsToLoad.Add(key);
                }
            }
            if (propertiesToFilter != null)
            {
                // Union with OrdinalIgnoreCase drops names that differ only in case.
                // Attribute-filter keys come first, then filter attributes, then requested
                // properties.
                propsToLoad = propsToLoad.Union(propertiesToFilter, StringComparer.OrdinalIgnoreCase).ToList();
            }

            if (propertiesToLoad != null)
            {
                propsToLoad = propsToLoad.Union(propertiesToLoad, StringComparer.OrdinalIgnoreCase).ToList();
            }

            return FindAll(ldapFilter, theSearchRoot, limit, propsToLoad.ToArray(), theScope);
        }

        /// <summary>
        /// Combines a caller-supplied raw filter with an OR over propertiesToFilter, each tested
        /// against the normalized propertyFilter. Example: raw 'objectClass=user', attributes mail
        /// and sn, and propertyFilter 'smith' give
        /// '(&amp;(objectClass=user)(|(mail=*smith*)(sn=*smith*)))'. propertiesToFilter must not be
        /// null, because it is enumerated directly.
        /// </summary>
        public Dictionary<string, ADObject> FindAll(string ldapRawFilter, string theSearchRoot, string[] propertiesToFilter, string[] propertiesToLoad, ADSearchScope theScope = ADSearchScope.SubTree, int limit = 0, string propertyFilter = "")
        {
            // Filter: (Option .AND. (CN=string1*) .OR. (Name=string1*) .OR. ...)
            ldapRawFilter = ldapRawFilter.Trim();
            string ldapFilter = string.Empty;
            // The default '' normalizes to '*', which turns each attribute into a presence test
            // such as '(mail=*)'.
            propertyFilter = NormalizeSearchString(propertyFilter, raw: false);
            foreach (string attName in propertiesToFilter)
            {
                ldapFilter = string.Format("{0}({1}={2})", ldapFilter, attName, propertyFilter);
            }
            if (!string.IsNullOrEmpty(ldapFilter))
            {
                // A single attribute is left bare, without an OR wrapper.
                if (propertiesToFilter.Count() > 1)
                {
                    ldapFilter = string.Format("(|{0})", ldapFilter);
                }
                if (string.IsNullOrEmpty(ldapRawFilter))
                {
                    ldapRawFilter = ldapFilter;
                }
                else
                {
                    // A raw filter written without outer parentheses is wrapped, so the '&'
                    // combination stays well-formed.
                    if (!ldapRawFilter.StartsWith("(", StringComparison.OrdinalIgnoreCase))
                    {
                        ldapRawFilter = "(" + ldapRawFilter + ")";
                    }
                    ldapRawFilter = string.Format("(&{0}{1})", ldapRawFilter, ldapFilter);
                }
            }
            if (propertiesToLoad == null)
            {
                propertiesToLoad = new string[] { };
            }
            // This Union has no comparer, so names that differ only in case are both kept.
            propertiesToLoad = propertiesToLoad.Union(propertiesToFilter).ToArray();

            return FindAll(ldapRawFilter, theSearchRoot, limit, propertiesToLoad, theScope);
        }

        /// <summary>
        /// Runs a prepared filter. Returns null when the bind or search throws with ErrorExceptions
        /// off, an empty dictionary when nothing matches, and otherwise one wrapped object per hit
        /// keyed by KeyString.
        /// </summary>
        private Dictionary<string, ADObject> FindAll(string ldapRawFilter, string theSearchRoot, int limit, string[] propertiesToLoad, ADSearchScope theScope = ADSearchScope.SubTree)
        {
            // If search root is not defined use default LDAP root
            if (string.IsNullOrEmpty(theSearchRoot))
            {
                theSearchRoot = GetDefaultLdapRoot(Domain);
            }
            theSearchRoot = NormalizeToAdsPath(theSearchRoot);

            Dictionary<string, ADObject> dictAdObjs = null;
            SearchResultCollection srchResults = null;
            try
            {
                using (DirectoryEntry entry = GetDirectoryEntry(theSearchRoot, CrItem))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(entry)) // e.g. (&(objectCategory=person)(objectClass=user))
                    {
                        // Set filter
                        searcher.Filter = ldapRawFilter;

                        // Properties to load
                        if (propertiesToLoad != null)
                        {
                            searcher.PropertiesToLoad.AddRange(propertiesToLoad);
                        }
                        // name is always loaded, even when the caller's list leaves it out.
                        if (!searcher.PropertiesToLoad.Contains(AD_PROP_NAME))
                        {
                            searcher.PropertiesToLoad.Add(AD_PROP_NAME);
                        }

                        // Search scope
                        searcher.SearchScope = (SearchScope)theScope;

                        // Limit
                        searcher.SizeLimit = limit;

                        // The scope above is cast straight from ADSearchScope, so the two enums
                        // must share numeric values. A SizeLimit of 0 leaves the limit to the
                        // server's default instead of removing it.
                        Log.Util.InfoFormat("Execute AD Search at '{0}' with filter '{1}'.", searcher.SearchRoot?.Path, searcher.Filter);
                        srchResults = searcher.FindAll();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Util.ErrorFormat(ex, "ADObject('{0}').FindAll({1})", theSearchRoot, ldapRawFilter);
                if (ErrorExceptions) { throw; }
                AddError(ex.Message.Replace(Environment.NewLine, " "));
            }

            if (srchResults != null)
            {
                dictAdObjs = new Dictionary<string, ADObject>();

                Log.Util.DebugFormat("ADSPath: '{0}' Filter: '{1}' ResultCount: {2}", AdsPath, ldapRawFilter, srchResults.Count);
                foreach (SearchResult entry in srchResults)
                {
                    // Each hit is reopened as a full DirectoryEntry and wrapped through
                    // CreateObject with this object's credentials. Hits for which the factory
                    // returns null are skipped.
                    ADObject o = CreateObject(entry.GetDirectoryEntry(), CrItem);
                    if (o != null)
                    {
                        string key = o.KeyString;
                        // Dictionary.Add throws on a repeated or null key. This loop is outside
                        // the try, so such an exception reaches the caller whatever
                        // ErrorExceptions says.
                        dictAdObjs.Add(key, o);
                    }
                }
            }
            return dictAdObjs;
        }

        /// <summary>Find first AD object below this object. If several objects are found the first one returned by AD is returned.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        /// <param name="theCategory">ADCategory to search for, e.g. ADCategory.Domain to search for users, groups, computers, OUs, ...</param>
        /// <param name="theScope">Searchscope, e.g. ADSearchScope.SubTree</param>
        public ADObject FindOne(string theSearchString, ADCategory theCategory, ADSearchScope theScope)
        {
            // Uses AdsPath as the search root; when it is null, the overload falls back to the
            // domain root.
            return FindOne(this.AdsPath, theSearchString, theCategory, theScope);
        }

        /// <summary>Find first AD object below this object. If several objects are found the first one returned by AD is returned.</summary>
        public ADObject FindOne(string theSearchRoot, string theSearchString, ADCategory theCategory, ADSearchScope theScope, string[] properties = null, object filterFlag = null, bool? hasFlag = null, Dictionary<string, string> attributeFilters = null)
        {
            ADObject adObj = null;
            SearchResult srchResult = null;

            theSearchString = NormalizeSearchString(theSearchString);

            string ldapFilter = GetFilter(theCategory, theSearchString);
            if (filterFlag != null)
            {
                ldapFilter = AddFilterConjunction(ldapFilter, filterFlag, hasFlag != null ? (bool)hasFlag : true);
            }

            List<string> propsToLoad = new List<string>();
            if (attributeFilters != null && attributeFilters.Count > 0)
            {
                ldapFilter = AddAttributeFilter(ldapFilter, attributeFilters);
                foreach (string key in attributeFilters.Keys)
                {
                    propsToLoad.Add(key);
                }
            }
            if (properties != null)
            {
                // Unlike FindAll, these lists are concatenated without removing duplicates.
                propsToLoad.AddRange(properties);
            }

            if (string.IsNullOrEmpty(theSearchRoot))
            {
                theSearchRoot = GetDefaultLdapRoot(Domain);
            }
            theSearchRoot = NormalizeToAdsPath(theSearchRoot);

            try
            {
                using (DirectoryEntry entry = GetDirectoryEntry(theSearchRoot, CrItem))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(entry)) // e.g. (&(objectCategory=person)(objectClass=user))
                    {
                        searcher.Filter = ldapFilter;

                        searcher.PropertiesToLoad.Add(AD_PROP_NAME);
                        searcher.PropertiesToLoad.AddRange(propsToLoad.ToArray());

                        searcher.SearchScope = (SearchScope)theScope;

                        Log.Util.InfoFormat("Execute AD Search at '{0}' with filter '{1}'.", searcher.SearchRoot?.Path, searcher.Filter);
                        srchResult = searcher.FindOne();
                    }
                }
            }
            catch (Exception ex)
            {
                // The log shows this object's AdsPath, not the search root that failed.
                Log.Util.ErrorFormat(ex, "ADSPath: '{0}'", AdsPath);
                if (ErrorExceptions) { throw; }
                AddError(ex.Message.Replace(Environment.NewLine, " "));
            }

            if (srchResult != null)
            {
                adObj = CreateObject(srchResult.GetDirectoryEntry(), CrItem);
            }

            return adObj;
        }

        /// <summary>Find OU below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        /// <param name="theScope">Search scope</param>
        protected Dictionary<string, IOU> FindOUs(string theSearch, ADSearchScope theScope, int limit = 0)
        {
            // Values are cast with 'as', so a result the factory did not build as an IOU is stored
            // as a null value under its key. The other Find… wrappers below convert the same way.
            Dictionary<string, ADObject> list = FindAll(theSearch, ADCategory.OrganizationalUnit, theScope, limit);
            if (list != null)
            {
                Dictionary<string, IOU> newlist = new Dictionary<string, IOU>();
                foreach (KeyValuePair<string, ADObject> kvp in list)
                {
                    newlist.Add(kvp.Key, kvp.Value as IOU);
                }
                return newlist;
            }
            return null;
        }

        protected Dictionary<string, IOU> FindOUs(string theSearch, ADCategory theCategory, ADSearchScope theScope, int limit = 0)
        {
            // theCategory does not change the search, which always looks for OUs. It only filters
            // the OUs found afterwards through HasChild, which costs one extra bind per OU.
            Dictionary<string, ADObject> list = FindAll(theSearch, ADCategory.OrganizationalUnit, theScope, limit);
            if (list != null)
            {
                Dictionary<string, IOU> newlist = new Dictionary<string, IOU>();
                foreach (KeyValuePair<string, ADObject> kvp in list)
                {
                    if (kvp.Value.HasChild(theCategory))
                    {
                        newlist.Add(kvp.Key, kvp.Value as IOU);
                    }
                }
                return newlist;
            }
            return null;
        }

        /// <summary>Find first OU below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        /// <param name="theScope">Search scope</param>
        protected IOU FindOU(string theSearch, ADSearchScope theScope)
        {
            // Searches below AdsPath. The cast yields null both when nothing matched and when the
            // hit is not an IOU.
            return FindOne(theSearch, ADCategory.OrganizationalUnit, theScope) as IOU;
        }

        /// <summary>Find group below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        protected Dictionary<string, IGroup> FindGroups(string theSearch, ADSearchScope theScope, int limit = 0)
        {
            Dictionary<string, ADObject> list = FindAll(theSearch, ADCategory.Group, theScope, limit);
            if (list != null)
            {
                Dictionary<string, IGroup> newlist = new Dictionary<string, IGroup>();
                foreach (KeyValuePair<string, ADObject> kvp in list)
                {
                    newlist.Add(kvp.Key, kvp.Value as IGroup);
                }
                return newlist;
            }
            return null;
        }

        protected Dictionary<string, IGroup> FindGroups(string theSearch, ADCategory theCategory, ADSearchScope theScope, int limit = 0)
        {
            return FindGroups(this.AdsPath, theSearch, theCategory, theScope, limit);
        }

        /// <summary>Find group below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        protected Dictionary<string, IGroup> FindGroups(string theSearchRoot, string theSearch, ADCategory theCategory, ADSearchScope theScope, int limit = 0)
        {
            // Null propertiesToFilter and propertiesToLoad mean only the Group template attributes
            // are tested, and only name is loaded.
            Dictionary<string, ADObject> list = this.FindAll(theSearch, theSearchRoot, null, null, ADCategory.Group, theScope, limit);
            if (list != null)
            {
                Dictionary<string, IGroup> newlist = new Dictionary<string, IGroup>();
                foreach (KeyValuePair<string, ADObject> kvp in list)
                {
                    // Each group found costs one HasChild bind before it is kept or dropped.
                    if (kvp.Value.HasChild(theCategory))
                    {
                        newlist.Add(kvp.Key, kvp.Value as IGroup);
                    }
                }
                return newlist;
            }
            return null;
        }

        /// <summary>Find first group below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        /// <param name="theScope">Search scope</param>
        protected IGroup FindGroup(string theSearch, ADSearchScope theScope)
        {
            return FindOne(theSearch, ADCategory.Group, theScope) as IGroup;
        }

        protected IGroup FindGroup(string theSearchRoot, string theSearch, ADSearchScope theScope)
        {
            return FindOne(theSearchRoot, theSearch, ADCategory.Group, theScope) as IGroup;
        }

        /// <summary>Find users below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        protected Dictionary<string, IUser> FindUsers(string theSearch, ADSearchScope theScope, int limit = 0)
        {
            // Disabled accounts are excluded, because hasFlag false negates the ACCOUNTDISABLE bit
            // test on userAccountControl. FindUser below applies no such exclusion.
            Dictionary<string, ADObject> list = FindAll(theSearch, ADCategory.Person, theScope, limit, null, ADS_UserAccountControl.ACCOUNTDISABLE, false);
            if (list != null)
            {
                Dictionary<string, IUser> newlist = new Dictionary<string, IUser>();
                foreach (KeyValuePair<string, ADObject> kvp in list)
                {
                    newlist.Add(kvp.Key, kvp.Value as IUser);
                }
                return newlist;
            }
            return null;
        }

        /// <summary>Find first user below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        /// <param name="theScope">Search scope</param>
        protected IUser FindUser(string theSearch, ADSearchScope theScope)
        {
            return FindOne(theSearch, ADCategory.Person, theScope) as IUser;
        }

        /// <summary>Find computer below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        protected Dictionary<string, IComputer> FindComputers(string theSearch, ADSearchScope theScope, int limit = 0)
        {
            Dictionary<string, ADObject> list = FindAll(theSearch, ADCategory.Computer, theScope, limit);
            if (list != null)
            {
                Dictionary<string, IComputer> newlist = new Dictionary<string, IComputer>();
                foreach (KeyValuePair<string, ADObject> kvp in list)
                {
                    newlist.Add(kvp.Key, kvp.Value as IComputer);
                }
                return newlist;
            }
            return null;
        }

        /// <summary>Find first computer below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        /// <param name="theScope">Search scope</param>
        protected IComputer FindComputer(string theSearch, ADSearchScope theScope)
        {
            return FindOne(theSearch, ADCategory.Computer, theScope) as IComputer;
        }

        /// <summary>Find printer below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        protected Dictionary<string, IPrintQueue> FindPrinters(string theSearch, ADSearchScope theScope, int limit = 0)
        {
            Dictionary<string, ADObject> list = FindAll(theSearch, ADCategory.Printer, theScope, limit);
            if (list != null)
            {
                Dictionary<string, IPrintQueue> newlist = new Dictionary<string, IPrintQueue>();
                foreach (KeyValuePair<string, ADObject> kvp in list)
                {
                    newlist.Add(kvp.Key, kvp.Value as IPrintQueue);
                }
                return newlist;
            }
            return null;
        }

        /// <summary>Find first printer below this object.</summary>
        /// <param name="theSearchString">Filter, e.g. "*ABC*"</param>
        /// <param name="theScope">Search scope</param>
        protected IPrintQueue FindPrinter(string theSearch, ADSearchScope theScope)
        {
            return FindOne(theSearch, ADCategory.Printer, theScope) as IPrintQueue;
        }

        /// <summary>Return ADsPath for object with the given SID within the (current) AD forest .</summary>
        protected string GetAdsPathBySid(string theSID)
        {
            return GetAdsPathBySid(theSID, LDAP_PREFIX + Domain);
        }

        /// <summary>Return ADsPath for object with the given SID within theSearchRoot .</summary>
        protected string GetAdsPathBySid(string theSID, string theSearchRoot)
        {
            // Returns the ADsPath of the first object whose objectSid matches theSID, or null when
            // nothing matches or a failure is swallowed. Only adspath is loaded, since nothing
            // else is read from the result.
            string adsPath = null;
            SearchResult srchResult = null;

            // If search root is not defined use default LDAP root
            if (string.IsNullOrEmpty(theSearchRoot))
            {
                theSearchRoot = GetDefaultLdapRoot(Domain);
            }
            theSearchRoot = NormalizeToAdsPath(theSearchRoot);

            try
            {
                using (DirectoryEntry entry = GetDirectoryEntry(theSearchRoot, CrItem))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(entry)) // e.g. (&(objectCategory=person)(objectClass=user))
                    {
                        // Set filter
                        searcher.Filter = string.Format("(ObjectSid={0})", EscapeLdapString(theSID));

                        // Search scope
                        searcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;

                        // Properties to load
                        searcher.PropertiesToLoad.Add(AD_PROP_PATH);

                        Log.Util.InfoFormat("Execute AD Search at '{0}' with filter '{1}'.", searcher.SearchRoot?.Path, searcher.Filter);
                        srchResult = searcher.FindOne();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Util.ErrorFormat(ex, "SID: '{0}' SearchRoot: '{1}'", string.IsNullOrEmpty(theSID) ? "" : theSID, string.IsNullOrEmpty(theSearchRoot) ? "" : theSearchRoot);
                if (ErrorExceptions) { throw; }
                AddError(ex.Message.Replace(Environment.NewLine, " "));
            }

            if (srchResult != null)
            {
                adsPath = srchResult.Path.ToString();
                Log.Util.DebugFormat("Found ADSPath: '{0}'", adsPath);
            }

            return adsPath;
        }

        /// <summary>Return ADObject with the given SID within the (current) AD forest .</summary>
        public ADObject GetObjectBySid(string theSID)
        {
            ADObject adObj = null;
            SearchResult srchResult = null;

            try
            {
                using (DirectoryEntry entry = GetDirectoryEntry(LDAP_PREFIX + Domain, CrItem))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(entry)) // e.g. (&(objectCategory=person)(objectClass=user))
                    {
                        // Set filter; do not do rigorous using SID (S-1-5-...)
                        searcher.Filter = string.Format("(ObjectSid={0})", EscapeLdapString(theSID));

                        // Search scope
                        searcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;

                        // Properties to load
                        searcher.PropertiesToLoad.Add(AD_PROP_PATH);

                        Log.Util.InfoFormat("Execute AD Search at '{0}' with filter '{1}'.", searcher.SearchRoot?.Path, searcher.Filter);
                        srchResult = searcher.FindOne();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other searches, a failure here is only logged: ErrorExceptions is not
                // consulted, AddError is not called, and null is returned.
                Log.Util.ErrorFormat(ex, "SID: '{0}'", theSID);
            }

            if (srchResult != null)
            {
                // The entry from the hit is disposed as soon as CreateObject returns.
                using (DirectoryEntry de = srchResult.GetDirectoryEntry())
                {
                    adObj = CreateObject(de, CrItem);
                    Log.Util.DebugFormat("Found ADSPath: '{0}'", adObj.AdsPath);
                }
            }

            return adObj;
        }

        #region OBJECT

        /// <summary>
        /// The hash uses Name only, and objects whose Name is null all hash to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (Name != null)
            {
                return Name.GetHashCode();
            }
            return 0;
        }

        /// <summary>
        /// Path leaves out the leading RDN (see BuildPathName), so Name supplies it in this
        /// comparison. Two pseudo-objects, with null Path and equal names, compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            ADObject o = obj as ADObject;
            if (o == null)
            {
                return false;
            }
            if (string.Compare(Path, o.Path, true) == 0 && string.Compare(Name, o.Name, true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the same rule as Equals(object) to a typed argument.
        /// </summary>
        public bool Equals(ADObject item)
        {
            if (item == null)
            {
                return false;
            }
            if (string.Compare(Path, item.Path, true) == 0 && string.Compare(Name, item.Name, true) == 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region HELPER

        /// <summary>Retrieve domain</summary>
        /// <returns>Domain</returns>
        protected string GetDomain()
        {
            string Domain = null;

            int posStart = LDAP_PREFIX.Length;
            int posEnd = AdsPath.IndexOf("/", posStart);
            if (-1 == posEnd)
            {
                if (-1 == AdsPath.IndexOf(PREFIX_DC))
                {
                    Domain = AdsPath.Substring(posStart); // LDAP://Builtin
                }
                else
                {
                    string[] PREFIX_DCStr = new string[] { PREFIX_DC };
                    posStart = AdsPath.IndexOf(PREFIX_DCStr[0], posStart); // Brute force, use RegEx if more separators needed
                    string[] strs = AdsPath.Split(PREFIX_DCStr, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 1; i < strs.Length; i++)
                    {
                        // replace commas with dots within DC string (e.g. for AD-Domains with two level names like abc.xyz.local)
                        strs[i] = strs[i].Replace(',', '.');
                        Domain += strs[i];
                    }
                }
            }
            else
            {
                Domain = AdsPath.Substring(posStart, posEnd - posStart);
            }

            return Domain;
        }

        /// <summary>Returns distinguished name of object from ADsPath</summary>
        public string GetDN()
        {
            if (AdsPath != null)
            {
                int o = this.AdsPath.IndexOf('/', LDAP_PREFIX.Length) + 1;
                if (o > 0 && AdsPath.IndexOf('.', LDAP_PREFIX.Length) < o)
                {
                    return AdsPath.Substring(o);
                }
                else
                {
                    return AdsPath.Substring(LDAP_PREFIX.Length);
                }
            }
            return null;
        }

        /// <summary>Get children of the ADObject. (Not just the first child as adsutil does.)</summary>
        public Dictionary<string, ADObject> GetChildren()
        {
            Dictionary<string, ADObject> listChildren = null;
            // Returns null without binding when HasChildren is false. HasChildren is set by the
            // public constructors, so objects from the internal constructors report no children
            // here unless internal code sets it.
            if (HasChildren)
            {
                try
                {
                    using (DirectoryEntry entry = GetDirectoryEntry(AdsPath, CrItem))
                    {
                        if (entry.Children != null)
                        {
                            listChildren = new Dictionary<string, ADObject>();
                            // Each child is wrapped with the same credentials. An exception while
                            // enumerating, including a duplicate key, leaves listChildren holding
                            // the children gathered so far.
                            foreach (DirectoryEntry child in entry.Children)
                            {
                                ADObject o = CreateObject(child, CrItem);
                                if (o != null)
                                {
                                    string key = o.KeyString;
                                    listChildren.Add(key, o);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Util.ErrorFormat(ex, "ADSPath: '{0}'", AdsPath);
                    if (ErrorExceptions) { throw; }
                    AddError(ex.Message.Replace(Environment.NewLine, " "));
                }
            }
            return listChildren;
        }

        /// <summary>Get children of the ADObject. (Not just the first child as adsutil does.)</summary>
        public Dictionary<string, ADObject> GetChildren(ADCategory theCategory)
        {
            return GetChildren(new List<ADCategory> { theCategory });
        }

        /// <summary>
        /// SchemaFilter narrows the enumeration by the class names from GetCategoryName, and the
        /// loop also checks each wrapped object's Category, so a child is kept only when both
        /// agree. An empty Categories list adds no schema filter, enumerates every child and keeps
        /// none, which returns an empty dictionary.
        /// </summary>
        public Dictionary<string, ADObject> GetChildren(List<ADCategory> Categories)
        {
            Dictionary<string, ADObject> list = null;
            if (HasChildren)
            {
                try
                {
                    using (DirectoryEntry entry = GetDirectoryEntry(AdsPath, CrItem))
                    {
                        foreach (ADCategory cat in Categories)
                        {
                            Log.Util.Debug("CategoryFilter: " + GetCategoryName(cat));
                            entry.Children.SchemaFilter.Add(GetCategoryName(cat));
                        }
                        list = new Dictionary<string, ADObject>();
                        foreach (DirectoryEntry child in entry.Children)
                        {
                            ADObject o = CreateObject(child, CrItem);
                            if (o != null && Categories.Contains(o.Category))
                            {
                                string key = o.KeyString;
                                list.Add(key, o);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Util.ErrorFormat(ex, "ADSPath: '{0}'", AdsPath);
                    if (ErrorExceptions) { throw; }
                    AddError(ex.Message.Replace(Environment.NewLine, " "));
                }
            }
            return list;
        }

        /// <summary>Get direct parent object of type default: 'ADObject' or 'ADContainer'</summary>
        public ADObject GetParent()
        {
            // Returns null when the entry has no parent or the bind fails with ErrorExceptions
            // off.
            ADObject o = null;
            try
            {
                using (DirectoryEntry entry = GetDirectoryEntry(AdsPath, CrItem))
                {
                    if (entry.Parent != null)
                    {
                        o = CreateObject(entry.Parent, CrItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Util.ErrorFormat(ex, "ADSPath: '{0}'", AdsPath);
                if (ErrorExceptions) { throw; }
                AddError(ex.Message.Replace(Environment.NewLine, " "));
            }
            return o;
        }

        /// <summary>Does object have a child belonging to category?</summary>
        /// <param name="theCategory">ADCategory</param>
        public bool HasChild(ADCategory theCategory)
        {
            // Binds to this object, narrows its children to the class name of theCategory, and
            // stops at the first child whose objectCategory maps to theCategory. A swallowed
            // failure also returns false, so false does not separate 'none' from 'error'.
            bool found = false;
            try
            {
                using (DirectoryEntry entry = GetDirectoryEntry(AdsPath, CrItem))
                {
                    if (entry.Children != null)
                    {
                        entry.Children.SchemaFilter.Add(GetCategoryName(theCategory));
                        DirectoryEntry child = null;
                        IEnumerator subOrdEnumerator = entry.Children.GetEnumerator();
                        IEnumerator cateEnum = null;
                        ADCategory category = ADCategory.Unknown;
                        while (subOrdEnumerator.MoveNext() && !found)
                        {
                            child = subOrdEnumerator.Current as DirectoryEntry;
                            if (child.Properties[AD_PROP_OBJECT_CATEGORY] != null)
                            {
                                cateEnum = child.Properties[AD_PROP_OBJECT_CATEGORY].GetEnumerator();
                                if (cateEnum != null && cateEnum.MoveNext())
                                {
                                    category = GetCategory(cateEnum.Current.ToString());
                                }
                            }
                            if (theCategory == category)
                            {
                                found = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Util.ErrorFormat(ex, "ADSPath: '{0}'", AdsPath);
                if (ErrorExceptions) { throw; }
                AddError(ex.Message.Replace(Environment.NewLine, " "));
            }
            return found;
        }

        /// <summary>Read the given attribute, returns null if attribute not found. If attribute has only one value this value is returned ...</summary>
        /// <param name="attributeName">Attribute name</param>
        /// <returns></returns>
        public object ReadAttribute(string attributeName)
        {
            // Pseudo-objects return null without binding.
            if (!IsADObject)
            {
                return null;
            }
            // GetDirectoryEntry is outside the try, so a missing path, when no credentials are
            // set, throws to the caller whatever ErrorExceptions says.
            using (DirectoryEntry de = GetDirectoryEntry(AdsPath, CrItem))
            {
                if (de != null)
                {
                    try
                    {
                        using (DirectorySearcher searcher = new DirectorySearcher(de))
                        {
                            // A base-scope search with DirectorySearcher's default filter reads
                            // only this object and loads only attributeName.
                            searcher.SearchScope = SearchScope.Base;
                            searcher.PropertiesToLoad.Add(attributeName);

                            Log.Util.DebugFormat("Execute AD Search at '{0}' with filter '{1}'.", searcher.SearchRoot?.Path, searcher.Filter);
                            var result = searcher.FindOne();
                            if (result != null && result.Properties != null)
                            {
                                if (result.Properties.Contains(attributeName))
                                {
                                    // The result's shape depends on how many values there are:
                                    // none gives null, one gives the value itself, and several
                                    // give an object[] copy.
                                    if (result.Properties[attributeName].Count == 0)
                                    {
                                        return null;
                                    }
                                    if (result.Properties[attributeName].Count == 1)
                                    {
                                        return result.Properties[attributeName][0];
                                    }
                                    object[] values = new object[result.Properties[attributeName].Count];
                                    result.Properties[attributeName].CopyTo(values, 0);
                                    return values;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Util.ErrorFormat(ex, "ADSPath: '{0}' Attribute: '{1}'", AdsPath, attributeName);
                        if (ErrorExceptions) { throw; }
                        AddError(ex.Message.Replace(Environment.NewLine, " "));
                    }
                }
            }
            return null;
        }

        /// <summary>Write value of an attribute. Optionally overwrite an already defined value. Returns "true" if value set.</summary>
        /// <remarks>No write rights needed if attribute is already defined and option "overwrite" is false.</remarks>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="value">Value to write</param>
        /// <param name="forceOverwrite">Optionally overwrite an already defined value, default = false; otherwise "true" is returned if write of value has succeded.</param>
        /// <returns>"true" if value set otherwise "false"</returns>
        public bool WriteAttribute(string attributeName, object value, bool forceOverwrite)
        {
            if (!IsADObject)
            {
                return false;
            }

            // A write happens only for a non-null value, and only when the attribute is currently
            // unset or forceOverwrite is true. An attribute that is already set without force
            // returns false after a read alone.
            if (value != null && (ReadAttribute(attributeName) == null || forceOverwrite))
            {
                try
                {
                    using (DirectoryEntry de = GetDirectoryEntry(AdsPath, CrItem))
                    {
                        if (de != null)
                        {
                            // Assigning Value replaces every existing value of the attribute.
                            // CommitChanges sends the change, and true is returned only after it
                            // succeeds.
                            de.Properties[attributeName].Value = value;
                        }
                        de.CommitChanges();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Util.ErrorFormat(ex, "ADSPath: '{0}' Attribute: '{1}'", AdsPath, attributeName);
                    if (ErrorExceptions) { throw; }
                    AddError(ex.Message.Replace(Environment.NewLine, " "));
                }
            }
            return false;
        }

        #region GROUPS

        /// <summary>Get AD groups of ADObject.</summary>
        public Dictionary<string, ADObject> GetGroups()
        {
            // The list always starts with the Everyone pseudo-group keyed by its SID. Even a
            // failed lookup returns a one-entry dictionary, and IsMemberOfBySID(SID_EVERYONE) is
            // always true.
            Dictionary<string, ADObject> list = new Dictionary<string, ADObject>();
            ADGroup AdEveryone = new ADGroup(SID_EVERYONE, ADCategory.Dummy, Guid.Empty, null);
            list.Add(SID_EVERYONE, AdEveryone);
            try
            {
                using (DirectoryEntry entry = GetDirectoryEntry(AdsPath, CrItem))
                {
                    Log.Util.DebugFormat("RefreshCache of {0}", AdsPath);
                    // tokenGroups is computed by the server and must be requested explicitly, so
                    // RefreshCache fetches it before Properties is read.
                    entry.RefreshCache(new string[] { AD_PROP_TOKEN_GROUPS }); // Refetch property

                    using (DirectoryEntry domainEntry = GetDirectoryEntry(LDAP_PREFIX + GetDomainFromPath(AdsPath), CrItem))
                    {
                        foreach (var sidObj in entry.Properties[AD_PROP_TOKEN_GROUPS])
                        {
                            // Each value is a binary SID, which SecurityIdentifier converts to the
                            // 'S-1-…' string used as the lookup key.
                            SecurityIdentifier sid = new SecurityIdentifier((byte[])sidObj, 0);
                            // Needs the helper that ManageSearchHelpers registered for this
                            // object's Domain. A missing or null key throws inside the try, which
                            // ends the scan and keeps what was collected so far.
                            ADGroup group = mSearchHelpers[Domain].GetGroup(sid.Value);
                            if (group != null)
                            {
                                // A SID already in the list makes Add throw and ends the scan in
                                // the same way.
                                list.Add(group.SID, group);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Util.ErrorFormat(ex, "ADSPath: '{0}'", AdsPath);
                if (ErrorExceptions) { throw; }
                AddError(ex.Message.Replace(Environment.NewLine, " "));
            }
            return list;
        }

        /// <summary>Is object (e.g user) member of group?</summary>
        /// <param name="theGroup">ADGroup to check for</param>
        public bool IsMemberOf(IGroup theGroup)
        {
            if (theGroup == null)
            {
                return false;
            }
            return IsMemberOf(theGroup.Name);
        }

        /// <summary>
        /// Each call runs GetGroups again, rebinding and refetching tokenGroups; nothing is cached
        /// between calls.
        /// </summary>
        public bool IsMemberOfBySID(string groupSID)
        {
            if (!string.IsNullOrEmpty(groupSID))
            {
                if (GetGroups().ContainsKey(groupSID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Is object (e.g user) member of group with given name?</summary>
        /// <param name="groupName">Group name to check for</param>
        public bool IsMemberOf(string groupName)
        {
            // Compares names case-insensitively against every group GetGroups returns, and like
            // the SID check it repeats the whole lookup on every call.
            if (!string.IsNullOrEmpty(groupName))
            {
                Dictionary<string, ADObject> groups = GetGroups();
                // The foreach with the ADGroup type casts each value; GetGroups only stores
                // ADGroup instances.
                foreach (ADGroup group in groups.Values)
                {
                    if (string.Compare(group.Name, groupName, true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #endregion

        #endregion

        #region DISPOSE PATTERN

        #region FIELDS

        private bool disposedValue = false;

        #endregion


        #region METHODS

        /// <summary>
        /// Runs once; later calls do nothing. It drops the Parent reference without disposing the
        /// parent, and disposes CrItem, which pseudo-objects never set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (Parent != null)
                    {
                        Parent = null;
                    }
                    if (CrItem != null)
                    {
                        CrItem.Dispose();
                    }
                }

                this.disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion


        #endregion

    }
}
