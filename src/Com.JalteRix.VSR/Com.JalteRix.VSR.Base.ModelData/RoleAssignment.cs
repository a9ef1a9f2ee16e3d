/*
 * Models a role assignment: up to two claim type/value pairs plus a name, domain, scope and team
 * color, linked to one role and to the actions of that role. Getters read the protected backing
 * fields directly. Setters return early on an unchanged value and otherwise pass the value to the
 * matching schema property's SetData; they do not assign the field themselves. The schema is built
 * in two passes. The static constructor creates a partial schema, and the first read of Schema
 * finishes it and fills the static property handles. Navigation getters run each result through an
 * overridable filter hook. SetComputedProps rebuilds the serialized action-ID list from the linked
 * actions.
 */
namespace Com.JalteRix.VSR.Base.ModelData 
{

using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;



public class RoleAssignment : BaseEntity {
	/// <summary>
	/// Handles filled in by InitializeSchema(false). They stay null until Schema has been read
	/// once, and every setter and navigation method dereferences them, so that read must come
	/// first.
	/// </summary>
	public new class SchemaProperties : BaseEntity.SchemaProperties {
		public static SchemaDataProperty ClaimType;
		public static SchemaDataProperty ClaimValue;
		public static SchemaDataProperty ClaimType2;
		public static SchemaDataProperty ClaimValue2;
		public static SchemaDataProperty RT_IDLIST_ActionIDs;
		public static SchemaDataProperty ClaimName;
		public static SchemaDataProperty Domain;
		public static SchemaDataProperty Scope;
		public static SchemaDataProperty TeamColor;

		public static SchemaNavLProperty Role;
		public static SchemaNavMNProperty MNRoleActions;
		public static SchemaNavRProperty IConnectInstances;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string ClaimType_PROP;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string ClaimValue_PROP;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string ClaimType2_PROP;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string ClaimValue2_PROP;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string RT_IDLIST_ActionIDs_PROP;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string ClaimName_PROP;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected string Domain_PROP;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected ClaimScope Scope_PROP;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected TileColors TeamColor_PROP;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	protected Int64 Role_ID_PROP;

	/// <summary>
	/// Strings start empty rather than null, and Role_ID_PROP starts at 0. That is the same value
	/// SetRole writes for a null role, so a new assignment has no role.
	/// </summary>
	public RoleAssignment() : base() {
		ClaimType_PROP = "";
		ClaimValue_PROP = "";
		ClaimType2_PROP = "";
		ClaimValue2_PROP = "";
		RT_IDLIST_ActionIDs_PROP = "";
		ClaimName_PROP = "";
		Domain_PROP = "";
		Scope_PROP = ClaimScope.ClaimsBased;
		TeamColor_PROP = TileColors.colChewbacca;
		Role_ID_PROP = 0;
	}
	/// <summary>
	/// Passed as the factory to the EntitySchema created in InitializeSchema.
	/// </summary>
	internal new static RoleAssignment CreateEntity() { return new RoleAssignment(); }

	public virtual string ClaimType {
		get {
			return ClaimType_PROP;
		}
		set {
			// String == compares contents, so assigning an equal string skips SetData entirely.
			// Every setter below follows the same pattern.
			if ( ClaimType_PROP == value ) return;
			SchemaProperties.ClaimType.SetData( this, value );
		}
	}

	public virtual string ClaimValue {
		get {
			return ClaimValue_PROP;
		}
		set {
			if ( ClaimValue_PROP == value ) return;
			SchemaProperties.ClaimValue.SetData( this, value );
		}
	}

	public virtual string ClaimType2 {
		get {
			return ClaimType2_PROP;
		}
		set {
			if ( ClaimType2_PROP == value ) return;
			SchemaProperties.ClaimType2.SetData( this, value );
		}
	}

	public virtual string ClaimValue2 {
		get {
			return ClaimValue2_PROP;
		}
		set {
			if ( ClaimValue2_PROP == value ) return;
			SchemaProperties.ClaimValue2.SetData( this, value );
		}
	}

	public virtual string RT_IDLIST_ActionIDs {
		get {
			return RT_IDLIST_ActionIDs_PROP;
		}
		set {
			if ( RT_IDLIST_ActionIDs_PROP == value ) return;
			SchemaProperties.RT_IDLIST_ActionIDs.SetData( this, value );
		}
	}

	public virtual string ClaimName {
		get {
			return ClaimName_PROP;
		}
		set {
			if ( ClaimName_PROP == value ) return;
			SchemaProperties.ClaimName.SetData( this, value );
		}
	}

	public virtual string Domain {
		get {
			return Domain_PROP;
		}
		set {
			if ( Domain_PROP == value ) return;
			SchemaProperties.Domain.SetData( this, value );
		}
	}

	public virtual ClaimScope Scope {
		get {
			return Scope_PROP;
		}
		set {
			if ( Scope_PROP == value ) return;
			SchemaProperties.Scope.SetData( this, value );
		}
	}

	public virtual TileColors TeamColor {
		get {
			return TeamColor_PROP;
		}
		set {
			if ( TeamColor_PROP == value ) return;
			SchemaProperties.TeamColor.SetData( this, value );
		}
	}

	/// <summary>
	/// Navigate1 resolves the role from the Role link, which AddNavLProperty ties to Role_ID_PROP.
	/// The result then goes through FilterGetRole, which returns it unchanged unless a subclass
	/// overrides it.
	/// </summary>
	public virtual Role GetRole() {
		Role result = Navigate1<Role>( Role.Schema, SchemaProperties.Role );
		result = FilterGetRole(result); 
		return result;	
	}
	protected virtual Role FilterGetRole(Role result) { return result; }
	public virtual Role Role {
		get {
			return GetRole();
		}
		set {
			SetRole( value );
		}
	}
	/// <summary>
	/// Only the ID is stored, with null mapped to 0. Reading Role afterwards navigates again from
	/// that ID rather than returning the object passed in.
	/// </summary>
	public virtual void SetRole(Role value) {
		Role_ID = (value == null) ? (Int64)0 : value.ID;
	}

	public virtual Int64 Role_ID {
		get {
			return Role_ID_PROP;
		}
		set {
			// The link property is cast to SchemaDataProperty and written as data, because its
			// storage is the Role_ID_PROP field named when the link was registered.
			if ( Role_ID_PROP == value ) return;
			((SchemaDataProperty)SchemaProperties.Role).SetData( this, value );
		}
	}

	public virtual IEnumerable<ActionContextItem> GetMNRoleActions() {
		// The many-to-many property is cast to the SchemaNavRProperty type that NavigateN takes.
		// The MNRoleActionRestriction schema given at registration connects the two sides.
		IEnumerable<ActionContextItem> result = NavigateN<ActionContextItem>( ActionContextItem.Schema, (SchemaNavRProperty)SchemaProperties.MNRoleActions );
		result = FilterGetMNRoleActions(result); 
		return result;	
	}
	protected virtual IEnumerable<ActionContextItem> FilterGetMNRoleActions(IEnumerable<ActionContextItem> result) { return result; }
	public virtual IEnumerable<ActionContextItem> MNRoleActions { get { return GetMNRoleActions(); } }

	public virtual IEnumerable<IConnectInstance> GetIConnectInstances() {
		IEnumerable<IConnectInstance> result = NavigateN<IConnectInstance>( IConnectInstance.Schema, SchemaProperties.IConnectInstances );
		result = FilterGetIConnectInstances(result); 
		return result;	
	}
	protected virtual IEnumerable<IConnectInstance> FilterGetIConnectInstances(IEnumerable<IConnectInstance> result) { return result; }
	public virtual IEnumerable<IConnectInstance> IConnectInstances { get { return GetIConnectInstances(); } }
	/// <summary>
	/// The link is held on the IConnectInstance side, under the opposite name MyRoleRestriction.
	/// Adding therefore goes through AddToOpposite instead of changing anything on this entity.
	/// </summary>
	public void More_IConnectInstances(IConnectInstance toAdd) {
		AddToOpposite(toAdd, SchemaProperties.IConnectInstances);
	}

	/// <summary>
	/// Pass one (partial, from the static constructor) only creates RawSchema. Pass two (partial
	/// false, from Schema) runs while RawSchema.Partial is true: it finishes the schema against
	/// BaseEntity.Schema and registers every property.
	/// </summary>
	private static void InitializeSchema(bool partial = true) {
		if (RawSchema == null) { // init static schema
			RawSchema = new EntitySchema(typeof(RoleAssignment), CreateEntity, "roleassignment", "RoleAssignment"); // partial schema 
		}
            if (!partial && RawSchema.Partial) { // 2nd pass over all-loaded classes: (RawSchema != null && Schema.Partial)
			EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);
			SchemaProperties.ClaimType = schema.AddDataProperty(typeof(string), "ClaimType");
			SchemaProperties.ClaimValue = schema.AddDataProperty(typeof(string), "ClaimValue");
			SchemaProperties.ClaimType2 = schema.AddDataProperty(typeof(string), "ClaimType2");
			SchemaProperties.ClaimValue2 = schema.AddDataProperty(typeof(string), "ClaimValue2");
			SchemaProperties.RT_IDLIST_ActionIDs = schema.AddDataProperty(typeof(string), "RT_IDLIST_ActionIDs");
			SchemaProperties.ClaimName = schema.AddDataProperty(typeof(string), "ClaimName");
			SchemaProperties.Domain = schema.AddDataProperty(typeof(string), "Domain");
			// The two enum properties, Scope and TeamColor, are registered with type int.
			SchemaProperties.Scope = schema.AddDataProperty(typeof(int), "Scope");
			SchemaProperties.TeamColor = schema.AddDataProperty(typeof(int), "TeamColor");
			SchemaProperties.Role = schema.AddNavLProperty("Role", Role.RawSchema, "Role_ID_PROP");
			SchemaProperties.MNRoleActions = schema.AddNavMNProperty("MNRoleActions", ActionContextItem.RawSchema, MNRoleActionRestriction.RawSchema, true);
			SchemaProperties.IConnectInstances = schema.AddNavRProperty("IConnectInstances", IConnectInstance.RawSchema, "MyRoleRestriction");
		}
	}

