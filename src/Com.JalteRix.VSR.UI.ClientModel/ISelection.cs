/*
 * Defines an entity type on top of BaseOwnedEntity that holds twenty-three typed values, with a
 * schema describing those values that is completed only when first needed. Each public property
 * reads its protected backing field directly. Writes go through a matching static
 * SchemaDataProperty descriptor's SetData, and the call is skipped when the value is unchanged.
 * The static constructor creates only a partial EntitySchema. The first read of Schema finishes it
 * against the base entity schema and registers one descriptor per property, and both VirtualSchema
 * and StaticSchema route to that same Schema getter.
 */
using System;
using Com.JalteRix.Util.Entities.Framework;
using System.Diagnostics;

namespace Com.JalteRix.VSR.UI.ClientModel 
{   
    /// <summary>
    /// Multi-runtime object
    /// </summary>
    public class ISelection : global::Com.JalteRix.Util.Entities.Framework.BaseOwnedEntity
    {
        #region Backing Fields
        /// <summary>
        /// The backing fields are protected and hidden from debugger variable windows by
        /// DebuggerBrowsableState.Never, so inspecting an instance shows the public properties
        /// rather than these raw slots; each getter below returns its field directly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int CacheIntervalMins_PROP = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Interactive_PROP = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Verbose_PROP = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool FilterWithCase_PROP = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool FilterWithKeys_PROP = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Realtime_PROP = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Dynamic_PROP = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool AutoLoad_PROP = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int ResponseTimeSec_PROP = default(int);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_InputNames_PROP = "";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_DisplayValue_PROP = "";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_Cached_PROP = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_CacheDirty_PROP = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected DateTime RT_CacheRefreshed_PROP = default(DateTime);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int RT_CachedCount_PROP = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_CachedKeySet_PROP = "";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_CachedDisplaySet_PROP = "";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_LastErrorMsg_PROP = "";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected DateTime RT_LastErrorTime_PROP = default(DateTime);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int RT_LastResponseTimeMS_PROP = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_IDLIST_ActionIDs_PROP = "";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string IDLIST_Tags_PROP = "";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_LIST_TagNames_PROP = "";
        #endregion //Backing Fields
        
        #region Constructors
        /// <summary>
        /// Runs after the BaseOwnedEntity constructor because of the base() call, while field
        /// initializers run before it, so the assignments below restate the initial values after
        /// base construction and replace anything placed in these fields while the base constructor
        /// ran.
        /// </summary>
        public ISelection()
            : base()
        {
            #region Field Initialization
            CacheIntervalMins_PROP = 0;
            Interactive_PROP = false;
            Verbose_PROP = false;
            FilterWithCase_PROP = false;
            FilterWithKeys_PROP = false;
            Realtime_PROP = false;
            Dynamic_PROP = false;
            AutoLoad_PROP = false;
            ResponseTimeSec_PROP = 0;
            RT_InputNames_PROP = "";
            RT_DisplayValue_PROP = "";
            RT_Cached_PROP = false;
            RT_CacheDirty_PROP = false;
            RT_CacheRefreshed_PROP = default(DateTime);
            RT_CachedCount_PROP = 0;
            RT_CachedKeySet_PROP = "";
            RT_CachedDisplaySet_PROP = "";
            RT_LastErrorMsg_PROP = "";
            RT_LastErrorTime_PROP = default(DateTime);
            RT_LastResponseTimeMS_PROP = 0;
            RT_IDLIST_ActionIDs_PROP = "";
            IDLIST_Tags_PROP = "";
            RT_LIST_TagNames_PROP = "";
            #endregion //Field Initialization
        }
        #endregion //Constructors
        
        #region Properties
        /// <summary>
        /// Every property has this shape: the getter returns the backing field, and the setter does
        /// not assign the field itself but hands the new value to the static descriptor registered
        /// for it in InitializeSchema. That descriptor field stays null until Schema has been read
        /// once, so such a read has to precede the first assignment that changes a value.
        /// </summary>
        public int CacheIntervalMins
        {
            get { return CacheIntervalMins_PROP; }
            set 
            {
                // Equal values return before SetData, so assigning the current value, for example
                // CacheIntervalMins = 0 on a fresh instance, makes no call into the schema layer
                // at all.
                if (this.CacheIntervalMins_PROP == value) return;
                // SetData receives this instance and the new value; whatever happens to
                // CacheIntervalMins_PROP as a result happens there, not in this setter.
                SchemaProperties.CacheIntervalMins.SetData(this, value);
            }
        }        
                
        public bool Interactive
        {
            get { return Interactive_PROP; }
            set 
            {
                if (this.Interactive_PROP == value) return;
                SchemaProperties.Interactive.SetData(this, value);
            }
        }        
                
