/*
 * A ScriptRef subtype that adds a string RT_ParentFQ and the id of a parent script. It uses the
 * same two-stage schema setup as the other entities, but finishes its schema on top of
 * ScriptRef.Schema. As with Role_ID in RoleAssignment, ParentScript_ID writes its own field and
 * skips SetData.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class ScriptFunction : ScriptRef
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_ParentFQ_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long ParentScript_ID_PROP;
        public ScriptFunction()
        {
            RT_ParentFQ_PROP = "";
            ParentScript_ID_PROP = 0;
        }
        /// <summary>
        /// Hides ScriptRef's factory, so the schema created below builds ScriptFunction objects and
        /// not plain ScriptRef ones.
        /// </summary>
        internal new static ScriptFunction CreateEntity()
        {
            return new ScriptFunction();
        }
        public string RT_ParentFQ
        {
            get
            {
                return RT_ParentFQ_PROP;
            }
            set
            {
                if (RT_ParentFQ_PROP == value) return;
                SchemaProperties.RT_ParentFQ.SetData(this, value);
            }
        }
        public virtual long ParentScript_ID
        {
            get
            {
                return ParentScript_ID_PROP;
            }
            set
            {
                if (ParentScript_ID_PROP == value) return;
                // The field is written directly and SetData is not called, even though
                // ParentScript_ID is registered as a schema property.
                ParentScript_ID_PROP = value;
            }
        }
        static ScriptFunction()
        {
            InitializeSchema(partial: true);
        }
        /// <summary>
        /// Hides ScriptRef's RawSchema, so each of the two types keeps its own schema record.
        /// </summary>
        internal static new EntitySchema RawSchema { get; private set; }
        public new static EntitySchema Schema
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
                RawSchema = new EntitySchema(typeof(ScriptFunction), CreateEntity, "scriptfunction", "ScriptFunction");
            }
            if (!@partial && RawSchema.Partial)
            {
                // Reading ScriptRef.Schema finishes the parent schema first, so this schema is
                // built after the parent's own setup is complete.
                EntitySchema schema = RawSchema.FinishSchema(ScriptRef.Schema);
                SchemaProperties.RT_ParentFQ = schema.AddDataProperty(typeof(string), "RT_ParentFQ");
                SchemaProperties.ParentScript_ID = schema.AddDataProperty(typeof(long), "ParentScript_ID");
            }
        }
        new public class SchemaProperties : ScriptRef.SchemaProperties
        {
            public static SchemaDataProperty RT_ParentFQ;
            public static SchemaDataProperty ParentScript_ID;
        }
    }
}
