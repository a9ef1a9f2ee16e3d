namespace Com.JalteRix.Util.DirectoryServices
{
    using System;
    using System.Collections;
    using System.DirectoryServices;
    using System.Security.Principal;

    /// <summary>
    /// Represents an Active Directory (AD) ForeignSecurityPrincipal object.
    /// </summary>
    public class ADForeignSecurityPrincipal :
        ADObject,
        ISid
    {
        /// <summary>
        /// Gets the SID.
        /// </summary>
        /// <value>
        /// The SID.
        /// </value>
        public string SID { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the Com.JalteRix.Util.DirectoryServices.ADForeignSecurityPrincipal class.
        /// </summary>
        /// <param name="theEntry">The directory entry.</param>
        /// <param name="item">The optional <see cref="Com.JalteRix.Util.Windows.CItem"/> instance.</param>
        public ADForeignSecurityPrincipal(DirectoryEntry theEntry, Com.JalteRix.Util.Windows.CItem item = null)
            : base(theEntry.Path, theEntry.Name, ADCategory.ForeignSecurityPrincipal,
                  theEntry.Guid, theEntry.Properties, item)
        {
            // Unlike ADComputer, no RefreshCache is done first. The SID comes from the properties
            // as already loaded, and only the first value is used. The binary value is turned into
            // its string form.
            if (theEntry.Properties[AD_PROP_OBJECT_SID] != null)
            {
                IEnumerator enumerator = theEntry.Properties[AD_PROP_OBJECT_SID].GetEnumerator();
                if (enumerator != null)
                {
                    if (enumerator.MoveNext())
                    {
                        this.SID = new SecurityIdentifier(enumerator.Current as byte[], 0).Value;
                    }
                }
            }
            // Only the first child is fetched to decide HasChildren.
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
        }
    }
}
