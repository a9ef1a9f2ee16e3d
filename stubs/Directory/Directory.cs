// Stand-in of the directory service (Active Directory) that the product's AD library (005) searches and signs in to.
// The directory is the file <VSR_WINDOWS_ROOT>/directory/directory.json:
//   { "domains": [ "corp.example", "other.example" ],          the first is the current domain, the others are trusted
//     "objects": [ { "distinguishedName": "CN=Alice,OU=Sales,DC=corp,DC=example",
//                    "objectCategory": "CN=Person,CN=Schema,CN=Configuration,DC=corp,DC=example",
//                    "objectClass": [ "top", "person", "user" ], "sAMAccountName": "alice", "objectSid": "S-1-5-21-1-2-3-1101",
//                    "member": [ ... ], ... any attribute: a string, a number or a list } ] }
// "name" (and "cn"/"ou") default to the value of the object's first RDN. objectSid and objectGUID are handed out in their
// binary form, and so is tokenGroups (the SIDs of an object's groups, from their "member" lists) after RefreshCache.
// Credentials are checked against the users file of the LogonUserW stand-in (<VSR_WINDOWS_ROOT>/users,
// "DOMAIN\user:password" or "user:password" a line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using VSR.Stubs.Windows;

namespace VSR.Stubs.Directory
{
    /// <summary>One object of the directory file: its DN and its attributes (names case-insensitive).</summary>
    public class DirObject
    {
        public string DN;
        public Dictionary<string, List<object>> Attributes = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        public string Rdn { get { return DirectoryFile.SplitDN(DN)[0]; } }

        public string ParentDN
        {
            get
            {
                var parts = DirectoryFile.SplitDN(DN);
                return parts.Count > 1 ? string.Join(",", parts.Skip(1)) : null;
            }
        }

        /// <summary>The values of an attribute as the directory hands them out; empty if the object has none.</summary>
        public List<object> Get(string name)
        {
            List<object> values;
            if (Attributes.TryGetValue(name, out values))
            {
                if (name.Equals("objectSid", StringComparison.OrdinalIgnoreCase) || name.Equals("tokenGroups", StringComparison.OrdinalIgnoreCase))
                    return values.Select(v => (object)System.Security.Principal.SecurityIdentifier.ToBinary(v.ToString())).ToList();
                if (name.Equals("objectGUID", StringComparison.OrdinalIgnoreCase))
                    return values.Select(v => (object)Guid.Parse(v.ToString()).ToByteArray()).ToList();
                return values;
            }
            return new List<object>();
        }

