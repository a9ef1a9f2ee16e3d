/*
 * Holds the connection settings of a remote target (computer name, port, authentication, SSL,
 * implicit-remoting options, application name and session configuration) and classifies the
 * connection from them. Each setter skips unchanged values and otherwise hands the value to its
 * schema property, which exists only after Schema has been read and InitializeSchema has
 * registered the properties on top of TargetItem.Schema. TargetKind combines the local checks with
 * two private pattern tests on port, SSL, application name and configuration name to choose LOCAL,
 * WSMAN, EXCHANGE or the base kind. RT_IDLIST_Containers is computed on each read and is never
 * stored.
 */
using System;
using System.Diagnostics;
using System.Linq;


using Com.JalteRix.Util.Entities.Framework;
using System.Security.Authentication;

using Com.JalteRix.Util.Logging;
using System.Runtime.CompilerServices;


namespace Com.JalteRix.VSR.Base.ModelData
{
    public class TargetConnection : TargetItem
    {
        /// <summary>
        /// The field initializer sets PSAuth_PROP to Basic, but this constructor body runs
        /// afterwards, so every new instance starts with AuthMethod.Default.
        /// </summary>
        public TargetConnection()
            : base()
        {
            Initialize_TargetConnection();
        }
        private void Initialize_TargetConnection()
        {
            //
            // comment: we need this for backward compat to accept deserialize "OLD" value "Default"
            //
            PSAuth_PROP = AuthMethod.Default;
        }
        /// <summary>
        /// Handles to the registered properties; all stay null until the non-partial branch of
        /// InitializeSchema assigns them.
        /// </summary>
        public new class SchemaProperties : TargetItem.SchemaProperties
        {
            //
            // from WPAPI_Runtime_Target_ConnectionInformation()
            //
            public static SchemaDataProperty ComputerName;
            public static SchemaDataProperty Port;
            public static SchemaDataProperty PSAuth;
            public static SchemaDataProperty UseSSL;
            //
            public static SchemaDataProperty ImplicitRemoting;
            public static SchemaDataProperty ImplicitNoImport;  // imports
            public static SchemaDataProperty ImplicitImports;  // imports (untyped, now typed)
            //
                    public static SchemaDataProperty UriApplicationName;
                    public static SchemaDataProperty PSConfigName;

            /// <summary>
            /// Registered with the VIRTUAL, RUNTIME and COMPUTED tags and backed by no field; its
            /// value comes from the container lookup in the getter.
            /// </summary>
            public static SchemaDataProperty RT_IDLIST_Containers;
            
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ComputerName_PROP = "";
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected Int32 Port_PROP = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected AuthMethod PSAuth_PROP = AuthMethod.Basic;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool UseSSL_PROP = false; // "$True/$False" as try RemotePS
        //
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ImplicitRemoting_PROP = false; // "ImplicitRemoting" = true: import result on client (or ouut-null), Operation Type Next: PSIMPORT
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ImplicitNoImport_PROP = false;   // Operastion Type Next: PSIMPORT
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ImplicitImports_PROP = ""; // "tested", overrides "..."
        //
        // transition to OP=PSSESSIONCONFIG - local to REMOTE
        //
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string UriApplicationName_PROP = ""; // default: WSMAN for Custom WSMAN, powershell for Exchange
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string PSConfigName_PROP = ""; // from dialog pre-defined custom "Microsoft.Exchange",  "Microsoft.PowerShell"

        #region Advanced Properties
        public virtual string ComputerName
        {
            get { return ComputerName_PROP; }
            set
            {
                // Setters throughout this class share this shape: an equal value returns without
                // calling SetData, and any other value goes to the schema property instead of
                // being written to the field here.
                if (ComputerName_PROP == value)
                    return;
                SchemaProperties.ComputerName.SetData(this, value);
            }
        }
        public virtual Int32 Port
        {
            get { return Port_PROP; }
            set
            {
                if (Port_PROP == value)
                    return;
                SchemaProperties.Port.SetData(this, value);
            }
        }
        public virtual AuthMethod PSAuth
        {
            get { return PSAuth_PROP; }
            set
            {
                if (PSAuth_PROP == value)
                    return;
                SchemaProperties.PSAuth.SetData(this, value);
            }
        }
        public virtual bool UseSSL
        {
            get { return UseSSL_PROP; }
            set
            {
                if (UseSSL_PROP == value)
                    return;
                SchemaProperties.UseSSL.SetData(this, value);
            }
        }
        //
        public virtual bool ImplicitRemoting
        {
            get { return ImplicitRemoting_PROP; }
            set
            {
                if (ImplicitRemoting_PROP == value)
                    return;
                SchemaProperties.ImplicitRemoting.SetData(this, value);
            }
        }
        public virtual bool ImplicitNoImport
        {
            get { return ImplicitNoImport_PROP; }
            set
            {
                if (ImplicitNoImport_PROP == value)
                    return;
                SchemaProperties.ImplicitNoImport.SetData(this, value);
            }
        }
        public virtual string ImplicitImports
        {
            get { return ImplicitImports_PROP; }
            set
            {
                if (ImplicitImports_PROP == value)
                    return;
                SchemaProperties.ImplicitImports.SetData(this, value);
            }
        }
        //
        public virtual string UriApplicationName
        {
            get { return UriApplicationName_PROP; }
            set
            {
                if (UriApplicationName_PROP == value)
                    return;
                SchemaProperties.UriApplicationName.SetData(this, value);
            }
        }
        public virtual string PSConfigName
        {
            get { return PSConfigName_PROP; }
            set
            {
                if (PSConfigName_PROP == value)
                    return;
                SchemaProperties.PSConfigName.SetData(this, value);
            }
        }
        #endregion

        internal static EntitySchema RawSchema { get; private set; }

        private static void InitializeSchema(bool partial = true)
        {
            // Unlike Target and TargetContainer, which pass their CreateEntity methods, this
            // schema is created with a null factory.
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(TargetConnection), null, "targetconnection", "TargetConnection");
            if (!partial && RawSchema.Partial)
            {
                // TargetItem.Schema is evaluated before FinishSchema runs, giving the base type's
                // schema to build on; the registrations below run only while RawSchema still
                // reports Partial.
                var finishschema = RawSchema.FinishSchema(
                    TargetItem.Schema
                    );
                SchemaProperties.ComputerName = finishschema.AddDataProperty(typeof(string), "ComputerName");
                SchemaProperties.Port = finishschema.AddDataProperty(typeof(Int32), "Port");
                // PSAuth is an AuthMethod in code but is registered with int as its data type.
                SchemaProperties.PSAuth = finishschema.AddDataProperty(typeof(int), "PSAuth");
                SchemaProperties.UseSSL = finishschema.AddDataProperty(typeof(bool), "UseSSL");
                //
                SchemaProperties.ImplicitRemoting = finishschema.AddDataProperty(typeof(bool), "ImplicitRemoting");
                SchemaProperties.ImplicitNoImport = finishschema.AddDataProperty(typeof(bool), "ImplicitNoImport");
                SchemaProperties.ImplicitImports = finishschema.AddDataProperty(typeof(string), "ImplicitImports");
                //
                SchemaProperties.UriApplicationName = finishschema.AddDataProperty(typeof(string), "UriApplicationName");
                SchemaProperties.PSConfigName = finishschema.AddDataProperty(typeof(string), "PSConfigName");

                SchemaProperties.RT_IDLIST_Containers = finishschema.AddDataProperty(typeof(string), "RT_IDLIST_Containers");
                // These tags set this property apart from the stored properties above, matching a
                // getter that computes the value and a setter that stores nothing.
                SchemaProperties.RT_IDLIST_Containers.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_IDLIST_Containers.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_IDLIST_Containers.SetTag(DYNTAGS.COMPUTED, true);
            }
        }


