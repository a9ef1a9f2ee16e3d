/*
 * Defines an entity whose values live in hidden _PROP fields, while its property setters pass each
 * real change to a matching SchemaProperties descriptor instead of writing the field. The static
 * constructor creates only a partial EntitySchema. The first read of Schema finishes it on top of
 * the ActionContextItem schema and fills the descriptors for 28 data properties and four
 * navigations. Related arguments, user credential, targets and selection choice are reached by
 * navigating those descriptors, and each result passes through an overridable filter hook.
 * SetComputedProps then derives the runtime RT_ lists from targets, arguments and the credential,
 * and the script shortcut prefers a script sequence over a proxy's script.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.Base.ModelData
  {
  public class ActionContext : ActionContextItem, IOwner
    {
    /// <summary>
    /// Backing fields are hidden from the debugger, so the watch window shows only the public
    /// properties. Each field is read by its getter, but no setter below assigns it directly.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string ImportModules_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool Published_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected AuthMethod PSAuth_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool Verbose_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool Insensitive_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Owner_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Schedule_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool IsScheduled_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected DateTime ScheduleEnd_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected long ScheduleExcluded_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected ScheduleFeedback RT_ScheduleState_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string PSConfigName_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool ReportWidthLarge_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool ReportSizeLarge_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string SetChoice_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string AddPSSnapIns_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected int TimeoutSecs_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string UriApplicationName_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool PreferMyUserCredential_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string ParameterSetSelection_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string AdminNotiRecs_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected ImplicationType AdminNotiSwitcher_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool DelegateRequireReason_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool ImplicitRemoting_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool ImplicitWithImport_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string ImplicitImports_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected ActionSyncMode SyncMode_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected ActionSyncAction SyncAction_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected long MyUserCredential_ID_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected long MySelectionChoice_ID_PROP;

    /// <summary>
    /// Sets every backing field to an empty default: strings to "", flags to false, numbers and IDs
    /// to 0, ScheduleEnd to DateTime.MinValue and enums to the listed members. These are plain
    /// field writes, so none of them goes through SetData.
    /// </summary>
    public ActionContext()
      {
      ImportModules_PROP = "";
      Published_PROP = false;
      // Overwritten by Initialize_ActionContext at the end of the constructor, so a new instance
      // ends up with AuthMethod.Default rather than Basic.
      PSAuth_PROP = AuthMethod.Basic;
      Verbose_PROP = false;
      Insensitive_PROP = false;
      Owner_PROP = "";
      Schedule_PROP = "";
      IsScheduled_PROP = false;
      ScheduleEnd_PROP = default(DateTime);
      ScheduleExcluded_PROP = 0L;
      RT_ScheduleState_PROP = ScheduleFeedback.schOK;
      PSConfigName_PROP = "";
      ReportWidthLarge_PROP = false;
      ReportSizeLarge_PROP = false;
      SetChoice_PROP = "";
      AddPSSnapIns_PROP = "";
      TimeoutSecs_PROP = 0;
      UriApplicationName_PROP = "";
      PreferMyUserCredential_PROP = false;
      ParameterSetSelection_PROP = "";
      AdminNotiRecs_PROP = "";
      AdminNotiSwitcher_PROP = ImplicationType.Never;
      DelegateRequireReason_PROP = false;
      ImplicitRemoting_PROP = false;
      ImplicitWithImport_PROP = false;
      ImplicitImports_PROP = "";
      SyncMode_PROP = ActionSyncMode.asmOff;
      SyncAction_PROP = ActionSyncAction.asaCancel;
      MyUserCredential_ID_PROP = 0L;
      MySelectionChoice_ID_PROP = 0L;
      // Runs last, so its assignments take precedence over the defaults above.
      Initialize_ActionContext();
      }

    private void Initialize_ActionContext()
      {
      PSAuth_PROP = AuthMethod.Default;
      }

    /// <summary>
    /// Factory handed to the EntitySchema in InitializeSchema, so the schema can construct
    /// instances of this type.
    /// </summary>
    internal static ActionContext CreateEntity()
      {
      return new ActionContext();
      }

    public virtual string ImportModules
      {
      get { return ImportModules_PROP; }
      // Like every simple property below, the setter returns early when the value is unchanged.
      // For strings, == compares contents, so SetData is reached only for a real change. The
      // descriptor used here is assigned in InitializeSchema, and only when Schema is first read.
      set
        {
        if (ImportModules_PROP == value)
          return;
        SchemaProperties.ImportModules.SetData(this, value);
        }
      }

    public virtual bool Published
      {
      get { return Published_PROP; }
      set
        {
        if (Published_PROP == value)
          return;
        SchemaProperties.Published.SetData(this, value);
        }
      }

    /// <summary>
    /// An enum property whose descriptor is registered as int in InitializeSchema. The schema side
    /// sees the integer form of AuthMethod, not the enum name.
    /// </summary>
    public virtual AuthMethod PSAuth
      {
      get { return PSAuth_PROP; }
      set
        {
        if (PSAuth_PROP == value)
          return;
        SchemaProperties.PSAuth.SetData(this, value);
        }
      }

    public virtual bool Verbose
      {
      get { return Verbose_PROP; }
      set
        {
        if (Verbose_PROP == value)
          return;
        SchemaProperties.Verbose.SetData(this, value);
        }
      }

    public virtual bool Insensitive
      {
      get { return Insensitive_PROP; }
      set
        {
        if (Insensitive_PROP == value)
          return;
        SchemaProperties.Insensitive.SetData(this, value);
        }
      }

    public virtual string Owner
      {
      get { return Owner_PROP; }
      set
        {
        if (Owner_PROP == value)
          return;
        SchemaProperties.Owner.SetData(this, value);
        }
      }

    public virtual string Schedule
      {
      get { return Schedule_PROP; }
      set
        {
        if (Schedule_PROP == value)
          return;
        SchemaProperties.Schedule.SetData(this, value);
        }
      }

    public virtual bool IsScheduled
      {
      get { return IsScheduled_PROP; }
      set
        {
        if (IsScheduled_PROP == value)
          return;
        SchemaProperties.IsScheduled.SetData(this, value);
        }
      }

    /// <summary>
    /// Until it is assigned, this holds DateTime.MinValue from the constructor. DateTime equality
    /// is exact to the tick, so a value that differs by any fraction still goes on to SetData.
    /// </summary>
    public virtual DateTime ScheduleEnd
      {
      get { return ScheduleEnd_PROP; }
      set
        {
        if (ScheduleEnd_PROP == value)
          return;
        SchemaProperties.ScheduleEnd.SetData(this, value);
        }
      }

    public virtual long ScheduleExcluded
      {
      get { return ScheduleExcluded_PROP; }
      set
        {
        if (ScheduleExcluded_PROP == value)
          return;
        SchemaProperties.ScheduleExcluded.SetData(this, value);
        }
      }

    /// <summary>
    /// Starts as schOK. Like the other enum properties, it is registered with the schema as int.
    /// </summary>
    public virtual ScheduleFeedback RT_ScheduleState
      {
      get { return RT_ScheduleState_PROP; }
      set
        {
        if (RT_ScheduleState_PROP == value)
          return;
        SchemaProperties.RT_ScheduleState.SetData(this, value);
        }
      }

    public virtual string PSConfigName
      {
      get { return PSConfigName_PROP; }
      set
        {
        if (PSConfigName_PROP == value)
          return;
        SchemaProperties.PSConfigName.SetData(this, value);
        }
      }

    public virtual bool ReportWidthLarge
      {
      get { return ReportWidthLarge_PROP; }
      set
        {
        if (ReportWidthLarge_PROP == value)
          return;
        SchemaProperties.ReportWidthLarge.SetData(this, value);
        }
      }

    public virtual bool ReportSizeLarge
      {
      get { return ReportSizeLarge_PROP; }
      set
        {
        if (ReportSizeLarge_PROP == value)
          return;
        SchemaProperties.ReportSizeLarge.SetData(this, value);
        }
      }

    public virtual string SetChoice
      {
      get { return SetChoice_PROP; }
      set
        {
        if (SetChoice_PROP == value)
          return;
        SchemaProperties.SetChoice.SetData(this, value);
        }
      }

    public virtual string AddPSSnapIns
      {
      get { return AddPSSnapIns_PROP; }
      set
        {
        if (AddPSSnapIns_PROP == value)
          return;
        SchemaProperties.AddPSSnapIns.SetData(this, value);
        }
      }

    /// <summary>
    /// The setter does no range check, so 0 from the constructor and negative values pass to
    /// SetData unchanged.
    /// </summary>
    public virtual int TimeoutSecs
      {
      get { return TimeoutSecs_PROP; }
      set
        {
        if (TimeoutSecs_PROP == value)
          return;
        SchemaProperties.TimeoutSecs.SetData(this, value);
        }
      }

    public virtual string UriApplicationName
      {
      get { return UriApplicationName_PROP; }
      set
        {
        if (UriApplicationName_PROP == value)
          return;
        SchemaProperties.UriApplicationName.SetData(this, value);
        }
      }

    public virtual bool PreferMyUserCredential
      {
      get { return PreferMyUserCredential_PROP; }
      set
        {
        if (PreferMyUserCredential_PROP == value)
          return;
        SchemaProperties.PreferMyUserCredential.SetData(this, value);
        }
      }

    public virtual string ParameterSetSelection
      {
      get { return ParameterSetSelection_PROP; }
      set
        {
        if (ParameterSetSelection_PROP == value)
          return;
        SchemaProperties.ParameterSetSelection.SetData(this, value);
        }
      }

    public virtual string AdminNotiRecs
      {
      get { return AdminNotiRecs_PROP; }
      set
        {
        if (AdminNotiRecs_PROP == value)
          return;
        SchemaProperties.AdminNotiRecs.SetData(this, value);
        }
      }

    /// <summary>
    /// Starts as ImplicationType.Never and is registered as int, like the other enums.
    /// </summary>
    public virtual ImplicationType AdminNotiSwitcher
      {
      get { return AdminNotiSwitcher_PROP; }
      set
        {
        if (AdminNotiSwitcher_PROP == value)
          return;
        SchemaProperties.AdminNotiSwitcher.SetData(this, value);
        }
      }

    public virtual bool DelegateRequireReason
      {
      get { return DelegateRequireReason_PROP; }
      set
        {
        if (DelegateRequireReason_PROP == value)
          return;
        SchemaProperties.DelegateRequireReason.SetData(this, value);
        }
      }

    public virtual bool ImplicitRemoting
      {
      get { return ImplicitRemoting_PROP; }
      set
        {
        if (ImplicitRemoting_PROP == value)
          return;
        SchemaProperties.ImplicitRemoting.SetData(this, value);
        }
      }

    public virtual bool ImplicitWithImport
      {
      get { return ImplicitWithImport_PROP; }
      set
        {
        if (ImplicitWithImport_PROP == value)
          return;
        SchemaProperties.ImplicitWithImport.SetData(this, value);
        }
      }

    public virtual string ImplicitImports
      {
      get { return ImplicitImports_PROP; }
      set
        {
        if (ImplicitImports_PROP == value)
          return;
        SchemaProperties.ImplicitImports.SetData(this, value);
        }
      }

    public virtual ActionSyncMode SyncMode
      {
      get { return SyncMode_PROP; }
      set
        {
        if (SyncMode_PROP == value)
          return;
        SchemaProperties.SyncMode.SetData(this, value);
        }
      }

    public virtual ActionSyncAction SyncAction
      {
      get { return SyncAction_PROP; }
      set
        {
        if (SyncAction_PROP == value)
          return;
        SchemaProperties.SyncAction.SetData(this, value);
        }
      }

    /// <summary>
    /// Has no setter and no cache. Every read runs GetMyArguments again.
    /// </summary>
    public virtual IEnumerable<ParamValueItem> MyArguments
      {
      get { return GetMyArguments(); }
      }

    /// <summary>
    /// Navigates the MyArguments descriptor and then passes the result through
    /// FilterGetMyArguments. A subclass override therefore shapes the arguments for every caller,
    /// SetComputedProps included.
    /// </summary>
    public virtual IEnumerable<ParamValueItem> GetMyArguments()
      {
      IEnumerable<ParamValueItem> result = NavigateN<ParamValueItem>(ParamValueItem.Schema, SchemaProperties.MyArguments);
      result = FilterGetMyArguments(result);
      return result;
      }

    /// <summary>
    /// Identity hook that returns the navigation result as is. The other Filter* methods follow the
    /// same pattern for their navigations.
    /// </summary>
    protected virtual IEnumerable<ParamValueItem> FilterGetMyArguments(IEnumerable<ParamValueItem> result)
      {
      return result;
      }

    /// <summary>
    /// Links an argument by handing it, with the MyArguments descriptor, to AddToOpposite. There is
    /// no local list here, and MyArguments re-reads the navigation each time.
    /// </summary>
    public void More_MyArguments(ParamValueItem toAdd)
      {
      AddToOpposite(toAdd, SchemaProperties.MyArguments);
      }

    public virtual UserCredentials MyUserCredential
      {
      get { return GetMyUserCredential(); }
      set { SetMyUserCredential(value); }
      }

    /// <summary>
    /// Resolves the single credential with Navigate1 on the MyUserCredential descriptor, which the
    /// schema ties to MyUserCredential_ID_PROP, and then applies the filter hook.
    /// </summary>
    public virtual UserCredentials GetMyUserCredential()
      {
      UserCredentials result = Navigate1<UserCredentials>(UserCredentials.Schema, SchemaProperties.MyUserCredential);
      result = FilterGetMyUserCredential(result);
      return result;
      }

    protected virtual UserCredentials FilterGetMyUserCredential(UserCredentials result)
      {
      return result;
      }

    /// <summary>
    /// Stores only the ID: null maps to 0 and an entity maps to its ID. Because this goes through
    /// the MyUserCredential_ID setter, assigning an entity with the current ID does nothing.
    /// </summary>
    public virtual void SetMyUserCredential(UserCredentials value)
      {
      MyUserCredential_ID = (value == null) ? 0L : value.ID;
      }

    /// <summary>
    /// Raw foreign key for the credential link. Setting it changes the same relation as
    /// MyUserCredential, and SetData receives the long ID rather than an entity.
    /// </summary>
    public virtual long MyUserCredential_ID
      {
      get { return MyUserCredential_ID_PROP; }
      set
        {
        if (MyUserCredential_ID_PROP == value)
          return;
        SchemaProperties.MyUserCredential.SetData(this, value);
        }
      }

    public virtual IEnumerable<TargetItem> MyTargets
      {
      get { return GetMyTargets(); }
      }

    /// <summary>
    /// The MN descriptor is cast to SchemaNavRProperty to match the NavigateN overload. The
    /// filtered sequence returned here is what SetComputedProps builds every target list from.
    /// </summary>
    public virtual IEnumerable<TargetItem> GetMyTargets()
      {
      IEnumerable<TargetItem> result = NavigateN<TargetItem>(TargetItem.Schema, (SchemaNavRProperty)SchemaProperties.MyTargets);
      result = FilterGetMyTargets(result);
      return result;
      }

    protected virtual IEnumerable<TargetItem> FilterGetMyTargets(IEnumerable<TargetItem> result)
      {
      return result;
      }

    public virtual SelectionChoice MySelectionChoice
      {
      get { return GetMySelectionChoice(); }
      set { SetMySelectionChoice(value); }
      }

    /// <summary>
    /// Same flow as GetMyUserCredential, but over MySelectionChoice_ID_PROP and the SelectionChoice
    /// schema.
    /// </summary>
    public virtual SelectionChoice GetMySelectionChoice()
      {
      SelectionChoice result = Navigate1<SelectionChoice>(SelectionChoice.Schema, SchemaProperties.MySelectionChoice);
      result = FilterGetMySelectionChoice(result);
      return result;
      }

    protected virtual SelectionChoice FilterGetMySelectionChoice(SelectionChoice result)
      {
      return result;
      }

    /// <summary>
    /// Null clears the link to 0, and the MySelectionChoice_ID setter skips the call when the ID is
    /// unchanged.
    /// </summary>
    public virtual void SetMySelectionChoice(SelectionChoice value)
      {
      MySelectionChoice_ID = (value == null) ? 0L : value.ID;
      }

    public virtual long MySelectionChoice_ID
      {
      get { return MySelectionChoice_ID_PROP; }
      set
        {
        if (MySelectionChoice_ID_PROP == value)
          return;
        SchemaProperties.MySelectionChoice.SetData(this, value);
        }
      }

    /// <summary>
    /// Works in two phases. With isPartial true, as called from the static constructor, it only
    /// creates RawSchema, once, with CreateEntity as the factory. With isPartial false, as on each
    /// Schema read, it also finishes the schema while RawSchema.Partial is true.
    /// </summary>
    private static void InitializeSchema(bool isPartial = true)
      {
      if (RawSchema == null)
        RawSchema = new EntitySchema(typeof(ActionContext), CreateEntity, "actioncontext", "ActionContext");

      if (!isPartial && RawSchema.Partial)
        {
        // Related types below are passed by their RawSchema rather than Schema, so this step never
        // calls their Schema getters.
        EntitySchema schema = RawSchema.FinishSchema(ActionContextItem.Schema);
        SchemaProperties.ImportModules = schema.AddDataProperty(typeof(string), "ImportModules");
        SchemaProperties.Published = schema.AddDataProperty(typeof(bool), "Published");
        // PSAuth, RT_ScheduleState, AdminNotiSwitcher, SyncMode and SyncAction are registered as
        // int, even though the properties are enum-typed.
        SchemaProperties.PSAuth = schema.AddDataProperty(typeof(int), "PSAuth");
        SchemaProperties.Verbose = schema.AddDataProperty(typeof(bool), "Verbose");
        SchemaProperties.Insensitive = schema.AddDataProperty(typeof(bool), "Insensitive");
        SchemaProperties.Owner = schema.AddDataProperty(typeof(string), "Owner");
        SchemaProperties.Schedule = schema.AddDataProperty(typeof(string), "Schedule");
        SchemaProperties.IsScheduled = schema.AddDataProperty(typeof(bool), "IsScheduled");
        SchemaProperties.ScheduleEnd = schema.AddDataProperty(typeof(DateTime), "ScheduleEnd");
        SchemaProperties.ScheduleExcluded = schema.AddDataProperty(typeof(long), "ScheduleExcluded");
        SchemaProperties.RT_ScheduleState = schema.AddDataProperty(typeof(int), "RT_ScheduleState");
        SchemaProperties.PSConfigName = schema.AddDataProperty(typeof(string), "PSConfigName");
        SchemaProperties.ReportWidthLarge = schema.AddDataProperty(typeof(bool), "ReportWidthLarge");
        SchemaProperties.ReportSizeLarge = schema.AddDataProperty(typeof(bool), "ReportSizeLarge");
        SchemaProperties.SetChoice = schema.AddDataProperty(typeof(string), "SetChoice");
        SchemaProperties.AddPSSnapIns = schema.AddDataProperty(typeof(string), "AddPSSnapIns");
        SchemaProperties.TimeoutSecs = schema.AddDataProperty(typeof(int), "TimeoutSecs");
        SchemaProperties.UriApplicationName = schema.AddDataProperty(typeof(string), "UriApplicationName");
        SchemaProperties.PreferMyUserCredential = schema.AddDataProperty(typeof(bool), "PreferMyUserCredential");
        SchemaProperties.ParameterSetSelection = schema.AddDataProperty(typeof(string), "ParameterSetSelection");
        SchemaProperties.AdminNotiRecs = schema.AddDataProperty(typeof(string), "AdminNotiRecs");
        SchemaProperties.AdminNotiSwitcher = schema.AddDataProperty(typeof(int), "AdminNotiSwitcher");
        SchemaProperties.DelegateRequireReason = schema.AddDataProperty(typeof(bool), "DelegateRequireReason");
        SchemaProperties.ImplicitRemoting = schema.AddDataProperty(typeof(bool), "ImplicitRemoting");
        SchemaProperties.ImplicitWithImport = schema.AddDataProperty(typeof(bool), "ImplicitWithImport");
        SchemaProperties.ImplicitImports = schema.AddDataProperty(typeof(string), "ImplicitImports");
        SchemaProperties.SyncMode = schema.AddDataProperty(typeof(int), "SyncMode");
        SchemaProperties.SyncAction = schema.AddDataProperty(typeof(int), "SyncAction");
        // One-to-many link to ParamValueItem, with "MyAction" given as the name on the
        // ParamValueItem side.
        SchemaProperties.MyArguments = schema.AddNavRProperty("MyArguments", ParamValueItem.RawSchema, "MyAction");
        // The last argument names the backing ID field of this class as a string, so that string
        // and MyUserCredential_ID_PROP have to be renamed together.
        SchemaProperties.MyUserCredential = schema.AddNavLProperty("MyUserCredential", UserCredentials.RawSchema, "MyUserCredential_ID_PROP");
        // Many-to-many link to TargetItem, routed through the MNActionTarget schema.
        SchemaProperties.MyTargets = schema.AddNavMNProperty("MyTargets", TargetItem.RawSchema, MNActionTarget.RawSchema, false);
        SchemaProperties.MySelectionChoice = schema.AddNavLProperty("MySelectionChoice", SelectionChoice.RawSchema, "MySelectionChoice_ID_PROP");
        }
      }

    /// <summary>
    /// Runs once before the type is first used, and only creates the partial schema. Merely
    /// touching ActionContext does not yet fill the SchemaProperties descriptors.
    /// </summary>
    static ActionContext()
      {
      InitializeSchema(true);
      }

    /// <summary>
    /// Set only by InitializeSchema. It can be read without finishing the schema, which is how
    /// InitializeSchema refers to ParamValueItem, UserCredentials and the other related types.
    /// </summary>
    internal static EntitySchema RawSchema { get; private set; }

    /// <summary>
    /// Every read calls InitializeSchema(false), so the first access anywhere finishes the schema
    /// and assigns the descriptors. VirtualSchema and StaticSchema count as such an access.
    /// </summary>
    public static EntitySchema Schema
      {
      get
        {
        InitializeSchema(false);
        return RawSchema;
        }
      }

    /// <summary>
    /// Returns the same finished schema as Schema, so code holding a base-class reference still
    /// gets this type's schema.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema
      {
      get { return Schema; }
      }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public EntitySchema StaticSchema
      {
      get { return Schema; }
      }

    /// <summary>
    /// A script sequence wins when present, and its stored ID is returned. Otherwise the result is
    /// the proxy's script ID, or 0 when there is no proxy or the proxy has no script.
    /// </summary>
    public override long RT_MyScript_ID
      {
      get
        {
        if (MyScriptSequence != null)
          return MyScriptSequence_ID;
        if (MyScriptProxy == null || MyScriptProxy.MyScript == null)
          return 0L;
        return MyScriptProxy.MyScript.ID;
        }
      // The assigned value is never stored. The only effect is a debug assertion that names this
      // entity.
      set
        {
        Log.ASR.DbgAssertFormat("Don't set ActionContext.RT_MyScript shortcut of {0} - read-only RUNTIME property!", ToStringD());
        }
      }

    /// <summary>
    /// Uses the same precedence as RT_MyScript_ID: the sequence first, then the proxy's script,
    /// else null.
    /// </summary>
    public override ScriptItem GetRT_MyScript()
      {
      if (MyScriptSequence != null)
        return MyScriptSequence;
      if (MyScriptProxy == null)
        return null;
      return MyScriptProxy.MyScript;
      }

    /// <summary>
    /// Reads the stored ID instead of calling GetMySelectionChoice and resolves it in the caller's
    /// EntityContext. An unset ID returns null before ctx is touched, so ctx is dereferenced only
    /// when an ID is present.
    /// </summary>
    public SelectionChoice GetZombieChoice(EntityContext ctx)
      {
      long id = MySelectionChoice_ID;
      if (id == WellKnownIDs.NullID)
        return null;
      // accept Zombies here
      var choice = ctx.GetEntity<SelectionChoice>(id);
      return choice;
      } // end GetZombieChoice

    /// <summary>
    /// Base values are computed first. The rest runs only for entities that are not zombies; for a
    /// zombie, every RT_ value below keeps its previous content and only a debug assertion is
    /// raised.
    /// </summary>
    public override void SetComputedProps()
      {
      base.SetComputedProps();

      if (IsZombie() == false)
        {
        // Materialised once, so the ID list, the name list and the count check all read the same
        // snapshot.
        var targs = GetMyTargets().ToList();
        RT_IDLIST_Targets = IDList.ToSerializedIDs(targs.ToArray(), true);
        RT_LIST_TargetNames = IDList.DisplayList(targs.ToArray(), null);

        // The class name is set only when there is exactly one target. One target of class X gives
        // X, while zero targets or two targets give "".
        TargetItem first = targs.FirstOrDefault();
        RT_TargetType = (first != null && targs.Count == 1)
          ? first.ClassName : "";
        
        // Keys each argument by its script-parameter ID, and a null entry is keyed 0.
        ValuesDict<long, ParamValueItem> argdict = ValuesDict<long, ParamValueItem>.FromValues(
          GetMyArguments(),
          delegate(ParamValueItem arg)
            {
            return (arg != null) ? arg.RT_MyScriptParameter_ID : 0;
            });

        // Parses the comma-separated RT_IDLIST_ParamIDs string and drops NullID entries, so unset
        // slots cause no lookup.
        var argids = IDList.ToIDs(RT_IDLIST_ParamIDs, ',').
          Where(id => id != WellKnownIDs.NullID);

        // this'll preserve order
        ParamValueItem[] argitems = argdict.ExtractByNames(argids);
        // The ID order from argids is kept. With RT_IDLIST_ParamIDs "7,3" and arguments for
        // parameters 3 and 7, the list holds the argument for 7 first and then the one for 3.
        RT_IDLIST_ArgItems = IDList.ToSerializedIDs(argitems, false);

        // This is the same ordered list minus ParamQueryRef entries, so query references appear in
        // ArgItems but not in ArgValues.
        var vals = argitems.Where(a => !(a is ParamQueryRef));
        RT_IDLIST_ArgValues = IDList.ToSerializedIDs(vals, false);

        var credential = GetMyUserCredential();
        // With no credential, the name list becomes "" rather than null.
        RT_LIST_CredNames = (credential != null) ? credential.DisplayName : "";
        }
      else
        {
        Log.ASR.DbgAssertFormat("Zombie {0} in SetComputedProps", this);
        }
      } // end SetComputedProps

    /// <summary>
    /// Holds the descriptors for each property and navigation of this type, and hides the base
    /// SchemaProperties with new. Inherited static descriptors stay reachable through this class
    /// name. The fields here are filled in InitializeSchema when the schema is finished.
    /// </summary>
    public new class SchemaProperties : ActionContextItem.SchemaProperties
      {
      public static SchemaDataProperty ImportModules;
      public static SchemaDataProperty Published;
      public static SchemaDataProperty PSAuth;
      public static SchemaDataProperty Verbose;
      public static SchemaDataProperty Insensitive;
      public static SchemaDataProperty Owner;
      public static SchemaDataProperty Schedule;
      public static SchemaDataProperty IsScheduled;
      public static SchemaDataProperty ScheduleEnd;
      public static SchemaDataProperty ScheduleExcluded;
      public static SchemaDataProperty RT_ScheduleState;
      public static SchemaDataProperty PSConfigName;
      public static SchemaDataProperty ReportWidthLarge;
      public static SchemaDataProperty ReportSizeLarge;
      public static SchemaDataProperty SetChoice;
      public static SchemaDataProperty AddPSSnapIns;
      public static SchemaDataProperty TimeoutSecs;
      public static SchemaDataProperty UriApplicationName;
      public static SchemaDataProperty PreferMyUserCredential;
      public static SchemaDataProperty ParameterSetSelection;
      public static SchemaDataProperty AdminNotiRecs;
      public static SchemaDataProperty AdminNotiSwitcher;
      public static SchemaDataProperty DelegateRequireReason;
      public static SchemaDataProperty ImplicitRemoting;
      public static SchemaDataProperty ImplicitWithImport;
      public static SchemaDataProperty ImplicitImports;
      public static SchemaDataProperty SyncMode;
      public static SchemaDataProperty SyncAction;
      /// <summary>
      /// Navigation descriptors: a one-to-many argument link, two ID-backed single links and the
      /// many-to-many target link.
      /// </summary>
      public static SchemaNavRProperty MyArguments;
      public static SchemaNavLProperty MyUserCredential;
      public static SchemaNavMNProperty MyTargets;
      public static SchemaNavLProperty MySelectionChoice;
      }
    }
  }
