/*
 * Holds one client-side record of about thirty values (strings, integers, booleans, timestamps and
 * a tile color) on top of BaseOwnedEntity, with a per-type EntitySchema that describes them. Each
 * value lives in a protected backing field, and the constructor fills them all with empty or zero
 * defaults. Most setters skip unchanged values and pass the rest to a static SchemaDataProperty
 * handle's SetData, while the last five setters write their field directly. The static constructor
 * makes only a partial schema. The first read of Schema finishes it against BaseOwnedEntity.Schema
 * and fills the SchemaProperties handles, so that read must come before any schema-routed setter
 * runs.
 */
using System;




using Com.JalteRix.Util.Entities.Framework;

using System.Diagnostics;



namespace Com.JalteRix.VSR.UI.ClientModel

{
	/// <summary>
	/// Extends BaseOwnedEntity and adds its own data properties. The schema-routed setters depend
	/// on the static handles in the nested SchemaProperties class having been assigned by
	/// InitializeSchema(false).
	/// </summary>
	public class ActionContextItem : BaseOwnedEntity

	{

		/// <summary>
		/// Each backing field is hidden from debugger variable views, so a debugger shows only the
		/// public property of the same name and not a duplicate raw field.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.DateTime LastStartUTC_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_IDLIST_ParamIDs_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_LIST_TargetNames_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_TargetType_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_LIST_CredNames_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_ScriptName_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.Int64 RT_ProfileID_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_IDLIST_ProfileIDs_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_IDLIST_ArgValues_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_IDLIST_ArgItems_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.Boolean RT_ScriptMissing_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String IDLIST_Tags_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_LIST_TagNames_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.Boolean RT_Runnable_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.Int32 AvgRuntime_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.Int32 StartedCount_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.Int32 AutoRun_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_IDLIST_Targets_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_IDLIST_Delegates_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.DateTime RT_ScheduledNext_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.Boolean RT_RefMissing_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String RT_RefErrorMsg_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.DateTime RT_RefLastFound_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String LIST_TabNames_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected System.String IDLIST_Tabs_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected TileColors TileColor_PROP;





		/// <summary>
		/// Sets every field directly rather than through the property setters, so building an
		/// instance makes no SetData calls and works before the schema is finished.
		/// </summary>
		public ActionContextItem()

		{

			// default(DateTime) is DateTime.MinValue, so LastStartUTC reads as MinValue until it
			// is set.
			this.LastStartUTC_PROP = default(System.DateTime);

			// String fields start as "" rather than null, so reading them before assignment
			// returns an empty string.
			this.RT_IDLIST_ParamIDs_PROP = "";

			this.RT_LIST_TargetNames_PROP = "";

			this.RT_TargetType_PROP = "";

			this.RT_LIST_CredNames_PROP = "";

			this.RT_ScriptName_PROP = "";

			this.RT_ProfileID_PROP = 0;

			this.RT_IDLIST_ProfileIDs_PROP = "";

			this.RT_IDLIST_ArgValues_PROP = "";

			this.RT_IDLIST_ArgItems_PROP = "";

			this.RT_ScriptMissing_PROP = false;

			this.IDLIST_Tags_PROP = "";

			this.RT_LIST_TagNames_PROP = "";

			this.RT_Runnable_PROP = false;

			this.AvgRuntime_PROP = 0;

			this.StartedCount_PROP = 0;

			this.AutoRun_PROP = 0;

			this.RT_IDLIST_Targets_PROP = "";

			this.RT_IDLIST_Delegates_PROP = "";

			this.RT_ScheduledNext_PROP = default(System.DateTime);

			this.RT_RefMissing_PROP = false;

			this.RT_RefErrorMsg_PROP = "";

			this.RT_RefLastFound_PROP = default(System.DateTime);

			this.LIST_TabNames_PROP = "";

			this.IDLIST_Tabs_PROP = "";

			// The tile color starts at colChewbacca rather than at whatever TileColors member has
			// the value zero.
			this.TileColor_PROP = TileColors.colChewbacca;

			// The five fields declared after the public properties are initialized here too, with
			// 0 for the long IDs and "" for the string.
			this.MyScriptProxy_ID_PROP = 0;

			this.RT_MyScript_ID_PROP = 0;

			this.MyScriptSequence_ID_PROP = 0;

			this.MyProfileScriptProxy_ID_PROP = 0;

			this.IDLIST_MyMMProfileScriptProxies_PROP = "";
		}





		/// <summary>
		/// Reads come straight from the backing field. Writes go through the schema handle, and
		/// this setter does not assign the field itself.
		/// </summary>
		public System.DateTime LastStartUTC

