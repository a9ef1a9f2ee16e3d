// Stand-in of System.DirectoryServices (DirectoryEntry, DirectorySearcher and their collections) over the directory file
// (see Directory.cs). Paths: "LDAP://rootDSE", "LDAP://<domain>", "LDAP://<domain>/<DN>", "LDAP://<DN>".
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using VSR.Stubs.Directory;

namespace System.DirectoryServices
{
    public enum SearchScope
    {
        Base = 0,
        OneLevel = 1,
        Subtree = 2
    }

    public class DirectoryServicesCOMException : COMException
    {
        public DirectoryServicesCOMException(string message) : base(message) { }
    }

    public class DirectoryEntry : IDisposable
    {
        private const string PREFIX = "LDAP://";
        private readonly string _user;
        private readonly string _password;
        private readonly bool _withCredentials;
        private DirObject _obj;
        private DirectoryFile _dir;

        public DirectoryEntry(string path)
        {
            Path = path;
        }

        public DirectoryEntry(string path, string username, string password)
        {
            Path = path;
            _user = username;
            _password = password;
            _withCredentials = true;
        }

        internal DirectoryEntry(string path, DirObject obj, DirectoryFile dir, string user, string password, bool withCredentials)
        {
            Path = path;
            _obj = obj;
            _dir = dir;
            _user = user;
            _password = password;
            _withCredentials = withCredentials;
        }

        public string Path { get; private set; }

        public static bool Exists(string path)
        {
            try
            {
                new DirectoryEntry(path)._Bind();
                return true;
            }
            catch (COMException)
            {
                return false;
            }
        }

        /// <summary>The object of the path; throws as the directory does for a wrong sign-in or a missing object.</summary>
        internal DirObject _Bind()
        {
            if (_obj != null)
                return _obj;
            // A null user name and password fail here, whereas the real class then signs in as the
            // calling process.
            if (_withCredentials && !DirectoryFile.ValidateCredentials(_user, _password))
                throw new DirectoryServicesCOMException("The user name or password is incorrect.");
            _dir = DirectoryFile.Load();
            string rest = Path.StartsWith(PREFIX, StringComparison.OrdinalIgnoreCase) ? Path.Substring(PREFIX.Length) : Path;
            string server = null, dn = rest;
            int slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                server = rest.Substring(0, slash);
                dn = rest.Substring(slash + 1);
            }
            else if (!rest.Contains('='))
            {
                server = rest;
                dn = null;
            }
            if (server != null && server.Equals("rootDSE", StringComparison.OrdinalIgnoreCase) && dn == null)
            {
                if (_dir.Domains.Count == 0)
                    throw new DirectoryServicesCOMException("The specified domain either does not exist or could not be contacted.");
                // This rootDSE holds only defaultNamingContext, the DN of the file's first domain;
                // a real rootDSE holds many more attributes.
                _obj = new DirObject { DN = "" };
                _obj.Attributes["defaultNamingContext"] = new List<object> { DirectoryFile.DomainToDN(_dir.Domains[0]) };
                return _obj;
            }
            if (server != null && _dir.FindDomain(server) == null)
                throw new DirectoryServicesCOMException("The server is not operational.");
            if (dn == null)
                dn = DirectoryFile.DomainToDN(_dir.FindDomain(server));
            _obj = _dir.Find(dn);
            if (_obj == null)
                throw new DirectoryServicesCOMException("There is no such object on the server.");
            return _obj;
        }

        public string Name
        {
            get { return _Bind().Rdn; }
        }

