/*
 * Defines an entity type with one string data property, SRInstanceName, and its entity schema. The
 * static constructor creates only a partial schema shell. The first read of Schema finishes that
 * shell on top of the base entity schema and registers the property, which fills
 * SchemaProperties.SRInstanceName. Reads come straight from the backing field, while writes go
 * through that schema property, so the Schema getter must have run before the setter is used.
 */
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
 {
    public class LocalSettings : BaseEntity
    {

    #region Schema and Repository
    #region Schema


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SRInstanceName_PROP = "";

        public LocalSettings()
        {
        }

        /// <summary>
        /// Factory handed to EntitySchema so the framework can build instances; 'new' hides the
        /// base type's CreateEntity.
        /// </summary>
        internal static new LocalSettings CreateEntity()
        {
            return new LocalSettings();
        }


        #region Properties

		public virtual string SRInstanceName
		{   
            get { return SRInstanceName_PROP; }
            set
            {
                // An unchanged value returns early, so SetData is not called for a no-op write.
                if (SRInstanceName_PROP == value) return;
                SchemaProperties.SRInstanceName.SetData(this, value);
            }
		}

        #endregion Properties

        #region Initialization

        private static void InitializeSchema(bool @partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(LocalSettings), CreateEntity, "localsettings", "LocalSettings");
            }

            if (!@partial && RawSchema.Partial)
            {
                var current = RawSchema.FinishSchema(BaseEntity.Schema);
                SchemaProperties.SRInstanceName = current.AddDataProperty(typeof(string), "SRInstanceName");
            }
        }

        static LocalSettings()
        {
            InitializeSchema(true);
        }

        #endregion Initialization

        internal static EntitySchema RawSchema { get; private set; }

        public static EntitySchema Schema
        {
            get
            {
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

        public class SchemaProperties : BaseEntity.SchemaProperties
        {
            public static SchemaDataProperty SRInstanceName;
        }

    #endregion Schema

        #endregion Schema and Repository

        #region Extensions

        #endregion Extensions

    }
}
