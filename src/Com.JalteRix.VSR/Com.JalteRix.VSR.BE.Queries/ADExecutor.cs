/*
 * Runs directory queries against an Active Directory domain and turns the objects it finds into
 * keys and display strings. GetQueryData opens the domain through _GetADDomain and resolves the
 * search root from the query scope. It then takes one of four paths: members of a group, groups of
 * an element, a raw LDAP filter, or a typed subtree search with account-flag and attribute
 * filters. The nested ADFilter is built from the same query before the search. It supplies the
 * attribute names to request, and afterwards gives each found object its key and display text,
 * while FilterT applies the count and text filters.
 */
namespace Com.JalteRix.VSR.BE.Queries
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using Com.JalteRix.Util.DirectoryServices;
    using Com.JalteRix.Util.Logging;
    using Com.JalteRix.Util.Util;
    using Com.JalteRix.Util.Windows;
    using Com.JalteRix.VSR.Base.ModelData;

    internal class ADExecutor : IQueryExecutor
    {
        /// <summary>
        /// Credential store; _GetADDomain takes a container from it by the query's credential name.
        /// </summary>
        private ICItem _creds;

        public ADExecutor( ICItem creds )
        {
            _creds = creds;
            // Called on the ADObject type rather than on an instance, so directory errors in the
            // calls below are raised as exceptions.
            ADObject.EnableErrorExceptions( true );
        }

        /// <summary>
        /// Opens the query's domain, with a credential container when the query names both a domain
        /// and a credential, and otherwise with a null container.
        /// </summary>
        private ADDomain _GetADDomain( QueryDir query )
        {
            string domain = query.OptDirDomain;
            string cred = ModelHelper.GetQueryCredName( query ); // = user@server:resource
            // Both values must be non-empty, or no lookup is made. An empty domain is still passed
            // on to GetDomain.
            bool any = ( !string.IsNullOrEmpty( domain ) ) && ( !string.IsNullOrEmpty( cred ) );
            ADDomain dom = null;
            // A null resource is allowed in a using statement and is simply not disposed. A found
            // container is disposed right after GetDomain returns, so the domain object is built
            // while it is still open.
            using ( var citem = any ? _creds.GetContainer( cred ) : null )
            {
                if ( any )
                {
                    // A set credential name with no matching store entry only logs a warning. The
                    // domain is still opened, without a container.
                    if ( citem != null )
                        Log.ASR.InfoFormat( "[{0}] AD domain '{1}' for user '{2}'...", query, domain, citem.UserName );
                    else
                        Log.ASR.WarnFormat( "[{0}] AD domain '{1}' has {2}, but NO password!", query, domain, cred );
                }
                dom = ADDomain.GetDomain( domain, citem );
            }
            return dom;
        }

        /// <summary>
        /// Searches the query's domain by its options: the kind of search, the scope (an OU or, for members, a group), the
        /// attribute, user and group filters or a raw LDAP filter; keys and display strings as the query chooses them.
        /// </summary>
        public override QueryResult GetQueryData( ISelection sel, int maxcount, string filter, ParamStringValues inputdata, QueryContext qc, CancellationToken cancelToken )
        {
            // Expects a QueryDir; any other selection type becomes null here.
            var query = sel as QueryDir;
            var adFilter = new ADFilter( query );
            using ( var dom = _GetADDomain( query ) )
            {
                // An empty or blank scope searches from the domain's own ADs path. Any other scope
                // is converted to an ADs path by the domain object.
                string scope = query.ValDirScope.Trim();
                string root = string.IsNullOrEmpty( scope ) ? dom.AdsPath : dom.NormalizeToAdsPath( scope );
                // These names are passed only to the two FindAll calls. The member and member-of
                // paths do not take them.
                string[] props = adFilter.getDisplayAttributes();
                Dictionary<string, ADObject> results;
                switch ( query.OptDirSearch )
                {
                    case DirSearchOptions.dirOptMembers:
                        // If the element at the root is not an ADGroup, the result is an error
                        // naming the scope text as typed. An empty scope points at the domain
                        // root.
                        var group = dom.GetDomainElement( root ) as ADGroup;
                        if ( group == null )
                            return QueryResult.CreateWithError( string.Format( "'{0}' is not a group.", scope ) );
                        // AD_Groups and any unlisted element type map to Unknown, so contacts,
                        // computers and users are the only narrowed member kinds.
                        var category = _ToADCategory( query.OptDirFltElemType );
                        results = query.OptDirFltNested ? group.GetNestedMembers( category ) : group.GetMembers( category );
                        break;

                    // Lists the groups returned by GetGroups for the element at the root. Neither
                    // the element-type nor the account filters apply on this path.
                    case DirSearchOptions.dirOptMemberOf:
                        results = dom.GetDomainElement( root ).GetGroups();
                        break;

                    case DirSearchOptions.dirOptLDAPFilter:
                        // The raw filter text goes straight to FindAll with the root and the
                        // display attributes. No category, flag or attribute filter is added.
                        results = dom.FindAll( query.OptDirFltLdap, root, new string[0], props );
                        break;

                    default:
                        // With no user or group filter, flag stays null and no account flag is
                        // applied.
                        object flag = null;
                        bool hasFlag = true;
                        // The user filter wins over the group filter. fltOnlyLocked requires
                        // LOCKOUT, fltEnabled requires ACCOUNTDISABLE to be absent, and any other
                        // user option requires ACCOUNTDISABLE to be set.
                        if ( query.OptDirFltUserProp != DirFltUserProps.fltAll )
                        {
                            flag = query.OptDirFltUserProp == DirFltUserProps.fltOnlyLocked ? ADS_UserAccountControl.LOCKOUT : ADS_UserAccountControl.ACCOUNTDISABLE;
                            hasFlag = query.OptDirFltUserProp != DirFltUserProps.fltEnabled;
                        }
                        else if ( query.OptDirFltGroupProp != DirFltGroupProps.fltAll )
                        {
                            // fltSecurityGroup requires the Security group-type bit. Any other
                            // group option requires it to be absent.
                            flag = ADS_GroupType.Security;
                            hasFlag = query.OptDirFltGroupProp == DirFltGroupProps.fltSecurityGroup;
                        }
                        // At most one attribute/value pair is applied. A blank attribute name
                        // means no attribute filter.
                        var attributes = string.IsNullOrEmpty( query.OptDirFltAttribute ) ? null
                            : new Dictionary<string, string> { { query.OptDirFltAttribute, query.OptDirFltValue } };
                        // Searches the whole subtree below the root, using the category from the
                        // search option. Options other than the five AD object kinds give Unknown.
                        results = dom.FindAll( "*", root, new string[0], props, _ToADCategory( query.OptDirSearch ), ADSearchScope.SubTree, 0, flag, hasFlag, attributes );
                        // A null result becomes an empty dictionary before the scope object is
                        // dropped from the subtree results.
                        results = _FilterScopeOU( results ?? new Dictionary<string, ADObject>(), scope );
                        break;
                }
                // Every path ends here. A null result counts as empty, and the final filter
                // applies maxcount, the text filter and the query's case and key flags.
                return adFilter.FilterT( ( results ?? new Dictionary<string, ADObject>() ).Values, maxcount, filter, query.FilterWithCase, query.FilterWithKeys );
            }
        }

        protected static bool _hasSAMInput( DirSearchOptions opt )
        {
            // True only for the SimpleAlias and Thorough search options.
            return ( opt == DirSearchOptions.SimpleAlias ) ||
                    ( opt == DirSearchOptions.Thorough );
        }

        /// <summary>
        /// Removes, in place, every entry whose ADs path ends with "/" plus the scope, compared
        /// without case. For example, scope "OU=Sales,DC=corp" drops the entry whose path ends in
        /// "/OU=Sales,DC=corp" and keeps the objects below it. An empty scope leaves the dictionary
        /// as it is.
        /// </summary>
        private Dictionary<string, ADObject> _FilterScopeOU( Dictionary<string, ADObject> results, string scope )
        {
            if ( !string.IsNullOrEmpty( scope ) )
            {
                var flt = "/" + scope;
                // ToList takes a snapshot of the matches, so entries can be removed from the
                // dictionary during the loop.
                foreach ( var agg in results.Where( r => r.Value.AdsPath.EndsWith( flt, StringComparison.InvariantCultureIgnoreCase ) ).ToList() )
                {
                    results.Remove( agg.Key );
                }
            }
            return results;
        }

        /// <summary>
        /// Maps the five AD object search kinds to directory categories. Every other search option
        /// gives Unknown.
        /// </summary>
        private ADCategory _ToADCategory( DirSearchOptions opt )
        {
            switch ( opt )
            {
                case DirSearchOptions.ADGroups:
                    return ADCategory.Group;

                case DirSearchOptions.ADOrgUnits:
                    return ADCategory.OrgUnit;

                case DirSearchOptions.ADUsers:
                    return ADCategory.User;

                case DirSearchOptions.ADComputers:
                    return ADCategory.Computer;

                case DirSearchOptions.ADContacts:
                    return ADCategory.Contact;

                default:
                    return ADCategory.Unknown;
            }
        }

        /// <summary>
        /// Maps the member element-type filter. Groups share the default and give Unknown, like any
        /// unlisted value.
        /// </summary>
        private ADCategory _ToADCategory( DirFltElemTypes types )
        {
            switch ( types )
            {
                case DirFltElemTypes.AD_Contacts:
                    return ADCategory.Contact;

                case DirFltElemTypes.AD_Computers:
                    return ADCategory.Computer;

                case DirFltElemTypes.AD_Users:
                    return ADCategory.User;

                case DirFltElemTypes.AD_Groups:
                default:
                    return ADCategory.Unknown;
            }
        }

        /// <summary>
        /// Inner Filter Class.
        /// </summary>
        private class ADFilter : IQueryExecutor.FilterHelper<ADObject>
        {
            /// <summary>
            /// The query's key option, display option and custom formats decide every key and
            /// display string this filter produces.
            /// </summary>
            private QueryDir _Query;

            public ADFilter( QueryDir query )
            {
                _Query = query;
                // A combiner is parsed only when its custom mode is chosen, from the trimmed
                // format with square-bracket tag delimiters. Otherwise the combiner stays null,
                // and it is read only in that same mode.
                if ( query.OptDirKey == DirKeyOptions.Custom )
                    KeyCombiner = CustomFormatCombiner.ParseFormatString( query.OptDirCustomKey.Trim(), '[', ']' );
                if ( query.OptDirDisplay == DirDisplayOptions.CustomFormat )
                    DisplayCombiner = CustomFormatCombiner.ParseFormatString( query.OptDirCustomDisplay.Trim(), '[', ']' );
            }

            /// <summary>
            /// Set only for the Custom key option; getKey passes it to _Combine.
            /// </summary>
            public CustomFormatCombiner KeyCombiner { get; private set; }

            /// <summary>
            /// Set only for the CustomFormat display option; both getDisplayAttributes and
            /// _getDisplay read it.
            /// </summary>
            public CustomFormatCombiner DisplayCombiner { get; private set; }

            private string _getSamAccount( ADObject match )
            {
                // Objects that do not implement ISAMAccount fall back to their Name.
                var samab = ( match is ISAMAccount ) ? ( match as ISAMAccount ).SAMAccountName : match.Name;
                return samab;
            }

            /// <summary>
            /// Builds the display text for one mode. Attributes read through _tryRead become empty
            /// strings when missing, so UserPicker_SN_GN_Mail with no attributes yields ", : "
            /// rather than an empty string.
            /// </summary>
            private string _getDisplay( ADObject match, DirDisplayOptions dis )
            {
                switch ( dis )
                {
                    case DirDisplayOptions.PlugNChug:
                        return string.Format( "{0} ({1})", match.Name, match.GetDN() );
                    case DirDisplayOptions.SAM_PlugNChug:
                        return string.Format( "{0} ({1})", _getSamAccount( match ), match.GetDN() );
                    case DirDisplayOptions.SAMCNPlugNChug:
                        return string.Format( "{0}: {1} ({2})", _getSamAccount( match ), match.Name, _tryRead( match, "mail" ) );
                    case DirDisplayOptions.UPN_CNPlugNChug:
                        return string.Format( "{0}: {1} ({2})", _tryRead( match, "mail" ), match.Name, _tryRead( match, "userPrincipalName" ) );
                    case DirDisplayOptions.UserPicker_SN_GN_Mail:
                        return string.Format( "{0}, {1}: {2}", _tryRead( match, "sn" ), 
                                _tryRead( match, "givenName" ), _tryRead( match, "mail" ) );
                    case DirDisplayOptions.UserPicker_SN_GN_Account:
                        return string.Format( "{0}, {1}: {2}", _tryRead( match, "sn" ),
                                _tryRead( match, "givenName" ), _getSamAccount( match ) );
                    case DirDisplayOptions.CustomFormat:
                        return _Combine( match, DisplayCombiner );
                    case DirDisplayOptions.NameOnly:
                    default:
                        return match.Name;
                }
            }

            /// <summary>
            /// Try to read an AD object property.
            /// </summary>
            /// <param name="match">AD object.</param>
            /// <param name="attr">Case-sensitive property name AS EXPECTED IN LDAP!</param>
            /// <returns>The string representation of the property value.</returns>
            private string _tryRead( ADObject match, string attr )
            {
                // The raw attribute value is turned into text by _getAttributeString, which needs
                // the attribute name to choose the SID, GUID, security-descriptor and time
                // conversions.
                var val = match.ReadAttribute( attr );
                return _getAttributeString( val, attr );
            }

            /// <summary>
            /// Get a string from any attribute value.
            /// </summary>
            /// <param name="o">Any AD object.</param>
            /// <param name="attr">Class attribute as in the schema, not the one expected from external</param>
            /// <returns>String based on object class.</returns>
            private string _getAttributeString( object o, string attr )
            {
                // A missing attribute reads as an empty string.
                if ( o == null )
                    return string.Empty;
                // Multi-valued attributes are converted element by element and joined with ";".
                // While the text built so far is empty, the next element replaces it instead of
                // being appended, so [null, "a", "b"] gives "a;b". An empty array returns null.
                if ( o is object[] )
                {
                    string res = null;
                    var arr = o as object[];
                    foreach ( var elem in arr )
                    {
                        if ( string.IsNullOrEmpty( res ) )
                            res = _getAttributeString( elem, attr );
                        else
                            res += ";" + _getAttributeString( elem, attr );
                    }
                    return res;
                }
                if ( o is byte[] )
                {
                    // Binary SIDs are parsed from offset 0 and returned in their string form.
                    if ( attr.Equals( "objectSID", StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        var rsid = new SecurityIdentifier( o as byte[], 0 );
                        return ( rsid != null ) ? rsid.Value : string.Empty;
                    }
                    if ( attr.Equals( "objectGUID", StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        // The Guid constructor needs exactly 16 bytes.
                        return new Guid( o as byte[] ).ToString();
                    }
                    // The descriptor is returned as SDDL covering all sections. Any parse failure
                    // gives an empty string.
                    if ( attr.Equals( "nTSecurityDescriptor", StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        try
                        {
                            var csd = new CommonSecurityDescriptor( false, false, o as byte[], 0 );
                            return csd.GetSddlForm( AccessControlSections.All );
                        }
                        catch { return string.Empty; }
                    }
                    // Binary values of any other attribute are decoded as UTF-8 text.
                    return Encoding.UTF8.GetString( o as byte[] );
                }
                // Only the four listed time attributes are turned into dates. Other longs, and
                // time values whose conversion throws, fall through to the plain number text at
                // the end.
                if ( o is long )
                {
                    // LDAP-Time: 8-byte signed int 100 nanosec since jan 1 1601 01:00
                    if ( attr.Equals( "badPasswordTime", StringComparison.InvariantCultureIgnoreCase ) ||  // !0 = Password Expiration!
                                attr.Equals( "lastLogon", StringComparison.InvariantCultureIgnoreCase ) ||  // individual DC !0
                                attr.Equals( "lastLogonTimestamp", StringComparison.InvariantCultureIgnoreCase ) ||
                                attr.Equals( "pwdLastSet", StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        // dates earlier than .NET (AD server) exception; negative results
                        try { return DateTime.FromFileTimeUtc( (long)o ).ToString( "u" ); }
                        catch { }
                    }
                }
                if ( o is DateTime )
                {
                    // DEFAULT:               0001-01-01 00:00:00.0000000 "Min 0"
                    // never expires:         9999-12-31 23:59:59.7340000 long.MaxValue from 12/31/9999 23:59
                    // evil .NET (AD server):  1601-01-01 00:00:00.0000000 "1d before 0" lastLogon

                    var dt = (DateTime)o; // E.g. "accountExpires" converted from LDAP
                    // The "u" format gives a sortable UTC-style text such as "2024-01-31
                    // 12:00:00Z", with no time zone conversion.
                    return dt.ToString( "u" );
                }
                return o.ToString();
            }

            /// <summary>
            /// Lists the attributes the chosen display mode reads, plus cn/name or
            /// distinguishedName where the text is built from the Name and DN. Attributes that only
            /// a key reads, such as userPrincipalName or custom key tags, are not added. Modes with
            /// no case here request none.
            /// </summary>
            public override string[] getDisplayAttributes()
            {
                string[] attr;
                switch ( _Query.OptDirDisplay )
                {
                    case DirDisplayOptions.UserPicker_SN_GN_Mail:
                        attr = new[] { "sn", "givenName", "mail" };
                        break;

                    case DirDisplayOptions.UserPicker_SN_GN_Account:
                        attr = new[] { "sn", "givenName", "sAMAccountName" };
                        break;

                    case DirDisplayOptions.CustomFormat:
                        // The tags of the custom display format are the attribute names it will
                        // read.
                        attr = DisplayCombiner.Tags;
                        break;

                    case DirDisplayOptions.UPN_CNPlugNChug:
                        attr = new[] { "cn", "name", "mail", "userPrincipalName" };
                        break;

                    case DirDisplayOptions.NameOnly:
                        attr = new[] { "cn", "name" };
                        break;

                    case DirDisplayOptions.PlugNChug:
                        attr = new[] { "cn", "name", "distinguishedName" };
                        break;

                    case DirDisplayOptions.SAM_PlugNChug:
                        attr = new[] { "sAMAccountName", "distinguishedName" };
                        break;

                    case DirDisplayOptions.SAMCNPlugNChug:
                        attr = new[] { "cn", "name", "sAMAccountName", "mail" };
                        break;

                    default:
                        attr = new string[0];
                        break;
                }
                return attr;
            }

            public override string getDisplayString( ADObject match )
            {
                var display = _getDisplay( match, _Query.OptDirDisplay );
                // Only an empty display falls back to KeyString, for example NameOnly on an object
                // with an empty Name. Formats with literal separators are never empty.
                if ( string.IsNullOrEmpty( display ) )
                    display = match.KeyString;
                return display;
            }

            public override string getKey( ADObject match )
            {
                // Key modes with no case here use the full ADs path.
                string key = null;
                switch ( _Query.OptDirKey )
                {
                    case DirKeyOptions.LDAPString:
                        key = match.GetDN();
                        break;
                    case DirKeyOptions.SimpleName:
                        key = match.KeyString;
                        break;
                    case DirKeyOptions.UPN:
                        key = _tryRead( match, "userPrincipalName" );
                        break;
                    case DirKeyOptions.ObjectGUID:
                        // An empty object GUID leaves the key null, so the element takes the
                        // warning path below.
                        if ( !match.ItemID.Equals( Guid.Empty ) )
                            key = match.ItemID.ToString();
                        break;
                    case DirKeyOptions.Custom:
                        key = _Combine( match, KeyCombiner );
                        break;
                    default:
                        key = match.AdsPath;
                        break;
                }
                // A key that is null or empty is logged and returned as "".
                if ( !string.IsNullOrEmpty( key ) )
                {
                    return key;
                }
                Log.ASR.WarnFormat( "ADFilter: ignoring element '{0}': key string empty. ({1})", match.KeyString, _Query );
                return ""; // NEVER return any NULL key strings!!!!!!!!!18897
            }

            /// <summary>
            /// Reads each tag of the combiner in order. Missing attributes become empty strings, so
            /// the parts line up one-to-one with Tags for Combine.
            /// </summary>
            private string _Combine( ADObject match, CustomFormatCombiner Combiner )
            {
                var attr = Combiner.Tags;
                var parts = new List<string>();
                foreach ( var tag in attr )
                {
                    var str = _tryRead( match, tag );
                    parts.Add( str );
                }
                return Combiner.Combine( parts );
            }
        }
    }
}
