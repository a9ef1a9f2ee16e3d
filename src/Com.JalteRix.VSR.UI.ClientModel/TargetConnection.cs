/*
 * Defines a connection entity that extends TargetItem with remoting settings such as computer
 * name, port, authentication, SSL and implicit-remoting options. Its schema is built in two steps.
 * The static constructor creates an empty, partial schema, and the first read of Schema finishes
 * it on top of TargetItem.Schema and stores each registered data property in a static
 * SchemaProperties field. Getters read protected backing fields. Setters skip unchanged values and
 * hand real changes to the matching schema property's SetData rather than writing the field
 * themselves.
 */
#pragma warning disable 1591

namespace Com.JalteRix.VSR.UI.ClientModel {
	using System.Linq;
	using System.Diagnostics;
	using Com.JalteRix.Util.Entities.Framework;
	using Com.JalteRix.Util.Entities.Collections;
	using Com.JalteRix.Util.Entities.CustomCollections;
	using Com.JalteRix.Util.Entities.Query;

	// Entity - TargetConnection (targetconnection) ///////////////////////////////////////

	public class TargetConnection : TargetItem {

		#region Schema

		/// <summary>
		/// Hides the inherited SchemaProperties with a class that derives from it, so
		/// TargetConnection.SchemaProperties reaches both these fields and those of TargetItem; all
		/// of them stay null until Schema is first read.
		/// </summary>
		public new class SchemaProperties : TargetItem.SchemaProperties {
			public static SchemaDataProperty ComputerName;
			public static SchemaDataProperty Port;
			public static SchemaDataProperty PSAuth;
			public static SchemaDataProperty UseSSL;
			public static SchemaDataProperty ImplicitRemoting;
			public static SchemaDataProperty ImplicitNoImport;
			public static SchemaDataProperty ImplicitImports;
			public static SchemaDataProperty UriApplicationName;
			public static SchemaDataProperty PSConfigName;
			public static SchemaDataProperty RT_IDLIST_Containers;
		}

		/// <summary>
		/// Called with partial true from the static constructor and with false from Schema; only
		/// the false path finishes the schema and fills SchemaProperties, and only while the schema
		/// is still marked partial.
		/// </summary>
		private static void InitializeSchema(bool partial = true) {
			if (TargetConnection.RawSchema == null) {
				// Passes null as the creation delegate, unlike TargetContainer, which passes its
				// CreateEntity factory.
				TargetConnection.RawSchema = new EntitySchema(typeof(TargetConnection), null, "targetconnection", "TargetConnection");
			}

			if (!partial && TargetConnection.RawSchema.Partial) {

				// Reading TargetItem.Schema here finishes the base schemas first, so base
				// properties are registered before this type's own.
				var baseSchema = TargetConnection.RawSchema.FinishSchema(TargetItem.Schema); // Completes the process of fetching properties from a partial entity to form a schema

				SchemaProperties.ComputerName = baseSchema.AddDataProperty(typeof(string), @"ComputerName");
				SchemaProperties.Port = baseSchema.AddDataProperty(typeof(int), @"Port");
				// PSAuth is typed AuthMethod on the entity but registered with int as its schema
				// type.
				SchemaProperties.PSAuth = baseSchema.AddDataProperty(typeof(int), @"PSAuth");
				SchemaProperties.UseSSL = baseSchema.AddDataProperty(typeof(bool), @"UseSSL");
				SchemaProperties.ImplicitRemoting = baseSchema.AddDataProperty(typeof(bool), @"ImplicitRemoting");
				SchemaProperties.ImplicitNoImport = baseSchema.AddDataProperty(typeof(bool), @"ImplicitNoImport");
				SchemaProperties.ImplicitImports = baseSchema.AddDataProperty(typeof(string), @"ImplicitImports");
				SchemaProperties.UriApplicationName = baseSchema.AddDataProperty(typeof(string), @"UriApplicationName");
				SchemaProperties.PSConfigName = baseSchema.AddDataProperty(typeof(string), @"PSConfigName");
				SchemaProperties.RT_IDLIST_Containers = baseSchema.AddDataProperty(typeof(string), @"RT_IDLIST_Containers");
			}
		}

		static TargetConnection() {
			InitializeSchema(true);
		}

