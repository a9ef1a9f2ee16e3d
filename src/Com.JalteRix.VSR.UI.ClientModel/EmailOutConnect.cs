/*
 * Defines EmailOutConnect, an IHostConnect entity with four bool settings and one string setting,
 * Sender. Values live in protected backing fields seeded by the constructor. Setters skip
 * unchanged values and otherwise pass the value to a SchemaDataProperty handle. The static
 * constructor creates only the bare schema. Reading Schema completes it against IHostConnect's
 * schema and fills the five handles the setters depend on.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.UI.ClientModel;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    // Entity class: EmailOutConnect

    public class EmailOutConnect : IHostConnect
    {
        #region basic constructor stuff - generated code

        /// <summary>
        /// All four flags start false and Sender starts empty. They are written to the fields
        /// directly, not through the setters.
        /// </summary>
        public EmailOutConnect()
        {
            this.UseTLS_PROP = false;
            this.Anonymous_PROP = false;
            this.UseCredAsSender_PROP = false;
            this.Sender_PROP = "";
            this.CCSender_PROP = false;
        }

        /// <summary>
        /// Creation delegate handed to the EntitySchema constructor in InitializeSchema.
        /// </summary>
        internal static EmailOutConnect CreateEntity() => new EmailOutConnect();

        #endregion

        #region properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool UseTLS_PROP;
        public bool UseTLS
        {
            get { return UseTLS_PROP; }
            set
            {
                // For a bool the early return means setting the current value, such as false on a
                // new instance, makes no SetData call.
                if (UseTLS_PROP == value)
                    return;

                SchemaProperties.UseTLS.SetData(this, value);
            }
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Anonymous_PROP;
        public bool Anonymous
        {
            get { return Anonymous_PROP; }
            set
            {
                if (Anonymous_PROP == value)
                    return;

                SchemaProperties.Anonymous.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool UseCredAsSender_PROP;
        public bool UseCredAsSender
        {
            get { return UseCredAsSender_PROP; }
            set
            {
                if (UseCredAsSender_PROP == value)
                    return;

                SchemaProperties.UseCredAsSender.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Sender_PROP;
        public string Sender
        {
            get { return Sender_PROP; }
            set
            {
                if (Sender_PROP == value)
                    return;

                // Equal text returns early, while switching between null and "" counts as a
                // change.
                SchemaProperties.Sender.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool CCSender_PROP;
        public bool CCSender
        {
            get { return CCSender_PROP; }
            set
            {
                if (CCSender_PROP == value)
                    return;

                SchemaProperties.CCSender.SetData(this, value);
            }
        }

        #endregion

        #region schema - generated code

        /// <summary>
        /// With partial=true only RawSchema is ensured. With partial=false, while Partial is still
        /// reported, the schema is linked to IHostConnect.Schema and all five properties are
        /// registered.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(EmailOutConnect), CreateEntity, "emailoutconnect", "EmailOutConnect");

            if (!partial && RawSchema.Partial)
            {
                var baseSchema = RawSchema.FinishSchema(IHostConnect.Schema);

                // The four flags are registered as bool and Sender as string, matching their CLR
                // property types. Each returned handle becomes the one its setter uses.
                SchemaProperties.UseTLS = baseSchema.AddDataProperty(typeof(bool), "UseTLS");
                SchemaProperties.Anonymous = baseSchema.AddDataProperty(typeof(bool), "Anonymous");
                SchemaProperties.UseCredAsSender = baseSchema.AddDataProperty(typeof(bool), "UseCredAsSender");
                SchemaProperties.Sender = baseSchema.AddDataProperty(typeof(string), "Sender");
                SchemaProperties.CCSender = baseSchema.AddDataProperty(typeof(bool), "CCSender");
            }
        }

        /// <summary>
        /// Static constructor does the cheap partial step only; registration waits for the first
        /// read of Schema.
        /// </summary>
        static EmailOutConnect() => InitializeSchema(true);

        internal static EntitySchema RawSchema { get; private set; }

        public static new EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);

                return RawSchema;
            }
        }

        /// <summary>
        /// Override so a base-typed reference still resolves to this class's completed schema.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema => Schema;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema => Schema;

        /// <summary>
        /// The nested class is declared new, so EmailOutConnect.SchemaProperties names this
        /// subclass, which still exposes the base handles through inheritance. These five stay null
        /// until registration runs.
        /// </summary>
        new public class SchemaProperties : IHostConnect.SchemaProperties
        {
            public static SchemaDataProperty UseTLS;
            public static SchemaDataProperty Anonymous;
            public static SchemaDataProperty UseCredAsSender;
            public static SchemaDataProperty Sender;
            public static SchemaDataProperty CCSender;
        }

        #endregion
    }
}
