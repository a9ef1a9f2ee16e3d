/*
 * Defines an entity derived from BaseEntity with a VarName string and two long properties,
 * MyTarget_ID and MyValue_ID. All three are registered in a schema that the static constructor
 * creates partial and the first Schema read finishes on BaseEntity.Schema. VarName hands changes
 * to SetData, whereas the two long properties store into their backing fields directly, so only
 * VarName's setter depends on the schema being finished.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;

    using Com.JalteRix.Util.Entities.Framework;

    public class TargetVariable : BaseEntity
    {
        #region Member Variables

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string VarName_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected long MyTarget_ID_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected long MyValue_ID_PROP;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Starts with an empty name and both long properties at 0, without any SetData call.
        /// </summary>
        public TargetVariable()
        {
            this.VarName_PROP = "";
            this.MyTarget_ID_PROP = 0L;
            this.MyValue_ID_PROP = 0L;
        }

        #endregion Constructors

        #region	Properties

        #region VarName

        public string VarName
        {
            get
            {
                return (this.VarName_PROP);
            }
            set
            {
                // Equal strings skip SetData; null still reaches it on a new instance because ""
                // == null is false.
                if (this.VarName_PROP == value)
                {
                    return;
                }
                SchemaProperties.VarName.SetData(this, value);
            }
        }

        #endregion VarName

        #region MyTarget

        /// <summary>
        /// Virtual, so derived types can replace these accessors. The setter here assigns
        /// MyTarget_ID_PROP itself and makes no SetData call, so setting 42 changes the field to 42
        /// whether or not Schema has been read.
        /// </summary>
        public virtual long MyTarget_ID
        {
            get
            {
                return (this.MyTarget_ID_PROP);
            }
            set
            {
                if (this.MyTarget_ID_PROP == value)
                {
                    return;
                }
                this.MyTarget_ID_PROP = value;
            }
        }

        #endregion MyTarget

        #region MyValue

        /// <summary>
        /// Same direct assignment as MyTarget_ID, with no schema call.
        /// </summary>
        public virtual long MyValue_ID
        {
            get
            {
                return (this.MyValue_ID_PROP);
            }
            set
            {
                if (this.MyValue_ID_PROP == value)
                {
                    return;
                }
                this.MyValue_ID_PROP = value;
            }
        }

        #endregion MyValue

        #endregion Properties

        #region Schema & Properties

        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                // null is passed as the factory; this type defines no CreateEntity.
                RawSchema = new EntitySchema(typeof(TargetVariable), null, "targetvariable", "TargetVariable");
            }

            if ((!partial) && (RawSchema.Partial))
            {
                EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);

                SchemaProperties.VarName = schema.AddDataProperty(typeof(string), "VarName");
                // Registered as long to match the field type, even though the setter does not go
                // through this entry.
                SchemaProperties.MyTarget_ID = schema.AddDataProperty(typeof(long), "MyTarget_ID");
                SchemaProperties.MyValue_ID = schema.AddDataProperty(typeof(long), "MyValue_ID");
            }
        }

        static TargetVariable()
        {
            InitializeSchema();
        }

        internal static EntitySchema RawSchema { get; private set; }

        public static EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return (RawSchema);
            }
        }

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                return (Schema);
            }
        }

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema
        {
            get
            {
                return (Schema);
            }
        }

        public new class SchemaProperties : BaseEntity.SchemaProperties
        {
            public static SchemaDataProperty VarName;
            public static SchemaDataProperty MyTarget_ID;
            public static SchemaDataProperty MyValue_ID;
        }

        #endregion Schema & Properties
    }
}
