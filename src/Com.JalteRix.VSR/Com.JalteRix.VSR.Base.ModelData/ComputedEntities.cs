/*
 * Defines two entity classes, AppStats and DecodedSchedule, built on BaseEntity. Each keeps its
 * values in protected backing fields. Getters read those fields directly, while setters skip
 * unchanged values and pass any change to the matching static SchemaDataProperty through SetData.
 * The schema is built in two phases: the static constructor creates a partial EntitySchema, and
 * the first read of Schema finishes it and fills the SchemaProperties fields. AppStats fills its
 * item counts from its entity context in SetComputedProps. DecodedSchedule stores its number lists
 * as serialized strings and exposes them as IEnumerable<int>.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.Base.ModelData
{
	/// <summary>
	/// Runtime statistics; item counts are computed in SetComputedProps()
	/// </summary>
	public class AppStats : BaseEntity
	{
		/// <summary>
		/// Backing fields are hidden from the debugger so that only the public properties show
		/// there. The setters never assign these fields themselves; they hand the new value to
		/// SetData on the matching SchemaDataProperty.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int RT_NumActions_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int RT_NumTargets_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int RT_NumCreds_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int RT_NumScripts_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int RT_DBFileSizeMB_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_StartupDetails_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_StartupError_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_ProductVersion_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_DynCurrentUser_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_DynCurrentUserAccounts_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected long RT_DynCurrentUserRoleID_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_IDLIST_DynCurrentUserOwnerIDs_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int RT_EndUserUsageRatio_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int RT_EndUserLimit_PROP;

		/// <summary>
		/// Counts start at zero and every string starts as "" rather than null, so the string
		/// getters never return null on a new instance unless a setter is later given null.
		/// </summary>
		public AppStats()
		{
			RT_NumActions_PROP = 0;
			RT_NumTargets_PROP = 0;
			RT_NumCreds_PROP = 0;
			RT_NumScripts_PROP = 0;
			RT_DBFileSizeMB_PROP = 0;
			RT_StartupDetails_PROP = "";
			RT_StartupError_PROP = "";
			RT_ProductVersion_PROP = "";
			RT_DynCurrentUser_PROP = "";
			RT_DynCurrentUserAccounts_PROP = "";
			RT_DynCurrentUserRoleID_PROP = 0L;
			RT_IDLIST_DynCurrentUserOwnerIDs_PROP = "";
			RT_EndUserUsageRatio_PROP = 0;
			RT_EndUserLimit_PROP = 0;
		}

		/// <summary>
		/// Passed to the EntitySchema constructor as its CreationDelegate, so the framework can
		/// create instances through the schema without calling the constructor by name.
		/// </summary>
		internal static AppStats CreateEntity()
		{
			return new AppStats();
		}

		public virtual int RT_NumActions
		{
			get { return RT_NumActions_PROP; }
			// An equal value returns without calling SetData. For example, setting RT_NumActions
			// to 3 while the field already holds 3 does nothing. SchemaProperties.RT_NumActions is
			// only assigned when Schema is first read, so that must happen before a setter is
			// given a new value.
			set { if (RT_NumActions_PROP != value) SchemaProperties.RT_NumActions.SetData(this, value); }
		}

		public virtual int RT_NumTargets
		{
			get { return RT_NumTargets_PROP; }
			set { if (RT_NumTargets_PROP != value) SchemaProperties.RT_NumTargets.SetData(this, value); }
		}

		public virtual int RT_NumCreds
		{
			get { return RT_NumCreds_PROP; }
			set { if (RT_NumCreds_PROP != value) SchemaProperties.RT_NumCreds.SetData(this, value); }
		}

		public virtual int RT_NumScripts
		{
			get { return RT_NumScripts_PROP; }
			set { if (RT_NumScripts_PROP != value) SchemaProperties.RT_NumScripts.SetData(this, value); }
		}

		public virtual int RT_DBFileSizeMB
		{
			get { return RT_DBFileSizeMB_PROP; }
			set { if (RT_DBFileSizeMB_PROP != value) SchemaProperties.RT_DBFileSizeMB.SetData(this, value); }
		}

		public virtual string RT_StartupDetails
		{
			get { return RT_StartupDetails_PROP; }
			// For strings, != compares contents, so assigning an equal but separate string
			// instance does not reach SetData.
			set { if (RT_StartupDetails_PROP != value) SchemaProperties.RT_StartupDetails.SetData(this, value); }
		}

		public virtual string RT_StartupError
		{
			get { return RT_StartupError_PROP; }
			set { if (RT_StartupError_PROP != value) SchemaProperties.RT_StartupError.SetData(this, value); }
		}

		public virtual string RT_ProductVersion
		{
			get { return RT_ProductVersion_PROP; }
			set { if (RT_ProductVersion_PROP != value) SchemaProperties.RT_ProductVersion.SetData(this, value); }
		}

		public virtual string RT_DynCurrentUser
		{
			get { return RT_DynCurrentUser_PROP; }
			set { if (RT_DynCurrentUser_PROP != value) SchemaProperties.RT_DynCurrentUser.SetData(this, value); }
		}

		public virtual string RT_DynCurrentUserAccounts
		{
			get { return RT_DynCurrentUserAccounts_PROP; }
			set { if (RT_DynCurrentUserAccounts_PROP != value) SchemaProperties.RT_DynCurrentUserAccounts.SetData(this, value); }
		}

		public virtual long RT_DynCurrentUserRoleID
		{
			get { return RT_DynCurrentUserRoleID_PROP; }
			set { if (RT_DynCurrentUserRoleID_PROP != value) SchemaProperties.RT_DynCurrentUserRoleID.SetData(this, value); }
		}

		public virtual string RT_IDLIST_DynCurrentUserOwnerIDs
		{
			get { return RT_IDLIST_DynCurrentUserOwnerIDs_PROP; }
			set { if (RT_IDLIST_DynCurrentUserOwnerIDs_PROP != value) SchemaProperties.RT_IDLIST_DynCurrentUserOwnerIDs.SetData(this, value); }
		}

		public virtual int RT_EndUserUsageRatio
		{
			get { return RT_EndUserUsageRatio_PROP; }
			set { if (RT_EndUserUsageRatio_PROP != value) SchemaProperties.RT_EndUserUsageRatio.SetData(this, value); }
		}

		public virtual int RT_EndUserLimit
		{
			get { return RT_EndUserLimit_PROP; }
			set { if (RT_EndUserLimit_PROP != value) SchemaProperties.RT_EndUserLimit.SetData(this, value); }
		}

		/// <summary>
		/// With partial true, only the bare schema is created. With partial false, the schema is
		/// finished against BaseEntity.Schema and every data property is registered.
		/// </summary>
		private static void InitializeSchema(bool partial = true)
		{
			// The cast to object makes this a reference check that ignores any == operator
			// EntitySchema might define. The schema object is therefore created only once.
			if ((object)RawSchema == null)
				RawSchema = new EntitySchema(typeof(AppStats), new EntitySchema.CreationDelegate(CreateEntity), "appstats", "AppStats");

			// The registration block runs only while RawSchema.Partial is true. The static
			// constructor passes true, so registration happens on a later Schema read and not when
			// the type loads.
			if (!partial && RawSchema.Partial)
			{
				// Properties are added to the schema returned by FinishSchema. The names given
				// here match the property names, and their types match the backing fields.
				EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);
				SchemaProperties.RT_NumActions = schema.AddDataProperty(typeof(int), "RT_NumActions");
				SchemaProperties.RT_NumTargets = schema.AddDataProperty(typeof(int), "RT_NumTargets");
				SchemaProperties.RT_NumCreds = schema.AddDataProperty(typeof(int), "RT_NumCreds");
				SchemaProperties.RT_NumScripts = schema.AddDataProperty(typeof(int), "RT_NumScripts");
				SchemaProperties.RT_DBFileSizeMB = schema.AddDataProperty(typeof(int), "RT_DBFileSizeMB");
				SchemaProperties.RT_StartupDetails = schema.AddDataProperty(typeof(string), "RT_StartupDetails");
				SchemaProperties.RT_StartupError = schema.AddDataProperty(typeof(string), "RT_StartupError");
				SchemaProperties.RT_ProductVersion = schema.AddDataProperty(typeof(string), "RT_ProductVersion");
				SchemaProperties.RT_DynCurrentUser = schema.AddDataProperty(typeof(string), "RT_DynCurrentUser");
				SchemaProperties.RT_DynCurrentUserAccounts = schema.AddDataProperty(typeof(string), "RT_DynCurrentUserAccounts");
				SchemaProperties.RT_DynCurrentUserRoleID = schema.AddDataProperty(typeof(long), "RT_DynCurrentUserRoleID");
				SchemaProperties.RT_IDLIST_DynCurrentUserOwnerIDs = schema.AddDataProperty(typeof(string), "RT_IDLIST_DynCurrentUserOwnerIDs");
				SchemaProperties.RT_EndUserUsageRatio = schema.AddDataProperty(typeof(int), "RT_EndUserUsageRatio");
				SchemaProperties.RT_EndUserLimit = schema.AddDataProperty(typeof(int), "RT_EndUserLimit");
			}
		}

		/// <summary>
		/// Creates only the partial schema, so loading the type does not finish BaseEntity.Schema
		/// or fill SchemaProperties.
		/// </summary>
		static AppStats()
		{
			InitializeSchema(true);
		}

		internal static EntitySchema RawSchema { get; private set; }

		/// <summary>
		/// Every read calls InitializeSchema(false). The first read finishes the schema; later
		/// reads fail the Partial check and skip registration whenever it has been cleared.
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
		/// VirtualSchema and StaticSchema both return Schema, so code that holds only a BaseEntity
		/// reference still reaches the finished AppStats schema.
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
		/// Calls the base first, then stops early for a zombie entity and logs a debug assertion;
		/// in that case the counts keep their old values. Only the four counts are refreshed here.
		/// RT_DBFileSizeMB and the string fields must be set elsewhere.
		/// </summary>
		public override void SetComputedProps()
		{
			base.SetComputedProps();
			if (IsZombie())
			{
				Log.ASR.DbgAssertFormat("Zombie {0} in SetComputedProps", this);
				return;
			}

			EntityContext context = GetContext();
			// Each count goes through its property setter, so a count that matches its current
			// value causes no SetData call. For example, if GetSize still returns 12 targets,
			// RT_NumTargets stays untouched.
			RT_NumActions = context.GetSize(ActionContextItem.Schema);
			RT_NumTargets = context.GetSize(TargetItem.Schema);
			RT_NumScripts = context.GetSize(ScriptItem.Schema);
			RT_NumCreds = context.GetSize(UserCredentials.Schema);
		}

		/// <summary>
		/// Declared with new to hide BaseEntity.SchemaProperties. Its fields stay null until
		/// InitializeSchema(false) assigns them on the first Schema read.
		/// </summary>
		public new class SchemaProperties : BaseEntity.SchemaProperties
		{
			public static SchemaDataProperty RT_NumActions;
			public static SchemaDataProperty RT_NumTargets;
			public static SchemaDataProperty RT_NumCreds;
			public static SchemaDataProperty RT_NumScripts;
			public static SchemaDataProperty RT_DBFileSizeMB;
			public static SchemaDataProperty RT_StartupDetails;
			public static SchemaDataProperty RT_StartupError;
			public static SchemaDataProperty RT_ProductVersion;
			public static SchemaDataProperty RT_DynCurrentUser;
			public static SchemaDataProperty RT_DynCurrentUserAccounts;
			public static SchemaDataProperty RT_DynCurrentUserRoleID;
			public static SchemaDataProperty RT_IDLIST_DynCurrentUserOwnerIDs;
			public static SchemaDataProperty RT_EndUserUsageRatio;
			public static SchemaDataProperty RT_EndUserLimit;
		}
	}

	/// <summary>
	/// 
	/// Computed dynamically (getters with some calcs)
	///
	/// </summary>
	public class DecodedSchedule : BaseEntity
	{
		/// <summary>
		/// Same storage pattern as AppStats. Getters read these fields and setters send changes
		/// through SchemaProperties and SetData.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool Active_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string SchedString_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string SchedError_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string SchedErrorPart_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected ScheduleMode SchedMode_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int NMinutes_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int NExceptHours_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int NExceptHour_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string LIST_MDays_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string LIST_AtHours_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string LIST_AtMinutes_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string LIST_WDays_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string LIST_MWeeks_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string LIST_YMonths_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool allMWeeks_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool allWDays_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool allYMonths_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool IsOnceMode_PROP;

		/// <summary>
		/// The mode starts as ScheduleMode.modeDaily, the flags start false, and each LIST_ string
		/// starts as "".
		/// </summary>
		public DecodedSchedule()
		{
			Active_PROP = false;
			SchedString_PROP = "";
			SchedError_PROP = "";
			SchedErrorPart_PROP = "";
			SchedMode_PROP = ScheduleMode.modeDaily;
			NMinutes_PROP = 0;
			NExceptHours_PROP = 0;
			NExceptHour_PROP = 0;
			LIST_MDays_PROP = "";
			LIST_AtHours_PROP = "";
			LIST_AtMinutes_PROP = "";
			LIST_WDays_PROP = "";
			LIST_MWeeks_PROP = "";
			LIST_YMonths_PROP = "";
			allMWeeks_PROP = false;
			allWDays_PROP = false;
			allYMonths_PROP = false;
			IsOnceMode_PROP = false;
		}

		/// <summary>
		/// Given to the DecodedSchedule schema as its creation delegate.
		/// </summary>
		internal static DecodedSchedule CreateEntity()
		{
			return new DecodedSchedule();
		}

		public virtual bool Active
		{
			get { return Active_PROP; }
			// Unchanged values skip SetData. As in AppStats, the SchemaProperties field is only
			// set once Schema has been read.
			set { if (Active_PROP != value) SchemaProperties.Active.SetData(this, value); }
		}

		public virtual string SchedString
		{
			get { return SchedString_PROP; }
			set { if (SchedString_PROP != value) SchemaProperties.SchedString.SetData(this, value); }
		}

		public virtual string SchedError
		{
			get { return SchedError_PROP; }
			set { if (SchedError_PROP != value) SchemaProperties.SchedError.SetData(this, value); }
		}

		public virtual string SchedErrorPart
		{
			get { return SchedErrorPart_PROP; }
			set { if (SchedErrorPart_PROP != value) SchemaProperties.SchedErrorPart.SetData(this, value); }
		}

		public virtual ScheduleMode SchedMode
		{
			get { return SchedMode_PROP; }
			// SchedMode is a ScheduleMode enum, but its schema property is registered with
			// typeof(int).
			set { if (SchedMode_PROP != value) SchemaProperties.SchedMode.SetData(this, value); }
		}

		public virtual int NMinutes
		{
			get { return NMinutes_PROP; }
			set { if (NMinutes_PROP != value) SchemaProperties.NMinutes.SetData(this, value); }
		}

		public virtual int NExceptHours
		{
			get { return NExceptHours_PROP; }
			set { if (NExceptHours_PROP != value) SchemaProperties.NExceptHours.SetData(this, value); }
		}

		public virtual int NExceptHour
		{
			get { return NExceptHour_PROP; }
			set { if (NExceptHour_PROP != value) SchemaProperties.NExceptHour.SetData(this, value); }
		}

		public virtual string LIST_MDays
		{
			get { return LIST_MDays_PROP; }
			set { if (LIST_MDays_PROP != value) SchemaProperties.LIST_MDays.SetData(this, value); }
		}

		public virtual string LIST_AtHours
		{
			get { return LIST_AtHours_PROP; }
			set { if (LIST_AtHours_PROP != value) SchemaProperties.LIST_AtHours.SetData(this, value); }
		}

		public virtual string LIST_AtMinutes
		{
			get { return LIST_AtMinutes_PROP; }
			set { if (LIST_AtMinutes_PROP != value) SchemaProperties.LIST_AtMinutes.SetData(this, value); }
		}

		public virtual string LIST_WDays
		{
			get { return LIST_WDays_PROP; }
			set { if (LIST_WDays_PROP != value) SchemaProperties.LIST_WDays.SetData(this, value); }
		}

		public virtual string LIST_MWeeks
		{
			get { return LIST_MWeeks_PROP; }
			set { if (LIST_MWeeks_PROP != value) SchemaProperties.LIST_MWeeks.SetData(this, value); }
		}

		public virtual string LIST_YMonths
		{
			get { return LIST_YMonths_PROP; }
			set { if (LIST_YMonths_PROP != value) SchemaProperties.LIST_YMonths.SetData(this, value); }
		}

		public virtual bool allMWeeks
		{
			get { return allMWeeks_PROP; }
			set { if (allMWeeks_PROP != value) SchemaProperties.allMWeeks.SetData(this, value); }
		}

		public virtual bool allWDays
		{
			get { return allWDays_PROP; }
			set { if (allWDays_PROP != value) SchemaProperties.allWDays.SetData(this, value); }
		}

		public virtual bool allYMonths
		{
			get { return allYMonths_PROP; }
			set { if (allYMonths_PROP != value) SchemaProperties.allYMonths.SetData(this, value); }
		}

		public virtual bool IsOnceMode
		{
			get { return IsOnceMode_PROP; }
			set { if (IsOnceMode_PROP != value) SchemaProperties.IsOnceMode.SetData(this, value); }
		}

		/// <summary>
		/// Uses the same two-phase setup as AppStats, under the schema names "decodedschedule" and
		/// "DecodedSchedule".
		/// </summary>
		private static void InitializeSchema(bool partial = true)
		{
			if ((object)RawSchema == null)
				RawSchema = new EntitySchema(typeof(DecodedSchedule), new EntitySchema.CreationDelegate(CreateEntity), "decodedschedule", "DecodedSchedule");

			if (!partial && RawSchema.Partial)
			{
				EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);
				SchemaProperties.Active = schema.AddDataProperty(typeof(bool), "Active");
				SchemaProperties.SchedString = schema.AddDataProperty(typeof(string), "SchedString");
				SchemaProperties.SchedError = schema.AddDataProperty(typeof(string), "SchedError");
				SchemaProperties.SchedErrorPart = schema.AddDataProperty(typeof(string), "SchedErrorPart");
				// Registered as int although the property type is ScheduleMode.
				SchemaProperties.SchedMode = schema.AddDataProperty(typeof(int), "SchedMode");
				SchemaProperties.NMinutes = schema.AddDataProperty(typeof(int), "NMinutes");
				SchemaProperties.NExceptHours = schema.AddDataProperty(typeof(int), "NExceptHours");
				SchemaProperties.NExceptHour = schema.AddDataProperty(typeof(int), "NExceptHour");
				SchemaProperties.LIST_MDays = schema.AddDataProperty(typeof(string), "LIST_MDays");
				SchemaProperties.LIST_AtHours = schema.AddDataProperty(typeof(string), "LIST_AtHours");
				SchemaProperties.LIST_AtMinutes = schema.AddDataProperty(typeof(string), "LIST_AtMinutes");
				SchemaProperties.LIST_WDays = schema.AddDataProperty(typeof(string), "LIST_WDays");
				SchemaProperties.LIST_MWeeks = schema.AddDataProperty(typeof(string), "LIST_MWeeks");
				SchemaProperties.LIST_YMonths = schema.AddDataProperty(typeof(string), "LIST_YMonths");
				SchemaProperties.allMWeeks = schema.AddDataProperty(typeof(bool), "allMWeeks");
				SchemaProperties.allWDays = schema.AddDataProperty(typeof(bool), "allWDays");
				SchemaProperties.allYMonths = schema.AddDataProperty(typeof(bool), "allYMonths");
				SchemaProperties.IsOnceMode = schema.AddDataProperty(typeof(bool), "IsOnceMode");
			}
		}

		/// <summary>
		/// Leaves the schema partial until the first read of Schema.
		/// </summary>
		static DecodedSchedule()
		{
			InitializeSchema(true);
		}

		internal static EntitySchema RawSchema { get; private set; }

		/// <summary>
		/// The first read finishes the schema and fills every SchemaProperties field used by the
		/// setters.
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
		/// Both schema accessors return Schema, so either one finishes the schema.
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
		/// Each read parses LIST_AtHours again with ToIntIDs, so the result is never cached.
		/// Assigning a sequence serializes it with ToSerializedIntIDs and stores it through the
		/// LIST_AtHours setter. Change detection therefore compares the serialized strings, not the
		/// numbers.
		/// </summary>
		public IEnumerable<int> AtHours
		{
			get { return LIST_AtHours.ToIntIDs(); }
			set { LIST_AtHours = value.ToSerializedIntIDs(); }
		}

		/// <summary>
		/// Same parse-on-read, serialize-on-write pattern, backed by LIST_AtMinutes.
		/// </summary>
		public IEnumerable<int> AtMinutes
		{
			get { return LIST_AtMinutes.ToIntIDs(); }
			set { LIST_AtMinutes = value.ToSerializedIntIDs(); }
		}

		/// <summary>
		/// Backed by LIST_WDays. The allWDays flag is a separate property and is not derived from
		/// this list.
		/// </summary>
		public IEnumerable<int> WDays
		{
			get { return LIST_WDays.ToIntIDs(); }
			set { LIST_WDays = value.ToSerializedIntIDs(); }
		}
		/// <summary>
		/// Backed by LIST_MWeeks, which isONCELast and isONCEFirst read on every call.
		/// </summary>
		public IEnumerable<int> MWeeks
		{
			get { return LIST_MWeeks.ToIntIDs(); }
			set { LIST_MWeeks = value.ToSerializedIntIDs(); }
		}

		/// <summary>
		/// Returns true only when IsOnceMode is true, allMWeeks is false, and MWeeks contains 5.
		/// For example, with IsOnceMode true, allMWeeks false and LIST_MWeeks parsing to {2, 5},
		/// the result is true. If allMWeeks is true, the result is false whatever the list holds.
		/// </summary>
		public bool isONCELast()
		{
			if (IsOnceMode && !allMWeeks && MWeeks.Contains(5)) return true;
			return false;
		}

		/// <summary>
		/// Same test as isONCELast but looks for 6. A list holding both 5 and 6 makes both methods
		/// return true.
		/// </summary>
		public bool isONCEFirst()
		{
			if (IsOnceMode && !allMWeeks && MWeeks.Contains(6)) return true;
			return false;
		}

		/// <summary>
		/// Backed by LIST_YMonths. The allYMonths flag is kept separately and is not checked here.
		/// </summary>
		public IEnumerable<int> YMonths
		{
			get { return LIST_YMonths.ToIntIDs(); }
			set { LIST_YMonths = value.ToSerializedIntIDs(); }
		}

		/// <summary>
		/// Backed by LIST_MDays and parsed again on each read, like the other list properties.
		/// </summary>
		public IEnumerable<int> MDays
		{
			get { return LIST_MDays.ToIntIDs(); }
			set { LIST_MDays = value.ToSerializedIntIDs(); }
		}

		/// <summary>
		/// Hides BaseEntity.SchemaProperties. Each field is assigned in InitializeSchema(false),
		/// one per DecodedSchedule data property, and stays null until then.
		/// </summary>
		public new class SchemaProperties : BaseEntity.SchemaProperties
		{
			public static SchemaDataProperty Active;
			public static SchemaDataProperty SchedString;
			public static SchemaDataProperty SchedError;
			public static SchemaDataProperty SchedErrorPart;
			public static SchemaDataProperty SchedMode;
			public static SchemaDataProperty NMinutes;
			public static SchemaDataProperty NExceptHours;
			public static SchemaDataProperty NExceptHour;
			public static SchemaDataProperty LIST_MDays;
			public static SchemaDataProperty LIST_AtHours;
			public static SchemaDataProperty LIST_AtMinutes;
			public static SchemaDataProperty LIST_WDays;
			public static SchemaDataProperty LIST_MWeeks;
			public static SchemaDataProperty LIST_YMonths;
			public static SchemaDataProperty allMWeeks;
			public static SchemaDataProperty allWDays;
			public static SchemaDataProperty allYMonths;
			public static SchemaDataProperty IsOnceMode;
		}
	}
}
