namespace Com.JalteRix.Util.DirectoryServices
{
    using Com.JalteRix.Util.Logging;
    using Com.JalteRix.Util.Windows.Crypto;
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.Linq;

    /// <summary>
    /// Represents an Active Directory (AD) Domain object.
    /// </summary>
    public class ADDomain
        : ADObject
    {
        /// <summary>
        /// Null means the trusted domains have not been looked up yet.
        /// </summary>
        private Dictionary<string, ADDomain> mTrustDomains;

        /// <summary>
        /// Gets the <see cref="Dictionary{TKey, TValue}"/> mapping the trusted domain name to its <see cref="ADDomain"/>.
        /// </summary>
        public Dictionary<string, ADDomain> TrustDomains
        {
            get
            {
                // The first access queries the directory and caches the result for the life of
                // this instance. When GetDomains swallows an error, it returns a non-null,
                // possibly partial dictionary. That dictionary is cached too and is not looked up
                // again.
                if (this.mTrustDomains == null)
                {
                    this.mTrustDomains = this.GetTrustedDomains();
                }

                return this.mTrustDomains;
            }

            private set
            {
                this.mTrustDomains = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the ADDomain class.
        /// </summary>
        public ADDomain(Com.JalteRix.Util.Windows.CItem item = null)
            : base(item)
        {
            // GetDomains uses Name as a dictionary key, so it must be non-null there.
            this.Name = this.Domain;
        }

        #region Static Operations

        /// <summary>
        /// Connect to a specific <see cref="Domain"/> by name.
        /// </summary>
        /// <param name="theDomainName"></param>
        /// <returns>The <see cref="ADDomain"/> or null on error.</returns>
        public static ADDomain GetDomain(string theDomainName)
        {
            try
            {
                // A null or empty name returns null without querying the directory.
                if (!string.IsNullOrEmpty(theDomainName))
                {
                    // This temporary instance is only a source for GetDomains. Its own Name is one
                    // of the returned keys.
                    ADDomain Dom = new ADDomain(null);
                    Dictionary<string, ADDomain> allDomains = Dom.GetDomains();
                    if ((allDomains != null) && (allDomains.Count > 0))
                    {
                        // Can with only specific # chars.
                        foreach (string key in allDomains.Keys)
                        {
                            // Case-insensitive prefix match over theDomainName.Length characters,
                            // so "CONTOSO" matches the key "contoso.com". A longer name never
                            // matches a shorter key. The first match in dictionary order wins when
                            // several keys share the prefix.
                            if (string.Compare(key, 0, theDomainName, 0,
                                theDomainName.Length, true) == 0)
                            {
                                return allDomains[key];
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Util.ErrorFormat(ex, "Domain: '{0}'", theDomainName);
                // With ErrorExceptions the exception is rethrown with its stack intact. Otherwise
                // its message is recorded on a single line and null is returned.
                if (ADObject.ErrorExceptions)
                {
                    throw;
                }

                ADObject.AddError(ex.Message.Replace(Environment.NewLine, " "));
            }

            return null;
        }

        /// <summary>
        /// Connect to the current <see cref="Domain"/> by name.
        /// </summary>
        /// <returns></returns>
        public static ADDomain GetCurrentDomain()
        {
            try
            {
                Domain CurrDom = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
                if (CurrDom != null)
                {
                    // The path uses the DNS domain name after the prefix, with no server or DN.
                    // The entry is built without explicit credentials.
                    return CreateInstance(CurrDom.Name, $"{LDAP_PREFIX}{CurrDom.Name}");
                }
            }
            catch (System.Exception ex)
            {
                Log.Util.Error(ex, "Failed to get current Domain.");
                if (ADObject.ErrorExceptions)
                {
                    throw;
                }

                ADObject.AddError(ex.Message.Replace(Environment.NewLine, " "));
            }

            return null;
        }

        /// <summary>
        /// Get a domain bind to a DC by domain name.
        /// </summary>
        /// <param name="domainName"></param>
        /// <returns></returns>
        public static ADDomain GetDomain(string domainName, Com.JalteRix.Util.Windows.CItem item=null)
        {
            // A call with only a name binds to the single-parameter GetDomain overload above. So
            // this overload runs only when an item argument is written out. An empty name falls
            // back to the current domain and ignores item.
            if (string.IsNullOrEmpty(domainName))
            {
                return GetCurrentDomain();
            }

            DirectoryContext context;
            if (item != null)
            {
                // DirectoryContext takes the password as a plain string, so the SecureString is
                // converted here.
                context = new DirectoryContext(DirectoryContextType.Domain, domainName,
                    item.UserName, DPUtils.SecureStringToString(item.Password));
            }
            else
            {
                context = new DirectoryContext(DirectoryContextType.Domain, domainName);
            }

            // Exceptions from this lookup are not caught here, so they propagate regardless of
            // ErrorExceptions.
            Domain dom = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context);
            // The name comes from the resolved domain, but the path keeps domainName exactly as
            // the caller passed it.
            return CreateInstance(dom.Name, $"{LDAP_PREFIX}{domainName}", item);
        }

        internal static ADDomain CreateInstance(string theName, string theAdsPath, 
            Com.JalteRix.Util.Windows.CItem item = null)
        {
            DirectoryEntry domEnt;
            if (item != null)
            {
                domEnt = new DirectoryEntry(theAdsPath, item.UserName, DPUtils.SecureStringToString(item.Password));
            }
            else
            {
                domEnt = new DirectoryEntry(theAdsPath);
            }

            return new ADDomain(theName, domEnt.Path, domEnt.Properties, item);
        }

        #endregion // Static Operations

        #region Object Methods

        /// <summary>
        /// Domains get Guid.Empty. HasChildren is set without enumerating the entry.
        /// </summary>
        internal ADDomain(string theName, string theAdsPath, PropertyCollection props,
            Com.JalteRix.Util.Windows.CItem item = null)
            : base(theAdsPath, theName,
                ADCategory.Domain, Guid.Empty, props, item)
        {
            // Domain objects have children!
            this.HasChildren = true;
        }

        /// <summary>
        /// Gets all <see cref="Domain"/>s.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, ADDomain> GetDomains()
        {
            Dictionary<string, ADDomain> foundDomains = new Dictionary<string, ADDomain>();

            // Add forest child domains.
            try
            {
                Domain currDom = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
                if (currDom != null)
                {
                    // This instance is always the first entry, keyed by its Name. The Contains
                    // checks below keep later Add calls from throwing on a duplicate key.
                    foundDomains.Add(this.Name, this);

                    // Add current Domain (if not existing).
                    if (!foundDomains.Keys.Contains(currDom.Name))
                    {
                        // Keys use the default, case-sensitive comparer, so names that differ only
                        // in case are added as separate entries.
                        foundDomains.Add(currDom.Name, CreateInstance(currDom.Name, $"{LDAP_PREFIX}{currDom.Name}"));
                    }

                    // Get trusted Domains.
                    foreach (TrustRelationshipInformation tri in currDom.GetAllTrustRelationships())
                    {
                        Log.Util.Debug($"Source: {tri.SourceName} Target: {tri.TargetName} Direction: {tri.TrustDirection}");
                        // Outbound-only trusts are skipped. Inbound and bidirectional trusts are
                        // kept, keyed by the target name.
                        if (tri.TrustDirection != TrustDirection.Outbound)
                        {
                            if (!foundDomains.Keys.Contains(tri.TargetName))
                            {
                                ADDomain domEnt = CreateInstance(tri.TargetName, $"{LDAP_PREFIX}{tri.TargetName}");
                                foundDomains.Add(domEnt.Name, domEnt);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // When the error is swallowed, the result holds whatever was added before the
                // failure, not null.
                Log.Util.Error(ex, "Failed to get Domains.");
                if (ADObject.ErrorExceptions)
                {
                    throw;
                }

                ADObject.AddError(ex.Message.Replace(Environment.NewLine, " "));
            }

            return foundDomains;
        }

        /// <summary>
        /// Resolves the <see cref="DirectoryEntry"/> defined by the 
        /// specified ADSPath.
        /// </summary>
        /// <param name="adsPath">The ADSPath name to normalize.</param>
        /// <returns>The <see cref="ADObject" />.</returns>
        public ADObject GetDomainElement(string adsPath)
        {
            if (!string.IsNullOrEmpty(adsPath))
            {
                // The element is fetched with this domain's credentials (CrItem).
                adsPath = NormalizeToAdsPath(adsPath);
                Log.Util.DebugFormat("ADSPath: '{0}'", adsPath);
                DirectoryEntry entry = ADObject.GetDirectoryEntry(adsPath, this.CrItem);
                return CreateObject(entry, this.CrItem);
            }

            return null;
        }

        /// <summary>
        /// Creates a new instance of ADObject by distinguished name.
        /// </summary>
        /// <param name="distinguishedName">The distinguished name.</param>
        /// <returns>Returns a new ADObject or null (on error or not found).</returns>
        public static ADObject GetADObject(string distinguishedName)
        {
            if (!string.IsNullOrEmpty(distinguishedName))
            {
                // The lookup uses no credentials, unlike GetDomainElement.
                if (!distinguishedName.Trim().StartsWith(LDAP_PREFIX))
                {
                    // Unify: Key is with LDAP prefix.
                    distinguishedName = $"{LDAP_PREFIX}{distinguishedName.Trim()}";
                }

                return ADObjectFactory.CreateInstance(ADObject.GetDirectoryEntry(distinguishedName, null), null);
            }

            return null;
        }

        /// <summary>
        /// Gets all users from Domains CN=Users directory node.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, ADObject> GetDomainUsers()
        {
            // Search root form: prefix, domain, "/CN=Users,", then the domain DN, e.g.
            // …/CN=Users,DC=contoso,DC=com. OneLevel returns only direct children of CN=Users.
            string searchRoot = $"{LDAP_PREFIX}{this.GetDomain()}/CN=Users,{this.GetDN() }";
            return this.FindAll("*", searchRoot, null, null, ADCategory.Unknown, ADSearchScope.OneLevel, 0);
        }

        /// <summary>
        /// Searches in <see cref="Domain"/> scope for <see cref="IOU"/>s.
        /// </summary>
        /// <param name="theScope">Defines the search scope.</param>
        /// <returns>A List with names that macht the criteria or an empty list.</returns>
        public new Dictionary<string, IOU> FindOUs(ADSearchScope theScope)
        {
            // These new members only forward to ADObject. Calls through an ADObject reference
            // therefore behave the same as calls through ADDomain.
            return base.FindOUs(string.Empty, theScope, 0);
        }

        /// <summary>
        /// Searches for <see cref="IOU"/>s that match 
        /// theSearch expression.
        /// </summary>
        /// <param name="theSearch">The search expression.</param>
        /// <param name="theScope">Defines the search scope.</param>
        /// <param name="limit">The limit.</param>
        /// <returns>A Dictionary with key is the name of display name and the value is the IOU instance.</returns>
        public new Dictionary<string, IOU> FindOUs(string theSearch, ADSearchScope theScope, int limit = 0)
        {
            return base.FindOUs(theSearch, theScope, limit);
        }

        public new Dictionary<string, IOU> FindOUs(string theSearch, ADCategory theCategory, ADSearchScope theScope, int limit = 0)
        {
            return base.FindOUs(theSearch, theCategory, theScope, limit);
        }

        public new IOU FindOU(string theSearch, ADSearchScope theScope)
        {
            return base.FindOU(theSearch, theScope);
        }


        /// <summary>
        /// Searches in <see cref="Domain"/> scope for <see cref="ADGroup"/>s.
        /// </summary>
        /// <param name="theScope">Defines the search scope.</param>
        /// <returns>A List with names that match the criteria or an empty list.</returns>
        public new Dictionary<string, IGroup> FindGroups(ADSearchScope theScope, int limit = 0)
        {
            return base.FindGroups(string.Empty, theScope, limit);
        }

        /// <summary>
        /// Searches for <see cref="ADGroup"/>s that match 
        /// theSearch expression.
        /// </summary>
        /// <param name="theSearch">The search expression.</param>
        /// <param name="theScope">Defines the search scope.</param>
        /// <returns>A List with names that match the criteria or an empty list.</returns>
        public new Dictionary<string, IGroup> FindGroups(string theSearch, ADSearchScope theScope, int limit = 0)
        {
            return base.FindGroups(theSearch, theScope, limit);
        }

        public new Dictionary<string, IGroup> FindGroups(string theSearch, ADCategory theCategory, ADSearchScope theScope, int limit = 0)
        {
            return base.FindGroups(theSearch, theCategory, theScope, limit);
        }

        public Dictionary<string, IGroup> FindGroups(string theSearchRoot, string theSearch, ADCategory theCategory, ADSearchScope theScope, int limit = 0)
        {
            return base.FindGroups(theSearchRoot, theSearch, theCategory, theScope, limit);
        }

        public new IGroup FindGroup(string theSearch, ADSearchScope theScope)
        {
            return base.FindGroup(theSearch, theScope);
        }

        public new IGroup FindGroup(string theSearchRoot, string theSearch, ADSearchScope theScope)
        {
            return base.FindGroup(theSearchRoot, theSearch, theScope);
        }

        /// <summary>
        /// Searches in <see cref="Domain"/> scope for <see cref="ADUser"/>s.
        /// </summary>
        /// <param name="theSearch">The search expression.</param>
        /// <param name="theScope">Defines the search scope.</param>
        /// <returns>A List with displays names that macht the criteria or an empty list.</returns>
        public new Dictionary<string, IUser> FindUsers(string theSearch, ADSearchScope theScope, int limit = 0)
        {
            return base.FindUsers(theSearch, theScope, limit);
        }

        public new IUser FindUser(string theSearch, ADSearchScope theScope)
        {
            return base.FindUser(theSearch, theScope);
        }

        /// <summary>
        /// Finds the computers.
        /// </summary>
        /// <param name="theSearch">The search.</param>
        /// <param name="theScope">The scope.</param>
        /// <param name="limit">The limit.</param>
        /// <returns></returns>
        public new Dictionary<string, IComputer> FindComputers(string theSearch, ADSearchScope theScope, int limit = 0)
        {
            return base.FindComputers(theSearch, theScope, limit);
        }

        public new IComputer FindComputer(string theSearch, ADSearchScope theScope)
        {
            return base.FindComputer(theSearch, theScope);
        }

        /// <summary>
        /// Searches in <see cref="Domain"/> scope for PrinterQueue objects.
        /// </summary>
        /// <param name="theSearch">The search expression.</param>
        /// <param name="theScope">Defines the search scope.</param>
        /// <returns>A List with names that macht the criteria or an empty list.</returns>
        public new Dictionary<string, IPrintQueue> FindPrinters(string theSearch, ADSearchScope theScope, int limit = 0)
        {
            return base.FindPrinters(theSearch, theScope, limit);
        }

        public new IPrintQueue FindPrinter(string theSearch, ADSearchScope theScope)
        {
            return base.FindPrinter(theSearch, theScope);
        }

        private Dictionary<string, ADDomain> GetTrustedDomains()
        {
            // This builds a fresh dictionary with new instances on each call. Only this instance's
            // own key is removed, so the current domain stays listed when its name differs from
            // this Name.
            Dictionary<string, ADDomain> trustedDomains = GetDomains();
            trustedDomains.Remove(this.Name);
            return trustedDomains;
        }

        #endregion // Object operations
    }
}
