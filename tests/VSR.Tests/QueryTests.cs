/*
 * Asks QueryHandler for selection data as the service does, over a fresh entity context and
 * service environment per test. The directory is read from directory.json under
 * TestEnv.WindowsRoot. Ask sends a request as tester through GetQueryData, Keys checks that the
 * result has no error and splits its keys, and Dir builds directory queries with shared defaults.
 * The tests cover lists, choice files, group members, OU contents, attribute and account-flag
 * filters, nested group membership, the cache of non-realtime queries, and the users file behind
 * Services.ValidateUser.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Com.JalteRix.Util.DirectoryServices;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.Queries;
using Xunit;

namespace VSR.Tests
{
  // selections as the service asks them: QueryHandler.GetQueryData over a context, choice files and the directory stand-in
  public class QueryTests
  {
    /// <summary>
    /// Each instance gets its own environment name, so choice folders do not mix between tests.
    /// </summary>
    readonly AppEnv _env = TestEnv.ServiceEnv("query-" + Guid.NewGuid().ToString("N"));
    readonly EntityContext _ctx = new EntityContext(TestEnv.Model);
    readonly QueryHandler _handler;

    const string Schema = "CN=Schema,CN=Configuration,DC=corp,DC=example";
    /// <summary>
    /// Describes one domain with OUs Sales and IT, four users, two groups that hold each other as
    /// members, and three computers, two in IT and one in Sales. Only dan has a userAccountControl,
    /// and carol and dan have no objectSid.
    /// </summary>
    static readonly string Directory0 = @"{ ""domains"": [ ""corp.example"" ], ""objects"": [
      { ""distinguishedName"": ""DC=corp,DC=example"", ""objectCategory"": ""CN=Domain-DNS," + Schema + @""" },
      { ""distinguishedName"": ""OU=Sales,DC=corp,DC=example"", ""objectCategory"": ""CN=Organizational-Unit," + Schema + @""" },
      { ""distinguishedName"": ""OU=IT,DC=corp,DC=example"", ""objectCategory"": ""CN=Organizational-Unit," + Schema + @""" },
      { ""distinguishedName"": ""CN=Alice Smith,OU=Sales,DC=corp,DC=example"", ""objectCategory"": ""CN=Person," + Schema + @""",
        ""sAMAccountName"": ""alice"", ""mail"": ""alice@corp.example"", ""objectSid"": ""S-1-5-21-10-20-30-1101"" },
      { ""distinguishedName"": ""CN=Bob Jones,OU=Sales,DC=corp,DC=example"", ""objectCategory"": ""CN=Person," + Schema + @""",
        ""sAMAccountName"": ""bob"", ""mail"": ""bob@corp.example"", ""objectSid"": ""S-1-5-21-10-20-30-1102"" },
      { ""distinguishedName"": ""CN=Carol White,OU=IT,DC=corp,DC=example"", ""objectCategory"": ""CN=Person," + Schema + @""",
        ""sAMAccountName"": ""carol"", ""mail"": ""carol@corp.example"" },
      { ""distinguishedName"": ""CN=Dan Gray,OU=IT,DC=corp,DC=example"", ""objectCategory"": ""CN=Person," + Schema + @""",
        ""sAMAccountName"": ""dan"", ""userAccountControl"": 514 },
      { ""distinguishedName"": ""CN=Sales Team,OU=Sales,DC=corp,DC=example"", ""objectCategory"": ""CN=Group," + Schema + @""", ""objectSid"": ""S-1-5-21-10-20-30-2001"",
        ""sAMAccountName"": ""salesteam"", ""member"": [ ""CN=Alice Smith,OU=Sales,DC=corp,DC=example"", ""CN=Bob Jones,OU=Sales,DC=corp,DC=example"", ""CN=All Staff,OU=IT,DC=corp,DC=example"" ] },
      { ""distinguishedName"": ""CN=All Staff,OU=IT,DC=corp,DC=example"", ""objectCategory"": ""CN=Group," + Schema + @""", ""objectSid"": ""S-1-5-21-10-20-30-2002"",
        ""sAMAccountName"": ""allstaff"", ""member"": [ ""CN=Sales Team,OU=Sales,DC=corp,DC=example"" ] },
      { ""distinguishedName"": ""CN=PC1,OU=IT,DC=corp,DC=example"", ""objectCategory"": ""CN=Computer," + Schema + @""",
        ""sAMAccountName"": ""PC1$"", ""dNSHostName"": ""pc1.corp.example"" },
      { ""distinguishedName"": ""CN=PC2,OU=IT,DC=corp,DC=example"", ""objectCategory"": ""CN=Computer," + Schema + @""",
        ""sAMAccountName"": ""PC2$"", ""dNSHostName"": ""pc2.corp.example"" },
      { ""distinguishedName"": ""CN=PC3,OU=Sales,DC=corp,DC=example"", ""objectCategory"": ""CN=Computer," + Schema + @""",
        ""sAMAccountName"": ""PC3$"", ""dNSHostName"": ""pc3.corp.example"" }
    ] }";

    public QueryTests()
    {
      // The directory file is written before the handler is built, so every test starts from
      // Directory0.
      WriteDirectory(Directory0);
      _handler = new QueryHandler(_env, _ctx, new CredBucketMulti(null), null);
    }

    static void WriteDirectory(string text)
    {
      Directory.CreateDirectory(Path.Combine(TestEnv.WindowsRoot, "directory"));
      File.WriteAllText(Path.Combine(TestEnv.WindowsRoot, "directory", "directory.json"), text);
    }

    static QueryResult Ask(QueryHandler handler, ISelection sel, string filter = "", ActionContextItem action = null)
    {
      return handler.GetQueryData(new RequestInfo("tester", true), action, sel, filter, null);
    }

    static string[] Keys(QueryResult r)
    {
      Assert.False(r.HasError, r.ErrorMsg);
      // Keys are separated by newlines, and empty entries are dropped.
      return r.KeySet.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    QueryDir Dir(DirSearchOptions search, string scope, string domain = "corp.example")
    {
      var q = _ctx.CreatePublishedEntity<QueryDir>();
      q.DisplayName = "AD " + search;
      q.OptDirSearch = search;
      q.ValDirScope = scope;
      q.OptDirDomain = domain;
      // Queries key by simple name and display with the SAMCNPlugNChug format unless a test
      // changes this.
      q.OptDirKey = DirKeyOptions.SimpleName;
      q.OptDirDisplay = DirDisplayOptions.SAMCNPlugNChug;
      return q;
    }

    [Fact]
    public void AListGivesItsEntriesFiltered()
    {
      var list = _ctx.CreatePublishedEntity<SelectionList>();
      list.Keys = "red\ngreen\nblue";
      list.Displays = "Red colour\nGreen colour\nBlue colour";
      Assert.Equal(new[] { "red", "green", "blue" }, Keys(Ask(_handler, list)));
      // The filter "gre" leaves only green, and DisplaySet holds green's display text.
      var r = Ask(_handler, list, "gre");
      Assert.Equal(new[] { "green" }, Keys(r));
      Assert.Equal("Green colour", r.DisplaySet);
    }

    [Fact]
    public void AChoiceGivesTheLinesOfItsFileAndSetChoiceRewritesIt()
    {
      string folder = Path.Combine(_env.GetRoamingDataFolder(), AppStrings.DefaultParamsDir, AppStrings.DefaultChoicesDir);
      Directory.CreateDirectory(folder);
      // The blank line is not a choice, so three keys come back.
      File.WriteAllLines(Path.Combine(folder, "Servers.txt"), new[] { "srv1", "srv2", "", "srv3" });
      // Creates SelectionChoice entities for the files in the choices folder, each named after its
      // file without .txt.
      _handler.SyncASRChoiceRefs(true);
      var choice = _ctx.GetEntities<SelectionChoice>().Single(c => c.ChoiceName == "Servers");
      Assert.Equal(new[] { "srv1", "srv2", "srv3" }, Keys(Ask(_handler, choice)));

      _handler.SetChoice("Servers", new[] { "web1", "web2" }, null);
      // SetChoice rewrites the file line by line, and the existing choice entity then reads the
      // new content.
      Assert.Equal(new[] { "web1", "web2" }, File.ReadAllLines(Path.Combine(folder, "Servers.txt")));
      Assert.Equal(new[] { "web2" }, Keys(Ask(_handler, choice, "2")));
    }

    [Fact]
    public void ADirectoryQueryGivesMembersOfAGroupAndComputersUnderAnOU()
    {
      var members = Dir(DirSearchOptions.dirOptMembers, "CN=Sales Team,OU=Sales,DC=corp,DC=example");
      members.OptDirFltElemType = DirFltElemTypes.AD_Users;
      // Only users are kept, so All Staff, a group that is a member of Sales Team, is left out.
      var r = Ask(_handler, members);
      Assert.Equal(new[] { "alice", "bob" }, Keys(r).OrderBy(k => k));
      Assert.Contains("alice: Alice Smith (alice@corp.example)", r.DisplaySet.Split('\n'));
      members.OptDirFltNested = true;   // Sales Team and All Staff hold each other
      // With nesting on, the search must still end despite the cycle between the two groups, and
      // it adds no users.
      Assert.Equal(new[] { "alice", "bob" }, Keys(Ask(_handler, members)).OrderBy(k => k));

      var computers = Dir(DirSearchOptions.ADComputers, "OU=IT,DC=corp,DC=example");
      computers.OptDirKey = DirKeyOptions.LDAPString;
      computers.OptDirDisplay = DirDisplayOptions.CustomFormat;
      computers.OptDirCustomDisplay = "[name] on [dNSHostName]";
      r = Ask(_handler, computers);
      // OU=IT holds PC1 and PC2, while PC3 is in Sales. With LDAPString the key is the
      // distinguished name.
      Assert.Equal(new[] { "CN=PC1,OU=IT,DC=corp,DC=example", "CN=PC2,OU=IT,DC=corp,DC=example" }, Keys(r).OrderBy(k => k));
      // [name] and [dNSHostName] in the custom format are replaced by the attribute values.
      Assert.Contains("PC2 on pc2.corp.example", r.DisplaySet.Split('\n'));
      // The filter pc2 leaves only PC2.
      Assert.Equal(new[] { "CN=PC2,OU=IT,DC=corp,DC=example" }, Keys(Ask(_handler, computers, "pc2")));

      var users = Dir(DirSearchOptions.ADUsers, "");
      users.OptDirFltAttribute = "mail";
      // The attribute filter takes a wildcard, and carol@* matches only carol's mail.
      users.OptDirFltValue = "carol@*";
      Assert.Equal(new[] { "carol" }, Keys(Ask(_handler, users)));

      var elsewhere = Dir(DirSearchOptions.ADUsers, "", "nowhere.example");
      r = Ask(_handler, elsewhere);
      // An unknown domain comes back as an error inside the result, not as an exception.
      Assert.True(r.HasError);
      Assert.Contains("'nowhere.example' does not exist", r.ErrorMsg);
    }

    // the AD library composes account-flag filters as (&<base>(!(userAccountControl:<rule>:=2)))
    [Fact]
    public void AccountFlagSearchesFindEnabledAndDisabledUsers()
    {
      // A search for every user with the default flags leaves out dan, the only account with a
      // userAccountControl.
      using (var dom = ADDomain.GetDomain("corp.example"))
      {
        var enabled = dom.FindUsers("*", ADSearchScope.SubTree).Values.Select(u => u.SAMAccountName).OrderBy(n => n);
        Assert.Equal(new[] { "alice", "bob", "carol" }, enabled);
      }
      var disabled = Dir(DirSearchOptions.ADUsers, "");
      disabled.OptDirFltUserProp = DirFltUserProps.fltOnlyDisabled;
      // fltOnlyDisabled gives the opposite set.
      Assert.Equal(new[] { "dan" }, Keys(Ask(_handler, disabled)));
    }

    // the groups of an object come from its tokenGroups: all groups it is a member of, nested ones included, and Everyone
    [Fact]
    public void TheGroupsOfAUserIncludeNestedGroupsAndEveryone()
    {
      using (var dom = ADDomain.GetDomain("corp.example"))
      {
        var alice = (ADObject)dom.FindUser("alice", ADSearchScope.SubTree);
        // Sales Team holds alice and All Staff holds Sales Team, so her groups are both group SIDs
        // plus S-1-1-0, Everyone.
        Assert.Equal(new[] { "S-1-1-0", "S-1-5-21-10-20-30-2001", "S-1-5-21-10-20-30-2002" }, alice.GetGroups().Keys.OrderBy(k => k));
      }
      var memberOf = Dir(DirSearchOptions.dirOptMemberOf, "CN=Alice Smith,OU=Sales,DC=corp,DC=example");
      // Keys use the group's sAMAccountName where there is one, and the SID for Everyone; ordinal
      // order puts the upper-case S before the lower-case names.
      Assert.Equal(new[] { "S-1-1-0", "allstaff", "salesteam" }, Keys(Ask(_handler, memberOf)).OrderBy(k => k, StringComparer.Ordinal));
    }

    [Fact]
    public void ANonRealtimeQueryIsServedFromItsCacheUntilItIsMarkedDirty()
    {
      var users = Dir(DirSearchOptions.ADUsers, "OU=Sales,DC=corp,DC=example");
      // With Realtime off, the handler serves this query from its cache.
      users.Realtime = false;
      var action = _ctx.CreatePublishedEntity<ActionContext>();
      using (var workers = new PMWorkerFactory())
      {
        // Start runs the handler's background work on the worker factory; the spin waits up to 10
        // seconds for the first fill of the cache.
        _handler.Start(workers, 50);
        SpinWait.SpinUntil(() => users.RT_Cached && !users.RT_CacheDirty, 10000);
        Assert.Equal(new[] { "alice", "bob" }, Keys(Ask(_handler, users, "", action)).OrderBy(k => k));

        // The Replace depends on Directory0's exact spacing around the colon. Renaming bob changes
        // the directory file but not the cached answer.
        WriteDirectory(Directory0.Replace("\"sAMAccountName\": \"bob\"", "\"sAMAccountName\": \"robert\""));
        Assert.Equal(new[] { "alice", "bob" }, Keys(Ask(_handler, users, "", action)).OrderBy(k => k));

        // Marking the query changed makes the background work refresh it; once the dirty flag
        // clears, the answer shows robert.
        _handler.NotifyQueryChanged(users, true);
        Assert.True(SpinWait.SpinUntil(() => !users.RT_CacheDirty, 10000));
        Assert.Equal(new[] { "alice", "robert" }, Keys(Ask(_handler, users, "", action)).OrderBy(k => k));
      }
    }

    [Fact]
    public void ValidateUserChecksTheUsersFile()
    {
      // The users file holds DOMAIN\name:password lines, and validation accepts this account only
      // with its password.
      File.AppendAllText(Path.Combine(TestEnv.WindowsRoot, "users"), "CORP\\dave:dave-pass\n");
      Assert.True(Services.ValidateUser(@"CORP\dave", "dave-pass", false));
      Assert.False(Services.ValidateUser(@"CORP\dave", "wrong", false));
    }
  }
}
