using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VSR = Com.JalteRix.VSR.Base.ModelData;
#pragma warning disable
namespace Com.JalteRix.VSR.Base.ModelData
{
    public class ScriptProxy : Proxy
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String IDLIST_Tags_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Locked_PROP = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String LockOwner_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String Owner_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected DateTime LastEdited_PROP = default(DateTime);

        public ScriptProxy() : base() {  }

        internal static ScriptProxy CreateEntity() { return new ScriptProxy(); }

        public virtual String IDLIST_Tags
        {
            get { return IDLIST_Tags_PROP; }
            set
            {
                // Assigning an equal value returns early, so SetData is not called and no change
                // is recorded. The other setters follow the same rule.
                if (IDLIST_Tags_PROP == value) { return; }
                SchemaProperties.IDLIST_Tags.SetData(this, value);
            }
        }

        public virtual bool Locked
        {
            get { return Locked_PROP; }
            set
            {
                if (Locked_PROP == value) { return; }
                SchemaProperties.Locked.SetData(this, value);
            }
        }

        public virtual String LockOwner
        {
            get { return LockOwner_PROP; }
            set
            {
                if (LockOwner_PROP == value) { return; }
                SchemaProperties.LockOwner.SetData(this, value);
            }
        }

        public virtual String Owner
        {
            get { return Owner_PROP; }
            set
            {
                if (Owner_PROP == value) { return; }
                SchemaProperties.Owner.SetData(this, value);
            }
        }

        public virtual DateTime LastEdited
        {
            get { return LastEdited_PROP; }
            set
            {
                if (LastEdited_PROP == value) { return; }
                SchemaProperties.LastEdited.SetData(this, value);
            }
        }

        /// <summary>
        /// A shortcut to GetMyActionItems(). This property is recommended for LINQ and
        /// set operation use, as it can reduce the number of database queries, but
        /// GetMyActionItems() may provide additional filtering not exposed by this
        /// property.
        /// </summary>
        public virtual IEnumerable<ActionContextItem> MyActionItems { get { return GetMyActionItems(); } }
        public virtual IEnumerable<ActionContextItem> GetMyActionItems()
        {
            IEnumerable<ActionContextItem> result = NavigateN<ActionContextItem>(ActionContextItem.Schema, SchemaProperties.MyActionItems);
            result = FilterGetMyActionItems(result);
            return result;
        }

        /// <summary>
        /// This virtual method is used by derived classes to filter results from
        /// GetMyActionItems(). It may not necessarily be
        /// replicated into behaviors depending on operation type.
        /// </summary>
        protected virtual IEnumerable<ActionContextItem> FilterGetMyActionItems(IEnumerable<ActionContextItem> result)
        {
            return result;
        }

        /// <summary>
        /// Add to the opposite of navigation property MyActionItems, not to MyActionItems.
        /// </summary>
        public void More_MyActionItems(ActionContextItem toAdd)
        {
            // This sets ActionContextItem.MyScriptProxy on toAdd, as registered in
            // InitializeSchema.
            AddToOpposite(toAdd, SchemaProperties.MyActionItems);
        }

        /// <summary>
        /// A shortcut to GetMyScript(). This property is recommended for LINQ and
        /// set operation use, as it can reduce the number of database queries, but
        /// GetMyScript() may provide additional filtering not exposed by this
        /// property.
        /// </summary>
        public virtual ScriptRef MyScript { get { return GetMyScript(); } }
        public virtual ScriptRef GetMyScript()
        {
            ScriptRef result = Navigate1<ScriptRef>(ScriptRef.Schema, SchemaProperties.MyScript);
            result = FilterGetMyScript(result);
            return result;
        }

        /// <summary>
        /// This virtual method is used by derived classes to filter results from
        /// GetMyScript(). It may not necessarily be
        /// replicated into behaviors depending on operation type.
        /// </summary>
        protected virtual ScriptRef FilterGetMyScript(ScriptRef result)
        {
            return result;
        }

        /// <summary>
        /// Add to the opposite of navigation property MyScript, not to MyScript.
        /// </summary>
        public void More_MyScript(ScriptRef toAdd)
        {
            // This sets toAdd's MyScriptProxy, and so its MyScriptProxy_ID, to this proxy.
            // MyScript then finds it as a single result.
            AddToOpposite(toAdd, SchemaProperties.MyScript);
        }

