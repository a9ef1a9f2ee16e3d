using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util;


namespace Com.JalteRix.VSR.Base.ModelData
{	/// <inheritdoc/>
	///<summary>
	/// <para>Entity IConnectSettings. Production version is model-driven, and some properties may behave differently at runtime than the list below indicates.</para>
	///</summary>
	public class IConnectSettings: IConnect

	{

//##################################################################
//#########   Schema Description for IConnectSettings
//##################################################################


		#region ==================== Properties ====================



		
//---( SCALAR RT_StatusInfo,string,get,set )---


		/// <summary>
		/// (Backing field for property RT_StatusInfo)
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_StatusInfo_PROP = "";

		
		/// <summary>
		/// Property RT_StatusInfo: <para>(Description not available)</para>
		/// </summary>
		public virtual string RT_StatusInfo
		{
			get { return RT_StatusInfo_PROP; }
			
			set
			{
				// Same-value writes return early, so SetData is only called for a real change.
				if (RT_StatusInfo_PROP == value)
					return; 
			    SchemaProperties.RT_StatusInfo.SetData(this, value);             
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

		static IConnectSettings()
		{
			// Creates only the bare schema; RT_StatusInfo is registered when Schema is first read.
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
				// A null factory is passed, as for IConnect and IConnectCred.
				RawSchema = new EntitySchema(typeof(IConnectSettings), null, @"iconnectsettings", @"IConnectSettings");
			}
			if (partial || !RawSchema.Partial) return;
			
			// Reading IConnect.Schema completes IConnect and BaseEntity before RT_StatusInfo is
			// added.
			EntitySchema entity = RawSchema.FinishSchema(IConnect.Schema);

			SchemaProperties.RT_StatusInfo = entity.AddDataProperty(typeof(string), @"RT_StatusInfo");
		}


		/// <summary>
		/// Provides access to database schema and app field information
		/// </summary>
		public class SchemaProperties : IConnect.SchemaProperties
		{

			/// RT_StatusInfo	 
			public static SchemaDataProperty RT_StatusInfo;//	RT_StatusInfo
		} // class
		#endregion
	}
}