		{

			get

			{

				return this.LastStartUTC_PROP;
			}

			set

			{

				// DateTime equality compares ticks only and ignores Kind, so a Utc and a Local
				// value with the same ticks count as equal and the write is skipped.
				if (this.LastStartUTC_PROP == value) return;

				// If Schema has not yet been read, the SchemaProperties handle is still unassigned
				// at this point, because the static constructor builds only the partial schema.
				ActionContextItem.SchemaProperties.LastStartUTC.SetData(this, value);
			}
		}

		/// <summary>
		/// String setters compare with ==, which compares contents. Assigning an equal string from
		/// another instance returns early without calling SetData.
		/// </summary>
		public System.String RT_IDLIST_ParamIDs

		{

			get

			{

				return this.RT_IDLIST_ParamIDs_PROP;
			}

			set

			{

				if (this.RT_IDLIST_ParamIDs_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_IDLIST_ParamIDs.SetData(this, value);
			}
		}

		public System.String RT_LIST_TargetNames

		{

			get

			{

				return this.RT_LIST_TargetNames_PROP;
			}

			set

			{

				if (this.RT_LIST_TargetNames_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_LIST_TargetNames.SetData(this, value);
			}
		}

		public System.String RT_TargetType

		{

			get

			{

				return this.RT_TargetType_PROP;
			}

			set

			{

				if (this.RT_TargetType_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_TargetType.SetData(this, value);
			}
		}

		public System.String RT_LIST_CredNames

		{

			get

			{

				return this.RT_LIST_CredNames_PROP;
			}

			set

			{

				if (this.RT_LIST_CredNames_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_LIST_CredNames.SetData(this, value);
			}
		}

		public System.String RT_ScriptName

		{

			get

			{

				return this.RT_ScriptName_PROP;
			}

			set

			{

				if (this.RT_ScriptName_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_ScriptName.SetData(this, value);
			}
		}

		/// <summary>
		/// Same pattern for a 64-bit value. Its default of 0 is the one the constructor sets.
		/// </summary>
		public System.Int64 RT_ProfileID

		{

			get

			{

				return this.RT_ProfileID_PROP;
			}

			set

			{

				if (this.RT_ProfileID_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_ProfileID.SetData(this, value);
			}
		}

		public System.String RT_IDLIST_ProfileIDs

		{

			get

			{

				return this.RT_IDLIST_ProfileIDs_PROP;
			}

			set

			{

				if (this.RT_IDLIST_ProfileIDs_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_IDLIST_ProfileIDs.SetData(this, value);
			}
		}

		public System.String RT_IDLIST_ArgValues

		{

			get

			{

				return this.RT_IDLIST_ArgValues_PROP;
			}

			set

			{

				if (this.RT_IDLIST_ArgValues_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_IDLIST_ArgValues.SetData(this, value);
			}
		}

		public System.String RT_IDLIST_ArgItems

		{

			get

			{

				return this.RT_IDLIST_ArgItems_PROP;
			}

			set

			{

				if (this.RT_IDLIST_ArgItems_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_IDLIST_ArgItems.SetData(this, value);
			}
		}

		/// <summary>
		/// A boolean setter returns early when the value is unchanged, so SetData only runs when
		/// the flag actually flips.
		/// </summary>
		public System.Boolean RT_ScriptMissing

		{

			get

			{

				return this.RT_ScriptMissing_PROP;
			}

			set

			{

				if (this.RT_ScriptMissing_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_ScriptMissing.SetData(this, value);
			}
		}

		public System.String IDLIST_Tags

		{

			get

			{

				return this.IDLIST_Tags_PROP;
			}

			set

			{

				if (this.IDLIST_Tags_PROP == value) return;

				ActionContextItem.SchemaProperties.IDLIST_Tags.SetData(this, value);
			}
		}

		public System.String RT_LIST_TagNames

		{

			get

			{

				return this.RT_LIST_TagNames_PROP;
			}

			set

			{

				if (this.RT_LIST_TagNames_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_LIST_TagNames.SetData(this, value);
			}
		}

		public System.Boolean RT_Runnable

		{

			get

			{

				return this.RT_Runnable_PROP;
			}

			set

			{

				if (this.RT_Runnable_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_Runnable.SetData(this, value);
			}
		}

		public System.Int32 AvgRuntime

		{

			get

			{

				return this.AvgRuntime_PROP;
			}

			set

			{

				if (this.AvgRuntime_PROP == value) return;

				ActionContextItem.SchemaProperties.AvgRuntime.SetData(this, value);
			}
		}

		public System.Int32 StartedCount

		{

			get

			{

				return this.StartedCount_PROP;
			}

			set

			{

				if (this.StartedCount_PROP == value) return;

				ActionContextItem.SchemaProperties.StartedCount.SetData(this, value);
			}
		}

		/// <summary>
		/// AutoRun is an Int32 rather than a boolean, so it can hold values other than 0 and 1.
		/// </summary>
		public System.Int32 AutoRun

		{

			get

			{

				return this.AutoRun_PROP;
			}

			set

			{

				if (this.AutoRun_PROP == value) return;

				ActionContextItem.SchemaProperties.AutoRun.SetData(this, value);
			}
		}

		public System.String RT_IDLIST_Targets

		{

			get

			{

				return this.RT_IDLIST_Targets_PROP;
			}

			set

			{

				if (this.RT_IDLIST_Targets_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_IDLIST_Targets.SetData(this, value);
			}
		}

		public System.String RT_IDLIST_Delegates

		{

			get

			{

				return this.RT_IDLIST_Delegates_PROP;
			}

			set

			{

				if (this.RT_IDLIST_Delegates_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_IDLIST_Delegates.SetData(this, value);
			}
		}

		public System.DateTime RT_ScheduledNext

		{

			get

			{

				return this.RT_ScheduledNext_PROP;
			}

			set

			{

				if (this.RT_ScheduledNext_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_ScheduledNext.SetData(this, value);
			}
		}

		public System.Boolean RT_RefMissing

		{

			get

			{

				return this.RT_RefMissing_PROP;
			}

			set

			{

				if (this.RT_RefMissing_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_RefMissing.SetData(this, value);
			}
		}

		public System.String RT_RefErrorMsg

		{

			get

			{

				return this.RT_RefErrorMsg_PROP;
			}

			set

			{

				if (this.RT_RefErrorMsg_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_RefErrorMsg.SetData(this, value);
			}
		}

		public System.DateTime RT_RefLastFound

		{

			get

			{

				return this.RT_RefLastFound_PROP;
			}

			set

			{

				if (this.RT_RefLastFound_PROP == value) return;

				ActionContextItem.SchemaProperties.RT_RefLastFound.SetData(this, value);
			}
		}

		public System.String LIST_TabNames

		{

			get

			{

				return this.LIST_TabNames_PROP;
			}

			set

			{

				if (this.LIST_TabNames_PROP == value) return;

				ActionContextItem.SchemaProperties.LIST_TabNames.SetData(this, value);
			}
		}

		public System.String IDLIST_Tabs

		{

			get

			{

				return this.IDLIST_Tabs_PROP;
			}

			set

			{

				if (this.IDLIST_Tabs_PROP == value) return;

				ActionContextItem.SchemaProperties.IDLIST_Tabs.SetData(this, value);
			}
		}

		/// <summary>
		/// The property is typed as the TileColors enum, but its schema entry is registered as
		/// Int32 in InitializeSchema.
		/// </summary>
		public TileColors TileColor

		{

			get

			{

				return this.TileColor_PROP;
			}

			set

			{

				if (this.TileColor_PROP == value) return;

				// The enum value is passed to SetData as is. The handle it goes through was
				// registered with type Int32.
				ActionContextItem.SchemaProperties.TileColor.SetData(this, value);
			}
		}

		/// <summary>
		/// These five fields work differently from the ones above: their properties assign them
		/// directly, even though each one also has a schema handle.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected long MyScriptProxy_ID_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected long RT_MyScript_ID_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected long MyScriptSequence_ID_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected long MyProfileScriptProxy_ID_PROP;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string IDLIST_MyMMProfileScriptProxies_PROP;

		/// <summary>
		/// Virtual, unlike the schema-routed properties, so a subclass can override the getter or
		/// setter.
		/// </summary>
		public virtual long MyScriptProxy_ID

		{

			get

			{

				return MyScriptProxy_ID_PROP;
			}

			set

			{

				if (MyScriptProxy_ID_PROP == value) return;

				// The field is written directly and SetData is never called. Any logic the schema
				// layer attaches to SetData does not run for this value.
				MyScriptProxy_ID_PROP = value;
			}
		}

		public virtual long RT_MyScript_ID

		{

			get

			{

				return RT_MyScript_ID_PROP;
			}

			set

			{

				if (RT_MyScript_ID_PROP == value) return;

				RT_MyScript_ID_PROP = value;
			}
		}

		public virtual long MyScriptSequence_ID

		{

			get

			{

				return MyScriptSequence_ID_PROP;
			}

			set

			{

				if (MyScriptSequence_ID_PROP == value) return;

				MyScriptSequence_ID_PROP = value;
			}
		}

		public virtual long MyProfileScriptProxy_ID

		{

			get

			{

				return MyProfileScriptProxy_ID_PROP;
			}

			set

			{

				if (MyProfileScriptProxy_ID_PROP == value) return;

				MyProfileScriptProxy_ID_PROP = value;
			}
		}

		/// <summary>
		/// Holds a string whose initial value is "" from the constructor. The setter's equality
		/// test compares contents, as with the other strings.
		/// </summary>
		public virtual string IDLIST_MyMMProfileScriptProxies

		{

			get

			{

				return IDLIST_MyMMProfileScriptProxies_PROP;
			}

			set

			{

				if (IDLIST_MyMMProfileScriptProxies_PROP == value) return;

				IDLIST_MyMMProfileScriptProxies_PROP = value;
			}
		}

		/// <summary>
		/// Runs once per type before the first use. It calls InitializeSchema with partial left at
		/// its default of true, so only the empty RawSchema object is created here.
		/// </summary>
		static ActionContextItem()

		{

		    InitializeSchema();
		}



		/// <summary>
		/// Internal callers can reach the schema without forcing it to finish. Only this class can
		/// replace it.
		/// </summary>
		internal static EntitySchema RawSchema { get; private set; }

		/// <summary>
		/// Every read asks InitializeSchema to finish the schema. This lazy step is what fills the
		/// SchemaProperties handles.
		/// </summary>
		public static EntitySchema Schema
		{get {
			InitializeSchema(false);
			return ActionContextItem.RawSchema;}}



		/// <summary>
		/// With partial true, only step one runs. With false, the property registration also runs
		/// whenever RawSchema still reports Partial.
		/// </summary>
		private static void InitializeSchema(bool partial = true)

		{

		    // Creates the schema object only if none exists, so calling this again from the Schema
		    // getter does not replace the instance the static constructor made.
		    if (ActionContextItem.RawSchema == null) ActionContextItem.RawSchema = new EntitySchema(typeof(ActionContextItem), null, "actioncontextitem", "ActionContextItem");





		    // Both conditions are needed: a partial-only call never registers properties, and a
		    // schema that no longer reports Partial is not registered again.
		    if (!partial && ActionContextItem.RawSchema.Partial)

		    {

		        // The finished schema is linked to BaseOwnedEntity.Schema, so the base type's
		        // schema is itself finished before this type's properties are added.
		        var schema = ActionContextItem.RawSchema.FinishSchema(BaseOwnedEntity.Schema);

		        // Each handle is registered with the same name as its property, and the setters
		        // later call SetData through these handles.
		        ActionContextItem.SchemaProperties.LastStartUTC = schema.AddDataProperty(typeof(System.DateTime), "LastStartUTC");

		        ActionContextItem.SchemaProperties.RT_IDLIST_ParamIDs = schema.AddDataProperty(typeof(System.String), "RT_IDLIST_ParamIDs");

		        ActionContextItem.SchemaProperties.RT_LIST_TargetNames = schema.AddDataProperty(typeof(System.String), "RT_LIST_TargetNames");

		        ActionContextItem.SchemaProperties.RT_TargetType = schema.AddDataProperty(typeof(System.String), "RT_TargetType");

		        ActionContextItem.SchemaProperties.RT_LIST_CredNames = schema.AddDataProperty(typeof(System.String), "RT_LIST_CredNames");

		        ActionContextItem.SchemaProperties.RT_ScriptName = schema.AddDataProperty(typeof(System.String), "RT_ScriptName");

		        ActionContextItem.SchemaProperties.RT_ProfileID = schema.AddDataProperty(typeof(System.Int64), "RT_ProfileID");

		        ActionContextItem.SchemaProperties.RT_IDLIST_ProfileIDs = schema.AddDataProperty(typeof(System.String), "RT_IDLIST_ProfileIDs");

		        ActionContextItem.SchemaProperties.RT_IDLIST_ArgValues = schema.AddDataProperty(typeof(System.String), "RT_IDLIST_ArgValues");

		        ActionContextItem.SchemaProperties.RT_IDLIST_ArgItems = schema.AddDataProperty(typeof(System.String), "RT_IDLIST_ArgItems");

		        ActionContextItem.SchemaProperties.RT_ScriptMissing = schema.AddDataProperty(typeof(System.Boolean), "RT_ScriptMissing");

		        ActionContextItem.SchemaProperties.IDLIST_Tags = schema.AddDataProperty(typeof(System.String), "IDLIST_Tags");

		        ActionContextItem.SchemaProperties.RT_LIST_TagNames = schema.AddDataProperty(typeof(System.String), "RT_LIST_TagNames");

		        ActionContextItem.SchemaProperties.RT_Runnable = schema.AddDataProperty(typeof(System.Boolean), "RT_Runnable");

		        ActionContextItem.SchemaProperties.AvgRuntime = schema.AddDataProperty(typeof(System.Int32), "AvgRuntime");

		        ActionContextItem.SchemaProperties.StartedCount = schema.AddDataProperty(typeof(System.Int32), "StartedCount");

		        ActionContextItem.SchemaProperties.AutoRun = schema.AddDataProperty(typeof(System.Int32), "AutoRun");

		        ActionContextItem.SchemaProperties.RT_IDLIST_Targets = schema.AddDataProperty(typeof(System.String), "RT_IDLIST_Targets");

		        ActionContextItem.SchemaProperties.RT_IDLIST_Delegates = schema.AddDataProperty(typeof(System.String), "RT_IDLIST_Delegates");

		        ActionContextItem.SchemaProperties.RT_ScheduledNext = schema.AddDataProperty(typeof(System.DateTime), "RT_ScheduledNext");

		        ActionContextItem.SchemaProperties.RT_RefMissing = schema.AddDataProperty(typeof(System.Boolean), "RT_RefMissing");

		        ActionContextItem.SchemaProperties.RT_RefErrorMsg = schema.AddDataProperty(typeof(System.String), "RT_RefErrorMsg");

		        ActionContextItem.SchemaProperties.RT_RefLastFound = schema.AddDataProperty(typeof(System.DateTime), "RT_RefLastFound");

		        ActionContextItem.SchemaProperties.LIST_TabNames = schema.AddDataProperty(typeof(System.String), "LIST_TabNames");

		        ActionContextItem.SchemaProperties.IDLIST_Tabs = schema.AddDataProperty(typeof(System.String), "IDLIST_Tabs");

		        // Registered with type Int32, while the property and its backing field use
		        // TileColors.
		        ActionContextItem.SchemaProperties.TileColor = schema.AddDataProperty(typeof(System.Int32), "TileColor");

		        // The last five entries use the C# keywords long and string, which are the same
		        // types as System.Int64 and System.String.
		        ActionContextItem.SchemaProperties.MyScriptProxy_ID = schema.AddDataProperty(typeof(long), "MyScriptProxy_ID");

		        ActionContextItem.SchemaProperties.RT_MyScript_ID = schema.AddDataProperty(typeof(long), "RT_MyScript_ID");

		        ActionContextItem.SchemaProperties.MyScriptSequence_ID = schema.AddDataProperty(typeof(long), "MyScriptSequence_ID");

		        ActionContextItem.SchemaProperties.MyProfileScriptProxy_ID = schema.AddDataProperty(typeof(long), "MyProfileScriptProxy_ID");

		        ActionContextItem.SchemaProperties.IDLIST_MyMMProfileScriptProxies = schema.AddDataProperty(typeof(string), "IDLIST_MyMMProfileScriptProxies");
		    }
		}

		/// <summary>
		/// Overrides the base member so that code holding a BaseOwnedEntity reference gets this
		/// type's finished schema.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema{get {return ActionContextItem.Schema;}}

		/// <summary>
		/// Non-virtual, so it returns this type's schema whatever the runtime subclass is. Like
		/// VirtualSchema, it finishes the schema on first read.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public EntitySchema StaticSchema{get {return ActionContextItem.Schema;}}



		/// <summary>
		/// The new keyword hides the base nested class of the same name. Inheriting from it keeps
		/// the base handles reachable as ActionContextItem.SchemaProperties members.
		/// </summary>
		public new class SchemaProperties : BaseOwnedEntity.SchemaProperties

		{

			/// <summary>
			/// Each static handle stays unassigned until InitializeSchema(false) runs the
			/// registration step.
			/// </summary>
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

			/// <summary>
			/// These five handles are registered but are never used by their own setters, which
			/// write the backing fields directly.
			/// </summary>
			public static SchemaDataProperty MyScriptProxy_ID;

			public static SchemaDataProperty RT_MyScript_ID;

			public static SchemaDataProperty MyScriptSequence_ID;

			public static SchemaDataProperty MyProfileScriptProxy_ID;

			public static SchemaDataProperty IDLIST_MyMMProfileScriptProxies;


		}
	}

}
