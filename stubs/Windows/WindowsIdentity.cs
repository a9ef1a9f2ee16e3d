// Stand-in of the Windows accounts: the current identity is the Unix user; Administrators means root. An account
// signed in by name is a line of the users file (<VSR_WINDOWS_ROOT>/users, "[DOMAIN\]user:password[:SID[:groupSID,...]]"),
// with its SID and group SIDs as claims.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Claims;
using VSR.Stubs.Windows;

namespace System.Security.Principal
{
    public enum WindowsBuiltInRole
    {
        Administrator = 0x220,
        User = 0x221
    }

    public class WindowsIdentity : ClaimsIdentity, IDisposable
    {
        public const string PrimarySidClaim = "http://schemas.microsoft.com/ws/2008/06/identity/claims/primarysid";
        public const string GroupSidClaim = "http://schemas.microsoft.com/ws/2008/06/identity/claims/groupsid";

        [DllImport("libc")]
        private static extern uint geteuid();

        private WindowsIdentity(string name, bool isRoot)
        {
            _name = name;
            IsRoot = isRoot;
        }

        /// <summary>The account of the users file with this name ("user", "DOMAIN\user" or "user@domain").</summary>
        public WindowsIdentity(string sUserPrincipalName) : base("Negotiate")
        {
            string user = sUserPrincipalName, domain = "";
            if (user.Contains('\\'))
            {
                domain = user.Substring(0, user.IndexOf('\\'));
                user = user.Substring(user.IndexOf('\\') + 1);
            }
            else if (user.Contains('@'))
            {
                domain = user.Substring(user.IndexOf('@') + 1).Split('.')[0];
                user = user.Substring(0, user.IndexOf('@'));
            }
            var file = Path.Combine(WindowsRoot.Folder(""), "users");
            foreach (var line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
            {
                var fields = line.Split(':');
                var account = fields[0].Split('\\');
                string accName = account[account.Length - 1], accDomain = account.Length > 1 ? account[0] : "";
                if (fields.Length < 2 || !accName.Equals(user, StringComparison.OrdinalIgnoreCase)
                    || (domain.Length > 0 && domain != "." && accDomain.Length > 0 && !accDomain.Equals(domain, StringComparison.OrdinalIgnoreCase)))
                    continue;
                _name = (accDomain.Length > 0 ? accDomain.ToUpperInvariant() : Environment.MachineName) + "\\" + accName;
                AddClaim(new Claim(NameClaimType, _name));
                if (fields.Length > 2 && fields[2].Length > 0)
                    AddClaim(new Claim(PrimarySidClaim, fields[2]));
                foreach (var group in fields.Length > 3 ? fields[3].Split(',', StringSplitOptions.RemoveEmptyEntries) : new string[0])
                    AddClaim(new Claim(GroupSidClaim, group.Trim()));
                return;
            }
            throw new UnauthorizedAccessException("Unknown account: " + sUserPrincipalName);
        }

        public static WindowsIdentity GetCurrent()
        {
            // The identity gets no claims in this stub, unlike .NET, whose current identity
            // carries the user's SID claims.
            return new WindowsIdentity(Environment.MachineName + "\\" + Environment.UserName, geteuid() == 0);
        }

        private readonly string _name;

        public override string Name
        {
            get { return _name; }
        }

        internal bool IsRoot { get; private set; }

        /// <summary>
        /// Does nothing in this stub, unlike .NET, where disposing releases the account's token
        /// handle.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class WindowsPrincipal : ClaimsPrincipal
    {
        private readonly WindowsIdentity _identity;

        public WindowsPrincipal(WindowsIdentity identity) : base(identity)
        {
            _identity = identity;
        }

        public IEnumerable<Claim> UserClaims
        {
            get { return _identity.Claims; }
        }

        public bool IsInRole(WindowsBuiltInRole role)
        {
            // User is granted to every identity and Administrator only to root in this stub,
            // unlike .NET, which checks the token's group SIDs.
            return role == WindowsBuiltInRole.User || _identity.IsRoot;
        }
    }
}