        /// <summary>
        /// A shortcut to GetMyJobControls(). This property is recommended for LINQ and
        /// set operation use, as it can reduce the number of database queries, but
        /// GetMyJobControls() may provide additional filtering not exposed by this
        /// property.
        /// </summary>
        public virtual IEnumerable<JobControl> MyJobControls { get { return GetMyJobControls(); } }
        public virtual IEnumerable<JobControl> GetMyJobControls()
        {
            IEnumerable<JobControl> result = NavigateN<JobControl>(JobControl.Schema, SchemaProperties.MyJobControls);
            result = FilterGetMyJobControls(result);
            return result;
        }

        /// <summary>
        /// This virtual method is used by derived classes to filter results from
        /// GetMyJobControls(). It may not necessarily be
        /// replicated into behaviors depending on operation type.
        /// </summary>
        protected virtual IEnumerable<JobControl> FilterGetMyJobControls(IEnumerable<JobControl> result)
        {
            return result;
        }

        /// <summary>
        /// Add to the opposite of navigation property MyJobControls, not to MyJobControls.
        /// </summary>
        public void More_MyJobControls(JobControl toAdd)
        {
            AddToOpposite(toAdd, SchemaProperties.MyJobControls);
        }

        /// <summary>
        /// A shortcut to GetMyMNScriptSequences(). This property is recommended for LINQ and
        /// set operation use, as it can reduce the number of database queries, but
        /// GetMyMNScriptSequences() may provide additional filtering not exposed by this
        /// property.
        /// </summary>
        public virtual IEnumerable<ScriptSequence> MyMNScriptSequences { get { return GetMyMNScriptSequences(); } }
        public virtual IEnumerable<ScriptSequence> GetMyMNScriptSequences()
        {
            // The cast selects the NavigateN overload that takes a SchemaNavRProperty.
            IEnumerable<ScriptSequence> result = NavigateN<ScriptSequence>(ScriptSequence.Schema, (SchemaNavRProperty)SchemaProperties.MyMNScriptSequences);
            result = FilterGetMyMNScriptSequences(result);
            return result;
        }

        /// <summary>
        /// This virtual method is used by derived classes to filter results from
        /// GetMyMNScriptSequences(). It may not necessarily be
        /// replicated into behaviors depending on operation type.
        /// </summary>
        protected virtual IEnumerable<ScriptSequence> FilterGetMyMNScriptSequences(IEnumerable<ScriptSequence> result)
        {
            return result;
        }

        /// <summary>
        /// A shortcut to GetMyProfileActionContextItems(). This property is recommended for LINQ and
        /// set operation use, as it can reduce the number of database queries, but
        /// GetMyProfileActionContextItems() may provide additional filtering not exposed by this
        /// property.
        /// </summary>
        public virtual IEnumerable<ActionContextItem> MyProfileActionContextItems { get { return GetMyProfileActionContextItems(); } }
        public virtual IEnumerable<ActionContextItem> GetMyProfileActionContextItems()
        {
            IEnumerable<ActionContextItem> result = NavigateN<ActionContextItem>(ActionContextItem.Schema, SchemaProperties.MyProfileActionContextItems);
            result = FilterGetMyProfileActionContextItems(result);
            return result;
        }

        /// <summary>
        /// This virtual method is used by derived classes to filter results from
        /// GetMyProfileActionContextItems(). It may not necessarily be
        /// replicated into behaviors depending on operation type.
        /// </summary>
        protected virtual IEnumerable<ActionContextItem> FilterGetMyProfileActionContextItems(IEnumerable<ActionContextItem> result)
        {
            return result;
        }

        /// <summary>
        /// Add to the opposite of navigation property MyProfileActionContextItems, not to MyProfileActionContextItems.
        /// </summary>
        public void More_MyProfileActionContextItems(ActionContextItem toAdd)
        {
            // This sets toAdd's MyProfileScriptProxy, not its MyScriptProxy, so the item appears
            // here and not in MyActionItems.
            AddToOpposite(toAdd, SchemaProperties.MyProfileActionContextItems);
        }

