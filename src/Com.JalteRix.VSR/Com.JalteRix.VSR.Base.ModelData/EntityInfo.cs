/*
 * Defines an owned entity that records a source as a type string, a long ID and a hint, along with
 * a tag ID list string and a tag-names string, and declares IIDListTags. It adds no logic beyond
 * the shared entity pattern. Setters skip unchanged values and hand changed ones to static schema
 * descriptors. Those descriptors exist only once Schema has been read, which finishes the partial
 * schema from the static constructor on BaseOwnedEntity.Schema.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Framework.Context;
using Com.JalteRix.Util.Entities.Framework.EF6;

namespace Com.JalteRix.VSR.Base.ModelData
{
	public class EntityInfo : BaseOwnedEntity, IIDListTags
	{
		#region Properties

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string SourceType_PROP;
		/// <summary>
		/// Held as long and registered with typeof(long), so the field and the schema type agree;
		/// the value starts at zero.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected long SourceID_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string SourceHint_PROP;
		/// <summary>
		/// IDLIST_Tags and RT_LIST_TagNames are plain strings here, and this class neither parses
		/// nor cross-checks their contents.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string IDLIST_Tags_PROP;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected string RT_LIST_TagNames_PROP;

		public new class SchemaProperties : BaseOwnedEntity.SchemaProperties
		{
			public static SchemaDataProperty SourceType;
			public static SchemaDataProperty SourceID;
			public static SchemaDataProperty SourceHint;
			public static SchemaDataProperty IDLIST_Tags;
			public static SchemaDataProperty RT_LIST_TagNames;
		}
		#endregion

		public EntityInfo() : base()
		{
			SourceType_PROP = "";
			SourceID_PROP = 0;
			SourceHint_PROP = "";
			IDLIST_Tags_PROP = "";
			RT_LIST_TagNames_PROP = "";
		}

		#region Schema Section
		internal static EntityInfo CreateEntity()
		{
			return new EntityInfo();
		}

		public virtual string SourceType
		{
			get { return SourceType_PROP; }
			set
			{
				if (SourceType_PROP == value) return;
				SchemaProperties.SourceType.SetData(this, value);
			}
		}

		public virtual long SourceID
		{
			get { return SourceID_PROP; }
			set
			{
				if (SourceID_PROP == value) return;
				SchemaProperties.SourceID.SetData(this, value);
			}
		}

		public virtual string SourceHint
		{
			get { return SourceHint_PROP; }
			set
			{
				if (SourceHint_PROP == value) return;
				SchemaProperties.SourceHint.SetData(this, value);
			}
		}

		public virtual string IDLIST_Tags
		{
			get { return IDLIST_Tags_PROP; }
			set
			{
				if (IDLIST_Tags_PROP == value) return;
				SchemaProperties.IDLIST_Tags.SetData(this, value);
			}
		}

		public virtual string RT_LIST_TagNames
		{
			get { return RT_LIST_TagNames_PROP; }
			set
			{
				if (RT_LIST_TagNames_PROP == value) return;
				SchemaProperties.RT_LIST_TagNames.SetData(this, value);
			}
		}

		private static void InitializeSchema(bool partial = true)
		{
			if (RawSchema == null) RawSchema = new EntitySchema(typeof(EntityInfo),CreateEntity, "entityinfo", "EntityInfo");
			// Both conditions are needed. partial false asks for the full schema, and
			// RawSchema.Partial limits the block to a schema that has not yet been finished.
			if (!partial && RawSchema.Partial)
			{
				EntitySchema baseSchema = RawSchema.FinishSchema(BaseOwnedEntity.Schema);
				SchemaProperties.SourceType = baseSchema.AddDataProperty(typeof(string), "SourceType");
				SchemaProperties.SourceID = baseSchema.AddDataProperty(typeof(long), "SourceID");
				SchemaProperties.SourceHint = baseSchema.AddDataProperty(typeof(string), "SourceHint");
				SchemaProperties.IDLIST_Tags = baseSchema.AddDataProperty(typeof(string), "IDLIST_Tags");
				SchemaProperties.RT_LIST_TagNames = baseSchema.AddDataProperty(typeof(string), "RT_LIST_TagNames");
			}
		}

		static EntityInfo()
		{
			InitializeSchema();
		}

		/// <summary>
		/// VirtualSchema and StaticSchema both go through Schema, so reading either one completes
		/// the schema.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public new EntitySchema StaticSchema { get { return Schema; } }
		internal static EntitySchema RawSchema { get; private set; }
		public static EntitySchema Schema
		{
			get
			{
				InitializeSchema(false);
				return RawSchema;
			}
		}
		#endregion

	}
}
