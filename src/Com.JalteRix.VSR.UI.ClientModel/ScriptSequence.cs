/*
 * Defines an entity that adds nothing to ScriptSpec beyond its own schema identity. The static
 * constructor creates a partial EntitySchema, and the first read of Schema finishes it against
 * ScriptSpec's schema, which finishes ScriptSpec first.
 */
#pragma warning disable CS0054

using System;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class ScriptSequence : ScriptSpec
    {
        #region class SchemaProperties

        /// <summary>
        /// Empty, so ScriptSequence.SchemaProperties exposes exactly the slots inherited from
        /// ScriptSpec.SchemaProperties.
        /// </summary>
        public new class SchemaProperties : ScriptSpec.SchemaProperties
        {
        }

        #endregion class SchemaProperties

        #region Members
        #endregion Members

        #region Constructors

        public ScriptSequence()
        {
        }

        internal static ScriptSequence CreateEntity()
        {
            return new ScriptSequence();
        }

        #endregion Constructors

        #region Properties
        #endregion Properties

        #region Schema

        #region Schema initialization

        private static void InitializeSchema(bool partial = true)
        {
            // Initialize the schema.
            if (RawSchema == null)
            {
                // Passes CreateEntity so the schema can build instances, plus the lower-case and
                // display name strings.
                RawSchema = new EntitySchema(typeof (ScriptSequence), CreateEntity, "scriptsequence",
                    @"ScriptSequence");
            }
            if (!partial && RawSchema.Partial)
            {
                // The result is not used. The call still finishes RawSchema and, through
                // ScriptSpec.Schema, the parent schema, and no properties of its own are added.
                EntitySchema schema = RawSchema.FinishSchema(ScriptSpec.Schema);
            }
        }

        static ScriptSequence()
        {
            InitializeSchema();
        }

        #endregion Schema initialization

        internal static EntitySchema RawSchema { get; private set; }

        public static EntitySchema Schema
        {
            get
            {
                // Lazy finish of schema.
                InitializeSchema(false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get { return Schema; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get { return Schema; }
        }

        #endregion Schema
    }
}
#pragma warning restore CS0054
