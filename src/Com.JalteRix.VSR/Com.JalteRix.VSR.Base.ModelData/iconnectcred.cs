using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util;


namespace Com.JalteRix.VSR.Base.ModelData
{	/// <inheritdoc/>
	///<summary>
	/// <para>Entity IConnectCred. Production version is model-driven, and some properties may behave differently at runtime than the list below indicates.</para>
	///</summary>
	public class IConnectCred: IConnectSettings

	{

//##################################################################
//#########   Schema Description for IConnectCred
//##################################################################


		#region ==================== Properties ====================



		
//---( SCALAR CredUser,string,get,set )---


		/// <summary>
		/// (Backing field for property CredUser)
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string CredUser_PROP = "";

		
		/// <summary>
		/// Property CredUser: <para>(Description not available)</para>
		/// </summary>
		public virtual string CredUser
		{
			get { return CredUser_PROP; }
			
			set
			{
				// Same-value writes return early, so SetData is only called for a real change.
				if (CredUser_PROP == value)
					return; 
			    SchemaProperties.CredUser.SetData(this, value);             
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
		/// Only creates the bare schema; CredUser is registered when Schema is first read.
		/// </summary>
		static IConnectCred()
		{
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
				// A null factory is passed here, as in IConnect and IConnectSettings.
				RawSchema = new EntitySchema(typeof(IConnectCred), null, @"iconnectcred", @"IConnectCred");
			}
			if (partial || !RawSchema.Partial) return;
			
			// Reading IConnectSettings.Schema completes the chain IConnectSettings, IConnect,
			// BaseEntity before CredUser is added.
			EntitySchema entity = RawSchema.FinishSchema(IConnectSettings.Schema);

			SchemaProperties.CredUser = entity.AddDataProperty(typeof(string), @"CredUser");
		}


		/// <summary>
		/// Provides access to database schema and app field information
		/// </summary>
		public class SchemaProperties : IConnectSettings.SchemaProperties
		{

			/// CredUser	 
			public static SchemaDataProperty CredUser;//	CredUser
		} // class
		#endregion
	}
}
