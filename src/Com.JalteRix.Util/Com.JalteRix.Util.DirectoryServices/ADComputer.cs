namespace Com.JalteRix.Util.DirectoryServices
{
    using Com.JalteRix.Util.Logging;
    using System;
    using System.Collections;
    using System.DirectoryServices;
    using System.Security.Principal;

    /// <summary>
    /// Represents an Active Directory (AD) Computer object.
    /// </summary>
    public class ADComputer
        : ADObject, IComputer
    {
        #region Properties

        // http://msdn.microsoft.com/en-us/library/ms677119.aspx

        /// <summary>
        /// The DNS name for a computer account. This name is stored in the DNS 
        /// name format, my-computer.Sales.Alpine.Corp.Contoso.com. 
        /// Example: LDAP://OU=Domain Controllers,DC=adatum,DC=com where adatum.com root is. 
        /// This attribute cannot be edited.
        /// </summary>
        public string DNSHostName { get; internal set; }

        /// <summary>
        /// Gets the SID.
        /// </summary>
        /// <value>
        /// The SID.
        /// </value>
        public string SID { get; internal set; }

         /// <summary>
        /// Gets the pre-Windows 2000 computer name.
        /// </summary>
        /// <value>
        /// The pre-Windows 2000 computer name.
        /// </value>
        public string SAMAccountName { get; internal set; }

        #endregion
    
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the Com.JalteRix.Util.DirectoryServices.ADComputer class.
        /// </summary>
        /// <param name="theEntry">The directory entry.</param>
        /// <param name="item">The optional <see cref="Com.JalteRix.Util.Windows.CItem"/> instance.</param>
        public ADComputer(DirectoryEntry theEntry, Com.JalteRix.Util.Windows.CItem item = null)
            : base(theEntry.Path, theEntry.Name, ADCategory.Computer,
                theEntry.Guid, theEntry.Properties, item)
        {
            // Only the first child is fetched, so this tells whether the entry has children
            // without listing all of them. HasChildren stays at its base value when there are
            // none.
            if (theEntry.Children != null)
            {
                IEnumerator enumerator = theEntry.Children.GetEnumerator();
                if (enumerator != null)
                {
                    if (enumerator.MoveNext())
                    {
                        this.HasChildren = true;
                    }
                }
            }

            // http://msdn.microsoft.com/en-us/library/ms677119.aspx
            string[] propertiesToLoad = { AD_PROP_DNS_HOST_NAME, AD_PROP_OBJECT_SID };
            Log.Util.DebugFormat("RefreshCache of {0}", this.AdsPath);
            // The step is needed because the DNS host name and objectSid below are read after this
            // reload. sAMAccountName is not in the requested list.
            theEntry.RefreshCache(propertiesToLoad);

            // Only the first value of the attribute is used. If the attribute has no values,
            // DNSHostName stays null.
            if (theEntry.Properties[AD_PROP_DNS_HOST_NAME] != null)
            {
                IEnumerator enumerator = theEntry.Properties[AD_PROP_DNS_HOST_NAME].GetEnumerator();
                if (enumerator != null)
                {
                    if (enumerator.MoveNext())
                    {
                        // Example: example.contoso.com.
                        this.DNSHostName = enumerator.Current.ToString();
                    }
                }
            }

            if (theEntry.Properties[AD_PROP_SAM_ACCOUNT_NAME] != null)
            {
                IEnumerator enumerator = theEntry.Properties[AD_PROP_SAM_ACCOUNT_NAME].GetEnumerator();
                if (enumerator != null)
                {
                    if (enumerator.MoveNext())
                    {
                        // Example: MyComputer$.
                        this.SAMAccountName = enumerator.Current.ToString();
                    }
                }
            }

            if (theEntry.Properties[AD_PROP_OBJECT_SID] != null)
            {
                IEnumerator enumerator = theEntry.Properties[AD_PROP_OBJECT_SID].GetEnumerator();
                if (enumerator != null)
                {
                    if (enumerator.MoveNext())
                    {
                        // objectSid is stored in binary form. Offset 0 parses from the first byte,
                        // and Value gives the string form, such as S-1-5-21-….
                        this.SID = new SecurityIdentifier(enumerator.Current as byte[], 0).Value;
                    }
                }
            }
        }
        #endregion Constructor
    }
}