        static TargetConnection()
        {
            InitializeSchema(true);
        }

        /// <summary>
        /// Reading Schema is what finishes the schema and assigns the SchemaProperties handles, so
        /// it must happen before any property setter is used.
        /// </summary>
        public static EntitySchema Schema { get { InitializeSchema(false); return RawSchema; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }
        /// <summary>
        /// 'Final' value, due to sealed access declaration
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema { get { return Schema; } }

        #region Run Time Properties

        /// <summary>
        /// Server Centric Runtime Property is ready for clients
        /// </summary>
        public virtual String RT_IDLIST_Containers
        {
            get
            {
                // GetMyContainers is called on every read, with no caching here, and its result is
                // turned into one serialized ID string by IDList.ToSerializedIDs.
                var nmyParentList = GetMyContainers().ToList();
                //
                // property tag is on DYNTAGS! - following serialization logic will skip!
                //
                return IDList.ToSerializedIDs(nmyParentList, true);
            }
            // Assignments are ignored apart from a debug assertion in the log, so deserialized or
            // client-sent values never change this property.
            set
            {
                Log.ASR.DbgAssertFormat("Don't set TargetConnection.RT_IDLIST_Containers of {0} - PURE-COMPUTED property!", this.ToStringD());
            }
        }


        #endregion

        public override ConnectionType TargetKind
        {
            get
            {
                // Only RunAs and Impersonate count as LOCAL here; a loopback target goes on to the
                // WSMAN and Exchange tests like a remote one.
                if (IsLocalRunAs() || IsLocalImpersonate())
                    return ConnectionType.LOCAL;
                //
                if (_isWSMANKind())
                    return ConnectionType.WSMAN;
                // WSMAN is tested first, but the two tests need disjoint ports (5985/5986 against
                // 80/443), so at most one of them can succeed.
                if (_isEXCHANGEKind())
                    return ConnectionType.EXCHANGE;
                //
                return base.TargetKind;
            }
        }
        /// <summary>
        /// Needs port 5985 or 5986, an empty or "WSMAN" application name and an empty or
        /// "Microsoft.PowerShell" configuration, compared ignoring case, and then SSL must agree
        /// with the port.
        /// </summary>
        private bool _isWSMANKind()
        {
            // Port and SSL
            if (Port_PROP != 5985 && Port_PROP != 5986)
                return false;
            //
            // Remote App
            //
            if (!string.IsNullOrEmpty(UriApplicationName_PROP) && !UriApplicationName_PROP.Equals("WSMAN", StringComparison.OrdinalIgnoreCase))
                return false;
            //
            // Shell
            //
            if (!string.IsNullOrEmpty(PSConfigName_PROP) && !PSConfigName_PROP.Equals("Microsoft.PowerShell", StringComparison.OrdinalIgnoreCase))
                return false;
            //
            // ok, we are in the game - this 'acts' like pure wsman?
            //
            if (UseSSL_PROP && Port_PROP == 5986)
                return true;
            // For example port 5985 with UseSSL false returns true, while port 5985 with UseSSL
            // true passes the earlier checks but ends in false below.
            if (!UseSSL_PROP && Port_PROP == 5985)
                return true;
            return false;
        }
        /// <summary>
        /// Stricter than the WSMAN test: empty names fail, because the application name must be
        /// "powershell" and the configuration "Microsoft.Exchange", ignoring case, on port 80 or
        /// 443.
        /// </summary>
        private bool _isEXCHANGEKind()
        {
            // Port and SSL
            if (Port_PROP != 80 && Port_PROP != 443)
                return false;
            //
            // Remote App
            //
            if (!string.Equals(UriApplicationName_PROP, "powershell", StringComparison.OrdinalIgnoreCase))
                return false;
            //
            // Shell
            //
            if (!string.Equals(PSConfigName_PROP, "Microsoft.Exchange", StringComparison.OrdinalIgnoreCase))
                return false;
            //
            // ok, we are in the game - this acts like Exchange
            //
            if (UseSSL_PROP && Port_PROP == 443)
                return true;
            // For example port 443, UseSSL true, application "PowerShell" and configuration
            // "microsoft.exchange" return true; the same settings on port 80 with UseSSL true
            // return false.
            if (!UseSSL_PROP && Port_PROP == 80)
                return true;
            return false;
        }
    }
}
