// Stand-in of System.DirectoryServices.AccountManagement: sign-in checks against the users file of the LogonUserW stand-in,
// and a group's members from the directory file (see Directory.cs).
using System.Collections.Generic;
using System.Linq;
using VSR.Stubs.Directory;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2
    }

    public enum IdentityType
    {
        SamAccountName = 0,
        Name = 1,
        UserPrincipalName = 2,
        DistinguishedName = 3,
        Sid = 4,
        Guid = 5
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType) : this(contextType, null) { }

        public PrincipalContext(ContextType contextType, string name)
        {
            ContextType = contextType;
            Name = name;
        }

        public ContextType ContextType { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Context type and name are ignored: the users file decides, where the real class checks
        /// machine or domain accounts by context.
        /// </summary>
        public bool ValidateCredentials(string userName, string password)
        {
            return DirectoryFile.ValidateCredentials(userName, password);
        }

        public void Dispose()
        {
        }
    }

    public class Principal
    {
        internal DirectoryEntry _entry;

        public object GetUnderlyingObject()
        {
            return _entry;
        }
    }

    public class GroupPrincipal : Principal
    {
        public static GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var dir = DirectoryFile.Load();
            // Identity types besides SamAccountName and Sid match the name attribute, and the
            // first hit wins where the real class throws MultipleMatchesException.
            string attr = identityType == IdentityType.SamAccountName ? "sAMAccountName" : identityType == IdentityType.Sid ? "objectSid" : "name";
            var obj = dir.Objects.FirstOrDefault(o => LdapFilter.Matches("(&(objectCategory=group)(" + attr + "=" + identityValue + "))", o));
            return obj == null ? null : new GroupPrincipal { _entry = new DirectoryEntry("LDAP://" + obj.DN) };
        }

        public IEnumerable<Principal> GetMembers(bool recursive)
        {
            var dir = DirectoryFile.Load();
            var found = new List<DirObject>();
            var todo = new Queue<DirObject>(new[] { dir.Find(_entry._Bind().DN) });
            while (todo.Count > 0)
            {
                foreach (var dn in todo.Dequeue().Get("member").Select(m => m.ToString()))
                {
                    var member = dir.Find(dn);
                    if (member == null || found.Contains(member)) continue;
                    found.Add(member);
                    if (recursive && member.CategoryName.Equals("Group", StringComparison.OrdinalIgnoreCase))
                        todo.Enqueue(member);
                }
            }
            return found.Select(m => new Principal { _entry = new DirectoryEntry("LDAP://" + m.DN) }).ToList();
        }
    }
}
