//<+KEEP-ADD
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
//KEEP-ADD+>

// History (latest first)
// -29Sep2022: Use actions from ActionContexts if ISelection is SelectionChoice

//<+KEEP-CLASS
namespace Com.JalteRix.VSR.Base.ModelData
{
	/// <summary>
	/// Defines a persisted selection entity that holds configuration flags, cache and error
	/// bookkeeping, tag lists and a navigation to ParamQueryRef items. Each data property reads a
	/// protected backing field, but every change goes through the matching SchemaProperties
	/// descriptor's SetData, so those descriptors must exist before any setter runs. The static
	/// constructor creates only a partial EntitySchema. The first read of Schema, directly or
	/// through VirtualSchema or StaticSchema, finishes it and fills in the SchemaProperties fields.
	/// SetComputedProps derives the owner name, the tag names and a serialized list of action IDs
	/// from the related ParamQueryRef actions, plus the action contexts of a SelectionChoice.
	/// </summary>
	public class ISelection : BaseOwnedEntity, IIDListTags
	{
		/// <summary>
		/// Backing fields for the data properties are hidden from the debugger so that only the
		/// public properties show. The RT_ fields hold cache state, last error and response time
		/// values.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int CacheIntervalMins_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool Interactive_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool Verbose_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool FilterWithCase_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool FilterWithKeys_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool Realtime_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool Dynamic_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool AutoLoad_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int ResponseTimeSec_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_InputNames_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool RT_Cached_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool RT_CacheDirty_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected DateTime RT_CacheRefreshed_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int RT_CachedCount_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_CachedKeySet_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_CachedDisplaySet_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_LastErrorMsg_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected DateTime RT_LastErrorTime_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int RT_LastResponseTimeMS_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_IDLIST_ActionIDs_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string IDLIST_Tags_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_LIST_TagNames_PROP;

		/// <summary>
		/// Strings start as empty rather than null, so a fresh instance never hands null to the
		/// setters' equality checks or to string consumers. DateTime fields start at
		/// default(DateTime), which is DateTime.MinValue.
		/// </summary>
		public ISelection()
		{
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
		}

		/// <summary>
		/// Every data property below follows this pattern. The getter returns the backing field
		/// directly. The setter returns early when the value is unchanged and otherwise hands the
		/// new value to SchemaProperties.CacheIntervalMins.SetData. The setter never writes
		/// CacheIntervalMins_PROP itself.
		/// </summary>
		public virtual int CacheIntervalMins
		{
			get
			{
				return CacheIntervalMins_PROP;
			}
			set
			{
				// The early return skips the SetData call when the value is the same, for example
				// when setting 5 while the field already holds 5.
				if (CacheIntervalMins_PROP == value)
				{
					return;
				}
				SchemaProperties.CacheIntervalMins.SetData(this, value);
			}
		}

		public virtual bool Interactive
		{
			get
			{
				return Interactive_PROP;
			}
			set
			{
				if (Interactive_PROP == value)
				{
					return;
				}
				SchemaProperties.Interactive.SetData(this, value);
			}
		}

		public virtual bool Verbose
		{
			get
			{
				return Verbose_PROP;
			}
			set
			{
				if (Verbose_PROP == value)
				{
					return;
				}
				SchemaProperties.Verbose.SetData(this, value);
			}
		}

		public virtual bool FilterWithCase
		{
			get
			{
				return FilterWithCase_PROP;
			}
			set
			{
				if (FilterWithCase_PROP == value)
				{
					return;
				}
				SchemaProperties.FilterWithCase.SetData(this, value);
			}
		}

		public virtual bool FilterWithKeys
		{
			get
			{
				return FilterWithKeys_PROP;
			}
			set
			{
				if (FilterWithKeys_PROP == value)
				{
					return;
				}
				SchemaProperties.FilterWithKeys.SetData(this, value);
			}
		}

