namespace Com.JalteRix.VSR.UI.ClientModel
{
using System;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Framework.Pub;
using Com.JalteRix.Util.Entities.Framework.EntityLinq;
using Com.JalteRix.Extensions;
using Com.JalteRix.Util.Extensions;
using Com.JalteRix.Util.Extensions.Pub;

///<summary>
/// Int: JobControl 
///</summary>
public class JobControl : BaseOwnedEntity
{
	#region Members
	// -------- Data ---------
	/// <summary>
	/// Db column: OutSerializedPSObjects
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string OutSerializedPSObjects_PROP = "";

	/// <summary>
	/// Db column: OutRuntime
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected int OutRuntime_PROP = 0;

	/// <summary>
	/// Db column: OutNumErrors
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected long OutNumErrors_PROP = 0;

	/// <summary>
	/// Db column: OutErrorString
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string OutErrorString_PROP = "";

	/// <summary>
	/// Db column: OutReportString
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string OutReportString_PROP = "";

	/// <summary>
	/// Db column: StartUTC
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected DateTime StartUTC_PROP = new DateTime(0L);

	/// <summary>
	/// Db column: Running
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected bool Running_PROP = false;

	/// <summary>
	/// Db column: SRInstance
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string SRInstance_PROP = "";

	/// <summary>
	/// Db column: InParams
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string InParams_PROP = "";

	/// <summary>
	/// Db column: InTarget
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string InTarget_PROP = "";

	/// <summary>
	/// Db column: InUser
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string InUser_PROP = "";

	/// <summary>
	/// Db column: IsError
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected bool IsError_PROP = false;

	/// <summary>
	/// Db column: LIST_TagNames
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string LIST_TagNames_PROP = "";

	/// <summary>
	/// Db column: RT_DBID
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected long RT_DBID_PROP = 0;

	/// <summary>
	/// Db column: OutMetaReport
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string OutMetaReport_PROP = "";

	/// <summary>
	/// Db column: Owner
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string Owner_PROP = "";

	/// <summary>
	/// Db column: SourceIP
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string SourceIP_PROP = "";

	/// <summary>
	/// Db column: RunFlags
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected int RunFlags_PROP = 0;

	/// <summary>
	/// Db column: ExecutionSource
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected ExecutionSource ExecutionSource_PROP = ExecutionSource.exsUnknown;

	/// <summary>
	/// Db column: Reason
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string Reason_PROP = "";

	/// <summary>
	/// Db column: OutResultMessage
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string OutResultMessage_PROP = "";

	/// <summary>
	/// Db column: OutResultLink
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string OutResultLink_PROP = "";

	/// <summary>
	/// Db column: RT_OutResultHtml
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string RT_OutResultHtml_PROP = "";

	/// <summary>
	/// Db column: RT_OutResultList
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string RT_OutResultList_PROP = "";

	/// <summary>
	/// Db column: RT_OutResultList2
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected string RT_OutResultList2_PROP = "";

	/// <summary>
	/// Db column: AsyncExec
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected bool AsyncExec_PROP = false;

	/// <summary>
	/// Db column: MyContext_ID
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected long MyContext_ID_PROP = 0;

	/// <summary>
	/// Db column: MyUsedTarget_ID
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected long MyUsedTarget_ID_PROP = 0;

	/// <summary>
	/// Db column: MyUsedUserCredentials_ID
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected long MyUsedUserCredentials_ID_PROP = 0;

	/// <summary>
	/// Db column: MyScriptProxy_ID
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected long MyScriptProxy_ID_PROP = 0;

	/// <summary>
	/// Db column: MyQuery_ID
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected long MyQuery_ID_PROP = 0;

	#endregion Members
	
	#region Constructors
	/// <summary>
	/// Default constructor
	/// </summary>
	public JobControl()
	{
	}

	/// <summary>
	/// Static constructor
	/// </summary>
	static JobControl()
	{
		InitializeSchema( true );
	}
	#endregion Constructors

	#region Code
	#region Factory
	/// <summary>
	/// Entity factory method
	/// </summary>
	internal static new JobControl CreateEntity()
	{
		return new JobControl();
	}
	#endregion Factory



