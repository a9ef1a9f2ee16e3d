using System;
using System.Net;
using Com.JalteRix.Util.Windows.CredStore;

namespace Com.JalteRix.Util.Windows
{
    /// <summary>
    /// The network credential of a credential item, for clients that authenticate with ICredentials.
    /// </summary>
    public class CredBucket : ICredentials
    {
        private readonly CItem _item;
        /// <summary>
        /// Built on first use and then reused for every later URI and authentication type.
        /// </summary>
        private NetworkCredential _credential;

        public CredBucket(CItem item)
        {
            _item = item;
        }

        public string UserName
        {
            // A null user name becomes an empty string before it reaches NetworkCredential.
            get { return _item.UserName ?? ""; }
        }

        /// <summary>Builds the credential for the given authentication type (all types get the same).</summary>
        public void PrepareCredential(string authType)
        {
            // authType is ignored, so every scheme gets the same user name and password.
            _credential = new NetworkCredential(UserName, _item.Password);
        }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            // Only the first call builds the credential, so later changes to the item's password
            // do not reach it.
            if (_credential == null)
                PrepareCredential(authType);
            return _credential;
        }
    }

    /// <summary>
    /// Gives the credential item of a name (e.g. the credential a query names), as its owner looks it up.
    /// </summary>
    public class CredBucketMulti : ICItem
    {
        private readonly Func<string, CItem> _lookup;

        public CredBucketMulti(Func<string, CItem> lookup)
        {
            _lookup = lookup;
        }

        public CItem GetContainer(string name)
        {
            // No lookup, or a null or empty name, gives null and never calls the lookup.
            return (_lookup == null || string.IsNullOrEmpty(name)) ? null : _lookup(name);
        }
    }
}
