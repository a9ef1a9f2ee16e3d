/*
 * A schema-only subtype of BaseOwnedEntity that adds no properties. Its static constructor creates
 * the bare schema record, and the first read of Schema finishes it on top of
 * BaseOwnedEntity.Schema.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class ScriptItem : BaseOwnedEntity
    {
        static ScriptItem()
        {
            InitializeSchema();
        }
        internal static EntitySchema RawSchema { get; private set; }
        public static EntitySchema Schema
        {
            get
            {
                InitializeSchema(@partial: false);
                return RawSchema;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                return Schema;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema
        {
            get
            {
                return Schema;
            }
        }
        static void InitializeSchema(bool @partial = true)
        {
            if (RawSchema == null)
            {
                // Unlike the other entities, no factory is passed, so this schema is given no way
                // of its own to create a ScriptItem.
                RawSchema = new EntitySchema(typeof(ScriptItem), null, "scriptitem", "ScriptItem");
            }
            if (!@partial && RawSchema.Partial)
            {
                // The result is not kept because no properties are added afterwards.
                RawSchema.FinishSchema(BaseOwnedEntity.Schema);
            }
        }
        new public class SchemaProperties : BaseOwnedEntity.SchemaProperties
        {
        }
    }
}
