/*
 * Declares PSScript as a ScriptRef entity and builds its schema in two stages. The static
 * constructor only creates the raw, partial schema. The first read of Schema finishes it on top of
 * ScriptRef.Schema and registers the four RT_ properties, each tagged virtual, runtime and
 * computed, since their values come from the proxy-backed accessors in the other partial.
 * VirtualSchema and StaticSchema both route through Schema, so reading either one completes the
 * schema.
 */
using System;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public partial class PSScript : ScriptRef
    {
        public PSScript()
        {
        }

        /// <summary>
        /// Factory handed to EntitySchema so that the schema can create instances of this type.
        /// </summary>
        internal static PSScript CreateEntity()
        {
            return new PSScript();
        }

        private static void InitializeSchema(bool partialOnly = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(PSScript), CreateEntity, "psscript", "PSScript");
            if (!partialOnly && RawSchema.Partial)
            {
                // Reading ScriptRef.Schema finishes the base schema first, so the inherited
                // properties exist before these four are added.
                EntitySchema schema = RawSchema.FinishSchema(ScriptRef.Schema);
                SchemaProperties.RT_Locked = schema.AddDataProperty(typeof(bool), "RT_Locked");
                SchemaProperties.RT_Locked.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_Locked.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_Locked.SetTag(DYNTAGS.COMPUTED, true);
                SchemaProperties.RT_Owner = schema.AddDataProperty(typeof(string), "RT_Owner");
                SchemaProperties.RT_Owner.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_Owner.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_Owner.SetTag(DYNTAGS.COMPUTED, true);
                SchemaProperties.RT_LockOwner = schema.AddDataProperty(typeof(string), "RT_LockOwner");
                SchemaProperties.RT_LockOwner.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_LockOwner.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_LockOwner.SetTag(DYNTAGS.COMPUTED, true);
                SchemaProperties.RT_LastEdited = schema.AddDataProperty(typeof(DateTime), "RT_LastEdited");
                SchemaProperties.RT_LastEdited.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_LastEdited.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_LastEdited.SetTag(DYNTAGS.COMPUTED, true);
            }
        }

        static PSScript()
        {
            InitializeSchema(true);
        }

        /// <summary>
        /// Hides the base RawSchema so that each class in the hierarchy keeps its own schema
        /// object.
        /// </summary>
        internal static new EntitySchema RawSchema { get; private set; }

        public static new EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema { get { return Schema; } }

        public new class SchemaProperties : ScriptRef.SchemaProperties
        {
            /// <summary>
            /// Assigned in InitializeSchema when Schema is first read and null before that, so code
            /// using these fields depends on Schema having been read.
            /// </summary>
            public static SchemaDataProperty RT_Locked;
            public static SchemaDataProperty RT_Owner;
            public static SchemaDataProperty RT_LockOwner;
            public static SchemaDataProperty RT_LastEdited;
        }
    }
}
