using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util;


namespace Com.JalteRix.VSR.Base.ModelData
{	/// <inheritdoc/>
	///<summary>
	/// <para>Entity IHostConnect. Production version is model-driven, and some properties may behave differently at runtime than the list below indicates.</para>
	///</summary>
	public partial class IHostConnect: IConnectCred

	{

//##################################################################
//#########   Schema Description for IHostConnect
//##################################################################


		#region ==================== Properties ====================



		
//---( SCALAR Host,string,get,set )---


		/// <summary>
		/// (Backing field for property Host)
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string Host_PROP = "";

		
		/// <summary>
		/// Property Host: <para>(Description not available)</para>
		/// </summary>
		public virtual string Host
		{
			get { return Host_PROP; }
			
			set
			{
				// Equal values return early; the write goes only through
				// SchemaProperties.Host.SetData.
				if (Host_PROP == value)
					return; 
			    SchemaProperties.Host.SetData(this, value);             
			}
		}
		

		
//---( SCALAR Port,int,get,set )---


		/// <summary>
		/// (Backing field for property Port)
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int Port_PROP = 0;

		
		/// <summary>
		/// Property Port: <para>(Description not available)</para>
		/// </summary>
		public virtual int Port
		{
			get { return Port_PROP; }
			
			set
			{
				// The default of 0 leaves the port out of HostPort; any value above 0 is appended.
				if (Port_PROP == value)
					return; 
			    SchemaProperties.Port.SetData(this, value);             
			}
		}
		

		
//---( SCALAR Timeout,int,get,set )---


		/// <summary>
		/// (Backing field for property Timeout)
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected int Timeout_PROP = 0;

		
		/// <summary>
		/// Property Timeout: <para>(Description not available)</para>
		/// </summary>
		public virtual int Timeout
		{
			get { return Timeout_PROP; }
			
			set
			{
				// Same-value writes return early. The unit of Timeout is not set anywhere in this
				// class.
				if (Timeout_PROP == value)
					return; 
			    SchemaProperties.Timeout.SetData(this, value);             
			}
		}
		

		
//---( SCALAR UseSSL,bool,get,set )---


		/// <summary>
		/// (Backing field for property UseSSL)
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool UseSSL_PROP = false;

		
		/// <summary>
		/// Property UseSSL: <para>(Description not available)</para>
		/// </summary>
		public virtual bool UseSSL
		{
			get { return UseSSL_PROP; }
			
			set
			{
				// Selects the https or http scheme in HostURI.
				if (UseSSL_PROP == value)
					return; 
			    SchemaProperties.UseSSL.SetData(this, value);             
			}
		}
		

		
//---( SCALAR WebInstance,string,get,set )---


		/// <summary>
		/// (Backing field for property WebInstance)
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string WebInstance_PROP = "";

		
		/// <summary>
		/// Property WebInstance: <para>(Description not available)</para>
		/// </summary>
		public virtual string WebInstance
		{
			get { return WebInstance_PROP; }
			
			set
			{
				// Equal values return early; leading and trailing slashes are stripped later, in
				// HostInstanceURI.
				if (WebInstance_PROP == value)
					return; 
			    SchemaProperties.WebInstance.SetData(this, value);             
			}
		}
		




		#endregion




		#region ==================== Entity Schema ====================


		/// <inheritdoc/>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }
		
		/// <inheritdoc/>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public EntitySchema StaticSchema { get { return Schema; } }

		static IHostConnect()
		{
			// Creates only the bare schema; the five connection properties are added when Schema
			// is first read.
			InitializeSchema();
		}
			
		internal static EntitySchema RawSchema { get; private set; }

		public static EntitySchema Schema
		{
			get
			{
				InitializeSchema(false);
				return RawSchema;
			}
		}
		

		private static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null)
			{
				// A null factory is passed, as for the other non-instance entities in these files.
				RawSchema = new EntitySchema(typeof(IHostConnect), null, @"ihostconnect", @"IHostConnect");
			}
			if (partial || !RawSchema.Partial) return;
			
			// Reading IConnectCred.Schema completes IConnectCred, IConnectSettings, IConnect and
			// BaseEntity in turn before these properties are added.
			EntitySchema entity = RawSchema.FinishSchema(IConnectCred.Schema);

			// The SchemaProperties fields used by the setters above are assigned only here.
			SchemaProperties.Host = entity.AddDataProperty(typeof(string), @"Host");
			SchemaProperties.Port = entity.AddDataProperty(typeof(int), @"Port");
			SchemaProperties.Timeout = entity.AddDataProperty(typeof(int), @"Timeout");
			SchemaProperties.UseSSL = entity.AddDataProperty(typeof(bool), @"UseSSL");
			SchemaProperties.WebInstance = entity.AddDataProperty(typeof(string), @"WebInstance");
		}


		/// <summary>
		/// Provides access to database schema and app field information
		/// </summary>
		public class SchemaProperties : IConnectCred.SchemaProperties
		{

			/// Host	 
			public static SchemaDataProperty Host;//	Host
			/// Port	 
			public static SchemaDataProperty Port;//	Port
			/// Timeout	 
			public static SchemaDataProperty Timeout;//	Timeout
			/// UseSSL	 
			public static SchemaDataProperty UseSSL;//	UseSSL
			/// WebInstance	 
			public static SchemaDataProperty WebInstance;//	WebInstance
		} // class
		#endregion
	}
}
