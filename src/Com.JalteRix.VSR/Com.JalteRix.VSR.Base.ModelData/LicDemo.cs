using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary generated="true">
    /// LicDemo Description
    /// </summary>
    public class LicDemo : LicInfo
    {
        /// <summary>
        /// Constructor provided for the XAF environment only. Can not be used on a datastore context. 
        /// </summary>
        public LicDemo()
        {
            // The field is written directly, so construction does not need
            // SchemaProperties.TrialDays, which stays null until Schema is first read.
            TrialDays_PROP = 0;
        }
        #region Primitive Properties

        /// <summary>
        /// The static schema description corresponding to this type.
        /// </summary>
        /// <value>
        /// TrialDays
        /// </value>
        public class SchemaProperties : LicInfo.SchemaProperties
        {
            public static SchemaDataProperty TrialDays;
        }
        
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected int TrialDays_PROP;
        /// <summary>
        /// TrialDays Description
        /// </summary>
        /// <value>
        /// TrialDays
        /// </value>
        /// <remarks generated="true"/>
        public virtual int TrialDays
        {
            get { return TrialDays_PROP; }
            set
            {
                // An equal value returns early; any other value goes to SetData, which needs
                // Schema to have been read first.
                if (TrialDays_PROP == value) { return; }
                LicDemo.SchemaProperties.TrialDays.SetData(this, value);
            }
        }
        #endregion
        
        #region Schema-related

        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null) {
                RawSchema = new EntitySchema(typeof(LicDemo),
                    LicDemo.CreateEntity, "licdemo", "LicDemo");
            }
            // RawSchema.Partial makes completion happen once; later Schema reads skip this block.
            if (!partial && RawSchema.Partial)
            {
                // LicInfo.Schema completes the base schema before TrialDays is added, so inherited
                // properties come first.
                EntitySchema fullSchema = RawSchema.FinishSchema(LicInfo.Schema);
                LicDemo.SchemaProperties.TrialDays = fullSchema.AddDataProperty(typeof(int), "TrialDays");
            }
        }
        /// <summary>
        /// The static constructor registers only a partial schema; TrialDays is added on the first
        /// Schema read.
        /// </summary>
        static LicDemo()
        {
            InitializeSchema(true);
        }
        internal static new LicDemo CreateEntity()
        {
            return new LicDemo();
        }
               
        internal static EntitySchema RawSchema { get; private set; }
    
        /// <summary>
        /// Get static schema associated with type LicDemo
        /// </summary>
        public static EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return RawSchema;
            }
        }
        /// <summary>
        /// Get the dynamically typed schema associated with this instance. 
        /// </summary>
        /// <value>
        /// <see cref="P:BaseEntity.VirtualSchema"/>
        /// </value>
        /// <remarks generated="false"/>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return LicDemo.Schema; } }
        /// <summary>
        /// Get the statically typed schema for this type. This can not be overridden like the previous, but it is provided as a convenience for working with XAF
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema { get { return LicDemo.Schema; } }
        #endregion

    }
}
