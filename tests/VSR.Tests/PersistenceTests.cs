/*
 * Saves and loads entity contexts as XML. The tests cover a full round trip through
 * EntityXMLHandler, refusal of foreign or missing files, primary and secondary copies with
 * fallback, ShrinkMode, a size-limited FileRepository of jobs, and the product and schema versions
 * kept by AppConfigHelper. The constructor gives each test instance its own temporary folder, and
 * Dispose deletes it with its content.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Helper;
using Com.JalteRix.VSR.Base.ModelData;
using Xunit;

namespace VSR.Tests
{
  public class PersistenceTests : IDisposable
  {
    static readonly SchemaRegistry Model = TestEnv.Model;
    /// <summary>
    /// A GUID in the name gives every test instance a folder of its own.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "vsr-persist-" + Guid.NewGuid().ToString("N"));
    readonly EntityXMLFileStreamProvider _provider = new EntityXMLFileStreamProvider();

    public PersistenceTests()
    {
      Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
      Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Builds entities linked in several ways: an owner reference, a tag ID list, a many-to-many
    /// link between an action and a target, and a job with a large report. The report text is
    /// returned through the out parameter for later comparison.
    /// </summary>
    static EntityContext SampleContext(out string report)
    {
      var ctx = new EntityContext(Model);
      var team = ctx.CreatePublishedEntity<RoleAssignment>();
      // Contains <, & and a double quote, which XML must escape.
      team.DisplayName = "Team <A> & \"B\"";
      team.Scope = ClaimScope.ActiveDirectory;
      var tag = ctx.CreatePublishedEntity<TagItem>();
      tag.DisplayName = "nightly";
      var action = ctx.CreatePrivateEntity<ActionContext>();
      action.SetMyOwner(team);
      action.IDLIST_Tags = IDList.ToSerializedIDs(tag.ID);
      action.Publish();
      var target = ctx.CreatePublishedEntity<Target>();
      var mn = ctx.CreatePublishedEntity<MNActionTarget>();
      mn.SetMyActionContext(action);
      mn.SetMyTargetItem(target);
      var job = ctx.CreatePublishedEntity<JobControl>();
      var sb = new StringBuilder();
      // Builds 5000 lines, each with non-ASCII letters, a tab, an ANSI escape sequence and CRLF,
      // so the report is large and full of characters XML treats specially.
      for (int i = 0; i < 5000; i++) sb.Append("line ").Append(i).Append(" \u00e4\u20ac\t\u001b[0m\r\n");
      report = sb.ToString();
      job.OutReportString = report;
      return ctx;
    }

    static string AsText(EntityContext ctx)
    {
      var writer = new StringWriter();
      new SerializerXML("test").SaveEntities(ctx, writer);
      return writer.ToString();
    }

    [Fact]
    public void EntityXmlRoundTripKeepsEveryEntity()
    {
      string report;
      var ctx = SampleContext(out report);
      string file = Path.Combine(_dir, "entities.xml");
      // SaveEntityXML returns the number of entities written, which must equal the number in the
      // context.
      Assert.Equal(ctx.Size, EntityXMLHandler.SaveEntityXML(ctx, _provider, file));

      var loaded = EntityXMLHandler.LoadEntityXML(_provider, file, Model);

      Assert.Equal(ctx.Size, loaded.Size);
      // Serialising both contexts to text the same way compares every field, beyond the spot
      // checks below.
      Assert.Equal(AsText(ctx), AsText(loaded));
      var action = loaded.GetEntities<ActionContext>().Single();
      var team = action.GetMyOwner<RoleAssignment>();
      Assert.Equal("Team <A> & \"B\"", team.DisplayName);
      Assert.Equal(ClaimScope.ActiveDirectory, team.Scope);
      // IDLIST_Tags holds a single serialised ID here, so it parses as one long.
      Assert.Equal("nightly", loaded.GetEntity<TagItem>(long.Parse(action.IDLIST_Tags)).DisplayName);
      Assert.Single(action.MyTargets);
      Assert.Equal(report, loaded.GetEntities<JobControl>().Single().OutReportString);
      // The loaded target's Created equals the original's, so timestamps survive the round trip.
      Assert.Equal(ctx.GetEntity<Target>(action.MyTargets.Single().ID).Created, action.MyTargets.Single().Created);
    }

    [Fact]
    public void LoadRefusesWhatIsNoEntityXml()
    {
      string file = Path.Combine(_dir, "broken.xml");
      File.WriteAllText(file, "<Other/>");
      // Well-formed XML with the wrong root gives InvalidDataException; a missing file only has to
      // throw.
      Assert.Throws<InvalidDataException>(() => EntityXMLHandler.LoadEntityXML(_provider, file, Model));
      Assert.ThrowsAny<Exception>(() => EntityXMLHandler.LoadEntityXML(_provider, Path.Combine(_dir, "missing.xml"), Model));
    }

    [Fact]
    public void SaveChangesWritesPrimaryAndSecondaryAndFallsBack()
    {
      string report;
      var ctx = SampleContext(out report);
      string primary = Path.Combine(_dir, "cfg.xml"), secondary = Path.Combine(_dir, "cfg.sec.xml");
      EntityXMLHandler.SaveEntityXML(ctx, _provider, primary);
      File.Copy(primary, secondary);

      var handler = new EntityXMLHandler(Model, _provider, primary, secondary, new Version(5, 2), null);
      // The primary is intact, so the handler loads from it.
      Assert.False(handler.IsLoadedFromSecondary);
      handler.GetCtx().CreatePublishedEntity<TagItem>().DisplayName = "added";
      // With false, a handler loaded from the primary rewrites both files.
      handler.SaveChanges(false);
      Assert.Contains("added", File.ReadAllText(primary));
      Assert.Contains("added", File.ReadAllText(secondary));

      File.WriteAllText(primary, "garbage");
      // A garbage primary makes the handler fall back to the secondary.
      var fallback = new EntityXMLHandler(Model, _provider, primary, secondary, new Version(5, 2), null);
      Assert.True(fallback.IsLoadedFromSecondary);
      // With false, a handler loaded from the secondary leaves the primary alone; with true it
      // rewrites the primary and clears IsLoadedFromSecondary.
      fallback.SaveChanges(false);
      Assert.Equal("garbage", File.ReadAllText(primary));
      fallback.SaveChanges(true);
      Assert.Contains("added", File.ReadAllText(primary));
      Assert.False(fallback.IsLoadedFromSecondary);

      File.WriteAllText(primary, "garbage");
      // With no secondary there is nothing to fall back to, so construction throws.
      Assert.ThrowsAny<Exception>(() => new EntityXMLHandler(Model, _provider, primary, "", new Version(5, 2), null));
    }

    [Fact]
    public void ShrinkModeLeavesOutUnusedProxies()
    {
      var ctx = new EntityContext(Model);
      var unused = ctx.CreatePublishedEntity<ParamProxy>();
      unused.ExtRef = "unused";
      var used = ctx.CreatePublishedEntity<ParamProxy>();
      used.ExtRef = "used";
      var value = ctx.CreatePublishedEntity<ParamValue>();
      value.MyParamProxy = used;

      var writer = new StringWriter();
      var serializer = new SerializerXML("shrink") { ShrinkMode = true };
      // Three entities exist, but only two are written: the proxy the value refers to, and the
      // value itself.
      Assert.Equal(2, serializer.SaveEntities(ctx, writer));
      Assert.Contains(">used<", writer.ToString());
      Assert.DoesNotContain(">unused<", writer.ToString());
    }

    [Fact]
    public void FileRepositoryKeepsJobsUpToItsLimit()
    {
      var ctx = new EntityContext(Model);
      // The last argument is the limit of 2, so the third Add throws.
      var repo = new FileRepository<JobControl>(Model, "Export", Path.Combine(_dir, "queue"), 2);
      for (int i = 1; i <= 2; i++)
      {
        var job = ctx.CreatePublishedEntity<JobControl>();
        job.OutReportString = "report " + i;
        repo.Add(job, job.ID.ToString());
      }
      Assert.Throws<Exception>(() => repo.Add(ctx.CreatePublishedEntity<JobControl>(), "3"));

      var reopened = new FileRepository<JobControl>(Model, "Export", Path.Combine(_dir, "queue"), 2);
      // After sorting, names[1] is the entry of the second job, whose report is checked.
      var names = reopened.Load().OrderBy(n => n).ToList();
      Assert.Equal(2, reopened.Count);
      Assert.Equal("report 2", reopened.Read(names[1]).OutReportString);

      // RepoSpecificInfo gives the file behind a name; corrupting that file makes Read throw.
      File.WriteAllText(reopened.RepoSpecificInfo(names[0]), "<broken");
      Assert.ThrowsAny<Exception>(() => reopened.Read(names[0]));
      // Faulty leaves the file under its name with .err appended, and Load no longer lists it.
      reopened.Faulty(names[0]);
      Assert.True(File.Exists(reopened.RepoSpecificInfo(names[0]) + ".err"));
      Assert.Single(reopened.Load());
    }

    [Fact]
    public void AppConfigHelperKeepsProductAndSchemaVersion()
    {
      var ctx = new EntityContext(Model);
      AppConfigHelper.AddProductVersionCfg(ctx, new Version(5, 2, 6183, 1)).DisplayName = "ScriptRunner";
      AppConfigHelper.AddSchemaUpdate(ctx, new Version(5, 2, 6183, 1), new Version(3, 0), new Version(3, 1));
      string file = Path.Combine(_dir, "app.xml");
      EntityXMLHandler.SaveEntityXML(ctx, _provider, file);

      // A handler built on the loaded context reads SchemaVersion from the schema update entry:
      // the new version 3.1, not the old 3.0.
      var handler = new EntityXMLHandler(EntityXMLHandler.LoadEntityXML(_provider, file, Model), _provider, file, new Version(5, 2));
      Assert.Equal("5.2.6183.1", AppConfigHelper.ReadProductVersionCfg(handler.GetCtx()).CfgValue1);
      Assert.Equal(new Version(3, 1), handler.SchemaVersion);
      // A context with no such entry reads as 0.0.
      Assert.Equal(new Version(0, 0), AppConfigHelper.ReadSchemaVersion(new EntityContext(Model)));
    }
  }
}
