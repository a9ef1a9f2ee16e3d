/*
 * Defines a named parameter entity with a string value, a ParamType and a hidden flag. Each setter
 * returns early when the value is unchanged and otherwise routes the value to its schema
 * property's SetData. The static constructor registers a partial schema with CreateEntity as its
 * factory. Reading Schema, VirtualSchema or StaticSchema completes the schema on top of the
 * BaseEntity schema and assigns the four SchemaProperties fields that the setters rely on.
 */
using System.Diagnostics;
using System.Timers;
using Framework = Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.Base.ModelData
{
    public class SRXParam : Framework.BaseEntity
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string prmName_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string prmValue_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected ParamType prmType_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool prmHidden_PROP;

        public SRXParam()
            : base()
        { 
            // New instances start with empty strings rather than null, ptDefault and not hidden.
            // The equality checks in the setters compare against these values first.
            prmName_PROP = "";
            prmValue_PROP = "";
            prmType_PROP = ParamType.ptDefault;
            prmHidden_PROP = false;
        }

        /// <summary>
        /// Factory handed to the schema as its CreationDelegate, so the schema has a way to
        /// construct SRXParam instances.
        /// </summary>
        internal static SRXParam CreateEntity()
        {
            return new SRXParam();
        }

        public virtual string prmName
        {
            get { return prmName_PROP; }
            set
            {
                if (prmName_PROP == value)
                    return;
                // SetData is reached only for a changed name. It throws NullReferenceException if
                // the schema has not yet been finished, because the field is assigned in this
                // class only inside InitializeSchema(false).
                SchemaProperties.prmName.SetData(this, value);
            }
        }

        public virtual string prmValue
        {
            get { return prmValue_PROP; }
            set
            {
                if (prmValue_PROP == value)
                    return;
                // String equality here is ordinal, so a change in letter case alone still counts
                // as a change and reaches SetData.
                SchemaProperties.prmValue.SetData(this, value);
            }
        }

        public virtual ParamType prmType
        {
            get { return prmType_PROP; }
            set
            {
                if (prmType_PROP == value)
                    return;
                // The enum value is handed to a property that InitializeSchema registers with type
                // int, not ParamType.
                SchemaProperties.prmType.SetData(this, value);
            }
        }

        public virtual bool prmHidden
        {
            get { return prmHidden_PROP; }
            set
            {
                if (prmHidden_PROP == value)
                    return;
                // Setting false on a new instance returns early, since the constructor already set
                // false.
                SchemaProperties.prmHidden.SetData(this, value);
            }
        }

        internal static Framework.EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// With partial true it only creates the raw schema under the lower-case and mixed-case
        /// names. With false it also finishes the schema while RawSchema.Partial is still true.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
                RawSchema = new Framework.EntitySchema(typeof(SRXParam), new Framework.EntitySchema.CreationDelegate(CreateEntity), "srxparam", "SRXParam");
            if (!partial && RawSchema.Partial)  // double check incase of concurrency
            {
                // Finishes the schema against BaseEntity.Schema as the parent, then registers the
                // four data properties by name.
                Framework.EntitySchema mySchema = RawSchema.FinishSchema(Framework.BaseEntity.Schema);
                SchemaProperties.prmName = mySchema.AddDataProperty(typeof(string), "prmName");
                SchemaProperties.prmValue = mySchema.AddDataProperty(typeof(string), "prmValue");
                SchemaProperties.prmType = mySchema.AddDataProperty(typeof(int), "prmType");
                SchemaProperties.prmHidden = mySchema.AddDataProperty(typeof(bool), "prmHidden");
            }
        }

        static SRXParam()
        {
            // Only the partial schema is created here; the properties are registered later, on the
            // first read of Schema.
            InitializeSchema(true);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override Framework.EntitySchema VirtualSchema { get { return Schema; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Framework.EntitySchema StaticSchema { get { return Schema; } }

        public static Framework.EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return RawSchema;
            }
        }

        public class SchemaProperties : Framework.BaseEntity.SchemaProperties
        {
            public static Framework.SchemaDataProperty prmName;
            public static Framework.SchemaDataProperty prmValue;
            public static Framework.SchemaDataProperty prmType;
            /// <summary>
            /// Specifies whether this parameter is hidden from the user.
            /// </summary>
            public static Framework.SchemaDataProperty prmHidden;
        };
    }
}
