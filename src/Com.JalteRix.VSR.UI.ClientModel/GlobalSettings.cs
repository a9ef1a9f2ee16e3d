/*
 * Defines GlobalSettings, a BaseEntity holding ten settings: seven strings, two bools and a
 * PwdServer enum. Each value sits in a protected backing field seeded by the constructor. Each
 * setter returns early on an equal value and otherwise hands the value to its SchemaDataProperty
 * without touching the field. The static constructor builds only the bare schema. The first read
 * of Schema completes it on top of BaseEntity's schema and assigns the ten handles the setters
 * need. PasswordServer is registered with int as its data type, although its property is declared
 * as PwdServer.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.UI.ClientModel;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    // Entity class: GlobalSettings

    public class GlobalSettings : BaseEntity
    {
        #region basic constructor stuff - generated code

        /// <summary>
        /// Strings start empty, both flags false and PasswordServer at PwdServer.None. All are
        /// written to fields directly, so construction makes no SetData calls.
        /// </summary>
        public GlobalSettings()
        {
            this.REGScriptMgr_PROP = "";
            this.UILanguage_PROP = "";
            this.SupportWebAddress_PROP = "";
            this.SupportMailAddress_PROP = "";
            this.SupportPhoneNumber_PROP = "";
            this.UseExtDB_PROP = false;
            this.REGImportModules_PROP = "";
            this.REGInternetProxy_PROP = "";
            this.REGArchiveISECheckIn_PROP = false;
            // The explicit seed means the starting value does not depend on which PwdServer member
            // the enum's zero maps to.
            this.PasswordServer_PROP = PwdServer.None;
        }

        /// <summary>
        /// Declared new, hiding any inherited CreateEntity. This is the delegate the GlobalSettings
        /// schema receives.
        /// </summary>
        internal static new GlobalSettings CreateEntity() => new GlobalSettings();

        #endregion

        #region properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string REGScriptMgr_PROP;
        public string REGScriptMgr
        {
            get { return REGScriptMgr_PROP; }
            set
            {
                // String == compares by value, so setting the same text again is skipped. Null and
                // "" are treated as different.
                if (REGScriptMgr_PROP == value)
                    return;

                SchemaProperties.REGScriptMgr.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string UILanguage_PROP;
        public string UILanguage
        {
            get { return UILanguage_PROP; }
            set
            {
                if (UILanguage_PROP == value)
                    return;

                SchemaProperties.UILanguage.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SupportWebAddress_PROP;
        public string SupportWebAddress
        {
            get { return SupportWebAddress_PROP; }
            set
            {
                if (SupportWebAddress_PROP == value)
                    return;

                SchemaProperties.SupportWebAddress.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SupportMailAddress_PROP;
        public string SupportMailAddress
        {
            get { return SupportMailAddress_PROP; }
            set
            {
                if (SupportMailAddress_PROP == value)
                    return;

                SchemaProperties.SupportMailAddress.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SupportPhoneNumber_PROP;
        public string SupportPhoneNumber
        {
            get { return SupportPhoneNumber_PROP; }
            set
            {
                if (SupportPhoneNumber_PROP == value)
                    return;

                SchemaProperties.SupportPhoneNumber.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool UseExtDB_PROP;
        public bool UseExtDB
        {
            get { return UseExtDB_PROP; }
            set
            {
                // Bool equality: writing the current value, such as false on a new instance,
                // returns before SetData.
                if (UseExtDB_PROP == value)
                    return;

                SchemaProperties.UseExtDB.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string REGImportModules_PROP;
        public string REGImportModules
        {
            get { return REGImportModules_PROP; }
            set
            {
                if (REGImportModules_PROP == value)
                    return;

                SchemaProperties.REGImportModules.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string REGInternetProxy_PROP;
        public string REGInternetProxy
        {
            get { return REGInternetProxy_PROP; }
            set
            {
                if (REGInternetProxy_PROP == value)
                    return;

                SchemaProperties.REGInternetProxy.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool REGArchiveISECheckIn_PROP;
        public bool REGArchiveISECheckIn
        {
            get { return REGArchiveISECheckIn_PROP; }
            set
            {
                if (REGArchiveISECheckIn_PROP == value)
                    return;

                SchemaProperties.REGArchiveISECheckIn.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected PwdServer PasswordServer_PROP;
        public PwdServer PasswordServer
        {
            get { return PasswordServer_PROP; }
            set
            {
                // Enum values compare by their underlying value, so reassigning PwdServer.None to
                // a fresh instance makes no SetData call.
                if (PasswordServer_PROP == value)
                    return;

                // Passes a PwdServer value to a handle that was registered with typeof(int).
                SchemaProperties.PasswordServer.SetData(this, value);
            }
        }

        #endregion

        #region schema - generated code

        /// <summary>
        /// With partial=false, while RawSchema reports Partial, the schema is completed against
        /// BaseEntity.Schema and all ten settings are registered. With partial=true the method
        /// stops after ensuring RawSchema exists.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            // The null check makes later calls reuse one EntitySchema, built with CreateEntity as
            // its factory.
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(GlobalSettings), CreateEntity, "globalsettings", "GlobalSettings");

            if (!partial && RawSchema.Partial)
            {
                // Reading BaseEntity.Schema here provides the base that the ten properties below
                // are appended to.
                var baseSchema = RawSchema.FinishSchema(BaseEntity.Schema);

                SchemaProperties.REGScriptMgr = baseSchema.AddDataProperty(typeof(string), "REGScriptMgr");
                SchemaProperties.UILanguage = baseSchema.AddDataProperty(typeof(string), "UILanguage");
                SchemaProperties.SupportWebAddress = baseSchema.AddDataProperty(typeof(string), "SupportWebAddress");
                SchemaProperties.SupportMailAddress = baseSchema.AddDataProperty(typeof(string), "SupportMailAddress");
                SchemaProperties.SupportPhoneNumber = baseSchema.AddDataProperty(typeof(string), "SupportPhoneNumber");
                SchemaProperties.UseExtDB = baseSchema.AddDataProperty(typeof(bool), "UseExtDB");
                SchemaProperties.REGImportModules = baseSchema.AddDataProperty(typeof(string), "REGImportModules");
                SchemaProperties.REGInternetProxy = baseSchema.AddDataProperty(typeof(string), "REGInternetProxy");
                SchemaProperties.REGArchiveISECheckIn = baseSchema.AddDataProperty(typeof(bool), "REGArchiveISECheckIn");
                // Registered as typeof(int), not as the PwdServer type its property and field use.
                SchemaProperties.PasswordServer = baseSchema.AddDataProperty(typeof(int), "PasswordServer");
            }
        }

        /// <summary>
        /// Only the partial step runs at type initialisation; handles stay null until Schema is
        /// read.
        /// </summary>
        static GlobalSettings() => InitializeSchema(true);

        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// Hides the base static Schema. Each read attempts completion before returning RawSchema.
        /// </summary>
        public static new EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);

                return RawSchema;
            }
        }

        /// <summary>
        /// Override so a BaseEntity-typed reference still resolves to this completed schema.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema => Schema;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema => Schema;

        /// <summary>
        /// Declared new over BaseEntity.SchemaProperties. Its ten handles are assigned only by the
        /// registration branch of InitializeSchema.
        /// </summary>
        new public class SchemaProperties : BaseEntity.SchemaProperties
        {
            public static SchemaDataProperty REGScriptMgr;
            public static SchemaDataProperty UILanguage;
            public static SchemaDataProperty SupportWebAddress;
            public static SchemaDataProperty SupportMailAddress;
            public static SchemaDataProperty SupportPhoneNumber;
            public static SchemaDataProperty UseExtDB;
            public static SchemaDataProperty REGImportModules;
            public static SchemaDataProperty REGInternetProxy;
            public static SchemaDataProperty REGArchiveISECheckIn;
            public static SchemaDataProperty PasswordServer;
        }

        #endregion
    }
}
