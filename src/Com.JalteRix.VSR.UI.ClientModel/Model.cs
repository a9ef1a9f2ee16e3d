/*
 * Builds a schema registry over the model's entity types and defines two of them, ActionContext
 * and ActionContextAuto, which both derive from ActionContextItem. Each entity class creates a
 * partial EntitySchema in its static constructor and completes it on the first read of its Schema
 * property, linking it to ActionContextItem.Schema and, for ActionContext, adding one data
 * property per value. Completion fills the static SchemaProperties fields, and the ActionContext
 * data-property setters call SetData on those fields. Register reads every type's Schema before
 * passing it to RegisterSchema, so building the registry completes all the listed schemas. With
 * default tags on, the new registry is also published through ModelSchemaRegistry.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.UI.ClientModel
{
	/// <summary>
	/// Implementation of schema registry that references all schemas in this DLL
	/// </summary>
	public class Generated
    {

        #region Schema Registry

        /// <summary>
        /// Create a schema registry that includes all schemas referenced in this DLL
        /// </summary>
        public static SchemaRegistry Register(bool setDefaultTags = true)
        {
            // A new registry is created on every call, so two calls return two separate registries
            // holding the same schema objects.
            var __reg = new SchemaRegistry();
// Each Schema getter completes its type's schema on first read before returning it, so every
// schema here is registered in its finished form; the base schema is completed first through
// FinishSchema.
__reg.RegisterSchema(ActionContext.Schema);
__reg.RegisterSchema(ActionContextAuto.Schema);
__reg.RegisterSchema(ActionContextItem.Schema);
__reg.RegisterSchema(AppStats.Schema);
__reg.RegisterSchema(DecodedSchedule.Schema);
__reg.RegisterSchema(EmailInConnect.Schema);
__reg.RegisterSchema(EmailInInstance.Schema);
__reg.RegisterSchema(EmailOutConnect.Schema);
__reg.RegisterSchema(EntityInfo.Schema);
__reg.RegisterSchema(GlobalSettings.Schema);
__reg.RegisterSchema(IConnect.Schema);
__reg.RegisterSchema(IConnectCred.Schema);
__reg.RegisterSchema(IConnectInstance.Schema);
__reg.RegisterSchema(IConnectSettings.Schema);
__reg.RegisterSchema(IHostConnect.Schema);
__reg.RegisterSchema(ISelection.Schema);
__reg.RegisterSchema(JobControl.Schema);
__reg.RegisterSchema(LicDemo.Schema);
__reg.RegisterSchema(LicFull.Schema);
__reg.RegisterSchema(LicInfo.Schema);
__reg.RegisterSchema(LocalSettings.Schema);
__reg.RegisterSchema(MNActionTarget.Schema);
__reg.RegisterSchema(MNContainerTarget.Schema);
__reg.RegisterSchema(MNRoleActionRestriction.Schema);
__reg.RegisterSchema(MNScriptSequence.Schema);
__reg.RegisterSchema(ParamCredentialRef.Schema);
__reg.RegisterSchema(ParameterInfo.Schema);
__reg.RegisterSchema(ParamProxy.Schema);
__reg.RegisterSchema(ParamQueryRef.Schema);
__reg.RegisterSchema(ParamValue.Schema);
__reg.RegisterSchema(ParamValueItem.Schema);
__reg.RegisterSchema(ParamValueItemImpl.Schema);
__reg.RegisterSchema(ParamVariableRef.Schema);
__reg.RegisterSchema(Proxy.Schema);
__reg.RegisterSchema(PSScript.Schema);
__reg.RegisterSchema(PwdConnect.Schema);
__reg.RegisterSchema(QueryDir.Schema);
__reg.RegisterSchema(QueryResult.Schema);
__reg.RegisterSchema(QueryScripted.Schema);
__reg.RegisterSchema(RawData.Schema);
__reg.RegisterSchema(Role.Schema);
__reg.RegisterSchema(RoleAssignment.Schema);
__reg.RegisterSchema(ScriptFunction.Schema);
__reg.RegisterSchema(ScriptItem.Schema);
__reg.RegisterSchema(ScriptParameter.Schema);
__reg.RegisterSchema(ScriptProxy.Schema);
__reg.RegisterSchema(ScriptRef.Schema);
__reg.RegisterSchema(ScriptSequence.Schema);
__reg.RegisterSchema(ScriptSpec.Schema);
__reg.RegisterSchema(SelectionChoice.Schema);
__reg.RegisterSchema(SelectionList.Schema);
__reg.RegisterSchema(SelectionQuery.Schema);
__reg.RegisterSchema(SQLConnect.Schema);
__reg.RegisterSchema(SRXParam.Schema);
__reg.RegisterSchema(SRXRequest.Schema);
__reg.RegisterSchema(TagItem.Schema);
__reg.RegisterSchema(Target.Schema);
__reg.RegisterSchema(TargetConnection.Schema);
__reg.RegisterSchema(TargetContainer.Schema);
__reg.RegisterSchema(TargetItem.Schema);
__reg.RegisterSchema(TargetO365.Schema);
__reg.RegisterSchema(TargetServices.Schema);
__reg.RegisterSchema(TargetVariable.Schema);
__reg.RegisterSchema(UserCredentials.Schema);
__reg.RegisterSchema(UserSettings.Schema);
__reg.RegisterSchema(VCConnect.Schema);
__reg.RegisterSchema(WebSvcConnect.Schema);

            // With setDefaultTags false, the registry is still returned but ModelSchemaRegistry
            // keeps whatever it held before, which is null if no earlier call passed true.
            if (setDefaultTags)
            {
                ExtensionPoint_SchemaDynTags(__reg);
            }
            // The caller receives the same instance that ModelSchemaRegistry points to when
            // setDefaultTags is true.
            return __reg;
        }

		
        /// <summary>
        /// Its only effect is to publish the registry through ModelSchemaRegistry, so the most
        /// recent Register call with setDefaultTags true is the one that ModelSchemaRegistry
        /// exposes.
        /// </summary>
        private static void ExtensionPoint_SchemaDynTags(SchemaRegistry reg)
        {
            ModelSchemaRegistry = reg;
        }
        
		/// <summary>
		/// Stays null until Register has run with setDefaultTags true; only this class can assign
		/// it.
		/// </summary>
		public static ISchemaRegistry ModelSchemaRegistry { get; private set; }

		#endregion

    }

    
    /// <summary>
    /// Adds its own settings to those of ActionContextItem, keeps each value in a protected _PROP
    /// field, and sends writes to data properties through its schema's SchemaDataProperty objects.
    /// </summary>
    public class ActionContext : ActionContextItem
	{
/// <summary>
/// Passed to the EntitySchema constructor as the factory for new instances of this type.
/// </summary>
internal static ActionContext CreateEntity()
{
   return new ActionContext();
}

/// <summary>
/// Backing fields are hidden from the debugger, so a debugger view shows the public properties in
/// their place.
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
/// <summary>
/// The two _ID fields hold the ids of referenced entities as plain longs, and their setters assign
/// them directly without using the schema.
/// </summary>
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
protected long MyUserCredential_ID_PROP;
[DebuggerBrowsable(DebuggerBrowsableState.Never)]
protected long MySelectionChoice_ID_PROP;

		#region Reference History

		#endregion


		/// <summary>
		/// Every backing field is given an explicit start value after the base constructor runs, so
		/// strings start as empty strings and not as null.
		/// </summary>
		public ActionContext() : base()
		{
            ImportModules_PROP = "";
            Published_PROP = false;
            // Enum properties start at a named member: Basic here, schOK, Never, asmOff and
            // asaCancel further down.
            PSAuth_PROP = AuthMethod.Basic;
            Verbose_PROP = false;
            Insensitive_PROP = false;
            Owner_PROP = "";
            Schedule_PROP = "";
            IsScheduled_PROP = false;
            // new DateTime() equals DateTime.MinValue, so ScheduleEnd starts at the smallest
            // DateTime and not at the current time.
            ScheduleEnd_PROP = new DateTime();
            ScheduleExcluded_PROP = ((long)0);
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
            // Both reference ids start at 0 in a new instance.
            MyUserCredential_ID_PROP = ((long)0);
            MySelectionChoice_ID_PROP = ((long)0);

		

		}

		public string ImportModules { 
get 
{ 
 return ImportModules_PROP; 
} 
set { 
// Assigning the value the property already holds returns here, so SetData is called only for a
// real change; for strings == compares contents, so an equal but separate string also counts as no
// change.
if (ImportModules_PROP == value) return;
// The write goes through the schema property and not into ImportModules_PROP here.
// SchemaProperties.ImportModules is assigned only when the schema is completed, so
// ActionContext.Schema must have been read before any data-property setter runs. Register,
// VirtualSchema and StaticSchema all perform that read.
SchemaProperties.ImportModules.SetData(this, value);
}

}

public bool Published { 
get 
{ 
 return Published_PROP; 
} 
set { 
if (Published_PROP == value) return;
SchemaProperties.Published.SetData(this, value);
}

}

public AuthMethod PSAuth { 
get 
{ 
 return PSAuth_PROP; 
} 
set { 
if (PSAuth_PROP == value) return;
SchemaProperties.PSAuth.SetData(this, value);
}

}

public bool Verbose { 
get 
{ 
 return Verbose_PROP; 
} 
set { 
if (Verbose_PROP == value) return;
SchemaProperties.Verbose.SetData(this, value);
}

}

public bool Insensitive { 
get 
{ 
 return Insensitive_PROP; 
} 
set { 
if (Insensitive_PROP == value) return;
SchemaProperties.Insensitive.SetData(this, value);
}

}

public string Owner { 
get 
{ 
 return Owner_PROP; 
} 
set { 
if (Owner_PROP == value) return;
SchemaProperties.Owner.SetData(this, value);
}

}

public string Schedule { 
get 
{ 
 return Schedule_PROP; 
} 
set { 
if (Schedule_PROP == value) return;
SchemaProperties.Schedule.SetData(this, value);
}

}

public bool IsScheduled { 
get 
{ 
 return IsScheduled_PROP; 
} 
set { 
if (IsScheduled_PROP == value) return;
SchemaProperties.IsScheduled.SetData(this, value);
}

}

public DateTime ScheduleEnd { 
get 
{ 
 return ScheduleEnd_PROP; 
} 
set { 
if (ScheduleEnd_PROP == value) return;
SchemaProperties.ScheduleEnd.SetData(this, value);
}

}

public long ScheduleExcluded { 
get 
{ 
 return ScheduleExcluded_PROP; 
} 
set { 
if (ScheduleExcluded_PROP == value) return;
SchemaProperties.ScheduleExcluded.SetData(this, value);
}

}

public ScheduleFeedback RT_ScheduleState { 
get 
{ 
 return RT_ScheduleState_PROP; 
} 
set { 
if (RT_ScheduleState_PROP == value) return;
SchemaProperties.RT_ScheduleState.SetData(this, value);
}

}

public string PSConfigName { 
get 
{ 
 return PSConfigName_PROP; 
} 
set { 
if (PSConfigName_PROP == value) return;
SchemaProperties.PSConfigName.SetData(this, value);
}

}

public bool ReportWidthLarge { 
get 
{ 
 return ReportWidthLarge_PROP; 
} 
set { 
if (ReportWidthLarge_PROP == value) return;
SchemaProperties.ReportWidthLarge.SetData(this, value);
}

}

public bool ReportSizeLarge { 
get 
{ 
 return ReportSizeLarge_PROP; 
} 
set { 
if (ReportSizeLarge_PROP == value) return;
SchemaProperties.ReportSizeLarge.SetData(this, value);
}

}

public string SetChoice { 
get 
{ 
 return SetChoice_PROP; 
} 
set { 
if (SetChoice_PROP == value) return;
SchemaProperties.SetChoice.SetData(this, value);
}

}

public string AddPSSnapIns { 
get 
{ 
 return AddPSSnapIns_PROP; 
} 
set { 
if (AddPSSnapIns_PROP == value) return;
SchemaProperties.AddPSSnapIns.SetData(this, value);
}

}

public int TimeoutSecs { 
get 
{ 
 return TimeoutSecs_PROP; 
} 
set { 
if (TimeoutSecs_PROP == value) return;
SchemaProperties.TimeoutSecs.SetData(this, value);
}

}

public string UriApplicationName { 
get 
{ 
 return UriApplicationName_PROP; 
} 
set { 
if (UriApplicationName_PROP == value) return;
SchemaProperties.UriApplicationName.SetData(this, value);
}

}

public bool PreferMyUserCredential { 
get 
{ 
 return PreferMyUserCredential_PROP; 
} 
set { 
if (PreferMyUserCredential_PROP == value) return;
SchemaProperties.PreferMyUserCredential.SetData(this, value);
}

}

public string ParameterSetSelection { 
get 
{ 
 return ParameterSetSelection_PROP; 
} 
set { 
if (ParameterSetSelection_PROP == value) return;
SchemaProperties.ParameterSetSelection.SetData(this, value);
}

}

public string AdminNotiRecs { 
get 
{ 
 return AdminNotiRecs_PROP; 
} 
set { 
if (AdminNotiRecs_PROP == value) return;
SchemaProperties.AdminNotiRecs.SetData(this, value);
}

}

public ImplicationType AdminNotiSwitcher { 
get 
{ 
 return AdminNotiSwitcher_PROP; 
} 
set { 
if (AdminNotiSwitcher_PROP == value) return;
SchemaProperties.AdminNotiSwitcher.SetData(this, value);
}

}

public bool DelegateRequireReason { 
get 
{ 
 return DelegateRequireReason_PROP; 
} 
set { 
if (DelegateRequireReason_PROP == value) return;
SchemaProperties.DelegateRequireReason.SetData(this, value);
}

}

public bool ImplicitRemoting { 
get 
{ 
 return ImplicitRemoting_PROP; 
} 
set { 
if (ImplicitRemoting_PROP == value) return;
SchemaProperties.ImplicitRemoting.SetData(this, value);
}

}

public bool ImplicitWithImport { 
get 
{ 
 return ImplicitWithImport_PROP; 
} 
set { 
if (ImplicitWithImport_PROP == value) return;
SchemaProperties.ImplicitWithImport.SetData(this, value);
}

}

public string ImplicitImports { 
get 
{ 
 return ImplicitImports_PROP; 
} 
set { 
if (ImplicitImports_PROP == value) return;
SchemaProperties.ImplicitImports.SetData(this, value);
}

}

public ActionSyncMode SyncMode { 
get 
{ 
 return SyncMode_PROP; 
} 
set { 
if (SyncMode_PROP == value) return;
SchemaProperties.SyncMode.SetData(this, value);
}

}

public ActionSyncAction SyncAction { 
get 
{ 
 return SyncAction_PROP; 
} 
set { 
if (SyncAction_PROP == value) return;
SchemaProperties.SyncAction.SetData(this, value);
}

}

/// <summary>
/// Virtual, so a subclass can override how the reference id is read and stored.
/// </summary>
public virtual long MyUserCredential_ID { 
get 
{ 
 return MyUserCredential_ID_PROP; 

} 
// Unlike the data properties, this setter makes no SchemaProperties call, so it does not depend on
// the schema having been completed.
set { 
if (MyUserCredential_ID_PROP == value) return;
MyUserCredential_ID_PROP = value; // This is a many-to-one reference
  
}

}

public virtual long MySelectionChoice_ID { 
get 
{ 
 return MySelectionChoice_ID_PROP; 

} 
set { 
if (MySelectionChoice_ID_PROP == value) return;
MySelectionChoice_ID_PROP = value; // This is a many-to-one reference
  
}

}

#region Schema Definition

/// <summary>
/// Initializes the schema
/// </summary>
private static void InitializeSchema(bool partial = true)
{

// Runs when called from the static constructor and creates only the partial schema; later calls
// find RawSchema set and skip this step.
if (RawSchema == null) {
RawSchema = new EntitySchema(typeof(ActionContext), CreateEntity,"actioncontext", 
                "ActionContext");
}

 // With the default partial = true, as in the static constructor, nothing more happens. Only the
 // Schema getter passes false, and the block runs only while RawSchema still reports Partial.
 if (!partial && RawSchema.Partial)
 {
// Reading ActionContextItem.Schema here completes the base schema before this one is finished on
// top of it. The properties that follow are added to the object FinishSchema returns.
var baseSchema = RawSchema.FinishSchema(ActionContextItem.Schema);



// Each AddDataProperty call pairs a CLR type with a name that matches the property, and its result
// fills the SchemaProperties field the setter uses.
SchemaProperties.ImportModules = baseSchema.AddDataProperty(typeof(String), "ImportModules");
SchemaProperties.Published = baseSchema.AddDataProperty(typeof(Boolean), "Published");
// Enum-typed properties such as PSAuth are declared as Int32 in the schema, and the same applies
// to RT_ScheduleState, AdminNotiSwitcher, SyncMode and SyncAction.
SchemaProperties.PSAuth = baseSchema.AddDataProperty(typeof(Int32), "PSAuth");
SchemaProperties.Verbose = baseSchema.AddDataProperty(typeof(Boolean), "Verbose");
SchemaProperties.Insensitive = baseSchema.AddDataProperty(typeof(Boolean), "Insensitive");
SchemaProperties.Owner = baseSchema.AddDataProperty(typeof(String), "Owner");
SchemaProperties.Schedule = baseSchema.AddDataProperty(typeof(String), "Schedule");
SchemaProperties.IsScheduled = baseSchema.AddDataProperty(typeof(Boolean), "IsScheduled");
SchemaProperties.ScheduleEnd = baseSchema.AddDataProperty(typeof(DateTime), "ScheduleEnd");
SchemaProperties.ScheduleExcluded = baseSchema.AddDataProperty(typeof(Int64), "ScheduleExcluded");
SchemaProperties.RT_ScheduleState = baseSchema.AddDataProperty(typeof(Int32), "RT_ScheduleState");
SchemaProperties.PSConfigName = baseSchema.AddDataProperty(typeof(String), "PSConfigName");
SchemaProperties.ReportWidthLarge = baseSchema.AddDataProperty(typeof(Boolean), "ReportWidthLarge");
SchemaProperties.ReportSizeLarge = baseSchema.AddDataProperty(typeof(Boolean), "ReportSizeLarge");
SchemaProperties.SetChoice = baseSchema.AddDataProperty(typeof(String), "SetChoice");
SchemaProperties.AddPSSnapIns = baseSchema.AddDataProperty(typeof(String), "AddPSSnapIns");
SchemaProperties.TimeoutSecs = baseSchema.AddDataProperty(typeof(Int32), "TimeoutSecs");
SchemaProperties.UriApplicationName = baseSchema.AddDataProperty(typeof(String), "UriApplicationName");
SchemaProperties.PreferMyUserCredential = baseSchema.AddDataProperty(typeof(Boolean), "PreferMyUserCredential");
SchemaProperties.ParameterSetSelection = baseSchema.AddDataProperty(typeof(String), "ParameterSetSelection");
SchemaProperties.AdminNotiRecs = baseSchema.AddDataProperty(typeof(String), "AdminNotiRecs");
SchemaProperties.AdminNotiSwitcher = baseSchema.AddDataProperty(typeof(Int32), "AdminNotiSwitcher");
SchemaProperties.DelegateRequireReason = baseSchema.AddDataProperty(typeof(Boolean), "DelegateRequireReason");
SchemaProperties.ImplicitRemoting = baseSchema.AddDataProperty(typeof(Boolean), "ImplicitRemoting");
SchemaProperties.ImplicitWithImport = baseSchema.AddDataProperty(typeof(Boolean), "ImplicitWithImport");
SchemaProperties.ImplicitImports = baseSchema.AddDataProperty(typeof(String), "ImplicitImports");
SchemaProperties.SyncMode = baseSchema.AddDataProperty(typeof(Int32), "SyncMode");
SchemaProperties.SyncAction = baseSchema.AddDataProperty(typeof(Int32), "SyncAction");
// The reference ids are registered as plain Int64 data properties, even though their setters do
// not use them.
SchemaProperties.MyUserCredential_ID = baseSchema.AddDataProperty(typeof(Int64), "MyUserCredential_ID");
SchemaProperties.MySelectionChoice_ID = baseSchema.AddDataProperty(typeof(Int64), "MySelectionChoice_ID");

}


}
  
    /// <summary>
    /// Runs once per type before the first static member access. It creates only the partial
    /// schema, so completion waits until Schema is first read.
    /// </summary>
    static ActionContext()
    {
      InitializeSchema();
    }
/// <summary>
/// The schema object as it currently stands, which may still be partial; other code in the assembly
/// can read it without starting completion.
/// </summary>
static internal EntitySchema RawSchema { get; private set; }
		/// <summary>
		/// Schema information for ActionContext
		/// </summary>
		public static EntitySchema Schema
		{
			// Every read calls InitializeSchema(false), so the first read completes the schema and
			// later reads return the same RawSchema instance.
			get {
				InitializeSchema(false);
				return RawSchema;
			}
		}

/// <summary>
/// Overrides the base's virtual hook so that code holding an instance typed as the base class gets
/// this class's completed schema.
/// </summary>
[DebuggerBrowsable(DebuggerBrowsableState.Never)] 
public override EntitySchema VirtualSchema { get {
				return Schema;
			} }
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] 
		public EntitySchema StaticSchema
		{
			get {
				return Schema;
			}
		}

/// <summary>
/// Declared new so it hides ActionContextItem.SchemaProperties; because it derives from that class,
/// the base's static property fields can also be reached through ActionContext.SchemaProperties.
/// </summary>
public new class SchemaProperties : ActionContextItem.SchemaProperties {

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
public static SchemaDataProperty MyUserCredential_ID;
public static SchemaDataProperty MySelectionChoice_ID;

}

#endregion
	}


    /// <summary>
    /// Has no data of its own beyond ActionContextItem; it exists as its own entity type with its
    /// own schema named actioncontextauto.
    /// </summary>
    public class ActionContextAuto : ActionContextItem
	{
internal static ActionContextAuto CreateEntity()
{
   return new ActionContextAuto();
}

		#region Reference History

		#endregion


		/// <summary>
		/// Runs only the base constructor, since this class declares no fields.
		/// </summary>
		public ActionContextAuto() : base()
		{
            

		

		}

		#region Schema Definition

		/// <summary>
		/// Initializes the schema
		/// </summary>
		private static void InitializeSchema(bool partial = true)
		{
		
		// Same two-stage setup as ActionContext: the static constructor creates the partial schema
		// here, and the Schema getter completes it later.
		if (RawSchema == null) {
		RawSchema = new EntitySchema(typeof(ActionContextAuto), CreateEntity,"actioncontextauto", 
		                "ActionContextAuto");
		}
		
        // Runs on the first Schema read while the schema still reports Partial.
        if (!partial && RawSchema.Partial)
        {
		// Finishing links this schema to the completed ActionContextItem schema. No data
		// properties are added afterwards, so the completed schema carries only what the base
		// supplies.
		var baseSchema = RawSchema.FinishSchema(ActionContextItem.Schema);
		
		
		
		}
		
		
		}
  
      /// <summary>
      /// Creates the partial schema before first use of the type, leaving completion to the Schema
      /// getter.
      /// </summary>
      static ActionContextAuto()
      {
        InitializeSchema();
      }
		static internal EntitySchema RawSchema { get; private set; }
		/// <summary>
		/// Schema information for ActionContextAuto
		/// </summary>
		public static EntitySchema Schema
		{
			get {
				InitializeSchema(false);
				return RawSchema;
			}
		}

[DebuggerBrowsable(DebuggerBrowsableState.Never)] 
public override EntitySchema VirtualSchema { get {
				return Schema;
			} }
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] 
		public EntitySchema StaticSchema
		{
			get {
				return Schema;
			}
		}

/// <summary>
/// Empty, but still declared new over the base's nested class, so
/// ActionContextAuto.SchemaProperties exposes the inherited ActionContextItem property fields.
/// </summary>
public new class SchemaProperties : ActionContextItem.SchemaProperties {
		

		}

        #endregion
	}


}
