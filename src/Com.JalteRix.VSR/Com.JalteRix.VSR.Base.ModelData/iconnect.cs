using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util;
using Com.JalteRix.Util.Logging;


namespace Com.JalteRix.VSR.Base.ModelData
{	/// <inheritdoc/>
	///<summary>
	/// <para>Entity IConnect. Production version is model-driven, and some properties may behave differently at runtime than the list below indicates.</para>
	///</summary>
	public class IConnect: BaseEntity

	{

//##################################################################
//#########   Schema Description for IConnect
//##################################################################


		#region ==================== Properties ====================



		
//---( SCALAR ACTIVE,bool,get,set )---


		/// <summary>
		/// (Backing field for property Active)
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool Active_PROP = false;

		
		/// <summary>
		/// Property Active: <para>(Description not available)</para>
		/// </summary>
		public virtual bool Active
		{
			get { return Active_PROP; }
			
			set
			{
				// Equal values return early, so SetData is only reached for a real change; the
				// setter never writes Active_PROP itself.
				if (Active_PROP == value)
					return; 
			    SchemaProperties.Active.SetData(this, value);             
			}
		}
		

		
//---( SCALAR RT_NoLicense,bool,get,set )---


		/// <summary>
		/// (Backing field for property RT_NoLicense)
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected bool RT_NoLicense_PROP = false;

		
		/// <summary>
		/// Property RT_NoLicense: <para>(Description not available)</para>
		/// </summary>
		public virtual bool RT_NoLicense
		{
			get { return RT_NoLicense_PROP; }
			
			set
			{
				if (RT_NoLicense_PROP == value)
					return; 
			    SchemaProperties.RT_NoLicense.SetData(this, value);             
			}
		}
		




		#endregion


		#region ==================== Extensions ====================




		
//---( EXTENSION PROPERTY: RT_DisplayValue,string,runtime,computed )---

		/// <summary>
		/// Access method: <para>This is a read-only computed property.</para>
		/// </summary>
		public virtual string RT_DisplayValue
		{
			get
			{           		
				// The base entity has no display text of its own; IConnectInstance overrides this
				// getter.
				return "";
			}
			set
			{
				// Nothing is stored; a write only raises a debug assertion, since the value is
				// computed.
				Log.ASR.DbgAssertFormat("Don't set IConnect.RT_DisplayValue of {0} - read-only COMPUTED property!", this.ToStringD());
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

		/// <summary>
		/// Runs with partial = true, so only the bare RawSchema is created here and no properties
		/// are registered yet.
		/// </summary>
		static IConnect()
		{
			InitializeSchema();
		}
			
		internal static EntitySchema RawSchema { get; private set; }

		public static EntitySchema Schema
		{
			get
			{
				// The first read of Schema completes it; later reads return early once
				// RawSchema.Partial is false.
				InitializeSchema(false);
				return RawSchema;
			}
		}
		

		private static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null)
			{
				RawSchema = new EntitySchema(typeof(IConnect), null, @"iconnect", @"IConnect");
			}
			// Property registration below only runs on a non-partial request while RawSchema is
			// still partial.
			if (partial || !RawSchema.Partial) return;
			
			// Reading BaseEntity.Schema here forces the base schema to be completed before this
			// one.
			EntitySchema entity = RawSchema.FinishSchema(BaseEntity.Schema);

			// The SchemaProperties fields are assigned only in this block, so they are set once
			// Schema has been read.
			SchemaProperties.RT_DisplayValue = entity.AddDataProperty(typeof(string), @"RT_DisplayValue");
			// These three tags match the read-only getter above.
			SchemaProperties.RT_DisplayValue.SetTag (DYNTAGS.VIRTUAL, true);
			SchemaProperties.RT_DisplayValue.SetTag (DYNTAGS.RUNTIME, true);
			SchemaProperties.RT_DisplayValue.SetTag (DYNTAGS.COMPUTED, true);
			SchemaProperties.Active = entity.AddDataProperty(typeof(bool), @"Active");
			SchemaProperties.RT_NoLicense = entity.AddDataProperty(typeof(bool), @"RT_NoLicense");
		}


		/// <summary>
		/// Provides access to database schema and app field information
		/// </summary>
		public class SchemaProperties : BaseEntity.SchemaProperties
		{

			/// RT_DisplayValue	 
			public static SchemaDataProperty RT_DisplayValue;//	RT_DisplayValue
			/// Active	 
			public static SchemaDataProperty Active;//	Active
			/// RT_NoLicense	 
			public static SchemaDataProperty RT_NoLicense;//	RT_NoLicense
		} // class
		#endregion
	}
}
