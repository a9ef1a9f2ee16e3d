/*
 * Defines an entity type extending LicInfo with no added fields and its own EntitySchema. The
 * static constructor builds the schema partially, and reading Schema, directly or through
 * VirtualSchema or StaticSchema, completes it using LicInfo.Schema.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData.Fields;

namespace Com.JalteRix.VSR.Base.ModelData
{
	public class LicFull : LicInfo
	{
		public LicFull() : base() {}

		internal static LicFull CreateEntity() { return new LicFull(); }

		public class SchemaProperties : LicInfo.SchemaProperties
		{
			public SchemaProperties()
			{
			}

		}

		private static void InitializeSchema(bool partial = true)
		{
			if(RawSchema == null) //true schema initialization
				RawSchema = new EntitySchema(typeof(LicFull), CreateEntity, "licfull", "LicFull");
			// The static constructor passes true, so it never reads LicInfo.Schema.
			if(!partial && RawSchema.Partial)
				RawSchema.FinishSchema(LicInfo.Schema);
		}

		static LicFull()
		{
			InitializeSchema(true);
		}

		/// <summary>
		/// Hides LicInfo's RawSchema, so this type keeps a schema separate from LicInfo's.
		/// </summary>
		internal static new EntitySchema RawSchema { get; private set; }
		new public static EntitySchema Schema { get { InitializeSchema(false); return RawSchema; } }
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override EntitySchema VirtualSchema { get { return Schema; } }
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public EntitySchema StaticSchema { get { return Schema; } }
	}

}
