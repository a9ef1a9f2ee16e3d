/*
 * Defines an association entity type relating ScriptProxy to ScriptSequence through the generic
 * MNEntity base, with no properties of its own. Creation of the schema happens in the static
 * constructor, but finishing waits for the first read of Schema, VirtualSchema or StaticSchema.
 * That read hands both ends' raw schemas to the generic base and then finishes this schema on top
 * of the base schema.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    ///<summary>
    ///VSR.UI.ClientModel
    ///<para>Entity 'mnscriptsequence'</para>
    ///<para>Class 'MNScriptSequence' schema definition</para>
    ///</summary>
    public class MNScriptSequence : MNEntity<ScriptProxy, ScriptSequence>
    {

        /////////////////////////////////////////////
        // Ctor

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public MNScriptSequence()
        {
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static MNScriptSequence CreateEntity()
        {
            return new MNScriptSequence();
        }


        /////////////////////////////////////////////
        // Schema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            // The null check keeps a single EntitySchema for the type, however often this method
            // runs.
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(MNScriptSequence), CreateEntity, "mnscriptsequence", "MNScriptSequence");
            }
            if (!partial && RawSchema.Partial)
            {
                // ScriptProxy goes first and ScriptSequence second, matching the type arguments of
                // the generic base. FinishSchema's return value is dropped because no properties
                // follow.
                MNEntity<ScriptProxy, ScriptSequence>.InitMNSchemata(ScriptProxy.RawSchema, ScriptSequence.RawSchema);
                RawSchema.FinishSchema(MNEntity<ScriptProxy, ScriptSequence>.Schema);

            }
        }
        //-- InitializeSchema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        static MNScriptSequence()
        {
            InitializeSchema();
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static EntitySchema RawSchema
        {
            get;
            private set;
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public static EntitySchema Schema
        {
            get
            {
                InitializeSchema(partial: false);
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
        public EntitySchema StaticSchema
        {
            get
            {
                // Gives the same result as VirtualSchema without virtual dispatch; reading it also
                // finishes the schema.
                return Schema;
            }
        }


    } //-- MNScriptSequence


} //-- namespace