        /// <summary>
        /// A shortcut to GetMyQueryScripteds(). This property is recommended for LINQ and
        /// set operation use, as it can reduce the number of database queries, but
        /// GetMyQueryScripteds() may provide additional filtering not exposed by this
        /// property.
        /// </summary>
        public virtual IEnumerable<QueryScripted> MyQueryScripteds { get { return GetMyQueryScripteds(); } }
        public virtual IEnumerable<QueryScripted> GetMyQueryScripteds()
        {
            IEnumerable<QueryScripted> result = NavigateN<QueryScripted>(QueryScripted.Schema, SchemaProperties.MyQueryScripteds);
            result = FilterGetMyQueryScripteds(result);
            return result;
        }

        /// <summary>
        /// This virtual method is used by derived classes to filter results from
        /// GetMyQueryScripteds(). It may not necessarily be
        /// replicated into behaviors depending on operation type.
        /// </summary>
        protected virtual IEnumerable<QueryScripted> FilterGetMyQueryScripteds(IEnumerable<QueryScripted> result)
        {
            return result;
        }

        /// <summary>
        /// Add to the opposite of navigation property MyQueryScripteds, not to MyQueryScripteds.
        /// </summary>
        public void More_MyQueryScripteds(QueryScripted toAdd)
        {
            AddToOpposite(toAdd, SchemaProperties.MyQueryScripteds);
        }
        /// <summary>
        /// Schema setup runs in two phases. The static constructor only creates a partial
        /// RawSchema; the properties are added on the first read of Schema. Other types are
        /// referenced through their RawSchema, so they only need to exist here and not be finished,
        /// which lets ScriptProxy and ScriptRef point at each other.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ScriptProxy), CreateEntity, "scriptproxy", "ScriptProxy");
            }
            // Partial acts as the run-once guard. After FinishSchema the schema is no longer
            // partial, so later reads of Schema skip this block. Until it has run, every
            // SchemaProperties field is null and the property setters have nothing to call SetData
            // on.
            if (!partial && RawSchema.Partial)
            {
                // The base Proxy schema is finished first, so inherited properties exist before
                // the ones below are added.
                EntitySchema schema = RawSchema.FinishSchema(Proxy.Schema);
                SchemaProperties.IDLIST_Tags = schema.AddDataProperty(typeof(String), "IDLIST_Tags");
                SchemaProperties.Locked = schema.AddDataProperty(typeof(bool), "Locked");
                SchemaProperties.LockOwner = schema.AddDataProperty(typeof(String), "LockOwner");
                SchemaProperties.Owner = schema.AddDataProperty(typeof(String), "Owner");
                SchemaProperties.LastEdited = schema.AddDataProperty(typeof(DateTime), "LastEdited");
                // The third argument names the navigation on the other side. Here
                // ActionContextItem.MyScriptProxy points back to this proxy, and it is what
                // More_MyActionItems sets.
                SchemaProperties.MyActionItems = schema.AddNavRProperty("MyActionItems", ActionContextItem.RawSchema, "MyScriptProxy");
                SchemaProperties.MyScript = schema.AddNavRProperty("MyScript", ScriptRef.RawSchema, "MyScriptProxy");
                SchemaProperties.MyJobControls = schema.AddNavRProperty("MyJobControls", JobControl.RawSchema, "MyScriptProxy");
                // The many-to-many link goes through MNScriptSequence. It is the only collection
                // here without a More_ method.
                SchemaProperties.MyMNScriptSequences = schema.AddNavMNProperty("MyMNScriptSequences", ScriptSequence.RawSchema, MNScriptSequence.RawSchema, false);
                // This is also an ActionContextItem collection, but it runs through
                // MyProfileScriptProxy. It is separate from MyActionItems, which uses
                // MyScriptProxy.
                SchemaProperties.MyProfileActionContextItems = schema.AddNavRProperty("MyProfileActionContextItems", ActionContextItem.RawSchema, "MyProfileScriptProxy");
                SchemaProperties.MyQueryScripteds = schema.AddNavRProperty("MyQueryScripteds", QueryScripted.RawSchema, "MyScriptProxy");
                // MyRMProfileActions and MyRMQueryScripteds are registered in the schema, but this
                // class gives them no accessors.
                SchemaProperties.MyRMProfileActions = schema.AddNavRMProperty("MyRMProfileActions", ActionContextItem.RawSchema, "MyMMProfileScriptProxies");
                SchemaProperties.MyRMQueryScripteds = schema.AddNavRMProperty("MyRMQueryScripteds", QueryScripted.RawSchema, "MyMMProfileScriptProxies");
            }
        }
        /// <summary>
        /// This only creates the partial schema and adds no properties; see InitializeSchema.
        /// </summary>
        static ScriptProxy() { InitializeSchema(); }
        internal static EntitySchema RawSchema { get; private set; }
        public static EntitySchema Schema
        {
            // Every read of Schema makes sure the schema is finished before it is returned.
            get { InitializeSchema(false); return RawSchema; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema { get { return Schema; } }

        /// <summary>
        /// The proxy is serialized on shrink only while it still has associated entities.
        /// </summary>
        public override bool DoSerializeOnShrink() { return this.HasAssociatedEntities(); }

        public new class SchemaProperties : Proxy.SchemaProperties
        {
            public static SchemaDataProperty IDLIST_Tags;
            public static SchemaDataProperty Locked;
            public static SchemaDataProperty LockOwner;
            public static SchemaDataProperty Owner;
            public static SchemaDataProperty LastEdited;
            public static SchemaNavRProperty MyActionItems;
            public static SchemaNavRProperty MyScript;
            public static SchemaNavRProperty MyJobControls;
            public static SchemaNavMNProperty MyMNScriptSequences;
            public static SchemaNavRProperty MyProfileActionContextItems;
            public static SchemaNavRProperty MyQueryScripteds;
            public static SchemaNavRMProperty MyRMProfileActions;
            public static SchemaNavRMProperty MyRMQueryScripteds;
        }
    }

    public class ScriptRef : ScriptSpec
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String GUID_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String FilePath_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String CallableName_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String Category_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String ScriptVersion_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String LIST_OutputTypes_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String LIST_ParameterSets_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String DefaultParamSet_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String HelpSynopsis_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String HelpDescription_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String HelpNotes_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String HelpComponent_PROP = "";

        /// <summary>
        /// The schema refers to this field by name ("MyScriptProxy_ID_PROP" in AddNavLProperty), so
        /// renaming it breaks the MyScriptProxy navigation. A value of 0 means no proxy.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyScriptProxy_ID_PROP = 0;

        public ScriptRef() : base() {  }

        internal static ScriptRef CreateEntity() { return new ScriptRef(); }

        public virtual String GUID
        {
            get { return GUID_PROP; }
            set
            {
                if (GUID_PROP == value) { return; }
                SchemaProperties.GUID.SetData(this, value);
            }
        }

        public virtual String FilePath
        {
            get { return FilePath_PROP; }
            set
            {
                if (FilePath_PROP == value) { return; }
                SchemaProperties.FilePath.SetData(this, value);
            }
        }

        public virtual String CallableName
        {
            get { return CallableName_PROP; }
            set
            {
                if (CallableName_PROP == value) { return; }
                SchemaProperties.CallableName.SetData(this, value);
            }
        }

        public virtual String Category
        {
            get { return Category_PROP; }
            set
            {
                if (Category_PROP == value) { return; }
                SchemaProperties.Category.SetData(this, value);
            }
        }

        public virtual String ScriptVersion
        {
            get { return ScriptVersion_PROP; }
            set
            {
                if (ScriptVersion_PROP == value) { return; }
                SchemaProperties.ScriptVersion.SetData(this, value);
            }
        }

        public virtual String LIST_OutputTypes
        {
            get { return LIST_OutputTypes_PROP; }
            set
            {
                if (LIST_OutputTypes_PROP == value) { return; }
                SchemaProperties.LIST_OutputTypes.SetData(this, value);
            }
        }

        public virtual String LIST_ParameterSets
        {
            get { return LIST_ParameterSets_PROP; }
            set
            {
                if (LIST_ParameterSets_PROP == value) { return; }
                SchemaProperties.LIST_ParameterSets.SetData(this, value);
            }
        }

        public virtual String DefaultParamSet
        {
            get { return DefaultParamSet_PROP; }
            set
            {
                if (DefaultParamSet_PROP == value) { return; }
                SchemaProperties.DefaultParamSet.SetData(this, value);
            }
        }

        public virtual String HelpSynopsis
        {
            get { return HelpSynopsis_PROP; }
            set
            {
                if (HelpSynopsis_PROP == value) { return; }
                SchemaProperties.HelpSynopsis.SetData(this, value);
            }
        }

        public virtual String HelpDescription
        {
            get { return HelpDescription_PROP; }
            set
            {
                if (HelpDescription_PROP == value) { return; }
                SchemaProperties.HelpDescription.SetData(this, value);
            }
        }

        public virtual String HelpNotes
        {
            get { return HelpNotes_PROP; }
            set
            {
                if (HelpNotes_PROP == value) { return; }
                SchemaProperties.HelpNotes.SetData(this, value);
            }
        }

        public virtual String HelpComponent
        {
            get { return HelpComponent_PROP; }
            set
            {
                if (HelpComponent_PROP == value) { return; }
                SchemaProperties.HelpComponent.SetData(this, value);
            }
        }

        /// <summary>
        /// Shortcut to GetMyScriptProxy(). This property is RECOMMENDED FOR SET OPERATIONS
        /// and LINQ QUERIES, but GetMyScriptProxy() may provide additional filtering not
        /// exposed by this property.
        /// </summary>
        public virtual ScriptProxy MyScriptProxy { get { return GetMyScriptProxy(); } set { SetMyScriptProxy(value); } }
        public virtual ScriptProxy GetMyScriptProxy()
        {
            ScriptProxy result = Navigate1<ScriptProxy>(ScriptProxy.Schema, SchemaProperties.MyScriptProxy);
            result = FilterGetMyScriptProxy(result);
            return result;
        }

        /// <summary>
        /// This virtual method is used by derived classes to filter results from
        /// GetMyScriptProxy(). It may not necessarily be
        /// replicated into behaviors depending on operation type.
        /// </summary>
        protected virtual ScriptProxy FilterGetMyScriptProxy(ScriptProxy result)
        {
            return result;
        }

        public virtual void SetMyScriptProxy(ScriptProxy value)
        {
            // A null proxy is stored as ID 0, the same value GetFromProxy treats as "no proxy".
            MyScriptProxy_ID = (value == null ? 0 : value.ID);
        }

        public virtual long MyScriptProxy_ID
        {
            get { return MyScriptProxy_ID_PROP; }
            set
            {
                // SchemaProperties.MyScriptProxy is a navigation property, but it is set here with
                // the raw ID. Equal IDs return early, as with the data setters.
                if (MyScriptProxy_ID_PROP == value) { return; }
                SchemaProperties.MyScriptProxy.SetData(this, value);
            }
        }

        /// <summary>
        /// A shortcut to GetScriptFunctions(). This property is recommended for LINQ and
        /// set operation use, as it can reduce the number of database queries, but
        /// GetScriptFunctions() may provide additional filtering not exposed by this
        /// property.
        /// </summary>
        public virtual IEnumerable<ScriptFunction> ScriptFunctions { get { return GetScriptFunctions(); } }
        public virtual IEnumerable<ScriptFunction> GetScriptFunctions()
        {
            IEnumerable<ScriptFunction> result = NavigateN<ScriptFunction>(ScriptFunction.Schema, SchemaProperties.ScriptFunctions);
            result = FilterGetScriptFunctions(result);
            return result;
        }

        /// <summary>
        /// This virtual method is used by derived classes to filter results from
        /// GetScriptFunctions(). It may not necessarily be
        /// replicated into behaviors depending on operation type.
        /// </summary>
        protected virtual IEnumerable<ScriptFunction> FilterGetScriptFunctions(IEnumerable<ScriptFunction> result)
        {
            return result;
        }

        /// <summary>
        /// Add to the opposite of navigation property ScriptFunctions, not to ScriptFunctions.
        /// </summary>
        public void More_ScriptFunctions(ScriptFunction toAdd)
        {
            // This sets ScriptFunction.ParentScript on toAdd, as registered in InitializeSchema.
            AddToOpposite(toAdd, SchemaProperties.ScriptFunctions);
        }
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ScriptRef), CreateEntity, "scriptref", "ScriptRef");
            }
            if (!partial && RawSchema.Partial)
            {
                // The ScriptSpec schema is finished first, so inherited properties such as the
                // parameter list exist before these are added.
                EntitySchema schema = RawSchema.FinishSchema(ScriptSpec.Schema);
                SchemaProperties.GUID = schema.AddDataProperty(typeof(String), "GUID");
                SchemaProperties.FilePath = schema.AddDataProperty(typeof(String), "FilePath");
                SchemaProperties.CallableName = schema.AddDataProperty(typeof(String), "CallableName");
                SchemaProperties.Category = schema.AddDataProperty(typeof(String), "Category");
                SchemaProperties.ScriptVersion = schema.AddDataProperty(typeof(String), "ScriptVersion");
                SchemaProperties.LIST_OutputTypes = schema.AddDataProperty(typeof(String), "LIST_OutputTypes");
                SchemaProperties.LIST_ParameterSets = schema.AddDataProperty(typeof(String), "LIST_ParameterSets");
                SchemaProperties.DefaultParamSet = schema.AddDataProperty(typeof(String), "DefaultParamSet");
                SchemaProperties.HelpSynopsis = schema.AddDataProperty(typeof(String), "HelpSynopsis");
                SchemaProperties.HelpDescription = schema.AddDataProperty(typeof(String), "HelpDescription");
                SchemaProperties.HelpNotes = schema.AddDataProperty(typeof(String), "HelpNotes");
                SchemaProperties.HelpComponent = schema.AddDataProperty(typeof(String), "HelpComponent");
                // The left-hand navigation stores its key in the field named here, which ties
                // MyScriptProxy to MyScriptProxy_ID_PROP.
                SchemaProperties.MyScriptProxy = schema.AddNavLProperty("MyScriptProxy", ScriptProxy.RawSchema, "MyScriptProxy_ID_PROP");
                SchemaProperties.ScriptFunctions = schema.AddNavRProperty("ScriptFunctions", ScriptFunction.RawSchema, "ParentScript");
            }
        }
        static ScriptRef() { InitializeSchema(); }
        internal static EntitySchema RawSchema { get; private set; }
        public static EntitySchema Schema
        {
            get { InitializeSchema(false); return RawSchema; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema { get { return Schema; } }
        /// <summary>
        /// The base computed properties are set first. Both ID lists below are then rebuilt from
        /// this entity's current state.
        /// </summary>
        public override void SetComputedProps()
        {
            base.SetComputedProps();
            // The script ID list holds only this ScriptRef's own ID.
            RT_IDLIST_ScriptIDs = IDList.ToSerializedIDs(this.ID);
            // This goes through FilterGetMyScriptParameters, so the parameters already arrive
            // sorted by Order.
            IEnumerable<ScriptParameter> paramz = GetMyScriptParameters();
            // If RT_IDLIST_ParamIDs carries either the ORDERED or the NOVALIDATE tag,
            // already_ordered is true. ToSerializedIDs then gets false, and true only when neither
            // tag is set.
            bool already_ordered = (SchemaProperties.RT_IDLIST_ParamIDs.GetTag(DYNTAGS.ORDERED, false) ||
                SchemaProperties.RT_IDLIST_ParamIDs.GetTag(DYNTAGS.NOVALIDATE, false));
            RT_IDLIST_ParamIDs = IDList.ToSerializedIDs(paramz, !already_ordered);
        }
        protected override IEnumerable<ScriptParameter> FilterGetMyScriptParameters(IEnumerable<ScriptParameter> result)
        {
            // The base filter runs first and the sort is applied after it. OrderBy is stable, so
            // parameters with equal Order keep their incoming order. For example, Orders 2, 1, 1
            // come out as 1, 1, 2, with the two 1s in their original sequence.
            return base.FilterGetMyScriptParameters(result).OrderBy(p => p.Order);
        }
        public new class SchemaProperties : ScriptSpec.SchemaProperties
        {
            public static SchemaDataProperty GUID;
            public static SchemaDataProperty FilePath;
            public static SchemaDataProperty CallableName;
            public static SchemaDataProperty Category;
            public static SchemaDataProperty ScriptVersion;
            public static SchemaDataProperty LIST_OutputTypes;
            public static SchemaDataProperty LIST_ParameterSets;
            public static SchemaDataProperty DefaultParamSet;
            public static SchemaDataProperty HelpSynopsis;
            public static SchemaDataProperty HelpDescription;
            public static SchemaDataProperty HelpNotes;
            public static SchemaDataProperty HelpComponent;
            public static SchemaNavLProperty MyScriptProxy;
            public static SchemaNavRProperty ScriptFunctions;
        }

        /// <summary>
        /// Given a ScriptProxy assumed to be already in this EntityContext,
        /// returns the associated ScriptRef (or null if not found).
        /// This is a better way of navigating to the ScriptRef instance where
        /// one:
        /// ⋅ knows the ScriptProxy (or it's ID)
        /// ⋅ but does not already have a ScriptRef in the already-retrieved results of an EntityContext query
        /// The instance of ScriptRef returned, though it belongs to this EntityContext, may not necessarily
        /// be the same instance that forms part of the result from a previous EntityContext query.
        /// </summary>
        public static ScriptRef GetFromProxy(EntityContext ctx, long proxyID)
        {
            // A null ctx or a proxy ID of 0 returns null without any lookup. A proxyID that is not
            // in ctx also yields null.
            if (ctx == null || proxyID == 0) { return null; }
            ScriptProxy proxy = ctx.GetEntity<ScriptProxy>(proxyID);
            return (proxy == null ? null : proxy.MyScript);
        }

        public RoleAssignment GetScriptOwner()
        {
            return GetMyOwner<RoleAssignment>(null);
        }
        /// <summary>
        /// Both the owner ID and the name come from account. The context comes from account only
        /// when none is passed in and account is not null.
        /// </summary>
        public bool SetScriptOwner(RoleAssignment account, EntityContext ctx = null)
        {
            var accountID = ModelHelper.GetOwnerSpecifier(account);
            var accountName = ModelHelper.GetOwnerName(account);
            if (ctx == null && account != null)
            {
                ctx = account.GetContext();
            }
            // Passing the name along means the overload below skips its own name lookup unless
            // accountName is null.
            return SetScriptOwner(accountID, ctx, accountName);
        }
        /// <summary>
        /// This sets the owner ID and name on both this ScriptRef and its ScriptProxy so the two
        /// stay in step. It returns false if either the name or the proxy cannot be found.
        /// </summary>
        public bool SetScriptOwner(long ownerID, EntityContext ctx = null, String ownername = null)
        {
            if (ctx == null)
            {
                // With no context passed in, the context is taken from this entity.
                this.IsZombieOrGetContext(out ctx);
            }
            // MyOwner_ID is assigned before the name and proxy checks, so on a false return this
            // ScriptRef already carries the new owner ID. In that case the proxy and RT_OwnerName
            // are left unchanged.
            MyOwner_ID = ownerID;
            if (ownername == null)
            {
                // The name is looked up only when the caller did not supply one, and the lookup
                // uses ctx.
                ownername = ModelHelper.GetOwnerName(ownerID, ctx);
            }
            // A null name is reported as a missing context. If the assert does not hold, the
            // method returns before RT_OwnerName or the proxy is touched.
            if (!Log.ASR.DbgAssertFormat((ownername != null), "[{0}] No EntityContext to set Owner '{1}'! ({2})", this, ownerID, GUID))
            {
                return false;
            }
            RT_OwnerName = ownername;
            ScriptProxy proxy = null;
            // A zombie ScriptRef is not navigated. Its proxy is looked up by the stored
            // MyScriptProxy_ID in ctx instead, and stays null when ctx is null.
            if (this.IsZombie())
            {
                if (ctx != null) {
                    proxy = ctx.GetEntity<ScriptProxy>(MyScriptProxy_ID);
                }
            }
            else
            {
                proxy = this.MyScriptProxy;
            }
            // If no proxy is found, this returns false after this ScriptRef's owner ID and name
            // have already been set.
            if (!Log.ASR.DbgAssertFormat(proxy != null, "[{0}] No ScriptProxy:{1} to set Owner '{2}'! ({3})", this, MyScriptProxy_ID, ownerID, GUID))
            {
                return false;
            }
            // The proxy gets the same owner ID and name as this ScriptRef.
            proxy.MyOwner_ID = ownerID;
            proxy.RT_OwnerName = ownername;
            return true;
        }
    }
}
