/*
 * Defines an entity type derived from ScriptParameter with a string, ParameterSetSelection, and a
 * flag, DelegateRequireReason. The static constructor creates only an unfinished schema. The first
 * read of Schema, VirtualSchema or StaticSchema finishes it on top of ScriptParameter.Schema and
 * registers both values as data properties, storing their handles in SchemaProperties. Both
 * setters pass changed values to those handles' SetData rather than writing the fields, so the
 * schema must be finished before either value is changed.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    ///<summary>
    ///VSR.UI.ClientModel
    ///<para>Entity 'parameterinfo'</para>
    ///<para>Class 'ParameterInfo' schema definition</para>
    ///</summary>
    public class ParameterInfo : ScriptParameter
    {

        /////////////////////////////////////////////
        // Property Definitions
        /////////////////////////////////////////////
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ParameterSetSelection_PROP;

        /// <summary>
        /// Hidden from debugger windows like the field above; the DelegateRequireReason property
        /// shows the value instead.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool DelegateRequireReason_PROP;

        /////////////////////////////////////////////
        // Ctor

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public ParameterInfo()
        {
            // A new instance reads "" for ParameterSetSelection and false for
            // DelegateRequireReason.
            ParameterSetSelection_PROP = "";
            DelegateRequireReason_PROP = false;
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static ParameterInfo CreateEntity()
        {
            return new ParameterInfo();
        }

        /////////////////////////////////////////////
        // Non-association properties

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public string ParameterSetSelection
        {
            get
            {
                return ParameterSetSelection_PROP;
            }
            set
            {
                // Strings are compared by content, so assigning "" to a new instance returns here;
                // assigning null does not, because null and "" differ.
                if (ParameterSetSelection_PROP == value)
                {
                    return;
                }
                // This is not a direct write: SetData gets this entity and the value, and
                // SchemaProperties.ParameterSetSelection is null until Schema has been read.
                SchemaProperties.ParameterSetSelection.SetData(this, value);

            }
        } //-- string

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public bool DelegateRequireReason
        {
            get
            {
                return DelegateRequireReason_PROP;
            }
            set
            {
                // On a new instance, false returns here and true is passed to SetData.
                if (DelegateRequireReason_PROP == value)
                {
                    return;
                }
                SchemaProperties.DelegateRequireReason.SetData(this, value);

            }
        } //-- bool


        /////////////////////////////////////////////
        // Schema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ParameterInfo), CreateEntity, "parameterinfo", "ParameterInfo");
            }
            // The static constructor's call stops at the creation step above; this branch runs on
            // a Schema read while RawSchema reports Partial.
            if (!partial && RawSchema.Partial)
            {
                // ScriptParameter.Schema is the parent passed to FinishSchema, and the returned
                // schema receives both data properties.
                EntitySchema schema = RawSchema.FinishSchema(ScriptParameter.Schema);
                SchemaProperties.ParameterSetSelection = schema.
                  AddDataProperty(typeof(string), "ParameterSetSelection");
                SchemaProperties.DelegateRequireReason = schema.
                  AddDataProperty(typeof(bool), "DelegateRequireReason");

            }
        }
        //-- InitializeSchema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        static ParameterInfo()
        {
            // Runs once per type before first use and leaves RawSchema unfinished, so Schema must
            // be read before the handles exist.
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
                // Gives a ScriptParameter-typed reference this type's schema through override
                // dispatch.
                return Schema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get
            {
                return Schema;
            }
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public new class SchemaProperties : ScriptParameter.SchemaProperties
        {
            /////////////////////////////////////////////
            // Schema Properties
            public static SchemaDataProperty ParameterSetSelection;
            /// <summary>
            /// Assigned together with ParameterSetSelection during finishing and read by the
            /// DelegateRequireReason setter.
            /// </summary>
            public static SchemaDataProperty DelegateRequireReason;

        }
        //-- SchemaProperties


    } //-- ParameterInfo


} //-- namespace