        public Guid Guid
        {
            get
            {
                List<object> values;
                if (Attributes.TryGetValue("objectGUID", out values) && values.Count > 0)
                    return Guid.Parse(values[0].ToString());
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(DN.ToLowerInvariant())));
            }
        }

        /// <summary>The first RDN of objectCategory without its hyphens ("Organizational-Unit" -> "OrganizationalUnit").</summary>
        public string CategoryName
        {
            get
            {
                var cat = Get("objectCategory").FirstOrDefault() as string ?? "";
                var rdn = DirectoryFile.SplitDN(cat)[0];
                int eq = rdn.IndexOf('=');
                return (eq >= 0 ? rdn.Substring(eq + 1) : rdn).Replace("-", "");
            }
        }
    }

    /// <summary>The directory file, read anew on each use.</summary>
    public class DirectoryFile
    {
        public List<string> Domains = new List<string>();
        public List<DirObject> Objects = new List<DirObject>();

        public static string FilePath
        {
            get { return Path.Combine(WindowsRoot.Folder("directory"), "directory.json"); }
        }

        public static DirectoryFile Load()
        {
            var dir = new DirectoryFile();
            if (!File.Exists(FilePath))
                return dir;
            using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
            {
                JsonElement el;
                if (doc.RootElement.TryGetProperty("domains", out el))
                    dir.Domains = el.EnumerateArray().Select(d => d.GetString()).ToList();
                if (doc.RootElement.TryGetProperty("objects", out el))
                {
                    foreach (var o in el.EnumerateArray())
                    {
                        var obj = new DirObject();
                        foreach (var p in o.EnumerateObject())
                        {
                            var values = p.Value.ValueKind == JsonValueKind.Array ? p.Value.EnumerateArray().Select(_Value).ToList() : new List<object> { _Value(p.Value) };
                            obj.Attributes[p.Name] = values;
                        }
                        obj.DN = obj.Attributes["distinguishedName"][0].ToString();
                        _Default(obj, "name");
                        _Default(obj, obj.Rdn.Substring(0, obj.Rdn.IndexOf('=')));
                        dir.Objects.Add(obj);
                    }
                }
            }
            return dir;
        }

        static object _Value(JsonElement v)
        {
            switch (v.ValueKind)
            {
                case JsonValueKind.Number: return v.GetInt64();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return v.GetString();
            }
        }

        static void _Default(DirObject obj, string attribute)
        {
            if (!obj.Attributes.ContainsKey(attribute))
                obj.Attributes[attribute] = new List<object> { obj.Rdn.Substring(obj.Rdn.IndexOf('=') + 1) };
        }

        /// <summary>Splits a DN at its unescaped commas.</summary>
        public static List<string> SplitDN(string dn)
        {
            var parts = new List<string>();
            int start = 0;
            for (int i = 0; i < dn.Length; i++)
            {
                if (dn[i] == '\\') i++;
                else if (dn[i] == ',')
                {
                    parts.Add(dn.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            parts.Add(dn.Substring(start).Trim());
            return parts;
        }

        public static string DomainToDN(string domain)
        {
            return string.Join(",", domain.Split('.').Select(p => "DC=" + p));
        }

        /// <summary>The domain (DNS name) that a name stands for: a DNS name or the first label of one.</summary>
        public string FindDomain(string name)
        {
            return Domains.FirstOrDefault(d => d.Equals(name, StringComparison.OrdinalIgnoreCase) || d.Split('.')[0].Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public DirObject Find(string dn)
        {
            return Objects.FirstOrDefault(o => SameDN(o.DN, dn));
        }

        /// <summary>The groups whose member lists hold the object, directly or through other groups.</summary>
        public List<DirObject> GroupsOf(DirObject obj)
        {
            var groups = new List<DirObject>();
            var next = new Queue<DirObject>(new[] { obj });
            while (next.Count > 0)
            {
                var o = next.Dequeue();
                foreach (var g in Objects.Where(g => !groups.Contains(g) && g.Get("member").Any(m => SameDN(m.ToString(), o.DN))).ToList())
                {
                    groups.Add(g);
                    next.Enqueue(g);
                }
            }
            return groups;
        }

        public static bool SameDN(string a, string b)
        {
            return a != null && b != null && string.Join(",", SplitDN(a)).Equals(string.Join(",", SplitDN(b)), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether dn lies under (or is) root.</summary>
        public static bool IsUnder(string dn, string root)
        {
            var d = SplitDN(dn);
            var r = SplitDN(root);
            return d.Count >= r.Count && SameDN(string.Join(",", d.Skip(d.Count - r.Count)), root);
        }

        /// <summary>Checks a user name ("DOMAIN\user", "user@domain" or "user") and password against the users file.</summary>
        public static bool ValidateCredentials(string user, string password)
        {
            var file = Path.Combine(Path.GetDirectoryName(WindowsRoot.Folder("directory")), "users");
            if (string.IsNullOrEmpty(user) || !File.Exists(file))
                return false;
            string domain = "", name = user;
            if (user.Contains('\\'))
            {
                domain = user.Substring(0, user.IndexOf('\\'));
                name = user.Substring(user.IndexOf('\\') + 1);
            }
            else if (user.Contains('@'))
            {
                domain = user.Substring(user.IndexOf('@') + 1);
                name = user.Substring(0, user.IndexOf('@'));
            }
            foreach (var line in File.ReadAllLines(file))
            {
                int sep = line.IndexOf(':');
                if (sep < 0) continue;
                string account = line.Substring(0, sep), rest = line.Substring(sep + 1);
                string pwd = rest.Contains(':') ? rest.Substring(0, rest.IndexOf(':')) : rest;
                string accName = account.Contains('\\') ? account.Substring(account.IndexOf('\\') + 1) : account;
                string accDomain = account.Contains('\\') ? account.Substring(0, account.IndexOf('\\')) : "";
                bool domainOk = accDomain.Length == 0 || domain.Length == 0 || accDomain.Equals(domain, StringComparison.OrdinalIgnoreCase)
                                || accDomain.Equals(domain.Split('.')[0], StringComparison.OrdinalIgnoreCase);
                if (accName.Equals(name, StringComparison.OrdinalIgnoreCase) && domainOk && pwd == password)
                    return true;
            }
            return false;
        }
    }
}