        public bool Verbose
        {
            get { return Verbose_PROP; }
            set 
            {
                if (this.Verbose_PROP == value) return;
                SchemaProperties.Verbose.SetData(this, value);
            }
        }        
                
        public bool FilterWithCase
        {
            get { return FilterWithCase_PROP; }
            set 
            {
                if (this.FilterWithCase_PROP == value) return;
                SchemaProperties.FilterWithCase.SetData(this, value);
            }
        }        
                
        public bool FilterWithKeys
        {
            get { return FilterWithKeys_PROP; }
            set 
            {
                if (this.FilterWithKeys_PROP == value) return;
                SchemaProperties.FilterWithKeys.SetData(this, value);
            }
        }        
                
        public bool Realtime
        {
            get { return Realtime_PROP; }
            set 
            {
                if (this.Realtime_PROP == value) return;
                SchemaProperties.Realtime.SetData(this, value);
            }
        }        
                
        public bool Dynamic
        {
            get { return Dynamic_PROP; }
            set 
            {
                if (this.Dynamic_PROP == value) return;
                SchemaProperties.Dynamic.SetData(this, value);
            }
        }        
                
        public bool AutoLoad
        {
            get { return AutoLoad_PROP; }
            set 
            {
                if (this.AutoLoad_PROP == value) return;
                SchemaProperties.AutoLoad.SetData(this, value);
            }
        }        
                
        public int ResponseTimeSec
        {
            get { return ResponseTimeSec_PROP; }
            set 
            {
                if (this.ResponseTimeSec_PROP == value) return;
                SchemaProperties.ResponseTimeSec.SetData(this, value);
            }
        }        
            
                
        public string RT_InputNames
        {
            get { return RT_InputNames_PROP; }
            set 
            {
                // String == compares by value and ordinally, so replacing "abc" with "ABC" counts
                // as a change while an equal copy does not; null and "" differ, so assigning null
                // over the initial empty string still calls SetData.
                if (this.RT_InputNames_PROP == value) return;
                SchemaProperties.RT_InputNames.SetData(this, value);
            }
        }        
                
        public string RT_DisplayValue
        {
            get { return RT_DisplayValue_PROP; }
            set 
            {
                if (this.RT_DisplayValue_PROP == value) return;
                SchemaProperties.RT_DisplayValue.SetData(this, value);
            }
        }        
                
        public bool RT_Cached
        {
            get { return RT_Cached_PROP; }
            set 
            {
                if (this.RT_Cached_PROP == value) return;
                SchemaProperties.RT_Cached.SetData(this, value);
            }
        }        
                
        public bool RT_CacheDirty
        {
            get { return RT_CacheDirty_PROP; }
            set 
            {
                if (this.RT_CacheDirty_PROP == value) return;
                SchemaProperties.RT_CacheDirty.SetData(this, value);
            }
        }        
                
        public DateTime RT_CacheRefreshed
        {
            get { return RT_CacheRefreshed_PROP; }
            set 
            {
                // DateTime == compares only Ticks and ignores Kind, so a UTC value and a Local
                // value with the same tick count are treated as equal and the write is skipped.
                if (this.RT_CacheRefreshed_PROP == value) return;
                SchemaProperties.RT_CacheRefreshed.SetData(this, value);
            }
        }        
                
        public int RT_CachedCount
        {
            get { return RT_CachedCount_PROP; }
            set 
            {
                if (this.RT_CachedCount_PROP == value) return;
                SchemaProperties.RT_CachedCount.SetData(this, value);
            }
        }        
                
        public string RT_CachedKeySet
        {
            get { return RT_CachedKeySet_PROP; }
            set 
            {
                if (this.RT_CachedKeySet_PROP == value) return;
                SchemaProperties.RT_CachedKeySet.SetData(this, value);
            }
        }        
                
        public string RT_CachedDisplaySet
        {
            get { return RT_CachedDisplaySet_PROP; }
            set 
            {
                if (this.RT_CachedDisplaySet_PROP == value) return;
                SchemaProperties.RT_CachedDisplaySet.SetData(this, value);
            }
        }        
                
        public string RT_LastErrorMsg
        {
            get { return RT_LastErrorMsg_PROP; }
            set 
            {
                if (this.RT_LastErrorMsg_PROP == value) return;
                SchemaProperties.RT_LastErrorMsg.SetData(this, value);
            }
        }        
                
        public DateTime RT_LastErrorTime
        {
            get { return RT_LastErrorTime_PROP; }
            set 
            {
                if (this.RT_LastErrorTime_PROP == value) return;
                SchemaProperties.RT_LastErrorTime.SetData(this, value);
            }
        }        
                
