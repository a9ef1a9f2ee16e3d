/*
 * Defines the base target entity, derived from BaseOwnedEntity. It holds tag and action id lists,
 * a credential name, display and remoting strings, an owner, session options, the connection and
 * local execution kinds and a default credential id. The static constructor only creates a partial
 * schema; reading Schema finishes it on top of BaseOwnedEntity.Schema and stores each registered
 * data property in a SchemaProperties field. TargetConnection and TargetContainer build on this
 * schema and these defaults, since their constructors and schema set-up run after this type's.
 * Getters return protected fields, and setters pass only changed values to the schema property's
 * SetData.
 */
#pragma warning disable 1591

namespace Com.JalteRix.VSR.UI.ClientModel {
	using System.Linq;
	using System.Diagnostics;
	using Com.JalteRix.Util.Entities.Framework;
	using Com.JalteRix.Util.Entities.Collections;
	using Com.JalteRix.Util.Entities.CustomCollections;
	using Com.JalteRix.Util.Entities.Query;

	// Entity - TargetItem (targetitem) ///////////////////////////////////////

	public class TargetItem : BaseOwnedEntity {

		#region Schema

		/// <summary>
		/// These thirteen static fields are each null until InitializeSchema(false) assigns them;
		/// the derived SchemaProperties classes inherit them.
		/// </summary>
		public new class SchemaProperties : BaseOwnedEntity.SchemaProperties {
			public static SchemaDataProperty IDLIST_Tags;
			public static SchemaDataProperty RT_LIST_TagNames;
			public static SchemaDataProperty RT_IDLIST_Actions;
			public static SchemaDataProperty Category;
			public static SchemaDataProperty RT_CredName;
			public static SchemaDataProperty RT_DisplayValue;
			public static SchemaDataProperty SRXRemotingURI;
			public static SchemaDataProperty SRXRemotingCred;
			public static SchemaDataProperty Owner;
			public static SchemaDataProperty SessionOptionsINI;
			public static SchemaDataProperty TargetKind;
			public static SchemaDataProperty LocalKind;
			public static SchemaDataProperty MyDefaultUserCredential_ID;
		}

		/// <summary>
		/// The partial flag chooses between only creating RawSchema and also finishing it. The
		/// static constructor passes true and Schema passes false, and the Partial check keeps the
		/// registration from running once the schema is no longer marked partial.
		/// </summary>
		private static void InitializeSchema(bool partial = true) {
			if (TargetItem.RawSchema == null) {
				TargetItem.RawSchema = new EntitySchema(typeof(TargetItem), null, "targetitem", "TargetItem");
			}

			if (!partial && TargetItem.RawSchema.Partial) {

				// Properties are added to the result of FinishSchema, not to RawSchema itself.
				var baseSchema = TargetItem.RawSchema.FinishSchema(BaseOwnedEntity.Schema); // Completes the process of fetching properties from a partial entity to form a schema

				SchemaProperties.IDLIST_Tags = baseSchema.AddDataProperty(typeof(string), @"IDLIST_Tags");
				SchemaProperties.RT_LIST_TagNames = baseSchema.AddDataProperty(typeof(string), @"RT_LIST_TagNames");
				SchemaProperties.RT_IDLIST_Actions = baseSchema.AddDataProperty(typeof(string), @"RT_IDLIST_Actions");
				SchemaProperties.Category = baseSchema.AddDataProperty(typeof(string), @"Category");
				SchemaProperties.RT_CredName = baseSchema.AddDataProperty(typeof(string), @"RT_CredName");
				SchemaProperties.RT_DisplayValue = baseSchema.AddDataProperty(typeof(string), @"RT_DisplayValue");
				SchemaProperties.SRXRemotingURI = baseSchema.AddDataProperty(typeof(string), @"SRXRemotingURI");
				SchemaProperties.SRXRemotingCred = baseSchema.AddDataProperty(typeof(string), @"SRXRemotingCred");
				SchemaProperties.Owner = baseSchema.AddDataProperty(typeof(string), @"Owner");
				SchemaProperties.SessionOptionsINI = baseSchema.AddDataProperty(typeof(string), @"SessionOptionsINI");
				// TargetKind and LocalKind are registered as int, although the entity properties
				// use the ConnectionType and LocalExecutionType enums.
				SchemaProperties.TargetKind = baseSchema.AddDataProperty(typeof(int), @"TargetKind");
				SchemaProperties.LocalKind = baseSchema.AddDataProperty(typeof(int), @"LocalKind");
				// The default credential id is registered as long, matching its long backing
				// field.
				SchemaProperties.MyDefaultUserCredential_ID = baseSchema.AddDataProperty(typeof(long), @"MyDefaultUserCredential_ID");
			}
		}

		static TargetItem() {
			InitializeSchema(true);
		}

