/*
 * Checks the entity framework against the shared test model: unique class keys in the registry,
 * the publish, link, navigate and delete cycle of an EntityContext, zombie clones, ID-list
 * helpers, and reading server-shaped JSON into client model types. Each test builds its own
 * context, so sizes and IDs start fresh.
 */
using System;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using Newtonsoft.Json;
using Xunit;
using Client = Com.JalteRix.VSR.UI.ClientModel;

namespace VSR.Tests
{
  public class EntityFrameworkTests
  {
    static readonly SchemaRegistry Model = TestEnv.Model;

    [Fact]
    public void RegisterGivesEverySchemaAUniqueClassKey()
    {
      var schemata = Model.GetRegisteredSchemata().ToList();
      Assert.True(schemata.Count >= 67);
      // Class keys are compared case-insensitively, so two keys differing only in case fail the
      // test.
      Assert.Equal(schemata.Count, schemata.Select(s => s.ClassKey).Distinct(StringComparer.OrdinalIgnoreCase).Count());
      Assert.All(schemata, s => Assert.False(s.Partial));
      Assert.Same(RoleAssignment.Schema, Model.GetRegisteredSchema(typeof(RoleAssignment)));
      Assert.Same(AppConfig.Schema, Model.GetRegisteredSchema("appconfig"));
    }

    [Fact]
    public void ContextPublishesLinksNavigatesAndDeletes()
    {
      var ctx = new EntityContext(Model);
      var owner = ctx.CreatePrivateEntity<RoleAssignment>();
      owner.DisplayName = "Team A";
      // A private entity has ID 0 until Publish assigns one.
      Assert.Equal(0, owner.ID);
      owner.Publish();
      var action = ctx.CreatePrivateEntity<ActionContext>();
      action.SetMyOwner(owner);
      action.Publish();
      Assert.True(owner.ID > 0 && action.ID > 0);
      Assert.Same(owner, action.GetMyOwner<RoleAssignment>());
      Assert.True(action.IsOwnedPrivate());

      var t1 = ctx.CreatePublishedEntity<Target>();
      var t2 = ctx.CreatePublishedEntity<Target>();
      foreach (var t in new TargetItem[] { t1, t2 })
      {
        var mn = ctx.CreatePublishedEntity<MNActionTarget>();
        mn.SetMyActionContext(action);
        mn.SetMyTargetItem(t);
      }
      Assert.Equal(new long[] { t1.ID, t2.ID }, action.MyTargets.Select(t => t.ID).OrderBy(i => i));
      Assert.Same(action, t1.MyMNActions.Single());
      // Six entities: owner, action, t1, t2 and the two MN rows.
      Assert.Equal(6, ctx.Size);

      ctx.DeleteEntity(t1);
      Assert.True(t1.IsZombie());
      Assert.Same(t2, action.MyTargets.Single());
      Assert.Single(ctx.GetEntities<MNActionTarget>());
      // Deleting t1 also forgets its MN row, leaving owner, action, t2 and one MN row: 6 - 2 = 4.
      Assert.Equal(4, ctx.Size);

      // published here under a new ID, an entity of another context leaves that context under its old ID
      var other = new EntityContext(Model);
      var kept = other.CreatePublishedEntity<Target>();
      var moved = other.CreatePublishedEntity<Target>();
      long movedID = moved.ID;
      moved.Publish(new EntityContext(Model));
      Assert.Same(kept, other.GetEntity<Target>(kept.ID));
      Assert.Null(other.GetEntity<Target>(movedID));
    }

    [Fact]
    public void ZombieCloneKeepsDataAndLeavesContextAlone()
    {
      var ctx = new EntityContext(Model);
      var target = ctx.CreatePublishedEntity<Target>();
      target.DisplayName = "srv01";
      var zombie = BaseEntity.CloneToZombie(target, true, true);
      zombie.DisplayName = "changed";

      Assert.True(zombie.IsZombie());
      Assert.Equal(target.ID, zombie.ID);
      Assert.Equal("srv01", ctx.GetEntity<Target>(target.ID).DisplayName);
      // The clone was never published here, so the context still holds only the target.
      Assert.Equal(1, ctx.Size);

    }

    [Fact]
    public void IDListMapsIDsToEntitiesSkippingUnknownOnes()
    {
      var ctx = new EntityContext(Model);
      var a = ctx.CreatePublishedEntity<TagItem>();
      var b = ctx.CreatePublishedEntity<TagItem>();
      // The list puts b first, includes the unknown ID 999, and repeats b.
      string list = string.Format("{0},999,{1},{0}", b.ID, a.ID);

      var tags = list.ToEntities<TagItem>(ctx, true).ToList();
      // The expected [a, b] means the unknown ID and the repeated b are dropped and the result is
      // in ascending ID order, since a was published first and got the lower ID.
      Assert.Equal(new[] { a, b }, tags);
      Assert.Equal(a.ID + "," + b.ID, tags.ToSerializedIDs());
      Assert.True(list.ContainsID(999));
      // IDs are matched as whole items, so 1 is not found in "11,12".
      Assert.False(IDList.ContainsID("11,12", 1));
    }

    [Fact]
    public void ClientModelReadsServerJson()
    {
      Client.Generated.Register();
      var ctx = new EntityContext(Model);
      var script = ctx.CreatePublishedEntity<PSScript>();
      script.DisplayName = "Get-Report.ps1";
      script.Comment = "monthly";
      var account = ctx.CreatePublishedEntity<RoleAssignment>();
      account.DisplayName = "ops";
      account.ClaimValue = "S-1-5-21-1";

      var clientScript = JsonConvert.DeserializeObject<Client.PSScript>(ServerJson(script));
      var clientAccount = JsonConvert.DeserializeObject<Client.RoleAssignment>(ServerJson(account));

      Assert.Equal(script.ID, clientScript.ID);
      Assert.Equal("Get-Report.ps1", clientScript.DisplayName);
      Assert.Equal("monthly", clientScript.Comment);
      Assert.Equal("S-1-5-21-1", clientAccount.ClaimValue);
    }

    // the entity as the OData service gives it: the schema's data properties by name
    static string ServerJson(BaseEntity e)
    {
      // Each value is read through the CLR property named like the schema's data property.
      var values = e.VirtualSchema.DataProperties.ToDictionary(p => p.Name, p => e.GetType().GetProperty(p.Name).GetValue(e));
      // The ID is set explicitly so it is present whether or not DataProperties lists it.
      values["ID"] = e.ID;
      return JsonConvert.SerializeObject(values);
    }
  }
}