        public int RT_LastResponseTimeMS
        {
            get { return RT_LastResponseTimeMS_PROP; }
            set 
            {
                if (this.RT_LastResponseTimeMS_PROP == value) return;
                SchemaProperties.RT_LastResponseTimeMS.SetData(this, value);
            }
        }        
                
        /// <summary>
        /// The value is held as one string with no parsing here; the setter compares the whole
        /// string, so the same identifiers in a different order count as a change and reach
        /// SetData.
        /// </summary>
        public string RT_IDLIST_ActionIDs
        {
            get { return RT_IDLIST_ActionIDs_PROP; }
            set 
            {
                if (this.RT_IDLIST_ActionIDs_PROP == value) return;
                SchemaProperties.RT_IDLIST_ActionIDs.SetData(this, value);
            }
        }        
                
        public string IDLIST_Tags
        {
            get { return IDLIST_Tags_PROP; }
            set 
            {
                if (this.IDLIST_Tags_PROP == value) return;
                SchemaProperties.IDLIST_Tags.SetData(this, value);
            }
        }        
                
        public string RT_LIST_TagNames
        {
            get { return RT_LIST_TagNames_PROP; }
            set 
            {
                if (this.RT_LIST_TagNames_PROP == value) return;
                SchemaProperties.RT_LIST_TagNames.SetData(this, value);
            }
        }        
            
        #endregion //Properties
        
        
        //BEGIN HAND-MAINTAINED CODE - Entity Schema -----------------------------------------------------------------------
        private static void InitializeSchema(bool @partial = true)
        {
            // The initializer has two stages: with partial true it only ensures RawSchema exists,
            // and with partial false it may also complete the schema and fill the descriptors. The
            // null check means repeated calls never replace an existing RawSchema, since the
            // private setter leaves this the only assignment.
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(ISelection), null, "iselection", "ISelection");
            // The full stage runs only when the caller asks for it and RawSchema still reports
            // Partial. The static constructor passes true and so never enters this block, while
            // every read of Schema passes false.
            if (!@partial && RawSchema.Partial)
            {
                // Reads the base class's Schema property and passes it to FinishSchema, whose
                // returned schema object is the one on which this type's data properties are then
                // registered.
                EntitySchema parentSchema = RawSchema.FinishSchema(Com.JalteRix.Util.Entities.Framework.BaseOwnedEntity.Schema);

                #region Property Initialization
                // Each registration pairs a CLR type with the exact public property name and
                // stores the returned descriptor in the matching SchemaProperties field. The type
                // and name given here must stay in step with the property and its backing field,
                // since setters reach SetData only through these fields.
                SchemaProperties.CacheIntervalMins = parentSchema.AddDataProperty(typeof(int), "CacheIntervalMins");
                SchemaProperties.Interactive = parentSchema.AddDataProperty(typeof(bool), "Interactive");
                SchemaProperties.Verbose = parentSchema.AddDataProperty(typeof(bool), "Verbose");
                SchemaProperties.FilterWithCase = parentSchema.AddDataProperty(typeof(bool), "FilterWithCase");
                SchemaProperties.FilterWithKeys = parentSchema.AddDataProperty(typeof(bool), "FilterWithKeys");
                SchemaProperties.Realtime = parentSchema.AddDataProperty(typeof(bool), "Realtime");
                SchemaProperties.Dynamic = parentSchema.AddDataProperty(typeof(bool), "Dynamic");
                SchemaProperties.AutoLoad = parentSchema.AddDataProperty(typeof(bool), "AutoLoad");
                SchemaProperties.ResponseTimeSec = parentSchema.AddDataProperty(typeof(int), "ResponseTimeSec");
                SchemaProperties.RT_InputNames = parentSchema.AddDataProperty(typeof(string), "RT_InputNames");
                SchemaProperties.RT_DisplayValue = parentSchema.AddDataProperty(typeof(string), "RT_DisplayValue");
                SchemaProperties.RT_Cached = parentSchema.AddDataProperty(typeof(bool), "RT_Cached");
                SchemaProperties.RT_CacheDirty = parentSchema.AddDataProperty(typeof(bool), "RT_CacheDirty");
                SchemaProperties.RT_CacheRefreshed = parentSchema.AddDataProperty(typeof(DateTime), "RT_CacheRefreshed");
                SchemaProperties.RT_CachedCount = parentSchema.AddDataProperty(typeof(int), "RT_CachedCount");
                SchemaProperties.RT_CachedKeySet = parentSchema.AddDataProperty(typeof(string), "RT_CachedKeySet");
                SchemaProperties.RT_CachedDisplaySet = parentSchema.AddDataProperty(typeof(string), "RT_CachedDisplaySet");
                SchemaProperties.RT_LastErrorMsg = parentSchema.AddDataProperty(typeof(string), "RT_LastErrorMsg");
                SchemaProperties.RT_LastErrorTime = parentSchema.AddDataProperty(typeof(DateTime), "RT_LastErrorTime");
                SchemaProperties.RT_LastResponseTimeMS = parentSchema.AddDataProperty(typeof(int), "RT_LastResponseTimeMS");
                SchemaProperties.RT_IDLIST_ActionIDs = parentSchema.AddDataProperty(typeof(string), "RT_IDLIST_ActionIDs");
                SchemaProperties.IDLIST_Tags = parentSchema.AddDataProperty(typeof(string), "IDLIST_Tags");
                SchemaProperties.RT_LIST_TagNames = parentSchema.AddDataProperty(typeof(string), "RT_LIST_TagNames");
                #endregion //Property Initialization
            }
        }
        /// <summary>
        /// The runtime runs this static constructor once, before the first instance is created or
        /// any static member is used, so RawSchema is already non-null whenever Schema,
        /// VirtualSchema or StaticSchema is read.
        /// </summary>
        static ISelection()
        {
            // Only the partial stage runs here, so loading the type does not read
            // BaseOwnedEntity.Schema; that read waits for the first access to Schema.
            InitializeSchema(true);
        }