		internal static EntitySchema RawSchema { get; private set; }
		public static EntitySchema Schema {
			// The first read completes the schema for this type and, through
			// FinishSchema(BaseOwnedEntity.Schema), for its base as well.
			get { InitializeSchema(false); return RawSchema; }
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema {
			// Derived types override this, so it returns the schema of the instance's own entity
			// type.
			get { return TargetItem.Schema; }
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public EntitySchema StaticSchema {
			get { return TargetItem.Schema; }
		}

		#endregion Schema

		#region Constructor: For initialization of Values, Collections and Calculated Properties

		/// <summary>
		/// Runs before the TargetConnection and TargetContainer constructors when those types are
		/// built. It writes fields directly, so defaults do not pass through SetData, and string
		/// values start empty rather than null.
		/// </summary>
		public TargetItem() {
			// Set value defaults
			this.IDLIST_Tags_PROP = @"";
			this.RT_LIST_TagNames_PROP = @"";
			this.RT_IDLIST_Actions_PROP = @"";
			this.Category_PROP = @"";
			this.RT_CredName_PROP = @"";
			this.RT_DisplayValue_PROP = @"";
			this.SRXRemotingURI_PROP = @"";
			this.SRXRemotingCred_PROP = @"";
			this.Owner_PROP = @"";
			this.SessionOptionsINI_PROP = @"";
			this.TargetKind_PROP = ConnectionType.WSMAN;
			this.LocalKind_PROP = LocalExecutionType.LocalNone;
			this.MyDefaultUserCredential_ID_PROP = 0;
		}

		#endregion Constructor

		#region Default Property Values

		#endregion Default Property Values

		#region Property Data

		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string IDLIST_Tags_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string RT_LIST_TagNames_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string RT_IDLIST_Actions_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string Category_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string RT_CredName_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string RT_DisplayValue_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string SRXRemotingURI_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string SRXRemotingCred_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string Owner_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string SessionOptionsINI_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected ConnectionType TargetKind_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected LocalExecutionType LocalKind_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected long MyDefaultUserCredential_ID_PROP;

		#endregion Property Data

		#region Methods



		#endregion Methods

		#region Property Handlers

		public string IDLIST_Tags {
			get { return this.IDLIST_Tags_PROP; }
			set {
				// An equal value returns at once; for strings, == compares contents, so a null
				// value and the empty default count as a change.
				if (this.IDLIST_Tags_PROP == value) return;
				TargetItem.SchemaProperties.IDLIST_Tags.SetData(this, value);
			}
		}

		public string RT_LIST_TagNames {
			get { return this.RT_LIST_TagNames_PROP; }
			set {
				if (this.RT_LIST_TagNames_PROP == value) return;
				TargetItem.SchemaProperties.RT_LIST_TagNames.SetData(this, value);
			}
		}

		public string RT_IDLIST_Actions {
			get { return this.RT_IDLIST_Actions_PROP; }
			set {
				if (this.RT_IDLIST_Actions_PROP == value) return;
				TargetItem.SchemaProperties.RT_IDLIST_Actions.SetData(this, value);
			}
		}

		public string Category {
			get { return this.Category_PROP; }
			set {
				if (this.Category_PROP == value) return;
				TargetItem.SchemaProperties.Category.SetData(this, value);
			}
		}

		public string RT_CredName {
			get { return this.RT_CredName_PROP; }
			set {
				if (this.RT_CredName_PROP == value) return;
				TargetItem.SchemaProperties.RT_CredName.SetData(this, value);
			}
		}

		public string RT_DisplayValue {
			get { return this.RT_DisplayValue_PROP; }
			set {
				if (this.RT_DisplayValue_PROP == value) return;
				TargetItem.SchemaProperties.RT_DisplayValue.SetData(this, value);
			}
		}

		public string SRXRemotingURI {
			get { return this.SRXRemotingURI_PROP; }
			set {
				if (this.SRXRemotingURI_PROP == value) return;
				TargetItem.SchemaProperties.SRXRemotingURI.SetData(this, value);
			}
		}

		public string SRXRemotingCred {
			get { return this.SRXRemotingCred_PROP; }
			set {
				if (this.SRXRemotingCred_PROP == value) return;
				TargetItem.SchemaProperties.SRXRemotingCred.SetData(this, value);
			}
		}

		public string Owner {
			get { return this.Owner_PROP; }
			set {
				if (this.Owner_PROP == value) return;
				TargetItem.SchemaProperties.Owner.SetData(this, value);
			}
		}

		public string SessionOptionsINI {
			get { return this.SessionOptionsINI_PROP; }
			set {
				if (this.SessionOptionsINI_PROP == value) return;
				TargetItem.SchemaProperties.SessionOptionsINI.SetData(this, value);
			}
		}

		public ConnectionType TargetKind {
			get { return this.TargetKind_PROP; }
			set {
				if (this.TargetKind_PROP == value) return;
				// The comparison is on the enum value; a new kind is stored through SetData, which
				// depends on TargetKind having been registered by an earlier read of Schema.
				TargetItem.SchemaProperties.TargetKind.SetData(this, value);
			}
		}

		public LocalExecutionType LocalKind {
			get { return this.LocalKind_PROP; }
			set {
				if (this.LocalKind_PROP == value) return;
				TargetItem.SchemaProperties.LocalKind.SetData(this, value);
			}
		}

		/// <summary>
		/// Unlike the other data properties of these entities, this one is declared virtual, so a
		/// subclass may replace how the default credential id is read or written.
		/// </summary>
		public virtual long MyDefaultUserCredential_ID {
			get { return this.MyDefaultUserCredential_ID_PROP; }
			set {
				if (this.MyDefaultUserCredential_ID_PROP == value) return;
				// Zero is both the constructor default and an ordinary comparable value, so
				// setting 0 on a fresh item does nothing.
				TargetItem.SchemaProperties.MyDefaultUserCredential_ID.SetData(this, value);
		 	}
		}

		#endregion Property Handlers

	} // Entity

} // Namespace