	#region Data Properties
	/// <summary>
	/// OutSerializedPSObjects
	/// </summary>
	public string OutSerializedPSObjects
	{
		get
		{
			return OutSerializedPSObjects_PROP;
		}
		set
		{
			if( OutSerializedPSObjects_PROP == value )
				return;

			SchemaProperties.OutSerializedPSObjects.SetData( this, value );
		}
	}
	
	/// <summary>
	/// OutRuntime
	/// </summary>
	public int OutRuntime
	{
		get
		{
			return OutRuntime_PROP;
		}
		set
		{
			if( OutRuntime_PROP == value )
				return;

			SchemaProperties.OutRuntime.SetData( this, value );
		}
	}
	
	/// <summary>
	/// OutNumErrors
	/// </summary>
	public long OutNumErrors
	{
		get
		{
			return OutNumErrors_PROP;
		}
		set
		{
			if( OutNumErrors_PROP == value )
				return;

			SchemaProperties.OutNumErrors.SetData( this, value );
		}
	}
	
	/// <summary>
	/// OutErrorString
	/// </summary>
	public string OutErrorString
	{
		get
		{
			return OutErrorString_PROP;
		}
		set
		{
			if( OutErrorString_PROP == value )
				return;

			SchemaProperties.OutErrorString.SetData( this, value );
		}
	}
	
	/// <summary>
	/// OutReportString
	/// </summary>
	public string OutReportString
	{
		get
		{
			return OutReportString_PROP;
		}
		set
		{
			if( OutReportString_PROP == value )
				return;

			SchemaProperties.OutReportString.SetData( this, value );
		}
	}
	
	/// <summary>
	/// StartUTC
	/// </summary>
	public DateTime StartUTC
	{
		get
		{
			return StartUTC_PROP;
		}
		set
		{
			if( StartUTC_PROP == value )
				return;

			SchemaProperties.StartUTC.SetData( this, value );
		}
	}
	
	/// <summary>
	/// Running
	/// </summary>
	public bool Running
	{
		get
		{
			return Running_PROP;
		}
		set
		{
			if( Running_PROP == value )
				return;

			SchemaProperties.Running.SetData( this, value );
		}
	}
	
	/// <summary>
	/// SRInstance
	/// </summary>
	public string SRInstance
	{
		get
		{
			return SRInstance_PROP;
		}
		set
		{
			if( SRInstance_PROP == value )
				return;

			SchemaProperties.SRInstance.SetData( this, value );
		}
	}
	
	/// <summary>
	/// InParams
	/// </summary>
	public string InParams
	{
		get
		{
			return InParams_PROP;
		}
		set
		{
			if( InParams_PROP == value )
				return;

			SchemaProperties.InParams.SetData( this, value );
		}
	}
	
	/// <summary>
	/// InTarget
	/// </summary>
	public string InTarget
	{
		get
		{
			return InTarget_PROP;
		}
		set
		{
			if( InTarget_PROP == value )
				return;

			SchemaProperties.InTarget.SetData( this, value );
		}
	}
	
	/// <summary>
	/// InUser
	/// </summary>
	public string InUser
	{
		get
		{
			return InUser_PROP;
		}
		set
		{
			if( InUser_PROP == value )
				return;

			SchemaProperties.InUser.SetData( this, value );
		}
	}
	
	/// <summary>
	/// True if this job resulted in an error
	/// </summary>
	public bool IsError
	{
		get
		{
			return IsError_PROP;
		}
		set
		{
			if( IsError_PROP == value )
				return;

			SchemaProperties.IsError.SetData( this, value );
		}
	}
	
	/// <summary>
	/// LIST_TagNames
	/// </summary>
	public string LIST_TagNames
	{
		get
		{
			return LIST_TagNames_PROP;
		}
		set
		{
			if( LIST_TagNames_PROP == value )
				return;

			SchemaProperties.LIST_TagNames.SetData( this, value );
		}
	}
	
	/// <summary>
	/// select [rt.DBID] from ResultsTable rt
	/// </summary>
	public long RT_DBID
	{
		get
		{
			return RT_DBID_PROP;
		}
		set
		{
			if( RT_DBID_PROP == value )
				return;

			SchemaProperties.RT_DBID.SetData( this, value );
		}
	}
	
	/// <summary>
	/// OutMetaReport
	/// </summary>
	public string OutMetaReport
	{
		get
		{
			return OutMetaReport_PROP;
		}
		set
		{
			if( OutMetaReport_PROP == value )
				return;

			SchemaProperties.OutMetaReport.SetData( this, value );
		}
	}
	
