using System;
using System.Collections.Generic;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>
    /// The execution context of script ScriptItem (for users, roles, agents) related to credentials ResourceCredential
    /// </summary>
    [Serializable]
    public class ActionContextItem : BaseOwnedEntity, IIDListTags
    {
        #region Protected members

        /// <summary>
        /// The backing fields are [NonSerialized] and hidden from the debugger. Reads return them
        /// directly; writes go through the SchemaProperties descriptors registered in
        /// InitializeSchema.
        /// </summary>
        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected DateTime LastStartUTC_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_IDLIST_ParamIDs_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_LIST_TargetNames_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_TargetType_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_LIST_CredNames_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_ScriptName_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long RT_ProfileID_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_IDLIST_ProfileIDs_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_IDLIST_ArgValues_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_IDLIST_ArgItems_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string IDLIST_Tags_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_LIST_TagNames_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_Runnable_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int AvgRuntime_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int StartedCount_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int AutoRun_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_IDLIST_Targets_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_IDLIST_Delegates_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected DateTime RT_ScheduledNext_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string LIST_TabNames_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string IDLIST_Tabs_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected TileColors TileColor_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyScriptProxy_ID_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long RT_MyScript_ID_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyScriptSequence_ID_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyProfileScriptProxy_ID_PROP;

        [NonSerialized]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string IDLIST_MyMMProfileScriptProxies_PROP;

        #endregion Protected members

        #region Constructors

        /// <summary>
        /// Don't use: for unserialization/serialization only
        /// </summary>
        public ActionContextItem()
        {
            // Every string starts as "" and every ID as 0, so the list and ID properties are never
            // null on a new entity, and 0 means no relation.
            LastStartUTC_PROP = new DateTime();
            RT_IDLIST_ParamIDs_PROP = "";
            RT_LIST_TargetNames_PROP = "";
            RT_TargetType_PROP = "";
            RT_LIST_CredNames_PROP = "";
            RT_ScriptName_PROP = "";
            RT_ProfileID_PROP = 0;
            RT_IDLIST_ProfileIDs_PROP = "";
            RT_IDLIST_ArgValues_PROP = "";
            RT_IDLIST_ArgItems_PROP = "";
            IDLIST_Tags_PROP = "";
            RT_LIST_TagNames_PROP = "";
            RT_Runnable_PROP = false;
            AvgRuntime_PROP = 0;
            StartedCount_PROP = 0;
            AutoRun_PROP = 0;
            RT_IDLIST_Targets_PROP = "";
            RT_IDLIST_Delegates_PROP = "";
            RT_ScheduledNext_PROP = new DateTime();
            LIST_TabNames_PROP = "";
            IDLIST_Tabs_PROP = "";
            TileColor_PROP = TileColors.colChewbacca;
            MyScriptProxy_ID_PROP = 0;
            RT_MyScript_ID_PROP = 0;
            MyScriptSequence_ID_PROP = 0;
            MyProfileScriptProxy_ID_PROP = 0;
            IDLIST_MyMMProfileScriptProxies_PROP = "";
        }

        #endregion Constructors

        #region Data properties (incl. foreign key references)

        /// <summary>
        /// Last start time (UTC)
        /// </summary>
        virtual public DateTime LastStartUTC
        {
            get { return LastStartUTC_PROP; }
            set 
            {
                // All data setters here follow one pattern. An unchanged value returns early
                // without calling SetData; a changed value goes through the schema descriptor. The
                // descriptors are only assigned by InitializeSchema(false), that is, after Schema
                // has been read once.
                if (LastStartUTC_PROP == value) return;
                SchemaProperties.LastStartUTC.SetData(this, value);
            }
        }

        /// <summary>
        /// Parameter IDs (Parameter relations)
        /// </summary>
        virtual public String RT_IDLIST_ParamIDs
        {
            get { return RT_IDLIST_ParamIDs_PROP; }
            set 
            {
                if (RT_IDLIST_ParamIDs_PROP == value) return;
                SchemaProperties.RT_IDLIST_ParamIDs.SetData(this, value);
            }
        }

        /// <summary>
        /// PUBLIC execution target names as HTML
        /// </summary>
        virtual public String RT_LIST_TargetNames
        {
            get { return RT_LIST_TargetNames_PROP; }
            set 
            {
                if (RT_LIST_TargetNames_PROP == value) return;
                SchemaProperties.RT_LIST_TargetNames.SetData(this, value);
            }
        }

        /// <summary>
        /// DBTypeTarget as ASCII N/A, Gateways, Waypoints, Spots, Zone, Scenery or Other (all except Gateways, Waypoints and Spots are unsupported)
        /// </summary>
        virtual public String RT_TargetType
        {
            get { return RT_TargetType_PROP; }
            set 
            {
                if (RT_TargetType_PROP == value) return;
                SchemaProperties.RT_TargetType.SetData(this, value);
            }
        }

        /// <summary>
        /// PUBLIC credentials names as HTML
        /// </summary>
        virtual public String RT_LIST_CredNames
        {
            get { return RT_LIST_CredNames_PROP; }
            set 
            {
                if (RT_LIST_CredNames_PROP == value) return;
                SchemaProperties.RT_LIST_CredNames.SetData(this, value);
            }
        }

        /// <summary>
        /// PUBLIC script name as HTML for display
        /// </summary>
        virtual public String RT_ScriptName
        {
            get { return RT_ScriptName_PROP; }
            set 
            {
                if (RT_ScriptName_PROP == value) return;
                SchemaProperties.RT_ScriptName.SetData(this, value);
            }
        }

        /// <summary>
        /// PUBLIC ScriptProxy.MyScript ID
        /// </summary>
        virtual public long RT_ProfileID
        {
            get { return RT_ProfileID_PROP; }
            set 
            {
                if (RT_ProfileID_PROP == value) return;
                SchemaProperties.RT_ProfileID.SetData(this, value);
            }
        }

        /// <summary>
        /// PUBLIC ScriptProxy.MyScript IDs of all MMProfileScriptProxies together
        /// </summary>
        virtual public String RT_IDLIST_ProfileIDs
        {
            get { return RT_IDLIST_ProfileIDs_PROP; }
            set 
            {
                if (RT_IDLIST_ProfileIDs_PROP == value) return;
                SchemaProperties.RT_IDLIST_ProfileIDs.SetData(this, value);
            }
        }

        /// <summary>
        /// Parameter IDs of spare parameters
        /// </summary>
        virtual public String RT_IDLIST_ArgValues
        {
            get { return RT_IDLIST_ArgValues_PROP; }
            set 
            {
                if (RT_IDLIST_ArgValues_PROP == value) return;
                SchemaProperties.RT_IDLIST_ArgValues.SetData(this, value);
            }
        }

        /// <summary>
        /// Parameter IDs of spare items
        /// </summary>
        virtual public String RT_IDLIST_ArgItems
        {
            get { return RT_IDLIST_ArgItems_PROP; }
            set 
            {
                if (RT_IDLIST_ArgItems_PROP == value) return;
                SchemaProperties.RT_IDLIST_ArgItems.SetData(this, value);
            }
        }

        /// <summary>
        /// Tag IDs (N2N key list, JSON)
        /// </summary>
        virtual public String IDLIST_Tags
        {
            get { return IDLIST_Tags_PROP; }
            set 
            {
                if (IDLIST_Tags_PROP == value) return;
                SchemaProperties.IDLIST_Tags.SetData(this, value);
            }
        }

		/// <summary>
        /// PUBLIC Tag names as HTML for display
        /// </summary>
        virtual public String RT_LIST_TagNames
        {
            get { return RT_LIST_TagNames_PROP; }
            set 
            {
                if (RT_LIST_TagNames_PROP == value) return;
                SchemaProperties.RT_LIST_TagNames.SetData(this, value);
            }
        }

        /// <summary>
        /// DERIVED, PRIVATE: RunAction enabled
        /// </summary>
        virtual public Boolean RT_Runnable
        {
            get { return RT_Runnable_PROP; }
            set 
            {
                if (RT_Runnable_PROP == value) return;
                SchemaProperties.RT_Runnable.SetData(this, value);
            }
        }

        /// <summary>
        /// Not Yet Used
        /// </summary>
        virtual public Int32 AvgRuntime
        {
            get { return AvgRuntime_PROP; }
            set 
            {
                if (AvgRuntime_PROP == value) return;
                SchemaProperties.AvgRuntime.SetData(this, value);
            }
        }

        /// <summary>
        /// Number of starts
        /// </summary>
        public void IncrementUseCount()
        {
            // Goes through the StartedCount setter, so the increment is applied via SetData like
            // any other assignment. The read and the write are separate steps.
            StartedCount = StartedCount + 1;
        }

        virtual public Int32 StartedCount
        {
            get { return StartedCount_PROP; }
            set 
            {
                if (StartedCount_PROP == value) return;
                SchemaProperties.StartedCount.SetData(this, value);
            }
        }

        /// <summary>
        /// Controls how the action is run automatically (bitmask of ActionAutoRunFlags)
        /// </summary>
        virtual public Int32 AutoRun
        {
            get { return AutoRun_PROP; }
            set 
            {
                if (AutoRun_PROP == value) return;
                // Holds ActionAutoRunFlags bits; the flag helpers further down work on the same
                // value.
                SchemaProperties.AutoRun.SetData(this, value);
            }
        }

        /// <summary>
        /// PUBLIC Target IDS
        /// </summary>
        virtual public String RT_IDLIST_Targets
        {
            get { return RT_IDLIST_Targets_PROP; }
            set 
            {
                if (RT_IDLIST_Targets_PROP == value) return;
                SchemaProperties.RT_IDLIST_Targets.SetData(this, value);
            }
        }

        /// <summary>
        /// PUBLIC Delegate role assignment IDs
        /// </summary>
        virtual public String RT_IDLIST_Delegates
        {
            get { return RT_IDLIST_Delegates_PROP; }
            set 
            {
                if (RT_IDLIST_Delegates_PROP == value) return;
                SchemaProperties.RT_IDLIST_Delegates.SetData(this, value);
            }
        }

        /// <summary>
        /// PUBLIC Scheduled next execution
        /// </summary>
        virtual public DateTime RT_ScheduledNext
        {
            get { return RT_ScheduledNext_PROP; }
            set 
            {
                if (RT_ScheduledNext_PROP == value) return;
                SchemaProperties.RT_ScheduledNext.SetData(this, value);
            }
        }

        /// <summary>
        /// Tab name display list
        /// </summary>
        virtual public String LIST_TabNames
        {
            get { return LIST_TabNames_PROP; }
            set 
            {
                if (LIST_TabNames_PROP == value) return;
                SchemaProperties.LIST_TabNames.SetData(this, value);
            }
        }

		/// <summary>
        /// Tab IDs (N2N key list, JSON)
        /// </summary>
        virtual public String IDLIST_Tabs
        {
            get { return IDLIST_Tabs_PROP; }
            set 
            {
                if (IDLIST_Tabs_PROP == value) return;
                SchemaProperties.IDLIST_Tabs.SetData(this, value);
            }
        }

		/// <summary>
        /// Display tile color
        /// </summary>
        virtual public TileColors TileColor
        {
            get { return TileColor_PROP; }
            set 
            {
                if (TileColor_PROP == value) return;
                SchemaProperties.TileColor.SetData(this, value);
            }
        }

        #endregion Data properties (incl. foreign key references)

        #region Navigation properties and helper methods

        /// <summary>
        /// The results of the job(s) run under this action context (JobControl rel)
        /// </summary>
        virtual public IEnumerable<JobControl> MyJobControls
        {
            get
            {
                return GetMyJobControls();
            }
        }

        /// <summary>
        /// The results of the job(s) run under this action context (JobControl rel)
        /// </summary>
        public virtual IEnumerable<JobControl> GetMyJobControls()
        {
            // This is the reverse side of JobControl.MyContext; derived classes can replace the
            // result through FilterGetMyJobControls.
            return FilterGetMyJobControls(NavigateN<JobControl>(JobControl.Schema, SchemaProperties.MyJobControls));
        }

        /// <summary>
        /// Filter method used for post-processing results of navigation ActionContextItem.MyJobControls (to be overridden to return substituted implementation.)
        /// </summary>
        protected virtual IEnumerable<JobControl> FilterGetMyJobControls(IEnumerable<JobControl> result)
        {
            return result;
        }

        /// <summary>
        /// Add more JobControl.MyContext relations by working on the owned-side navigation property JobControl.MyContext. See MyJobControls.
        /// </summary>
        public void More_MyJobControls(JobControl toAdd)
        {
            // Added from the JobControl side, since that side owns the relation.
            AddToOpposite(toAdd, SchemaProperties.MyJobControls);

        }

        #region S/L Nav ScriptProxy MyScriptProxy

        /// <summary>
        /// Script proxy to be executed within this action context
        /// </summary>
        virtual public ScriptProxy MyScriptProxy
        {
            get
            {
                return GetMyScriptProxy();
            }
            set
            {
                SetMyScriptProxy(value);
            }
        }

        /// <summary>
        /// Script proxy to be executed within this action context
        /// </summary>
        public virtual ScriptProxy GetMyScriptProxy()
        {
            return FilterGetMyScriptProxy(Navigate1<ScriptProxy>(ScriptProxy.Schema, SchemaProperties.MyScriptProxy));
        }

        /// <summary>
        /// Filter method used for post-processing results of navigation ActionContextItem.MyScriptProxy (to be overridden to return substituted implementation. May return null if no implementation selection matches.)
        /// </summary>
        protected virtual ScriptProxy FilterGetMyScriptProxy(ScriptProxy result)
        {
            return result;
        }

        /// <summary>
        /// Replace N:1 navigation property MyScriptProxy by setting owner-side ID properties directly. See GetMyScriptProxy/MyScriptProxy (used by VModel API / ModelDataProvider)
        /// </summary>
        public virtual void SetMyScriptProxy(ScriptProxy value)
        {
            // A null proxy is stored as ID 0, which clears the relation. The same rule holds for
            // the other N:1 Set... methods.
            this.MyScriptProxy_ID = (value == null) ? 0 : value.ID;
        }

        /// <summary>
        /// Allows manipulation of ActionContextItem.MyScriptProxy_ID, use with care outside of Deploy
        /// </summary>
        virtual public long MyScriptProxy_ID
        {
            get { return MyScriptProxy_ID_PROP; }
            set 
            {
                if (MyScriptProxy_ID_PROP == value) return;
                SchemaProperties.MyScriptProxy.SetData(this, value);
            }
        }

        #endregion S/L Nav ScriptProxy MyScriptProxy
        /// <summary>
        /// Dynamic role set DBAction_TPA_Owner (AVERSE rel, JSON)
        /// </summary>
        virtual public IEnumerable<RoleAssignment> MNRoleActions
        {
            get
            {
                return GetMNRoleActions();
            }
        }

        /// <summary>
        /// Dynamic role set DBAction_TPA_Owner (AVERSE rel, JSON)
        /// </summary>
        public virtual IEnumerable<RoleAssignment> GetMNRoleActions()
        {
            return FilterGetMNRoleActions(NavigateN<RoleAssignment>(RoleAssignment.Schema, SchemaProperties.MNRoleActions));
        }

        /// <summary>
        /// Filter method used for post-processing results of navigation ActionContextItem.MNRoleActions (to be overridden to return substituted implementation.)
        /// </summary>
        protected virtual IEnumerable<RoleAssignment> FilterGetMNRoleActions(IEnumerable<RoleAssignment> result)
        {
            return result;
        }

        #region S/L Nav ScriptItem RT_MyScript

        /// <summary>
        /// Script to be executed by this action context
        /// </summary>
        virtual public ScriptItem RT_MyScript
        {
            get
            {
                return GetRT_MyScript();
            }
            set
            {
                SetRT_MyScript(value);
            }
        }

        /// <summary>
        /// Script to be executed by this action context
        /// </summary>
        public virtual ScriptItem GetRT_MyScript()
        {
            return FilterGetRT_MyScript(Navigate1<ScriptItem>(ScriptItem.Schema, SchemaProperties.RT_MyScript));
        }

        /// <summary>
        /// Filter method used for post-processing results of navigation ActionContextItem.RT_MyScript (to be overridden to return substituted implementation. May return null if no implementation selection matches.)
        /// </summary>
        protected virtual ScriptItem FilterGetRT_MyScript(ScriptItem result)
        {
            return result;
        }

        /// <summary>
        /// Replace N:1 navigation property RT_MyScript by setting owner-side ID properties directly. See GetRT_MyScript/RT_MyScript (used by VModel API / ModelDataProvider)
        /// </summary>
        public virtual void SetRT_MyScript(ScriptItem value)
        {
            this.RT_MyScript_ID = (value == null) ? 0 : value.ID;
        }

        /// <summary>
        /// Allows manipulation of ActionContextItem.RT_MyScript_ID, use with care outside of Deploy
        /// </summary>
        virtual public long RT_MyScript_ID
        {
            get { return RT_MyScript_ID_PROP; }
            set 
            {
                if (RT_MyScript_ID_PROP == value) return;
                SchemaProperties.RT_MyScript.SetData(this, value);
            }
        }

        #endregion S/L Nav ScriptItem RT_MyScript

        #region S/L Nav ScriptSequence MyScriptSequence

        /// <summary>
        /// * Script sequence to be executed by this action context
        /// </summary>
        virtual public ScriptSequence MyScriptSequence
        {
            get
            {
                return GetMyScriptSequence();
            }
            set
            {
                SetMyScriptSequence(value);
            }
        }

        /// <summary>
        /// * Script sequence to be executed by this action context
        /// </summary>
        public virtual ScriptSequence GetMyScriptSequence()
        {
            return FilterGetMyScriptSequence(Navigate1<ScriptSequence>(ScriptSequence.Schema, SchemaProperties.MyScriptSequence));
        }

        /// <summary>
        /// Filter method used for post-processing results of navigation ActionContextItem.MyScriptSequence (to be overridden to return substituted implementation. May return null if no implementation selection matches.)
        /// </summary>
        protected virtual ScriptSequence FilterGetMyScriptSequence(ScriptSequence result)
        {
            return result;
        }

        /// <summary>
        /// Replace N:1 navigation property MyScriptSequence by setting owner-side ID properties directly. See GetMyScriptSequence/MyScriptSequence (used by VModel API / ModelDataProvider)
        /// </summary>
        public virtual void SetMyScriptSequence(ScriptSequence value)
        {
            this.MyScriptSequence_ID = (value == null) ? 0 : value.ID;
        }

        /// <summary>
        /// Allows manipulation of ActionContextItem.MyScriptSequence_ID, use with care outside of Deploy
        /// </summary>
        virtual public long MyScriptSequence_ID
        {
            get { return MyScriptSequence_ID_PROP; }
            set 
            {
                if (MyScriptSequence_ID_PROP == value) return;
                SchemaProperties.MyScriptSequence.SetData(this, value);
            }
        }

        #endregion S/L Nav ScriptSequence MyScriptSequence
        #region S/L Nav ScriptProxy MyProfileScriptProxy

        /// <summary>
        /// * Profile to be executed by ProfileExecutor within this action context
        /// </summary>
        virtual public ScriptProxy MyProfileScriptProxy
        {
            get
            {
                return GetMyProfileScriptProxy();
            }
            set
            {
                SetMyProfileScriptProxy(value);
            }
        }

        /// <summary>
        /// * Profile to be executed by ProfileExecutor within this action context
        /// </summary>
        public virtual ScriptProxy GetMyProfileScriptProxy()
        {
            return FilterGetMyProfileScriptProxy(Navigate1<ScriptProxy>(ScriptProxy.Schema, SchemaProperties.MyProfileScriptProxy));
        }

        /// <summary>
        /// Filter method used for post-processing results of navigation ActionContextItem.MyProfileScriptProxy (overridden to return substituted implementation. May return null if no implementation selection matches.)
        /// </summary>
        protected virtual ScriptProxy FilterGetMyProfileScriptProxy(ScriptProxy result)
        {
            return result;
        }

        /// <summary>
        /// Replace N:1 navigation property MyProfileScriptProxy by setting owner-side ID properties directly. See GetMyProfileScriptProxy/MyProfileScriptProxy (used by VModel API / ModelDataProvider)
        /// </summary>
        public virtual void SetMyProfileScriptProxy(ScriptProxy value)
        {
            this.MyProfileScriptProxy_ID = (value == null) ? 0 : value.ID;
        }

        /// <summary>
        /// Allows manipulation of ActionContextItem.MyProfileScriptProxy_ID, use with care outside of Deploy
        /// </summary>
        virtual public long MyProfileScriptProxy_ID
        {
            get { return MyProfileScriptProxy_ID_PROP; }
            set 
            {
                if (MyProfileScriptProxy_ID_PROP == value) return;
                SchemaProperties.MyProfileScriptProxy.SetData(this, value);
            }
        }

        #endregion S/L Nav ScriptProxy MyProfileScriptProxy
        /// <summary>
        /// Scripts used by ProfileExecutor as its profile within this ActionContextItem
        /// </summary>
        virtual public IEnumerable<ScriptProxy> MyMMProfileScriptProxies
        {
            get
            {
                return GetMyMMProfileScriptProxies();
            }
        }

        /// <summary>
        /// Navigate through navigation property ActionContextItem.MyMMProfileScriptProxies (overrideable).
        /// </summary>
        public virtual IEnumerable<ScriptProxy> GetMyMMProfileScriptProxies()
        {
            return FilterGetMyMMProfileScriptProxies(NavigateMM<ScriptProxy>(SchemaProperties.MyMMProfileScriptProxies, false));
        }

        /// <summary>
        /// Filter method used for post-processing results of navigation ActionContextItem.MyMMProfileScriptProxies (to be overridden to return substituted implementation.)
        /// </summary>
        protected virtual IEnumerable<ScriptProxy> FilterGetMyMMProfileScriptProxies(IEnumerable<ScriptProxy> result)
        {
            return result;
        }

        /// <summary>
        /// Replace M:N relation ActionContextItem.MyMMProfileScriptProxies
        /// </summary>
        public virtual void SetMyMMProfileScriptProxies(IEnumerable<ScriptProxy> value)
        {
            SchemaProperties.MyMMProfileScriptProxies.SetNavEntities(this, value);
        }

        /// <summary>
        /// Allows manipulation of ActionContextItem.MyMMProfileScriptProxies_ID (IDLIST key list foreign key), use with care outside of Deploy
        /// </summary>
        virtual public string IDLIST_MyMMProfileScriptProxies
        {
            get
            {
                return IDLIST_MyMMProfileScriptProxies_PROP;
            }
            set
            {
                if (IDLIST_MyMMProfileScriptProxies_PROP == value) return;
                SchemaProperties.MyMMProfileScriptProxies.SetData(this, value);
            }
        }

        #endregion Navigation properties and helper methods

        #region Schema Singleton

        // The schema object as the virtual wrapper Schema. The C# native static field within the class is RawSchema.
        private static void InitializeSchema(bool partial = true)
        {
            // Runs in two phases. The static constructor only creates the partial RawSchema. The
            // properties are registered once, on the first call with partial false while
            // RawSchema.Partial is still true, and that registration uses the raw schemas of
            // JobControl, ScriptProxy, ScriptItem, ScriptSequence and RoleAssignment.
            if (RawSchema == null)
            {
                // Self-registering schema (note code below)
                RawSchema = new EntitySchema(typeof(ActionContextItem), null, "actioncontextitem", "ActionContextItem");
            }
            if (!partial && RawSchema.Partial)
            {
                EntitySchema schema = RawSchema.FinishSchema(BaseOwnedEntity.Schema);
                SchemaProperties.LastStartUTC = schema.AddDataProperty(typeof(DateTime), "LastStartUTC");
                SchemaProperties.RT_IDLIST_ParamIDs = schema.AddDataProperty(typeof(String), "RT_IDLIST_ParamIDs");
                SchemaProperties.RT_LIST_TargetNames = schema.AddDataProperty(typeof(String), "RT_LIST_TargetNames");
                SchemaProperties.RT_TargetType = schema.AddDataProperty(typeof(String), "RT_TargetType");
                SchemaProperties.RT_LIST_CredNames = schema.AddDataProperty(typeof(String), "RT_LIST_CredNames");
                SchemaProperties.RT_ScriptName = schema.AddDataProperty(typeof(String), "RT_ScriptName");
                SchemaProperties.RT_ProfileID = schema.AddDataProperty(typeof(long), "RT_ProfileID");
                SchemaProperties.RT_IDLIST_ProfileIDs = schema.AddDataProperty(typeof(String), "RT_IDLIST_ProfileIDs");
                SchemaProperties.RT_IDLIST_ArgValues = schema.AddDataProperty(typeof(String), "RT_IDLIST_ArgValues");
                SchemaProperties.RT_IDLIST_ArgItems = schema.AddDataProperty(typeof(String), "RT_IDLIST_ArgItems");
                // Tagged VIRTUAL, RUNTIME and COMPUTED: the value comes from the getter, and the
                // setter only raises a debug assert. The same holds for RT_RefMissing,
                // RT_RefErrorMsg and RT_RefLastFound.
                SchemaProperties.RT_ScriptMissing = schema.AddDataProperty(typeof(Boolean), "RT_ScriptMissing");
                SchemaProperties.RT_ScriptMissing.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_ScriptMissing.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_ScriptMissing.SetTag(DYNTAGS.COMPUTED, true);
                SchemaProperties.IDLIST_Tags = schema.AddDataProperty(typeof(String), "IDLIST_Tags");
                SchemaProperties.RT_LIST_TagNames = schema.AddDataProperty(typeof(String), "RT_LIST_TagNames");
                SchemaProperties.RT_Runnable = schema.AddDataProperty(typeof(Boolean), "RT_Runnable");
                SchemaProperties.AvgRuntime = schema.AddDataProperty(typeof(Int32), "AvgRuntime");
                SchemaProperties.StartedCount = schema.AddDataProperty(typeof(Int32), "StartedCount");
                SchemaProperties.AutoRun = schema.AddDataProperty(typeof(Int32), "AutoRun");
                SchemaProperties.RT_IDLIST_Targets = schema.AddDataProperty(typeof(String), "RT_IDLIST_Targets");
                SchemaProperties.RT_IDLIST_Delegates = schema.AddDataProperty(typeof(String), "RT_IDLIST_Delegates");
                SchemaProperties.RT_ScheduledNext = schema.AddDataProperty(typeof(DateTime), "RT_ScheduledNext");
                SchemaProperties.RT_RefMissing = schema.AddDataProperty(typeof(Boolean), "RT_RefMissing");
                SchemaProperties.RT_RefMissing.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_RefMissing.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_RefMissing.SetTag(DYNTAGS.COMPUTED, true);
                SchemaProperties.RT_RefErrorMsg = schema.AddDataProperty(typeof(String), "RT_RefErrorMsg");
                SchemaProperties.RT_RefErrorMsg.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_RefErrorMsg.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_RefErrorMsg.SetTag(DYNTAGS.COMPUTED, true);
                SchemaProperties.RT_RefLastFound = schema.AddDataProperty(typeof(DateTime), "RT_RefLastFound");
                SchemaProperties.RT_RefLastFound.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_RefLastFound.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_RefLastFound.SetTag(DYNTAGS.COMPUTED, true);
                SchemaProperties.LIST_TabNames = schema.AddDataProperty(typeof(String), "LIST_TabNames");
                SchemaProperties.IDLIST_Tabs = schema.AddDataProperty(typeof(String), "IDLIST_Tabs");
                // Registered as Int32, while the property itself is the TileColors enum.
                SchemaProperties.TileColor = schema.AddDataProperty(typeof(Int32), "TileColor");
                SchemaProperties.MyJobControls = schema.AddNavRProperty("MyJobControls", JobControl.RawSchema, "MyContext");
                SchemaProperties.MyScriptProxy = schema.AddNavLProperty("MyScriptProxy", ScriptProxy.RawSchema, "MyScriptProxy_ID_PROP");
                SchemaProperties.MNRoleActions = schema.AddNavMNProperty("MNRoleActions", RoleAssignment.RawSchema, MNRoleActionRestriction.RawSchema, false);
                SchemaProperties.RT_MyScript = schema.AddNavLProperty("RT_MyScript", ScriptItem.RawSchema, "RT_MyScript_ID_PROP");
                SchemaProperties.MyScriptSequence = schema.AddNavLProperty("MyScriptSequence", ScriptSequence.RawSchema, "MyScriptSequence_ID_PROP");
                SchemaProperties.MyProfileScriptProxy = schema.AddNavLProperty("MyProfileScriptProxy", ScriptProxy.RawSchema, "MyProfileScriptProxy_ID_PROP");
                SchemaProperties.MyMMProfileScriptProxies = schema.AddNavLMProperty("MyMMProfileScriptProxies", ScriptProxy.RawSchema, "IDLIST_MyMMProfileScriptProxies_PROP");
                // The IDLIST tag names ScriptProxy as the entity whose IDs
                // IDLIST_MyMMProfileScriptProxies_PROP holds.
                SchemaProperties.MyMMProfileScriptProxies.SetTag(DYNTAGS.IDLIST, "ScriptProxy");
            }
        }

        static ActionContextItem()
        {
            // Creates the partial schema only; the full registration happens in
            // InitializeSchema(false).
            InitializeSchema();
        }

        /// <summary>
        /// Native schema (must be named "RawSchema" with this (internal) access)
        /// </summary>
        internal static EntitySchema RawSchema
        {
            get;
            private set;
        }

        /// <summary>
        /// Entity schema serialized to JSON, XML...
        /// </summary>
        public static EntitySchema Schema
        {
            // Active partial support: post-process static schema to ensure full availability of all members
            get
            {
                // Runs on every read; the registration block itself is guarded by
                // RawSchema.Partial.
                InitializeSchema(false);
                return RawSchema;
            }
        }

        /// <summary>
        /// Access to virtual schema (i.e. SomeEntity.SomeInherited.ForPropertyAccessOnly.VirtualSchema) - VModel API-Style write access
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                return Schema;
            }
        }

        /// <summary>
        /// Type-derived schema (i.e. SomeEntity.SomeInherited.ForPropertyAccessOnly.StaticScheam) - VModel API-Style read access on disconnected entities
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get
            {
                return Schema;
            }
        }
        #endregion Schema Singleton

        // GenS4C9E84E0
        #region Custom code

        /// <summary>
        /// Fetch the Script of ScriptProxy inside JSON list ('Zombies') attribute (which we want to keep a zombie's decription when the exact implementation was removed automatically or manually)
        /// </summary>
        public ScriptRef GetZombieScript(EntityContext ctx)
        {
            // Looks the script up by MyScriptProxy_ID, not through RT_MyScript. It may return
            // null, which RunnerService.RunJob turns into an exception.
            return ScriptRef.GetFromProxy(ctx, this.MyScriptProxy_ID);
        }

        /// <summary>
        /// Fetch the Scripts of the MMProfileScriptProxy's inside JSON list ('Zombies') attribute (which we want to keep a zombie's decription when the exact implementation was removed automatically or manually)
        /// </summary>
        public IEnumerable<ScriptRef> GetZombieProfileScripts(EntityContext ctx)
        {
            List<ScriptRef> list = new List<ScriptRef>();
            // Add non-existent (zombie or simply guest-version unauthorized) Scripts as the zombie scripts they are
            IEnumerable<long> av = IDList.ToIDs(this.IDLIST_MyMMProfileScriptProxies, ',');
            foreach (long p in av)
            {
                ScriptRef s = ScriptRef.GetFromProxy(ctx, p);
                if (s != null) list.Add(s);
            }
            return list;
        }

        /// <summary>
        /// Signals a missing navigation target for the VLinkRef script or its mmprofile
        /// </summary>
        public virtual Boolean RT_ScriptMissing
        {
            get
            {
                // The order matters. A zombie is always missing; a set sequence counts as present;
                // only after that is the proxy checked. Example: with no sequence and no proxy the
                // result is true.
                if (IsZombie()) return true; // Zombies = the entity was somehow lost, like identity was switched to guest view, or the underlying script module was removed, that fits as zombie status
                // The action could be on a sequence
                ScriptItem c = MyScriptSequence;
                if (c != null) return false; // There is no way actions get into the database without defining either MyScript(Proxy or Sequence), therefore sequence is never missing
                // The script might be inconsistent, even in the mmprofilescript
                ScriptProxy sp = MyScriptProxy;

                return (sp == null || sp.RT_RefMissing == true);
            }
            set
            {
                // Assignments are ignored apart from the debug assert, so the value always comes
                // from the getter.
                Log.ASR.DbgAssertFormat("Don't set ActionContextItem.RT_ScriptMissing of {0} - read-only COMPUTED property!", this.ToStringD());
            }
        }

        /// <summary>
        /// Signals a missing navigation target for the VLinkRef script or its mmprofile
        /// </summary>
        public virtual Boolean RT_RefMissing
        {
            get
            {
                // Definition: Everything a script proxy could reference rolled into 1 property
                if (RT_ScriptMissing) return true;
                ScriptProxy p = MyScriptProxy;
                if (p == null) return true;
                ScriptRef s = p.MyScript;
                if(s==null) return true; 
                return s.RT_HasError;
            }
            set
            {
                Log.ASR.DbgAssertFormat("Don't set ActionContextItem.RT_RefMissing of {0} - read-only COMPUTED property!", this.ToStringD());
            }
        }

        /// <summary>
        /// PUBLIC Error (if any) of the referenced script
        /// </summary>
        public virtual String RT_RefErrorMsg
        {
            get
            {
                // Returns "" when there is no proxy, no script, or no error on the script; only
                // otherwise is RT_ErrorMsg returned.
                ScriptProxy p = MyScriptProxy;
                if (p == null) return "";
                ScriptRef s = p.MyScript;
                if (s == null) return "";
                if (!s.RT_HasError) return "";
                return s.RT_ErrorMsg;
            }
            set
            {
                Log.ASR.DbgAssertFormat("Don't set ActionContextItem.RT_RefErrorMsg of {0} - read-only COMPUTED property!", this.ToStringD());
            }
        }

        /// <summary>
        /// The current time while the script proxy's reference is not missing, otherwise MyScriptProxy.LastMatched
        /// </summary>
        public virtual DateTime RT_RefLastFound
        {
            get
            {
                ScriptProxy p = MyScriptProxy;
                // Returns the current time while nothing is missing, or when there is no proxy at
                // all. The proxy's LastMatched is returned only while its reference is missing.
                if (p == null) return DateTime.UtcNow; // Can't help here ;)
                if (p.RT_RefMissing == false) return DateTime.UtcNow;
                return p.LastMatched;
            }
            set
            {
                Log.ASR.DbgAssertFormat("Don't set ActionContextItem.RT_RefLastFound of {0} - read-only COMPUTED property!", this.ToStringD());
            }
        }

        /// <summary>
        /// Resets and recomputes the runtime properties
        /// </summary>
        public override void SetComputedProps()
        {
            // Only these seven fields are cleared first. For a zombie, the script name, tag and
            // tab names, profile IDs and delegates keep their earlier values, and only a debug
            // assert is raised.
            base.SetComputedProps();
            this.RT_IDLIST_ParamIDs = String.Empty;
            this.RT_IDLIST_Targets = String.Empty;
            this.RT_LIST_TargetNames = String.Empty;
            this.RT_TargetType = String.Empty;
            this.RT_IDLIST_ArgValues = String.Empty;
            this.RT_IDLIST_ArgItems = String.Empty;
            this.RT_LIST_CredNames = String.Empty;
            if (!IsZombie())
            {
                this.RT_OwnerName = ModelHelper.GetOwnerName(this, null);
                this.RT_LIST_TagNames = ModelHelper.ToTagNames(this, GetContext());
                this.LIST_TabNames = ModelHelper.ToTagNames(this.IDLIST_Tabs, GetContext());
                // Handling of normal scripts and script sequences
                ScriptItem c = this.GetRT_MyScript();
                ScriptRef normal = c as ScriptRef;
                ScriptSequence seq = c as ScriptSequence;
                if (normal != null)
                {
                    // Get script name from script ref
                    this.RT_ScriptName = normal.FQScriptName;
                    // Get parameter ID's from the parameter ref's
                    IEnumerable<ScriptParameter> sp = normal.GetMyScriptParameters();
                    // Skip validation and simply pack the list
                    bool bAllowOrdered = SchemaProperties.RT_IDLIST_ParamIDs.GetTag(DYNTAGS.ORDERED, false) || SchemaProperties.RT_IDLIST_ParamIDs.GetTag(DYNTAGS.NOVALIDATE, false);
                    this.RT_IDLIST_ParamIDs = IDList.ToSerializedIDs(sp, !bAllowOrdered);
                }
                else if (seq != null)
                {
                    this.RT_ScriptName = seq.DisplayName;
                    // Use the sequence as the authoritative parameter ID's list
                    this.RT_IDLIST_ParamIDs = seq.RT_IDLIST_ParamIDs;
                }
                else
                {
                    // The script is neither a ScriptRef nor a sequence. The name comes from the
                    // proxy if there is one, and the parameter list is always empty; the debug
                    // assert expects that proxy's reference to be missing.
                    ScriptProxy seqp = GetMyScriptProxy();
                    if (seqp != null)
                    {
                        this.RT_ScriptName = seqp.DisplayName;
                        Log.ASR.DbgAssertFormat(seqp.RT_RefMissing, "RT_MyScript does not properly work in {0}", this.ToStringD());
                    }
                    else
                    {
                        this.RT_ScriptName = String.Empty;
                    }
                    this.RT_IDLIST_ParamIDs = String.Empty;
                }

                List<long> profile_ID_list = new List<long>();
                // Proxies without a script are left out, so RT_IDLIST_ProfileIDs can list fewer
                // IDs than IDLIST_MyMMProfileScriptProxies.
                foreach (ScriptProxy p in this.MyMMProfileScriptProxies)
                {
                    ScriptRef s = p.MyScript;
                    if (s != null) profile_ID_list.Add(s.ID);
                }
                this.RT_IDLIST_ProfileIDs = IDList.ToSerializedIDs(profile_ID_list, false);
                IEnumerable<RoleAssignment> roleassignments = this.GetMNRoleActions();
                this.RT_IDLIST_Delegates = IDList.ToSerializedIDs(roleassignments, true);
            }
            else
            {
                Log.ASR.DbgAssertFormat("Zombie {0} in SetComputedProps", this);
            }
        }

        /// <summary>
        /// Bitmask accessor methods
        /// </summary>
        public bool HasAutoRunFlag(ActionAutoRunFlags flag)
        {
            // HasFlag is true only when all bits of flag are set; a zero flag is always reported
            // as present.
            ActionAutoRunFlags tmp = (ActionAutoRunFlags)this.AutoRun;
            return tmp.HasFlag(flag);
        }

        public void AddAutoRunFlag(ActionAutoRunFlags flag)
        {
            // Writes the backing field directly, so unlike assigning AutoRun, no SetData call is
            // made. Example: 1 with flag 4 added gives 5.
            this.AutoRun_PROP = AutoRun_PROP | (int)flag;
        }

        public void RemoveAutoRunFlag(ActionAutoRunFlags flag)
        {
            int negflag = ~((int)flag);
            // Clears only the bits of flag, and like AddAutoRunFlag it skips SetData. Example: 5
            // with flag 4 removed gives 5 & ~4 = 1.
            this.AutoRun_PROP = AutoRun_PROP & negflag;
        }

        #endregion Custom code
        // GenSEnd

        #region Schema properties

        /// <summary>
        /// Schema property descriptors of ActionContextItem
        /// </summary>
        public class SchemaProperties : BaseOwnedEntity.SchemaProperties
        {
            public static SchemaDataProperty LastStartUTC;
            public static SchemaDataProperty RT_IDLIST_ParamIDs;
            public static SchemaDataProperty RT_LIST_TargetNames;
            public static SchemaDataProperty RT_TargetType;
            public static SchemaDataProperty RT_LIST_CredNames;
            public static SchemaDataProperty RT_ScriptName;
            public static SchemaDataProperty RT_ProfileID;
            public static SchemaDataProperty RT_IDLIST_ProfileIDs;
            public static SchemaDataProperty RT_IDLIST_ArgValues;
            public static SchemaDataProperty RT_IDLIST_ArgItems;
            public static SchemaDataProperty RT_ScriptMissing;
            public static SchemaDataProperty IDLIST_Tags;
            public static SchemaDataProperty RT_LIST_TagNames;
            public static SchemaDataProperty RT_Runnable;
            public static SchemaDataProperty AvgRuntime;
            public static SchemaDataProperty StartedCount;
            public static SchemaDataProperty AutoRun;
            public static SchemaDataProperty RT_IDLIST_Targets;
            public static SchemaDataProperty RT_IDLIST_Delegates;
            public static SchemaDataProperty RT_ScheduledNext;
            public static SchemaDataProperty RT_RefMissing;
            public static SchemaDataProperty RT_RefErrorMsg;
            public static SchemaDataProperty RT_RefLastFound;
            public static SchemaDataProperty LIST_TabNames;
            public static SchemaDataProperty IDLIST_Tabs;
            public static SchemaDataProperty TileColor;
            public static SchemaNavRProperty MyJobControls;
            public static SchemaNavLProperty MyScriptProxy;
            public static SchemaNavMNProperty MNRoleActions;
            public static SchemaNavLProperty RT_MyScript;
            public static SchemaNavLProperty MyScriptSequence;
            public static SchemaNavLProperty MyProfileScriptProxy;
            public static SchemaNavLMProperty MyMMProfileScriptProxies;
        }

        #endregion Schema properties

    }// Class ActionContextItem

}
