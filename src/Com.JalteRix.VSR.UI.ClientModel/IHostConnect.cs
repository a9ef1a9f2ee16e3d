/*
 * Holds host connection settings on top of the credential entity: host name, port, timeout, SSL
 * flag and web instance string. Each property reads its protected field and writes through a
 * descriptor in the nested SchemaProperties, skipping the call when the value is unchanged. The
 * static constructor creates the schema as partial, and the first Schema read finishes it over
 * IConnectCred.Schema. That read finishes IConnectSettings, IConnect and BaseEntity in turn, and
 * only then are the five descriptors set.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using System.Resources;
    using Com.JalteRix.Util.Entities.Framework;

    public class IHostConnect : IConnectCred
    {
        #region Backing members
        /// <summary>
        /// Fields start at empty strings, 0 and false, the same values the setters compare against,
        /// so assigning Port = 0 to a new instance never reaches SetData.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Host_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int Port_PROP = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int Timeout_PROP = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool UseSSL_PROP = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string WebInstance_PROP = "";
        #endregion

        #region Constructors
        public IHostConnect () 
            : base()
        {
        }
        #endregion

        #region Properties
        public string Host 
        { 
            get 
            {
                return Host_PROP;
            } 
            set 
            {
                if (Host_PROP == value)
                {
                    return;
                }
                SchemaProperties.Host.SetData(this, value);
            }
        }
        public int Port 
        { 
            get 
            {
                return Port_PROP;
            } 
            set 
            {
                if (Port_PROP == value)
                {
                    return;
                }
                // There is no range check on the port or any other value here; whatever passes the
                // equality test goes straight to the descriptor.
                SchemaProperties.Port.SetData(this, value);
            }
        }
        public int Timeout 
        { 
            get 
            {
                return Timeout_PROP;
            } 
            set 
            {
                if (Timeout_PROP == value)
                {
                    return;
                }
                SchemaProperties.Timeout.SetData(this, value);
            }
        }
        public bool UseSSL 
        { 
            get 
            {
                return UseSSL_PROP;
            } 
            set 
            {
                if (UseSSL_PROP == value)
                {
                    return;
                }
                SchemaProperties.UseSSL.SetData(this, value);
            }
        }
        public string WebInstance 
        { 
            get 
            {
                return WebInstance_PROP;
            } 
            set 
            {
                if (WebInstance_PROP == value)
                {
                    return;
                }
                SchemaProperties.WebInstance.SetData(this, value);
            }
        }
        #endregion
        #region Schema

        #pragma warning disable 0109
        /// <summary>
        /// Derives from IConnectCred.SchemaProperties, so code can reach CredUser, RT_StatusInfo
        /// and the IConnect descriptors through this nested class as well as the five below; the
        /// inherited ones are set only by their own class's InitializeSchema.
        /// </summary>
        public new class SchemaProperties : IConnectCred.SchemaProperties
        {
            #region Schema properties
            public static new SchemaDataProperty Host;
            public static new SchemaDataProperty Port;
            public static new SchemaDataProperty Timeout;
            public static new SchemaDataProperty UseSSL;
            public static new SchemaDataProperty WebInstance;
            #endregion
        }
        #pragma warning restore 0109

        internal new static EntitySchema RawSchema {get; private set;}
        public new static EntitySchema Schema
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
        public new EntitySchema StaticSchema
        {
            get { return Schema; }
        }

        static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(IHostConnect), null, "ihostconnect", "IHostConnect");
            }

            if (!partial && RawSchema.Partial)
            {
                // FinishSchema receives the parent's schema, and reading IConnectCred.Schema
                // finishes the whole ancestor chain before the host descriptors are added.
                EntitySchema schema = RawSchema.FinishSchema(IConnectCred.Schema);

                // Descriptors are created in the order Host, Port, Timeout, UseSSL, WebInstance,
                // each typed to match its backing field, for example typeof(int) for Port_PROP.
                SchemaProperties.Host = schema.AddDataProperty(typeof(string), "Host");
                SchemaProperties.Port = schema.AddDataProperty(typeof(int), "Port");
                SchemaProperties.Timeout = schema.AddDataProperty(typeof(int), "Timeout");
                SchemaProperties.UseSSL = schema.AddDataProperty(typeof(bool), "UseSSL");
                SchemaProperties.WebInstance = schema.AddDataProperty(typeof(string), "WebInstance");
            }
        }

        static IHostConnect()
        {
            InitializeSchema();
        }
        #endregion
    }
}
