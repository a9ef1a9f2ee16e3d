/*
 * Defines a stored login record with a user name, a domain, a CredManKey and StoreMode value, a
 * runtime password, tag ids, an owner and an export flag, plus links to job controls, action
 * contexts, target items, parameter credential references, an SQL connector and selection queries.
 * Each setter ignores an unchanged value and otherwise routes the write through the matching
 * SchemaProperties entry. The schema is built in two stages: the static constructor creates only a
 * raw schema, and the first read of Schema finishes it and registers the data and navigation
 * properties. Navigation getters query the entity graph on each call and pass the result through
 * an overridable filter hook.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
namespace Com.JalteRix.VSR.Base.ModelData {
  public class UserCredentials : BaseOwnedEntity, IIDListTags, IOwner {
    /// <summary>
    /// Backing fields are hidden from the debugger view and accessors are marked to be stepped
    /// over, so inspecting an instance in the debugger shows the public properties instead.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Username_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Domain_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string CredManKey_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected PwdSource StoreMode_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string RT_Password_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string IDLIST_Tags_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string RT_LIST_TagNames_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string Owner_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool RT_RefMissing_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected string RT_RefErrorMsg_PROP;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    protected bool NoExport_PROP;
    /// <summary>
    /// Gives each string field an empty string, both flags false and StoreMode PwdSource.CredMan,
    /// so a new instance returns no null from its getters until a null is stored.
    /// </summary>
    public UserCredentials() : base() {
      Username_PROP = "";
      Domain_PROP = "";
      CredManKey_PROP = "";
      StoreMode_PROP = PwdSource.CredMan;
      RT_Password_PROP = "";
      IDLIST_Tags_PROP = "";
      RT_LIST_TagNames_PROP = "";
      Owner_PROP = "";
      RT_RefMissing_PROP = false;
      RT_RefErrorMsg_PROP = "";
      NoExport_PROP = false;
    }
    /// <summary>
    /// Creation delegate handed to the EntitySchema constructor in InitializeSchema.
    /// </summary>
    internal static UserCredentials CreateEntity() { return new UserCredentials(); }
    public virtual string Username {
      [DebuggerStepThrough]
      get { return Username_PROP; }
      [DebuggerStepThrough]
      set {
        // Equal values return early, so reassigning the same text makes no SetData call; string ==
        // compares content, so "a" assigned over "a" is skipped. Otherwise the write goes through
        // SchemaProperties.Username, not the field, and every setter in this class follows the
        // same pattern.
        if (Username_PROP == value) return;
        SchemaProperties.Username.SetData(this, value);
      }
    }
    public virtual string Domain {
      [DebuggerStepThrough]
      get { return Domain_PROP; }
      [DebuggerStepThrough]
      set {
        if (Domain_PROP == value) return;
        SchemaProperties.Domain.SetData(this, value);
      }
    }
    public virtual string CredManKey {
      [DebuggerStepThrough]
      get { return CredManKey_PROP; }
      [DebuggerStepThrough]
      set {
        if (CredManKey_PROP == value) return;
        SchemaProperties.CredManKey.SetData(this, value);
      }
    }
    public virtual PwdSource StoreMode {
      [DebuggerStepThrough]
      get { return StoreMode_PROP; }
      [DebuggerStepThrough]
      set {
        if (StoreMode_PROP == value) return;
        // StoreMode is registered with the int type in InitializeSchema, while this property
        // carries the PwdSource enum.
        SchemaProperties.StoreMode.SetData(this, value);
      }
    }
    public virtual string RT_Password {
      [DebuggerStepThrough]
      get { return RT_Password_PROP; }
      [DebuggerStepThrough]
      set {
        if (RT_Password_PROP == value) return;
        SchemaProperties.RT_Password.SetData(this, value);
      }
    }
    public virtual string IDLIST_Tags {
      [DebuggerStepThrough]
      get { return IDLIST_Tags_PROP; }
      [DebuggerStepThrough]
      set {
        if (IDLIST_Tags_PROP == value) return;
        SchemaProperties.IDLIST_Tags.SetData(this, value);
      }
    }
    public virtual string RT_LIST_TagNames {
      [DebuggerStepThrough]
      get { return RT_LIST_TagNames_PROP; }
      [DebuggerStepThrough]
      set {
        if (RT_LIST_TagNames_PROP == value) return;
        SchemaProperties.RT_LIST_TagNames.SetData(this, value);
      }
    }
    public virtual string Owner {
      [DebuggerStepThrough]
      get { return Owner_PROP; }
      [DebuggerStepThrough]
      set {
        if (Owner_PROP == value) return;
        SchemaProperties.Owner.SetData(this, value);
      }
    }
    public virtual bool RT_RefMissing {
      [DebuggerStepThrough]
      get { return RT_RefMissing_PROP; }
      [DebuggerStepThrough]
      set {
        if (RT_RefMissing_PROP == value) return;
        SchemaProperties.RT_RefMissing.SetData(this, value);
      }
    }
    public virtual string RT_RefErrorMsg {
      [DebuggerStepThrough]
      get { return RT_RefErrorMsg_PROP; }
      [DebuggerStepThrough]
      set {
        if (RT_RefErrorMsg_PROP == value) return;
        SchemaProperties.RT_RefErrorMsg.SetData(this, value);
      }
    }
    public virtual bool NoExport {
      [DebuggerStepThrough]
      get { return NoExport_PROP; }
      [DebuggerStepThrough]
      set {
        if (NoExport_PROP == value) return;
        SchemaProperties.NoExport.SetData(this, value);
      }
    }
    /// <summary>
    /// Each read calls GetMyJobControls, so repeated reads repeat the navigation.
    /// </summary>
    public virtual IEnumerable<JobControl> MyJobControls {
      [DebuggerStepThrough]
      get { return GetMyJobControls(); }
    }
    public virtual IEnumerable<JobControl> GetMyJobControls() {
      // NavigateN takes the related type's schema and this side's navigation property.
      // FilterGetMyJobControls then returns the result unchanged unless a subclass overrides it.
      // The other collection getters below follow the same two steps.
      var result = NavigateN<JobControl>(JobControl.Schema, SchemaProperties.MyJobControls);
      result = FilterGetMyJobControls(result);
      return result;
    }
    protected virtual IEnumerable<JobControl> FilterGetMyJobControls(IEnumerable<JobControl> result) { return result; }
    /// <summary>
    /// Forwards to AddToOpposite with the same navigation property that GetMyJobControls reads, so
    /// the item is linked through that relation; the other More_ methods work the same way.
    /// </summary>
    public void More_MyJobControls(JobControl toAdd) {
      AddToOpposite(toAdd, SchemaProperties.MyJobControls);
    }
    public virtual IEnumerable<ActionContext> MyActionContexts {
      [DebuggerStepThrough]
      get { return GetMyActionContexts(); }
    }
    public virtual IEnumerable<ActionContext> GetMyActionContexts() {
      var result = NavigateN<ActionContext>(ActionContext.Schema, SchemaProperties.MyActionContexts);
      result = FilterGetMyActionContexts(result);
      return result;
    }
    protected virtual IEnumerable<ActionContext> FilterGetMyActionContexts(IEnumerable<ActionContext> result) { return result; }
    public void More_MyActionContexts(ActionContext toAdd) {
      AddToOpposite(toAdd, SchemaProperties.MyActionContexts);
    }
    public virtual IEnumerable<TargetItem> MyTargetItems {
      [DebuggerStepThrough]
      get { return GetMyTargetItems(); }
    }
    public virtual IEnumerable<TargetItem> GetMyTargetItems() {
      var result = NavigateN<TargetItem>(TargetItem.Schema, SchemaProperties.MyTargetItems);
      result = FilterGetMyTargetItems(result);
      return result;
    }
    protected virtual IEnumerable<TargetItem> FilterGetMyTargetItems(IEnumerable<TargetItem> result) { return result; }
    public void More_MyTargetItems(TargetItem toAdd) {
      AddToOpposite(toAdd, SchemaProperties.MyTargetItems);
    }
    public virtual IEnumerable<ParamCredentialRef> MyParamCredentialRefs {
      [DebuggerStepThrough]
      get { return GetMyParamCredentialRefs(); }
    }
    public virtual IEnumerable<ParamCredentialRef> GetMyParamCredentialRefs() {
      var result = NavigateN<ParamCredentialRef>(ParamCredentialRef.Schema, SchemaProperties.MyParamCredentialRefs);
      result = FilterGetMyParamCredentialRefs(result);
      return result;
    }
    protected virtual IEnumerable<ParamCredentialRef> FilterGetMyParamCredentialRefs(IEnumerable<ParamCredentialRef> result) { return result; }
    public void More_MyParamCredentialRefs(ParamCredentialRef toAdd) {
      AddToOpposite(toAdd, SchemaProperties.MyParamCredentialRefs);
    }
    public virtual SQLConnect MySQLConnector {
      [DebuggerStepThrough]
      get { return GetMySQLConnector(); }
    }
    public virtual SQLConnect GetMySQLConnector() {
      // Navigate1 yields a single SQLConnect instead of a collection, although the relation is
      // registered with AddNavRProperty like the collection links.
      var result = Navigate1<SQLConnect>(SQLConnect.Schema, SchemaProperties.MySQLConnector);
      result = FilterGetMySQLConnector(result);
      return result;
    }
    protected virtual SQLConnect FilterGetMySQLConnector(SQLConnect result) { return result; }
    public void More_MySQLConnector(SQLConnect toAdd) {
      AddToOpposite(toAdd, SchemaProperties.MySQLConnector);
    }
    public virtual IEnumerable<SelectionQuery> MySelections {
      [DebuggerStepThrough]
      get { return GetMySelections(); }
    }
    public virtual IEnumerable<SelectionQuery> GetMySelections() {
      var result = NavigateN<SelectionQuery>(SelectionQuery.Schema, SchemaProperties.MySelections);
      result = FilterGetMySelections(result);
      return result;
    }
    protected virtual IEnumerable<SelectionQuery> FilterGetMySelections(IEnumerable<SelectionQuery> result) { return result; }
    public void More_MySelections(SelectionQuery toAdd) {
      AddToOpposite(toAdd, SchemaProperties.MySelections);
    }
    /// <summary>
    /// With the default partial=true, only creates RawSchema if it is absent. With partial=false,
    /// it also finishes the schema on top of BaseOwnedEntity.Schema and fills the SchemaProperties
    /// statics.
    /// </summary>
    private static void InitializeSchema(bool partial = true) {
      if (RawSchema == null) {
        RawSchema = new EntitySchema(typeof(UserCredentials), CreateEntity, "usercredentials", "UserCredentials");
      }
      // Leaves after the raw stage when partial is requested, and also once RawSchema no longer
      // reports Partial; this check is what keeps the registrations below from running again on
      // later Schema reads.
      if (partial || !RawSchema.Partial) { return; }
      EntitySchema schema = RawSchema.FinishSchema(BaseOwnedEntity.Schema);
      SchemaProperties.Username = schema.AddDataProperty(typeof(string), "Username");
      SchemaProperties.Domain = schema.AddDataProperty(typeof(string), "Domain");
      SchemaProperties.CredManKey = schema.AddDataProperty(typeof(string), "CredManKey");
      SchemaProperties.StoreMode = schema.AddDataProperty(typeof(int), "StoreMode");
      SchemaProperties.RT_Password = schema.AddDataProperty(typeof(string), "RT_Password");
      // RT_Domain has no backing field. It is tagged VIRTUAL, RUNTIME and COMPUTED, and its value
      // comes from the RT_Domain getter at the end of the class.
      SchemaProperties.RT_Domain = schema.AddDataProperty(typeof(string), "RT_Domain");
      SchemaProperties.RT_Domain.SetTag(DYNTAGS.VIRTUAL, true);
      SchemaProperties.RT_Domain.SetTag(DYNTAGS.RUNTIME, true);
      SchemaProperties.RT_Domain.SetTag(DYNTAGS.COMPUTED, true);
      SchemaProperties.IDLIST_Tags = schema.AddDataProperty(typeof(string), "IDLIST_Tags");
      SchemaProperties.RT_LIST_TagNames = schema.AddDataProperty(typeof(string), "RT_LIST_TagNames");
      SchemaProperties.Owner = schema.AddDataProperty(typeof(string), "Owner");
      SchemaProperties.RT_RefMissing = schema.AddDataProperty(typeof(bool), "RT_RefMissing");
      SchemaProperties.RT_RefErrorMsg = schema.AddDataProperty(typeof(string), "RT_RefErrorMsg");
      // After this flag come the navigation properties. Each passes the related type's RawSchema
      // rather than Schema, so registering a link does not force that type's schema to finish, and
      // the last string is a property name in that type. MyRMQueryScripteds is added with
      // AddNavRMProperty and has no accessor in this class.
      SchemaProperties.NoExport = schema.AddDataProperty(typeof(bool), "NoExport");
      // JobControl
      SchemaProperties.MyJobControls = schema.AddNavRProperty("MyJobControls", JobControl.RawSchema, "MyUsedUserCredentials");
      // ActionContext
      SchemaProperties.MyActionContexts = schema.AddNavRProperty("MyActionContexts", ActionContext.RawSchema, "MyUserCredential");
      // TargetItem
      SchemaProperties.MyTargetItems = schema.AddNavRProperty("MyTargetItems", TargetItem.RawSchema, "MyDefaultUserCredential");
      // ParamCredentialRef
      SchemaProperties.MyParamCredentialRefs = schema.AddNavRProperty("MyParamCredentialRefs", ParamCredentialRef.RawSchema, "MyUserCredential");
      // SQLConnect
      SchemaProperties.MySQLConnector = schema.AddNavRProperty("MySQLConnector", SQLConnect.RawSchema, "MyUserCredential");
      // SelectionQuery
      SchemaProperties.MySelections = schema.AddNavRProperty("MySelections", SelectionQuery.RawSchema, "MyUserCredential");
      // QueryScripted
      SchemaProperties.MyRMQueryScripteds = schema.AddNavRMProperty("MyRMQueryScripteds", QueryScripted.RawSchema, "MyMMCredsInputs");
    }
    /// <summary>
    /// Runs only the raw stage, so the type has a RawSchema that can be referenced before any full
    /// schema is built.
    /// </summary>
    static UserCredentials() { InitializeSchema(); }
    internal static EntitySchema RawSchema { get; private set; }
    public static new EntitySchema Schema {
      [DebuggerStepThrough]
      get {
        // Every read calls InitializeSchema(false). RawSchema is assigned only while null, so
        // repeated reads return the same schema object.
        InitializeSchema(partial: false);
        return RawSchema;
      }
    }
    /// <summary>
    /// Overridden, so a reference typed as a base entity still reaches this class's Schema.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public override EntitySchema VirtualSchema {
      [DebuggerStepThrough]
      get { return Schema; }
    }
    /// <summary>
    /// Declared with new rather than override, so the compile-time type of the reference decides
    /// which StaticSchema runs.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public new EntitySchema StaticSchema {
      [DebuggerStepThrough]
      get { return Schema; }
    }
    /// <summary>
    /// These statics are null until Schema, VirtualSchema or StaticSchema has been read, so that
    /// read must come before any setter or navigation call that uses them.
    /// </summary>
    public class SchemaProperties : BaseOwnedEntity.SchemaProperties {
      public static SchemaDataProperty Username;
      public static SchemaDataProperty Domain;
      public static SchemaDataProperty CredManKey;
      public static SchemaDataProperty StoreMode;
      public static SchemaDataProperty RT_Password;
      public static SchemaDataProperty RT_Domain;
      public static SchemaDataProperty IDLIST_Tags;
      public static SchemaDataProperty RT_LIST_TagNames;
      public static SchemaDataProperty Owner;
      public static SchemaDataProperty RT_RefMissing;
      public static SchemaDataProperty RT_RefErrorMsg;
      public static SchemaDataProperty NoExport;
      public static SchemaNavRProperty MyJobControls;
      public static SchemaNavRProperty MyActionContexts;
      public static SchemaNavRProperty MyTargetItems;
      public static SchemaNavRProperty MyParamCredentialRefs;
      public static SchemaNavRProperty MySQLConnector;
      public static SchemaNavRProperty MySelections;
      public static SchemaNavRMProperty MyRMQueryScripteds;
    }
    /// <summary>
    /// Calls the base first, then fills the owner name and tag names. For a zombie entity it only
    /// logs a debug assertion and leaves both values as they were. RT_LIST_TagNames goes through
    /// its setter, so an unchanged tag list makes no SetData call.
    /// </summary>
    public override void SetComputedProps() {
      base.SetComputedProps();
      if (!IsZombie()) {
        RT_OwnerName = ModelHelper.GetOwnerName(this, null);
        RT_LIST_TagNames = ModelHelper.ToTagNames(this, GetContext());
      } else { Log.ASR.DbgAssertFormat("Zombie {0} in SetComputedProps", this); }
    }
    /// <summary>
    /// Serialization on shrink is requested only when HasAssociatedEntities reports linked
    /// entities.
    /// </summary>
    public override bool DoSerializeOnShrink() { return HasAssociatedEntities(); }
    // DYN RT_Domain
    public virtual string RT_Domain {
      [DebuggerStepThrough]
      get {
        // Returns Domain when it is non-empty; otherwise it derives a domain from the user name
        // via StrHelper.GetWinDomain. The field Username_PROP is read directly, so an override of
        // Username does not affect the result.
        var domain = Domain;
        if (string.IsNullOrEmpty(domain)) {
          domain = StrHelper.GetWinDomain(this.Username_PROP);
        }
        return domain;
      }
      [DebuggerStepThrough]
      set {
        // The assigned value is discarded; the setter only logs a debug assertion, so a write has
        // no effect beyond that log.
        Log.ASR.DbgAssertFormat("Don't set UserCredentials.RT_Domain of {0} - read-only COMPUTED property!", ToStringD());
      }
    }
  }
}