        public Guid Guid
        {
            // Objects of the file without objectGUID get a GUID derived from their DN, where every
            // real directory object has its own.
            get { return _Bind().Guid; }
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(_Bind()); }
        }

        public DirectoryEntries Children
        {
            get
            {
                _Bind();
                return new DirectoryEntries(this, _dir.Objects.Where(o => DirectoryFile.SameDN(o.ParentDN, _obj.DN)));
            }
        }

        public DirectoryEntry Parent
        {
            get
            {
                var parent = _Bind().ParentDN == null ? null : _dir.Find(_obj.ParentDN);
                return parent == null ? null : _Entry(parent);
            }
        }

        internal DirectoryEntry _Entry(DirObject obj)
        {
            string rest = Path.Substring(PREFIX.Length);
            string server = rest.Contains('/') ? rest.Substring(0, rest.IndexOf('/')) : (rest.Contains('=') ? null : rest);
            return new DirectoryEntry(PREFIX + (server == null ? "" : server + "/") + obj.DN, obj, _dir, _user, _password, _withCredentials);
        }

        internal DirectoryFile _Directory
        {
            get { _Bind(); return _dir; }
        }

        /// <summary>Reads the object anew; tokenGroups, the SIDs of all its groups (nested ones included), is computed on request.</summary>
        public void RefreshCache(string[] propertyNames)
        {
            _obj = null;
            _Bind();
            if (propertyNames.Contains("tokenGroups", StringComparer.OrdinalIgnoreCase))
                _obj.Attributes["tokenGroups"] = _dir.GroupsOf(_obj).SelectMany(g => g.Attributes.TryGetValue("objectSid", out var sid) ? sid : new List<object>()).ToList();
        }

        public void CommitChanges()
        {
            // Always throws: the stub directory is read-only, where the real method writes pending
            // changes to the directory.
            throw new DirectoryServicesCOMException("Insufficient access rights to perform the operation.");
        }

        public void Dispose()
        {
        }
    }

    public class DirectoryEntries : IEnumerable
    {
        private readonly DirectoryEntry _parent;
        private readonly List<DirObject> _children;

        internal DirectoryEntries(DirectoryEntry parent, IEnumerable<DirObject> children)
        {
            _parent = parent;
            _children = children.ToList();
            SchemaFilter = new SchemaNameCollection();
        }

        /// <summary>Object classes (or category names) that the enumeration keeps; empty keeps all.</summary>
        public SchemaNameCollection SchemaFilter { get; private set; }

        public IEnumerator GetEnumerator()
        {
            return _children.Where(c => SchemaFilter.Count == 0 || SchemaFilter.Cast<string>().Any(s =>
                        LdapFilter.Matches("(|(objectClass=" + s + ")(objectCategory=" + s + "))", c)))
                .Select(c => _parent._Entry(c)).GetEnumerator();
        }
    }

    public class SchemaNameCollection : List<string>
    {
    }

    public class PropertyCollection
    {
        private readonly DirObject _obj;

        internal PropertyCollection(DirObject obj)
        {
            _obj = obj;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(_obj.Get(propertyName)); }
        }
    }

    public class PropertyValueCollection : IEnumerable
    {
        private readonly List<object> _values;

        internal PropertyValueCollection(List<object> values)
        {
            _values = values;
        }

        public int Count { get { return _values.Count; } }

        public object this[int index] { get { return _values[index]; } }

        public object Value
        {
            get { return _values.Count == 0 ? null : _values.Count == 1 ? _values[0] : _values.ToArray(); }
            // Setting a value always throws here; the real setter stores it until CommitChanges.
            set { throw new DirectoryServicesCOMException("Insufficient access rights to perform the operation."); }
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }

    public class DirectorySearcher : IDisposable
    {
        public DirectorySearcher(DirectoryEntry searchRoot)
        {
            SearchRoot = searchRoot;
            PropertiesToLoad = new StringCollection();
            SearchScope = SearchScope.Subtree;
        }

        public DirectoryEntry SearchRoot { get; set; }
        public string Filter { get; set; }
        public StringCollection PropertiesToLoad { get; private set; }
        public SearchScope SearchScope { get; set; }
        public int SizeLimit { get; set; }

        public SearchResultCollection FindAll()
        {
            // A null SearchRoot fails here, where the real searcher then searches the current
            // domain.
            var root = SearchRoot._Bind();
            var dir = SearchRoot._Directory;
            IEnumerable<DirObject> candidates;
            if (SearchScope == SearchScope.Base)
                candidates = new[] { root };
            else if (SearchScope == SearchScope.OneLevel)
                candidates = dir.Objects.Where(o => DirectoryFile.SameDN(o.ParentDN, root.DN));
            else
                candidates = dir.Objects.Where(o => DirectoryFile.IsUnder(o.DN, root.DN));
            var found = candidates.Where(o => LdapFilter.Matches(Filter ?? "(objectClass=*)", o));
            if (SizeLimit > 0)
                found = found.Take(SizeLimit);
            var load = PropertiesToLoad.Cast<string>().ToList();
            return new SearchResultCollection(found.Select(o => new SearchResult(SearchRoot._Entry(o), o, load)).ToList());
        }

        public SearchResult FindOne()
        {
            return FindAll().Cast<SearchResult>().FirstOrDefault();
        }

        public void Dispose()
        {
        }
    }

    public class SearchResultCollection : IEnumerable, IDisposable
    {
        private readonly List<SearchResult> _results;

        internal SearchResultCollection(List<SearchResult> results)
        {
            _results = results;
        }

        public int Count { get { return _results.Count; } }

        public IEnumerator GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class SearchResult
    {
        private readonly DirectoryEntry _entry;

        internal SearchResult(DirectoryEntry entry, DirObject obj, List<string> load)
        {
            _entry = entry;
            Properties = new ResultPropertyCollection();
            // adspath is present only when named in PropertiesToLoad or stored in the file; real
            // results always carry it.
            foreach (var name in load.Count == 0 ? obj.Attributes.Keys.ToList() : load)
            {
                var values = name.Equals("adspath", StringComparison.OrdinalIgnoreCase) ? new List<object> { entry.Path } : obj.Get(name);
                if (values.Count > 0)
                    Properties[name] = new ResultPropertyValueCollection(values);
            }
        }

        public string Path { get { return _entry.Path; } }

        public ResultPropertyCollection Properties { get; private set; }

        public DirectoryEntry GetDirectoryEntry()
        {
            return _entry;
        }
    }

    public class ResultPropertyCollection : Dictionary<string, ResultPropertyValueCollection>
    {
        public ResultPropertyCollection() : base(StringComparer.OrdinalIgnoreCase) { }

        public bool Contains(string propertyName)
        {
            return ContainsKey(propertyName);
        }
    }

    public class ResultPropertyValueCollection : List<object>
    {
        internal ResultPropertyValueCollection(IEnumerable<object> values) : base(values) { }
    }
}