	/// <summary>
	/// The Robot or the User who is responsible or the owner for this Job
	/// </summary>
	public string Owner
	{
		get
		{
			return Owner_PROP;
		}
		set
		{
			if( Owner_PROP == value )
				return;

			SchemaProperties.Owner.SetData( this, value );
		}
	}
	
	/// <summary>
	/// System address where the user logged in from
	/// </summary>
	public string SourceIP
	{
		get
		{
			return SourceIP_PROP;
		}
		set
		{
			if( SourceIP_PROP == value )
				return;

			SchemaProperties.SourceIP.SetData( this, value );
		}
	}
	
	/// <summary>
	/// modifiers for execution of a script
	/// </summary>
	public int RunFlags
	{
		get
		{
			return RunFlags_PROP;
		}
		set
		{
			if( RunFlags_PROP == value )
				return;

			SchemaProperties.RunFlags.SetData( this, value );
		}
	}
	
	/// <summary>
	/// Source of this execution, legacy client, VSR client, server-internal like triggered etc.
	/// </summary>
	public ExecutionSource ExecutionSource
	{
		get
		{
			return ExecutionSource_PROP;
		}
		set
		{
			if( ExecutionSource_PROP == value )
				return;

			SchemaProperties.ExecutionSource.SetData( this, value );
		}
	}
	
	/// <summary>
	/// Reason for they job execution, ie. manually, triggered by portfolio monitor etc.
	/// </summary>
	public string Reason
	{
		get
		{
			return Reason_PROP;
		}
		set
		{
			if( Reason_PROP == value )
				return;

			SchemaProperties.Reason.SetData( this, value );
		}
	}
	
	/// <summary>
	/// writable out parameter where the script may place a message to return
	/// </summary>
	public string OutResultMessage
	{
		get
		{
			return OutResultMessage_PROP;
		}
		set
		{
			if( OutResultMessage_PROP == value )
				return;

			SchemaProperties.OutResultMessage.SetData( this, value );
		}
	}
	
	/// <summary>
	/// URL to a results document
	/// </summary>
	public string OutResultLink
	{
		get
		{
			return OutResultLink_PROP;
		}
		set
		{
			if( OutResultLink_PROP == value )
				return;

			SchemaProperties.OutResultLink.SetData( this, value );
		}
	}
	
	/// <summary>
	/// select [rt.OutResultHtml] from ResultsTable rt
	/// </summary>
	public string RT_OutResultHtml
	{
		get
		{
			return RT_OutResultHtml_PROP;
		}
		set
		{
			if( RT_OutResultHtml_PROP == value )
				return;

			SchemaProperties.RT_OutResultHtml.SetData( this, value );
		}
	}
	
	/// <summary>
	/// select [rt.OutResultList] from ResultsTable rt
	/// </summary>
	public string RT_OutResultList
	{
		get
		{
			return RT_OutResultList_PROP;
		}
		set
		{
			if( RT_OutResultList_PROP == value )
				return;

			SchemaProperties.RT_OutResultList.SetData( this, value );
		}
	}
	
	/// <summary>
	/// select [rt.OutResultList2] from ResultsTable rt
	/// </summary>
	public string RT_OutResultList2
	{
		get
		{
			return RT_OutResultList2_PROP;
		}
		set
		{
			if( RT_OutResultList2_PROP == value )
				return;

			SchemaProperties.RT_OutResultList2.SetData( this, value );
		}
	}
	
	/// <summary>
	/// true to send this job entity away before awaiting results
	/// </summary>
	public bool AsyncExec
	{
		get
		{
			return AsyncExec_PROP;
		}
		set
		{
			if( AsyncExec_PROP == value )
				return;

			SchemaProperties.AsyncExec.SetData( this, value );
		}
	}
	#endregion Data Properties

	#region Linked Properties
	/// <summary>
	/// MyContext
	/// </summary>
	public virtual long MyContext_ID 
	{ 
		get
		{
			return MyContext_ID_PROP;
		}
		set
		{
			if( MyContext_ID_PROP == value )
				return;
			// -- set -- 
			MyContext_ID_PROP = value;
		}
	}

