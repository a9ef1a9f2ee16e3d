/*
 * Defines a settings entity derived from BaseEntity with one UILanguage string, using a two-step
 * schema setup. The static constructor creates a partial schema. The first Schema read finishes it
 * on BaseEntity.Schema and fills SchemaProperties.UILanguage, the entry the setter passes changes
 * to.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;

    using Com.JalteRix.Util.Entities.Framework;

    public class UserSettings : BaseEntity
    {
        #region Member Variables

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string UILanguage_PROP;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Starts as "", not null, with no SetData call.
        /// </summary>
        public UserSettings()
        {
            this.UILanguage_PROP = "";
        }

        #endregion Constructors

        #region Factories

        /// <summary>
        /// Factory passed to the EntitySchema constructor for blank UserSettings instances.
        /// </summary>
        internal static UserSettings CreateEntity()
        {
            return new UserSettings();
        }

        #endregion Factories

        #region	Properties

        #region UILanguage

        public string UILanguage
        {
            get
            {
                return (this.UILanguage_PROP);
            }
            set
            {
                // Setting "" on a new instance returns here with no call; setting null or any
                // other string reaches SetData, which needs the finished schema.
                if (this.UILanguage_PROP == value)
                {
                    return;
                }
                SchemaProperties.UILanguage.SetData(this, value);
            }
        }

        #endregion UILanguage

        #endregion Properties

        #region Schema & Properties

        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(UserSettings), CreateEntity, "usersettings", "UserSettings");
            }

            // Runs only while the schema is still partial, so UILanguage is registered a single
            // time however often Schema is read.
            if ((!partial) && (RawSchema.Partial))
            {
                EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);

                SchemaProperties.UILanguage = schema.AddDataProperty(typeof(string), "UILanguage");
            }
        }

        static UserSettings()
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
            public static SchemaDataProperty UILanguage;
        }

        #endregion Schema & Properties
    }
}