		internal static EntitySchema RawSchema { get; private set; }
		public static EntitySchema Schema {
			// Each read passes through InitializeSchema(false), so the first read of this property
			// is what completes the schema.
			get { InitializeSchema(false); return RawSchema; }
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema {
			// Overrides the base VirtualSchema, so code holding a TargetItem reference to this
			// instance gets the TargetConnection schema, unless a subclass such as TargetContainer
			// overrides it again.
			get { return TargetConnection.Schema; }
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public EntitySchema StaticSchema {
			// This property is non-virtual, so the schema returned depends on the static type of
			// the reference, unlike VirtualSchema.
			get { return TargetConnection.Schema; }
		}

		#endregion Schema

		#region Constructor: For initialization of Values, Collections and Calculated Properties

		/// <summary>
		/// Runs after the TargetItem constructor and fills backing fields directly, bypassing
		/// SetData, so defaults never go through the schema; strings start as empty strings, not
		/// null.
		/// </summary>
		public TargetConnection() {
			// Set value defaults
			this.ComputerName_PROP = @"";
			this.Port_PROP = 0;
			this.PSAuth_PROP = AuthMethod.Basic;
			this.UseSSL_PROP = false;
			this.ImplicitRemoting_PROP = false;
			this.ImplicitNoImport_PROP = false;
			this.ImplicitImports_PROP = @"";
			this.UriApplicationName_PROP = @"";
			this.PSConfigName_PROP = @"";
			this.RT_IDLIST_Containers_PROP = @"";
		}

		#endregion Constructor

		#region Default Property Values

		#endregion Default Property Values

		#region Property Data

		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string ComputerName_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected int Port_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected AuthMethod PSAuth_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected bool UseSSL_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected bool ImplicitRemoting_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected bool ImplicitNoImport_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string ImplicitImports_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string UriApplicationName_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string PSConfigName_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string RT_IDLIST_Containers_PROP;

		#endregion Property Data

		#region Methods



		#endregion Methods

		#region Property Handlers

		/// <summary>
		/// Setters compare with the backing field first and return on equal values, so reassigning
		/// the same value never calls SetData; strings are compared by contents, so null and an
		/// empty string count as different.
		/// </summary>
		public string ComputerName {
			get { return this.ComputerName_PROP; }
			set {
				if (this.ComputerName_PROP == value) return;
				// The field is not assigned here; storing the new value is left to SetData, which
				// needs Schema to have been read so that SchemaProperties.ComputerName is not
				// null.
				TargetConnection.SchemaProperties.ComputerName.SetData(this, value);
			}
		}

		public int Port {
			get { return this.Port_PROP; }
			set {
				if (this.Port_PROP == value) return;
				TargetConnection.SchemaProperties.Port.SetData(this, value);
			}
		}

		public AuthMethod PSAuth {
			get { return this.PSAuth_PROP; }
			set {
				if (this.PSAuth_PROP == value) return;
				TargetConnection.SchemaProperties.PSAuth.SetData(this, value);
			}
		}

		public bool UseSSL {
			get { return this.UseSSL_PROP; }
			set {
				if (this.UseSSL_PROP == value) return;
				TargetConnection.SchemaProperties.UseSSL.SetData(this, value);
			}
		}

		public bool ImplicitRemoting {
			get { return this.ImplicitRemoting_PROP; }
			set {
				if (this.ImplicitRemoting_PROP == value) return;
				TargetConnection.SchemaProperties.ImplicitRemoting.SetData(this, value);
			}
		}

		public bool ImplicitNoImport {
			get { return this.ImplicitNoImport_PROP; }
			set {
				if (this.ImplicitNoImport_PROP == value) return;
				TargetConnection.SchemaProperties.ImplicitNoImport.SetData(this, value);
			}
		}

		public string ImplicitImports {
			get { return this.ImplicitImports_PROP; }
			set {
				if (this.ImplicitImports_PROP == value) return;
				TargetConnection.SchemaProperties.ImplicitImports.SetData(this, value);
			}
		}

		public string UriApplicationName {
			get { return this.UriApplicationName_PROP; }
			set {
				if (this.UriApplicationName_PROP == value) return;
				TargetConnection.SchemaProperties.UriApplicationName.SetData(this, value);
			}
		}

		public string PSConfigName {
			get { return this.PSConfigName_PROP; }
			set {
				if (this.PSConfigName_PROP == value) return;
				TargetConnection.SchemaProperties.PSConfigName.SetData(this, value);
			}
		}

		/// <summary>
		/// Follows the same compare-then-SetData pattern as the other setters, using the
		/// RT_IDLIST_Containers schema property, which InitializeSchema registers last.
		/// </summary>
		public string RT_IDLIST_Containers {
			get { return this.RT_IDLIST_Containers_PROP; }
			set {
				if (this.RT_IDLIST_Containers_PROP == value) return;
				TargetConnection.SchemaProperties.RT_IDLIST_Containers.SetData(this, value);
			}
		}

		#endregion Property Handlers

	} // Entity

} // Namespace