	/// <summary>
	/// MyUsedTarget
	/// </summary>
	public virtual long MyUsedTarget_ID 
	{ 
		get
		{
			return MyUsedTarget_ID_PROP;
		}
		set
		{
			if( MyUsedTarget_ID_PROP == value )
				return;
			// -- set -- 
			MyUsedTarget_ID_PROP = value;
		}
	}

	/// <summary>
	/// MyUsedUserCredentials
	/// </summary>
	public virtual long MyUsedUserCredentials_ID 
	{ 
		get
		{
			return MyUsedUserCredentials_ID_PROP;
		}
		set
		{
			if( MyUsedUserCredentials_ID_PROP == value )
				return;
			// -- set -- 
			MyUsedUserCredentials_ID_PROP = value;
		}
	}

	/// <summary>
	/// MyScriptProxy
	/// </summary>
	public virtual long MyScriptProxy_ID 
	{ 
		get
		{
			return MyScriptProxy_ID_PROP;
		}
		set
		{
			if( MyScriptProxy_ID_PROP == value )
				return;
			// -- set -- 
			MyScriptProxy_ID_PROP = value;
		}
	}

	/// <summary>
	/// MyQuery
	/// </summary>
	public virtual long MyQuery_ID 
	{ 
		get
		{
			return MyQuery_ID_PROP;
		}
		set
		{
			if( MyQuery_ID_PROP == value )
				return;
			// -- set -- 
			MyQuery_ID_PROP = value;
		}
	}

	#endregion Linked Properties