        /// <summary>
        /// Hides the base class's RawSchema with new; the private setter limits assignment to this
        /// class, and code in the assembly that reads RawSchema directly gets it without triggering
        /// the full stage, so it may still report Partial.
        /// </summary>
        new internal static EntitySchema RawSchema { get; private set; }
        /// <summary>
        /// Hides the base Schema with new, so code naming BaseOwnedEntity.Schema gets the base
        /// schema instead. Every read here first calls InitializeSchema(false), which runs the full
        /// stage whenever RawSchema still reports Partial, then returns RawSchema.
        /// </summary>
        public new static EntitySchema Schema { get { InitializeSchema(false); return RawSchema; } }

        /// <summary>
        /// Overrides the base virtual member, so code holding an ISelection through a
        /// BaseOwnedEntity reference still reaches this type's Schema getter, including its
        /// full-stage check.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }
        /// <summary>
        /// StaticSchema is hidden with new rather than overridden, so the result depends on the
        /// compile-time type: through an ISelection reference it returns this Schema, and through a
        /// BaseOwnedEntity reference the base member is used.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema { get { return Schema; } }

        /// <summary>
        /// Derives from the base SchemaProperties, so descriptors declared there stay reachable
        /// through ISelection.SchemaProperties alongside the ones added here.
        /// </summary>
        public new class SchemaProperties : Com.JalteRix.Util.Entities.Framework.BaseOwnedEntity.SchemaProperties
        {
            #region Property Properties
            /// <summary>
            /// These static descriptors are shared by all instances; each is null until
            /// InitializeSchema runs its full stage, which assigns every one of them in a single
            /// pass.
            /// </summary>
            public new static SchemaDataProperty CacheIntervalMins;
            public new static SchemaDataProperty Interactive;
            public new static SchemaDataProperty Verbose;
            public new static SchemaDataProperty FilterWithCase;
            public new static SchemaDataProperty FilterWithKeys;
            public new static SchemaDataProperty Realtime;
            public new static SchemaDataProperty Dynamic;
            public new static SchemaDataProperty AutoLoad;
            public new static SchemaDataProperty ResponseTimeSec;
            public new static SchemaDataProperty RT_InputNames;
            public new static SchemaDataProperty RT_DisplayValue;
            public new static SchemaDataProperty RT_Cached;
            public new static SchemaDataProperty RT_CacheDirty;
            public new static SchemaDataProperty RT_CacheRefreshed;
            public new static SchemaDataProperty RT_CachedCount;
            public new static SchemaDataProperty RT_CachedKeySet;
            public new static SchemaDataProperty RT_CachedDisplaySet;
            public new static SchemaDataProperty RT_LastErrorMsg;
            public new static SchemaDataProperty RT_LastErrorTime;
            public new static SchemaDataProperty RT_LastResponseTimeMS;
            public new static SchemaDataProperty RT_IDLIST_ActionIDs;
            public new static SchemaDataProperty IDLIST_Tags;
            public new static SchemaDataProperty RT_LIST_TagNames;
            #endregion //Property Properties
        }
        //END HAND-MAINTAINED CODE -------------------------------------------------------------------------------------------        
    }    
}