		public virtual bool Realtime
		{
			get
			{
				return Realtime_PROP;
			}
			set
			{
				if (Realtime_PROP == value)
				{
					return;
				}
				SchemaProperties.Realtime.SetData(this, value);
			}
		}

		public virtual bool Dynamic
		{
			get
			{
				return Dynamic_PROP;
			}
			set
			{
				if (Dynamic_PROP == value)
				{
					return;
				}
				SchemaProperties.Dynamic.SetData(this, value);
			}
		}

		public virtual bool AutoLoad
		{
			get
			{
				return AutoLoad_PROP;
			}
			set
			{
				if (AutoLoad_PROP == value)
				{
					return;
				}
				SchemaProperties.AutoLoad.SetData(this, value);
			}
		}

		public virtual int ResponseTimeSec
		{
			get
			{
				return ResponseTimeSec_PROP;
			}
			set
			{
				if (ResponseTimeSec_PROP == value)
				{
					return;
				}
				SchemaProperties.ResponseTimeSec.SetData(this, value);
			}
		}

		public virtual string RT_InputNames
		{
			get
			{
				return RT_InputNames_PROP;
			}
			set
			{
				// For strings, == compares values, so an equal but distinct string instance is
				// also skipped. Null compared with "" is not equal and goes through to SetData.
				if (RT_InputNames_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_InputNames.SetData(this, value);
			}
		}

		public virtual bool RT_Cached
		{
			get
			{
				return RT_Cached_PROP;
			}
			set
			{
				if (RT_Cached_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_Cached.SetData(this, value);
			}
		}

		public virtual bool RT_CacheDirty
		{
			get
			{
				return RT_CacheDirty_PROP;
			}
			set
			{
				if (RT_CacheDirty_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_CacheDirty.SetData(this, value);
			}
		}

		public virtual DateTime RT_CacheRefreshed
		{
			get
			{
				return RT_CacheRefreshed_PROP;
			}
			set
			{
				// DateTime equality compares ticks only, so the same instant with a different Kind
				// counts as unchanged.
				if (RT_CacheRefreshed_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_CacheRefreshed.SetData(this, value);
			}
		}

		public virtual int RT_CachedCount
		{
			get
			{
				return RT_CachedCount_PROP;
			}
			set
			{
				if (RT_CachedCount_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_CachedCount.SetData(this, value);
			}
		}

		public virtual string RT_CachedKeySet
		{
			get
			{
				return RT_CachedKeySet_PROP;
			}
			set
			{
				if (RT_CachedKeySet_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_CachedKeySet.SetData(this, value);
			}
		}

		public virtual string RT_CachedDisplaySet
		{
			get
			{
				return RT_CachedDisplaySet_PROP;
			}
			set
			{
				if (RT_CachedDisplaySet_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_CachedDisplaySet.SetData(this, value);
			}
		}

		public virtual string RT_LastErrorMsg
		{
			get
			{
				return RT_LastErrorMsg_PROP;
			}
			set
			{
				if (RT_LastErrorMsg_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_LastErrorMsg.SetData(this, value);
			}
		}

		public virtual DateTime RT_LastErrorTime
		{
			get
			{
				return RT_LastErrorTime_PROP;
			}
			set
			{
				if (RT_LastErrorTime_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_LastErrorTime.SetData(this, value);
			}
		}

		public virtual int RT_LastResponseTimeMS
		{
			get
			{
				return RT_LastResponseTimeMS_PROP;
			}
			set
			{
				if (RT_LastResponseTimeMS_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_LastResponseTimeMS.SetData(this, value);
			}
		}

		public virtual string RT_IDLIST_ActionIDs
		{
			get
			{
				return RT_IDLIST_ActionIDs_PROP;
			}
			set
			{
				if (RT_IDLIST_ActionIDs_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_IDLIST_ActionIDs.SetData(this, value);
			}
		}

		public virtual string IDLIST_Tags
		{
			get
			{
				return IDLIST_Tags_PROP;
			}
			set
			{
				if (IDLIST_Tags_PROP == value)
				{
					return;
				}
				SchemaProperties.IDLIST_Tags.SetData(this, value);
			}
		}

		public virtual string RT_LIST_TagNames
		{
			get
			{
				return RT_LIST_TagNames_PROP;
			}
			set
			{
				if (RT_LIST_TagNames_PROP == value)
				{
					return;
				}
				SchemaProperties.RT_LIST_TagNames.SetData(this, value);
			}
		}

		/// <summary>
		/// The result is not cached, so each read re-runs the navigation and the filter hook in
		/// GetParamQueryRefs.
		/// </summary>
		public virtual IEnumerable<ParamQueryRef> ParamQueryRefs
		{
			get 
			{
				return this.GetParamQueryRefs();
			}
		}

		public virtual IEnumerable<ParamQueryRef> GetParamQueryRefs()
		{
			// Navigation uses the ParamQueryRefs nav property registered in InitializeSchema
			// against ParamQueryRef's schema, with MySelection as its opposite end.
			var result = NavigateN<ParamQueryRef>(ParamQueryRef.Schema, SchemaProperties.ParamQueryRefs);
			result = FilterGetParamQueryRefs(result);
			return result;
		}

		/// <summary>
		/// Subclasses can override this to narrow or reorder the navigated ParamQueryRefs. The base
		/// version returns the sequence unchanged.
		/// </summary>
		protected virtual IEnumerable<ParamQueryRef> FilterGetParamQueryRefs(IEnumerable<ParamQueryRef> result)
		{
			return result;
		}

		public void More_ParamQueryRefs(ParamQueryRef toAdd)
		{
			// The link is made through AddToOpposite on the ParamQueryRefs relation rather than by
			// adding to a local collection.
			AddToOpposite(toAdd, SchemaProperties.ParamQueryRefs);
		}

		/// <summary>
		/// Setup runs in two phases. With partial true, only the EntitySchema shell is created.
		/// With partial false, and only while RawSchema still reports Partial, the schema is
		/// finished on top of BaseOwnedEntity.Schema and every SchemaProperties descriptor is
		/// registered.
		/// </summary>
		private static void InitializeSchema(bool @partial = true)
		{
			// The null guard makes repeated calls reuse the one schema instance.
			if (RawSchema == null)
			{
				RawSchema = new EntitySchema(typeof(ISelection), null, "iselection", "ISelection");
			}
			if (!@partial && RawSchema.Partial)
			{
				// Finishing against BaseOwnedEntity.Schema ties this schema to its base type
				// before its own properties are added.
				EntitySchema schema = RawSchema.FinishSchema(BaseOwnedEntity.Schema);
				SchemaProperties.CacheIntervalMins = schema.AddDataProperty(typeof(int), "CacheIntervalMins");
				SchemaProperties.Interactive = schema.AddDataProperty(typeof(bool), "Interactive");
				SchemaProperties.Verbose = schema.AddDataProperty(typeof(bool), "Verbose");
				SchemaProperties.FilterWithCase = schema.AddDataProperty(typeof(bool), "FilterWithCase");
				SchemaProperties.FilterWithKeys = schema.AddDataProperty(typeof(bool), "FilterWithKeys");
				SchemaProperties.Realtime = schema.AddDataProperty(typeof(bool), "Realtime");
				SchemaProperties.Dynamic = schema.AddDataProperty(typeof(bool), "Dynamic");
				SchemaProperties.AutoLoad = schema.AddDataProperty(typeof(bool), "AutoLoad");
				SchemaProperties.ResponseTimeSec = schema.AddDataProperty(typeof(int), "ResponseTimeSec");
				SchemaProperties.RT_InputNames = schema.AddDataProperty(typeof(string), "RT_InputNames");
				// RT_DisplayValue is registered as a data property and tagged VIRTUAL, RUNTIME and
				// COMPUTED, but it has no backing field. Its value comes from the virtual
				// RT_DisplayValue property below.
				SchemaProperties.RT_DisplayValue = schema.AddDataProperty(typeof(string), "RT_DisplayValue");
				SchemaProperties.RT_DisplayValue.SetTag(DYNTAGS.VIRTUAL, true);
				SchemaProperties.RT_DisplayValue.SetTag(DYNTAGS.RUNTIME, true);
				SchemaProperties.RT_DisplayValue.SetTag(DYNTAGS.COMPUTED, true);
				SchemaProperties.RT_Cached = schema.AddDataProperty(typeof(bool), "RT_Cached");
				SchemaProperties.RT_CacheDirty = schema.AddDataProperty(typeof(bool), "RT_CacheDirty");
				SchemaProperties.RT_CacheRefreshed = schema.AddDataProperty(typeof(DateTime), "RT_CacheRefreshed");
				SchemaProperties.RT_CachedCount = schema.AddDataProperty(typeof(int), "RT_CachedCount");
				SchemaProperties.RT_CachedKeySet = schema.AddDataProperty(typeof(string), "RT_CachedKeySet");
				SchemaProperties.RT_CachedDisplaySet = schema.AddDataProperty(typeof(string), "RT_CachedDisplaySet");
				SchemaProperties.RT_LastErrorMsg = schema.AddDataProperty(typeof(string), "RT_LastErrorMsg");
				SchemaProperties.RT_LastErrorTime = schema.AddDataProperty(typeof(DateTime), "RT_LastErrorTime");
				SchemaProperties.RT_LastResponseTimeMS = schema.AddDataProperty(typeof(int), "RT_LastResponseTimeMS");
				SchemaProperties.RT_IDLIST_ActionIDs = schema.AddDataProperty(typeof(string), "RT_IDLIST_ActionIDs");
				SchemaProperties.IDLIST_Tags = schema.AddDataProperty(typeof(string), "IDLIST_Tags");
				SchemaProperties.RT_LIST_TagNames = schema.AddDataProperty(typeof(string), "RT_LIST_TagNames");
				// This uses ParamQueryRef.RawSchema rather than Schema when building the relation.
				// "MySelection" names the opposite property on ParamQueryRef.
				SchemaProperties.ParamQueryRefs = schema.AddNavRProperty("ParamQueryRefs", ParamQueryRef.RawSchema, "MySelection");
			}
		}

		/// <summary>
		/// The static constructor runs once before the type is first used and creates only the
		/// partial schema. The descriptors stay null until Schema is read.
		/// </summary>
		static ISelection()
		{
			InitializeSchema(true);
		}

		/// <summary>
		/// The value is set only inside InitializeSchema, and internal readers get the schema
		/// whether or not it is finished.
		/// </summary>
		internal static EntitySchema RawSchema
		{
			get;
			private set;
		}

		/// <summary>
		/// Each read calls InitializeSchema(false), which does the finishing work while RawSchema
		/// is still partial.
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
		/// Both VirtualSchema and StaticSchema return the finished Schema, so reading either one
		/// also completes the schema setup.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema
		{
			get
			{
				return Schema;
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public EntitySchema StaticSchema
		{
			get
			{
				return Schema;
			}
		}

		/// <summary>
		/// The base implementation runs first. After that, a zombie entity is only reported and its
		/// derived values are left unchanged.
		/// </summary>
		public override void SetComputedProps()
		{
			base.SetComputedProps();
			// A zombie causes a debug assertion to be logged instead of an exception, and none of
			// the RT_ values below are recomputed.
			if (IsZombie())
			{
				Log.ASR.DbgAssertFormat("Zombie {0} in SetComputedProps", ToStringD());
			}
			else
			{
				// The owner name and tag names are recomputed on every call. The tag names are
				// resolved through this entity's context.
				RT_OwnerName = ModelHelper.GetOwnerName(this, null);

				EntityContext conn = GetContext();
				RT_LIST_TagNames = ModelHelper.ToTagNames(this, conn);

				// Select is lazy, so the ParamQueryRefs navigation and the MyAction lookups are
				// evaluated only when ToSerializedIDs enumerates the sequence.
				IEnumerable<ActionContextItem> useActionContext = this.ParamQueryRefs.Select(r => r.MyAction);
				// Only a SelectionChoice adds its own action contexts. For any other subtype, the
				// IDs come solely from the ParamQueryRefs actions.
				if (this is SelectionChoice)
				{
					var mySelChoice = this as SelectionChoice;
					// ToList materializes the action contexts once, so the count check and the
					// Union enumerate the same snapshot.
					var choices = mySelChoice.MyActionContexts.ToList();
					// Union puts the choices first and drops duplicates by default equality. For
					// example, choices {A, B} and ParamQueryRef actions {B, C} give A, B, C. With
					// no choices, the original sequence is kept, so duplicate actions among the
					// ParamQueryRefs are not removed.
					if (choices.Count() > 0)
					{
						useActionContext = choices.Union(useActionContext);
					}
				}
				// The result is assigned through the RT_IDLIST_ActionIDs setter, so SetData is
				// called only when the serialized string differs from the current one.
				RT_IDLIST_ActionIDs = IDList.ToSerializedIDs(useActionContext, true);
			}
		}

		// ----------- External access to virtual RT_DisplayValue property ----------

		//<+KEEP-COMPUTED-VIRTUAL-DISPLAY-VALUE
		public virtual string RT_DisplayValue
		{
			// The base version always returns an empty string. Subclasses may override it to
			// supply a real display value.
			get
			{
				return "";
			}
			// An assignment is ignored apart from a debug assertion, because the property is
			// registered as COMPUTED.
			set
			{
				Log.ASR.DbgAssertFormat("Don't set ISelection.RT_DisplayValue of {0} - read-only COMPUTED property!", ToStringD());
			}
		}
		//KEEP-COMPUTED-VIRTUAL-DISPLAY-VALUE+>

		public new class SchemaProperties : BaseOwnedEntity.SchemaProperties
		{
			/// <summary>
			/// These descriptors are assigned only when the schema is finished. Until then they are
			/// null, and the property setters above depend on them.
			/// </summary>
			public static SchemaDataProperty CacheIntervalMins;
			public static SchemaDataProperty Interactive;
			public static SchemaDataProperty Verbose;
			public static SchemaDataProperty FilterWithCase;
			public static SchemaDataProperty FilterWithKeys;
			public static SchemaDataProperty Realtime;
			public static SchemaDataProperty Dynamic;
			public static SchemaDataProperty AutoLoad;
			public static SchemaDataProperty ResponseTimeSec;
			public static SchemaDataProperty RT_InputNames;
			public static SchemaDataProperty RT_DisplayValue;
			public static SchemaDataProperty RT_Cached;
			public static SchemaDataProperty RT_CacheDirty;
			public static SchemaDataProperty RT_CacheRefreshed;
			public static SchemaDataProperty RT_CachedCount;
			public static SchemaDataProperty RT_CachedKeySet;
			public static SchemaDataProperty RT_CachedDisplaySet;
			public static SchemaDataProperty RT_LastErrorMsg;
			public static SchemaDataProperty RT_LastErrorTime;
			public static SchemaDataProperty RT_LastResponseTimeMS;
			public static SchemaDataProperty RT_IDLIST_ActionIDs;
			public static SchemaDataProperty IDLIST_Tags;
			public static SchemaDataProperty RT_LIST_TagNames;
			public static SchemaNavRProperty ParamQueryRefs;
		}
	}
}
//KEEP-CLASS+>
