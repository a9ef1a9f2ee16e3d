/*
 * Declares the stored settings of a password-server connection on top of IHostConnect: which
 * password API is used, an impersonation flag, and three AIM option strings for application ID,
 * default safe and default folder. Each setter returns on an unchanged value and otherwise writes
 * through the matching SchemaProperties entry with SetData, which leaves the backing field to be
 * updated there. The schema is created partially in the static constructor. It is finished on
 * IHostConnect.Schema, with these five properties added, the first time Schema is read.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public partial class PwdConnect : IHostConnect
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected PwdServer PwdAPI_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Opt_Impersonate_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Opt_AIMAppID_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Opt_AIMDefaultSafe_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Opt_AIMDefaultFolder_PROP;

        public PwdConnect()
        {
            // Defaults are no password API, no impersonation, and empty rather than null option
            // strings, so AIMPath's emptiness checks see empty values on a fresh entity.
            PwdAPI_PROP = PwdServer.None;
            Opt_Impersonate_PROP = false;
            Opt_AIMAppID_PROP = "";
            Opt_AIMDefaultSafe_PROP = "";
            Opt_AIMDefaultFolder_PROP = "";
        }

        /// <summary>
        /// Factory handed to EntitySchema for creating instances of this type.
        /// </summary>
        internal static PwdConnect CreateEntity()
        {
            return new PwdConnect();
        }

        public virtual PwdServer PwdAPI
        {
            get { return PwdAPI_PROP; }
            set
            {
                if (PwdAPI_PROP == value)
                    return;
                SchemaProperties.PwdAPI.SetData(this, value);
            }
        }

        public virtual bool Opt_Impersonate
        {
            get { return Opt_Impersonate_PROP; }
            set
            {
                if (Opt_Impersonate_PROP == value)
                    return;
                SchemaProperties.Opt_Impersonate.SetData(this, value);
            }
        }

        public virtual string Opt_AIMAppID
        {
            get { return Opt_AIMAppID_PROP; }
            set
            {
                if (Opt_AIMAppID_PROP == value)
                    return;
                SchemaProperties.Opt_AIMAppID.SetData(this, value);
            }
        }

        public virtual string Opt_AIMDefaultSafe
        {
            get { return Opt_AIMDefaultSafe_PROP; }
            set
            {
                if (Opt_AIMDefaultSafe_PROP == value)
                    return;
                SchemaProperties.Opt_AIMDefaultSafe.SetData(this, value);
            }
        }

        public virtual string Opt_AIMDefaultFolder
        {
            get { return Opt_AIMDefaultFolder_PROP; }
            set
            {
                if (Opt_AIMDefaultFolder_PROP == value)
                    return;
                SchemaProperties.Opt_AIMDefaultFolder.SetData(this, value);
            }
        }

        private static void InitializeSchema(bool partialOnly = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(PwdConnect), CreateEntity, "pwdconnect", "PwdConnect");
            if (!partialOnly && RawSchema.Partial)
            {
                // Reading IHostConnect.Schema finishes the base schema first, so these properties
                // are added after the inherited ones.
                EntitySchema schema = RawSchema.FinishSchema(IHostConnect.Schema);
                // The PwdServer enum is registered with int as its data type.
                SchemaProperties.PwdAPI = schema.AddDataProperty(typeof(int), "PwdAPI");
                SchemaProperties.Opt_Impersonate = schema.AddDataProperty(typeof(bool), "Opt_Impersonate");
                SchemaProperties.Opt_AIMAppID = schema.AddDataProperty(typeof(string), "Opt_AIMAppID");
                SchemaProperties.Opt_AIMDefaultSafe = schema.AddDataProperty(typeof(string), "Opt_AIMDefaultSafe");
                SchemaProperties.Opt_AIMDefaultFolder = schema.AddDataProperty(typeof(string), "Opt_AIMDefaultFolder");
            }
        }

        static PwdConnect()
        {
            InitializeSchema(true);
        }

        /// <summary>
        /// Hides the base RawSchema so that PwdConnect has its own schema object.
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

        /// <summary>
        /// Returns the finished Schema, so reading it through a base-typed reference also completes
        /// this class's schema.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema { get { return Schema; } }

        public new class SchemaProperties : IHostConnect.SchemaProperties
        {
            /// <summary>
            /// Assigned in InitializeSchema when Schema is first read and null before that, so the
            /// property setters above depend on Schema having been read.
            /// </summary>
            public static SchemaDataProperty PwdAPI;
            public static SchemaDataProperty Opt_Impersonate;
            public static SchemaDataProperty Opt_AIMAppID;
            public static SchemaDataProperty Opt_AIMDefaultSafe;
            public static SchemaDataProperty Opt_AIMDefaultFolder;
        }
    }
}