	static RoleAssignment () { 
		InitializeSchema();
	}

	internal new static EntitySchema RawSchema {get; private set;}
	/// <summary>
	/// Every read calls InitializeSchema(false). Once RawSchema.Partial is false, that call does
	/// nothing beyond the checks.
	/// </summary>
	public new static EntitySchema Schema {
		get {
			InitializeSchema(false);
			return RawSchema;
		}
	}


		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public EntitySchema  StaticSchema { get { return Schema; } }

	/// <summary>
	/// A non-zombie entity recomputes RT_IDLIST_ActionIDs from its current many-to-many actions.
	/// The value is assigned through the property, so SetData runs only when the serialized string
	/// changes. A zombie only triggers a debug assertion, and its list stays as it was.
	/// </summary>
	public override void SetComputedProps() {
		base.SetComputedProps();
		if (!IsZombie()) {
			IEnumerable<ActionContextItem> actions = GetMNRoleActions();
			RT_IDLIST_ActionIDs = IDList.ToSerializedIDs(actions, true);
			return;
		}
		Log.ASR.DbgAssertFormat("Zombie {0} in SetComputedProps", this);
	}

	/// <summary>
	/// Looks up the role with the well-known admin ID. A missing role raises a debug assertion and
	/// returns null. Otherwise it asserts there is exactly one assignment and returns the first, or
	/// null if there is none.
	/// </summary>
	public static RoleAssignment GetAdminRoleAssignment(EntityContext ctx) {
		RoleAssignment result = null;
		Role adminRole = ctx.GetEntity<Role>((Int64)WellKnownIDs.ID_ROLE_ADMIN);
		if (adminRole == null) {
			Log.ASR.DbgAssertFormat("Admin Role instance missing");
		} else {
			IEnumerable<RoleAssignment> assignments = adminRole.GetRoleAssignments();
			Log.ASR.DbgAssertFormat(assignments.Count() == 1, "Unexpected number {0} of Admin RoleAssignment instances", assignments.Count());
			result = assignments.FirstOrDefault();
		}
		return result;
	}
}}
