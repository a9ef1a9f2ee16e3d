/*
 * Defines a container entity layered on TargetConnection that adds a target id list, a flag for
 * overwriting child settings and container mode fields. It follows the same two-step schema
 * set-up, finishing on top of TargetConnection.Schema. It also hands a CreateEntity factory to its
 * schema so the entity framework can construct instances. Setters skip unchanged values and route
 * real changes through SchemaProperties SetData.
 */
#pragma warning disable 1591

namespace Com.JalteRix.VSR.UI.ClientModel {
	using System.Linq;
	using System.Diagnostics;
	using Com.JalteRix.Util.Entities.Framework;
	using Com.JalteRix.Util.Entities.Collections;
	using Com.JalteRix.Util.Entities.CustomCollections;
	using Com.JalteRix.Util.Entities.Query;

	// Entity - TargetContainer (targetcontainer) ///////////////////////////////////////

	public class TargetContainer : TargetConnection {

		#region Schema

		/// <summary>
		/// Derives from TargetConnection.SchemaProperties, so every inherited schema property field
		/// is also reachable through TargetContainer.SchemaProperties.
		/// </summary>
		public new class SchemaProperties : TargetConnection.SchemaProperties {
			public static SchemaDataProperty RT_IDLIST_Targets;
			public static SchemaDataProperty OverwriteChildSettings;
			public static SchemaDataProperty ContainerModeLastIdx;
			public static SchemaDataProperty ContainerMode;
		}

		private static void InitializeSchema(bool partial = true) {
			if (TargetContainer.RawSchema == null) {
				// Unlike its bases, this schema receives a creation delegate, which points at
				// CreateEntity below.
				TargetContainer.RawSchema = new EntitySchema(typeof(TargetContainer), (EntitySchema.CreationDelegate)CreateEntity, "targetcontainer", "TargetContainer");
			}

			if (!partial && TargetContainer.RawSchema.Partial) {

				// Finishing TargetConnection.Schema first triggers the chain TargetConnection,
				// TargetItem, BaseOwnedEntity, so the inherited properties exist before these four
				// are added.
				var baseSchema = TargetContainer.RawSchema.FinishSchema(TargetConnection.Schema); // Completes the process of fetching properties from a partial entity to form a schema

				SchemaProperties.RT_IDLIST_Targets = baseSchema.AddDataProperty(typeof(string), @"RT_IDLIST_Targets");
				SchemaProperties.OverwriteChildSettings = baseSchema.AddDataProperty(typeof(bool), @"OverwriteChildSettings");
				SchemaProperties.ContainerModeLastIdx = baseSchema.AddDataProperty(typeof(int), @"ContainerModeLastIdx");
				// ContainerMode is typed TargetContainerMode on the entity but registered with int
				// as its schema type.
				SchemaProperties.ContainerMode = baseSchema.AddDataProperty(typeof(int), @"ContainerMode");
			}
		}

		static TargetContainer() {
			InitializeSchema(true);
		}

		#region Pseudo Constructor: Constructor/factory used by EntityProvider

		/// <summary>
		/// Returns a fresh instance whose constructor chain applies the TargetItem,
		/// TargetConnection and TargetContainer defaults in that order.
		/// </summary>
		internal static TargetContainer CreateEntity() {
			return new TargetContainer();
		}

		#endregion Pseudo Constructor

		internal static EntitySchema RawSchema { get; private set; }
		public static EntitySchema Schema {
			get { InitializeSchema(false); return RawSchema; }
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema {
			get { return TargetContainer.Schema; }
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public EntitySchema StaticSchema {
			get { return TargetContainer.Schema; }
		}

		#endregion Schema

		#region Constructor: For initialization of Values, Collections and Calculated Properties

		public TargetContainer() {
			// Set value defaults
			this.RT_IDLIST_Targets_PROP = @"";
			this.OverwriteChildSettings_PROP = false;
			this.ContainerModeLastIdx_PROP = 0;
			this.ContainerMode_PROP = TargetContainerMode.tcAllParallel;
		}

		#endregion Constructor

		#region Default Property Values

		#endregion Default Property Values

		#region Property Data

		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string RT_IDLIST_Targets_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected bool OverwriteChildSettings_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected int ContainerModeLastIdx_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] protected TargetContainerMode ContainerMode_PROP;

		#endregion Property Data

		#region Methods



		#endregion Methods

		#region Property Handlers

		public string RT_IDLIST_Targets {
			get { return this.RT_IDLIST_Targets_PROP; }
			set {
				// Returns early on an equal value, so only actual changes reach SetData; Schema
				// must have been read first, or SchemaProperties.RT_IDLIST_Targets is still null.
				if (this.RT_IDLIST_Targets_PROP == value) return;
				TargetContainer.SchemaProperties.RT_IDLIST_Targets.SetData(this, value);
			}
		}

		public bool OverwriteChildSettings {
			get { return this.OverwriteChildSettings_PROP; }
			set {
				if (this.OverwriteChildSettings_PROP == value) return;
				TargetContainer.SchemaProperties.OverwriteChildSettings.SetData(this, value);
			}
		}

		public int ContainerModeLastIdx {
			get { return this.ContainerModeLastIdx_PROP; }
			set {
				if (this.ContainerModeLastIdx_PROP == value) return;
				TargetContainer.SchemaProperties.ContainerModeLastIdx.SetData(this, value);
			}
		}

		public TargetContainerMode ContainerMode {
			get { return this.ContainerMode_PROP; }
			set {
				// Enums compare by underlying value, so setting the current mode again does
				// nothing.
				if (this.ContainerMode_PROP == value) return;
				TargetContainer.SchemaProperties.ContainerMode.SetData(this, value);
			}
		}

		#endregion Property Handlers

	} // Entity

} // Namespace