	#region Schema
	/// <summary>
	/// Schema Initializer
	/// </summary>
	private static void InitializeSchema( bool partial = true )
	{
		if( RawSchema == null )
		{
			RawSchema							= new EntitySchema( typeof( JobControl ), CreateEntity, "jobcontrol", "JobControl" );
			// Creation of schema properties must be done in order
		}
		
		if( partial || !RawSchema.Partial )
			return;


		EntitySchema baseSchema 			= RawSchema.FinishSchema( BaseOwnedEntity.Schema );

		SchemaProperties.OutSerializedPSObjects 		= baseSchema.AddDataProperty( typeof( string ), "OutSerializedPSObjects" );
		SchemaProperties.OutRuntime 		= baseSchema.AddDataProperty( typeof( int ), "OutRuntime" );
		SchemaProperties.OutNumErrors 		= baseSchema.AddDataProperty( typeof( long ), "OutNumErrors" );
		SchemaProperties.OutErrorString 		= baseSchema.AddDataProperty( typeof( string ), "OutErrorString" );
		SchemaProperties.OutReportString 		= baseSchema.AddDataProperty( typeof( string ), "OutReportString" );
		SchemaProperties.StartUTC 		= baseSchema.AddDataProperty( typeof( DateTime ), "StartUTC" );
		SchemaProperties.Running 		= baseSchema.AddDataProperty( typeof( bool ), "Running" );
		SchemaProperties.SRInstance 		= baseSchema.AddDataProperty( typeof( string ), "SRInstance" );
		SchemaProperties.InParams 		= baseSchema.AddDataProperty( typeof( string ), "InParams" );
		SchemaProperties.InTarget 		= baseSchema.AddDataProperty( typeof( string ), "InTarget" );
		SchemaProperties.InUser 		= baseSchema.AddDataProperty( typeof( string ), "InUser" );
		SchemaProperties.IsError 		= baseSchema.AddDataProperty( typeof( bool ), "IsError" );
		SchemaProperties.LIST_TagNames 		= baseSchema.AddDataProperty( typeof( string ), "LIST_TagNames" );
		SchemaProperties.RT_DBID 		= baseSchema.AddDataProperty( typeof( long ), "RT_DBID" );
		SchemaProperties.OutMetaReport 		= baseSchema.AddDataProperty( typeof( string ), "OutMetaReport" );
		SchemaProperties.Owner 		= baseSchema.AddDataProperty( typeof( string ), "Owner" );
		SchemaProperties.SourceIP 		= baseSchema.AddDataProperty( typeof( string ), "SourceIP" );
		SchemaProperties.RunFlags 		= baseSchema.AddDataProperty( typeof( int ), "RunFlags" );
		SchemaProperties.ExecutionSource 		= baseSchema.AddDataProperty( typeof( int ), "ExecutionSource" );
		SchemaProperties.Reason 		= baseSchema.AddDataProperty( typeof( string ), "Reason" );
		SchemaProperties.OutResultMessage 		= baseSchema.AddDataProperty( typeof( string ), "OutResultMessage" );
		SchemaProperties.OutResultLink 		= baseSchema.AddDataProperty( typeof( string ), "OutResultLink" );
		SchemaProperties.RT_OutResultHtml 		= baseSchema.AddDataProperty( typeof( string ), "RT_OutResultHtml" );
		SchemaProperties.RT_OutResultList 		= baseSchema.AddDataProperty( typeof( string ), "RT_OutResultList" );
		SchemaProperties.RT_OutResultList2 		= baseSchema.AddDataProperty( typeof( string ), "RT_OutResultList2" );
		SchemaProperties.AsyncExec 		= baseSchema.AddDataProperty( typeof( bool ), "AsyncExec" );
		SchemaProperties.MyContext_ID 		= baseSchema.AddDataProperty( typeof( long ), "MyContext_ID" );
		SchemaProperties.MyUsedTarget_ID 		= baseSchema.AddDataProperty( typeof( long ), "MyUsedTarget_ID" );
		SchemaProperties.MyUsedUserCredentials_ID 		= baseSchema.AddDataProperty( typeof( long ), "MyUsedUserCredentials_ID" );
		SchemaProperties.MyScriptProxy_ID 		= baseSchema.AddDataProperty( typeof( long ), "MyScriptProxy_ID" );
		SchemaProperties.MyQuery_ID 		= baseSchema.AddDataProperty( typeof( long ), "MyQuery_ID" );
	}
	/// <summary>
	/// SchemaProperties for entity type JobControl
	/// </summary>
	public new class SchemaProperties : BaseOwnedEntity.SchemaProperties
	{
		 public static SchemaDataProperty OutSerializedPSObjects; 
		 public static SchemaDataProperty OutRuntime; 
		 public static SchemaDataProperty OutNumErrors; 
		 public static SchemaDataProperty OutErrorString; 
		 public static SchemaDataProperty OutReportString; 
		 public static SchemaDataProperty StartUTC; 
		 public static SchemaDataProperty Running; 
		 public static SchemaDataProperty SRInstance; 
		 public static SchemaDataProperty InParams; 
		 public static SchemaDataProperty InTarget; 
		 public static SchemaDataProperty InUser; 
		 public static SchemaDataProperty IsError; 
		 public static SchemaDataProperty LIST_TagNames; 
		 public static SchemaDataProperty RT_DBID; 
		 public static SchemaDataProperty OutMetaReport; 
		 public static SchemaDataProperty Owner; 
		 public static SchemaDataProperty SourceIP; 
		 public static SchemaDataProperty RunFlags; 
		 public static SchemaDataProperty ExecutionSource; 
		 public static SchemaDataProperty Reason; 
		 public static SchemaDataProperty OutResultMessage; 
		 public static SchemaDataProperty OutResultLink; 
		 public static SchemaDataProperty RT_OutResultHtml; 
		 public static SchemaDataProperty RT_OutResultList; 
		 public static SchemaDataProperty RT_OutResultList2; 
		 public static SchemaDataProperty AsyncExec; 
		 public static SchemaDataProperty MyContext_ID; 
		 public static SchemaDataProperty MyUsedTarget_ID; 
		 public static SchemaDataProperty MyUsedUserCredentials_ID; 
		 public static SchemaDataProperty MyScriptProxy_ID; 
		 public static SchemaDataProperty MyQuery_ID; 
	}
	/// <summary>
	/// Native entity schema
	/// </summary>
	internal new static EntitySchema RawSchema { get; private set; }

	/// <summary>
	/// Schema accessor
	/// </summary>
	public static new EntitySchema Schema
	{
		get
		{
			InitializeSchema(false);
			return RawSchema;
		}
	}

	/// <summary>
	/// Virtual schema accessor
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	public override EntitySchema VirtualSchema
	{
		get { return Schema; }
	}

	/// <summary>
	/// Static schema accessor
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	public EntitySchema StaticSchema
	{
		get { return Schema; }
	}
	#endregion Schema

	#endregion Code
}

///<summary>
/// Int: LicDemo 
///</summary>
public class LicDemo : LicInfo
{
	#region Members
	// -------- Data ---------
	/// <summary>
	/// Db column: TrialDays
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	protected int TrialDays_PROP = 0;

	#endregion Members
	
