using System.Linq;
using System.Diagnostics;
using System.ComponentModel.DataAnnotations;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util;
using Com.JalteRix.Util.Logging;


namespace Com.JalteRix.VSR.Base.ModelData
{	/// <inheritdoc/>
	///<summary>
	/// <para>Entity IConnectInstance. Production version is model-driven, and some properties may behave differently at runtime than the list below indicates.</para>
	///</summary>
	public class IConnectInstance: IConnect

	{

//##################################################################
//#########   Schema Description for IConnectInstance
//##################################################################


		#region ==================== Properties ====================



		
//---( SCALAR DATA-(NAVL)! MyRoleRestriction,RoleAssignment,get,set )---


		/// <summary>
		/// (Backing field for property MyRoleRestriction)
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected long MyRoleRestriction_ID_PROP = 0L;

		/// <summary>
		/// Property MyRoleRestriction: wraps <see cref="GetMyRoleRestriction"/> and <see cref="SetMyRoleRestriction"/>.
		/// </summary>
		public virtual RoleAssignment MyRoleRestriction
		{
			get { return GetMyRoleRestriction(); }
			set { SetMyRoleRestriction(value); }
		}
		
		/// <summary>
		/// Retrieves (through an SQL query if necessary) the full object instance containing the value for MyRoleRestriction.
		/// Get and Set code wrapper for DATAKEY MyRoleRestriction
		/// </summary>
		/// <param name="fetchMode">Specifies how to retrieve related entity from database if it's not in the memory already.</param>
		/// <returns>Linked entity</returns>
		public virtual RoleAssignment GetMyRoleRestriction()
		{
			// Resolves the linked RoleAssignment from the stored ID; this may query the database
			// if it is not in memory.
			RoleAssignment result = Navigate1<RoleAssignment>(RoleAssignment.Schema, SchemaProperties.MyRoleRestriction);
			// Every read goes through this hook, so an override changes what MyRoleRestriction
			// returns.
			result = FilterGetMyRoleRestriction(result);
			return result;
		}
		
		/// <summary>
		/// Method to adjust result set from actual implementation of GetMyRoleRestriction.
		/// </summary>
		protected virtual RoleAssignment FilterGetMyRoleRestriction(RoleAssignment result)
		{
			// Nothing to do by default. Customizations can always override this method to change results.
			return result;
		}

		/// <summary>
		/// Saves new value for related object inside current entity, storing only the ID of the new object.
		/// </summary>
		/// <param name="value">New value for related object. Avoid changing field in the past to a "NEW" object, use an already saved instance, instead.</param>
		public virtual void SetMyRoleRestriction(RoleAssignment value)
		{
			// Only value.ID is kept, never the object, and null is stored as 0L; the ID the object
			// has at this moment is what persists.
			MyRoleRestriction_ID = value == null ? 0L : value.ID;
		}

		/// <summary>
		/// Property MyRoleRestriction: <para>(Description not available)</para>
		/// </summary>
		public virtual long MyRoleRestriction_ID
		{
			get { return MyRoleRestriction_ID_PROP; }
			
			set
			{
				// Equal IDs return early, so SetData is only reached for a real change.
				if (MyRoleRestriction_ID_PROP == value)
					return; 
			    SchemaProperties.MyRoleRestriction.SetData(this, value);             
			}
		}
		




		#endregion


		#region ==================== Extensions ====================



		/// <summary>
		/// Source text followed by the restricting role, or the unrestricted marker, in parentheses.
		/// </summary>
		public override string RT_DisplayValue
		{
			// Only the getter is overridden; a write still reaches the inherited setter and its
			// debug assertion.
			get
			{
				string result = RT_Source;
				// Each read of MyRoleRestriction goes through GetMyRoleRestriction again, which
				// may query the database.
				RoleAssignment role = MyRoleRestriction;
				// With source "Src" and a role whose DisplayName is "Admins" this gives "Src
				// (Admins)"; with no role, the Unrestricted text goes in the parentheses.
				result = result + " (" + (role != null ? role.DisplayName : WellKnownStrings.Unrestricted) + ")";
				return result;
			}
		}

		
//---( EXTENSION PROPERTY: RT_Source,string,runtime,computed )---

		/// <summary>
		/// Access method: <para>This is a read-only computed property.</para>
		/// </summary>
		public virtual string RT_Source
		{
			get
			{           		
				// This getter supplies no source text, so unless it is overridden RT_DisplayValue
				// begins with " (".
				return "";
			}
			set
			{
				Log.ASR.DbgAssertFormat("Don't set IConnectInstance.RT_Source of {0} - read-only COMPUTED property!", this.ToStringD());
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

		static IConnectInstance()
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
				// This is the only schema in these files given a factory, CreateEntity; the others
				// pass null.
				RawSchema = new EntitySchema(typeof(IConnectInstance), CreateEntity, @"iconnectinstance", @"IConnectInstance");
			}
			if (partial || !RawSchema.Partial) return;
			
			// Reading IConnect.Schema completes IConnect and BaseEntity first.
			EntitySchema entity = RawSchema.FinishSchema(IConnect.Schema);

			SchemaProperties.RT_Source = entity.AddDataProperty(typeof(string), @"RT_Source");
			SchemaProperties.RT_Source.SetTag (DYNTAGS.VIRTUAL, true);
			SchemaProperties.RT_Source.SetTag (DYNTAGS.RUNTIME, true);
			SchemaProperties.RT_Source.SetTag (DYNTAGS.COMPUTED, true);
			// The link is bound by name to the backing field MyRoleRestriction_ID_PROP, so
			// renaming that field breaks it. RawSchema is used rather than Schema, so
			// RoleAssignment is not forced to complete here.
			SchemaProperties.MyRoleRestriction = entity.AddNavLProperty(@"MyRoleRestriction", RoleAssignment.RawSchema, @"MyRoleRestriction_ID_PROP");
		}


		/// <summary>
		/// Factory method for creating entities derived from <see cref="BaseEntity" />.
		/// </summary>
		internal static IConnectInstance CreateEntity()
		{
			// Used by the schema as the factory for new instances.
			return new IConnectInstance();
		}

		/// <summary>
		/// Provides access to database schema and app field information
		/// </summary>
		public class SchemaProperties : IConnect.SchemaProperties
		{

			/// RT_Source	 
			public static SchemaDataProperty RT_Source;//	RT_Source
			/// MyRoleRestriction	 
			public static SchemaNavLProperty MyRoleRestriction;//	MyRoleRestriction
		} // class
		#endregion
	}
}
