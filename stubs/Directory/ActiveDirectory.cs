// Stand-in of System.DirectoryServices.ActiveDirectory: the domains of the directory file (see Directory.cs); the first is
// the current domain, and it trusts the others both ways.
using System.Collections.Generic;
using System.Linq;
using VSR.Stubs.Directory;

namespace System.DirectoryServices.ActiveDirectory
{
    public enum DirectoryContextType
    {
        Domain = 0,
        Forest = 1,
        DirectoryServer = 2
    }

    public enum TrustDirection
    {
        Inbound = 1,
        Outbound = 2,
        Bidirectional = 3
    }

    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message) : base(message) { }
    }

    public class DirectoryContext
    {
        public DirectoryContext(DirectoryContextType contextType, string name) : this(contextType, name, null, null) { }

        public DirectoryContext(DirectoryContextType contextType, string name, string username, string password)
        {
            ContextType = contextType;
            Name = name;
            UserName = username;
            Password = password;
        }

        public DirectoryContextType ContextType { get; private set; }
        public string Name { get; private set; }
        public string UserName { get; private set; }
        internal string Password { get; private set; }
    }

    public class TrustRelationshipInformation
    {
        public string SourceName { get; internal set; }
        public string TargetName { get; internal set; }
        public TrustDirection TrustDirection { get; internal set; }
    }

    public class Domain
    {
        private Domain(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public static Domain GetCurrentDomain()
        {
            // The current domain is the file's first, not the caller's.
            var dir = DirectoryFile.Load();
            if (dir.Domains.Count == 0)
                throw new ActiveDirectoryObjectNotFoundException("Current security context is not associated with an Active Directory domain or forest.");
            return new Domain(dir.Domains[0]);
        }

        public static Domain GetDomain(DirectoryContext context)
        {
            // Context type goes unchecked here, where the real GetDomain throws ArgumentException
            // unless it is Domain or DirectoryServer.
            var name = DirectoryFile.Load().FindDomain(context.Name ?? "");
            if (name == null)
                throw new ActiveDirectoryObjectNotFoundException(string.Format("The specified domain '{0}' does not exist or cannot be contacted.", context.Name));
            if (context.UserName != null && !DirectoryFile.ValidateCredentials(context.UserName, context.Password))
                throw new System.Security.Authentication.AuthenticationException("The user name or password is incorrect.");
            return new Domain(name);
        }

        public IEnumerable<TrustRelationshipInformation> GetAllTrustRelationships()
        {
            // Each other domain of the file counts as a bidirectional trust; the real class reads
            // the domain's actual trusts.
            return DirectoryFile.Load().Domains.Where(d => !d.Equals(Name, StringComparison.OrdinalIgnoreCase))
                .Select(d => new TrustRelationshipInformation { SourceName = Name, TargetName = d, TrustDirection = TrustDirection.Bidirectional }).ToList();
        }
    }
}