	#region Constructors
	/// <summary>
	/// Default constructor
	/// </summary>
	public LicDemo()
	{
	}

	/// <summary>
	/// Static constructor
	/// </summary>
	static LicDemo()
	{
		InitializeSchema( true );
	}
	#endregion Constructors

	#region Code
	#region Factory
	/// <summary>
	/// Entity factory method
	/// </summary>
	internal static new LicDemo CreateEntity()
	{
		return new LicDemo();
	}
	#endregion Factory



	#region Data Properties
	/// <summary>
	/// TrialDays
	/// </summary>
	public int TrialDays
	{
		get
		{
			return TrialDays_PROP;
		}
		set
		{
			if( TrialDays_PROP == value )
				return;

			SchemaProperties.TrialDays.SetData( this, value );
		}
	}
	#endregion Data Properties

	

	#region Schema
	/// <summary>
	/// Schema Initializer
	/// </summary>
	private static void InitializeSchema( bool partial = true )
	{
		if( RawSchema == null )
		{
			RawSchema							= new EntitySchema( typeof( LicDemo ), CreateEntity, "licdemo", "LicDemo" );
			// Creation of schema properties must be done in order
		}
		
		if( partial || !RawSchema.Partial )
			return;


		EntitySchema baseSchema 			= RawSchema.FinishSchema( LicInfo.Schema );

		SchemaProperties.TrialDays 		= baseSchema.AddDataProperty( typeof( int ), "TrialDays" );
	}
	/// <summary>
	/// SchemaProperties for entity type LicDemo
	/// </summary>
	public new class SchemaProperties : LicInfo.SchemaProperties
	{
		 public static SchemaDataProperty TrialDays; 
	}
	/// <summary>
	/// Native entity schema
	/// </summary>
	internal new static EntitySchema RawSchema { get; private set; }

	/// <summary>
	/// Schema accessor
	/// </summary>
	public static new EntitySchema Schema
	{
		get
		{
			InitializeSchema(false);
			return RawSchema;
		}
	}

	/// <summary>
	/// Virtual schema accessor
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	public override EntitySchema VirtualSchema
	{
		get { return Schema; }
	}

	/// <summary>
	/// Static schema accessor
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	public EntitySchema StaticSchema
	{
		get { return Schema; }
	}
	#endregion Schema

	#endregion Code
}

///<summary>
/// Int: LicFull 
///</summary>
public class LicFull : LicInfo
{
	#region Members
	

	#endregion Members
	
	#region Constructors
	/// <summary>
	/// Default constructor
	/// </summary>
	public LicFull()
	{
	}

	/// <summary>
	/// Static constructor
	/// </summary>
	static LicFull()
	{
		InitializeSchema( true );
	}
	#endregion Constructors

	#region Code
	#region Factory
	/// <summary>
	/// Entity factory method
	/// </summary>
	internal static new LicFull CreateEntity()
	{
		return new LicFull();
	}
	#endregion Factory



	

	

	#region Schema
	/// <summary>
	/// Schema Initializer
	/// </summary>
	private static void InitializeSchema( bool partial = true )
	{
		if( RawSchema == null )
		{
			RawSchema							= new EntitySchema( typeof( LicFull ), CreateEntity, "licfull", "LicFull" );
			// Creation of schema properties must be done in order
		}
		
		if( partial || !RawSchema.Partial )
			return;


		EntitySchema baseSchema 			= RawSchema.FinishSchema( LicInfo.Schema );

	}
	/// <summary>
	/// SchemaProperties for entity type LicFull
	/// </summary>
	public new class SchemaProperties : LicInfo.SchemaProperties
	{
	}
	/// <summary>
	/// Native entity schema
	/// </summary>
	internal new static EntitySchema RawSchema { get; private set; }

	/// <summary>
	/// Schema accessor
	/// </summary>
	public static new EntitySchema Schema
	{
		get
		{
			InitializeSchema(false);
			return RawSchema;
		}
	}

	/// <summary>
	/// Virtual schema accessor
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	public override EntitySchema VirtualSchema
	{
		get { return Schema; }
	}

	/// <summary>
	/// Static schema accessor
	/// </summary>
	[DebuggerBrowsable( DebuggerBrowsableState.Never )]
	public EntitySchema StaticSchema
	{
		get { return Schema; }
	}
	#endregion Schema

	#endregion Code
}
} // endof ns
