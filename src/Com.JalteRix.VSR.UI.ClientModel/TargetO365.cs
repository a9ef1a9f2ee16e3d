/*
 * Holds sixteen settings for a TargetServices entity: eight bool flags, seven strings and one
 * AzureADEnv value, each registered in a per-type EntitySchema. Getters return protected backing
 * fields directly. Every setter returns early on an unchanged value and otherwise passes the new
 * value to the matching SchemaDataProperty's SetData instead of assigning the field. The schema is
 * built in two steps: the static constructor only creates the partial RawSchema, and the first
 * read of Schema finishes it on top of TargetServices.Schema and fills the SchemaProperties
 * fields. A setter that receives a changed value therefore relies on Schema, VirtualSchema or
 * StaticSchema having been read first.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;

    using Com.JalteRix.Util.Entities.Framework;

    public class TargetO365 : TargetServices
    {
        #region Member Variables

        /// <summary>
        /// Backing fields are hidden from debugger variable views so only the public properties
        /// show. They are protected, so derived types can read them without going through the
        /// setters.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected bool ConnectAADOnline_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected bool ConnectAzureRM_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected bool AzureModeAz_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected bool ConnectMSOnline_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected bool ConnectSPOnline_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected bool ConnectSBOnline_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected bool ConnectXCOnline_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string ARMModule_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string AADModule_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected AzureADEnv AADCloud_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string MSModule_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string SPModule_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string SBModule_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string SPDomain_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected bool ServicePrincipal_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string TenantID_PROP;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Assigns every backing field directly rather than through the setters, so construction
        /// makes no SetData calls and needs no finished schema. Flags start false, strings start as
        /// "" rather than null, and the cloud starts as AzureCloud.
        /// </summary>
        public TargetO365()
        {
            this.ConnectAADOnline_PROP = default(bool);
            this.ConnectAzureRM_PROP = default(bool);
            this.AzureModeAz_PROP = default(bool);
            this.ConnectMSOnline_PROP = default(bool);
            this.ConnectSPOnline_PROP = default(bool);
            this.ConnectSBOnline_PROP = default(bool);
            this.ConnectXCOnline_PROP = default(bool);
            this.ARMModule_PROP = "";
            this.AADModule_PROP = "";
            this.AADCloud_PROP = AzureADEnv.AzureCloud;
            this.MSModule_PROP = "";
            this.SPModule_PROP = "";
            this.SBModule_PROP = "";
            this.SPDomain_PROP = "";
            this.ServicePrincipal_PROP = default(bool);
            this.TenantID_PROP = "";
        }

        #endregion Constructors

        #region Factories

        /// <summary>
        /// Passed to the EntitySchema constructor in InitializeSchema as the way to create blank
        /// TargetO365 instances.
        /// </summary>
        internal static TargetO365 CreateEntity()
        {
            return new TargetO365();
        }

        #endregion Factories

        #region	Properties

        #region ConnectAADOnline

        /// <summary>
        /// All sixteen properties share this pattern. The getter returns the backing field, and the
        /// setter compares against it first. On a new instance, setting ConnectAADOnline to false
        /// returns without any call, while setting it to true reaches SetData.
        /// </summary>
        public bool ConnectAADOnline
        {
            get
            {
                return (this.ConnectAADOnline_PROP);
            }
            set
            {
                if (this.ConnectAADOnline_PROP == value)
                {
                    return;
                }
                // The setter never writes ConnectAADOnline_PROP itself; the change goes through
                // SchemaProperties.ConnectAADOnline, which is null until the full schema has been
                // built.
                SchemaProperties.ConnectAADOnline.SetData(this, value);
            }
        }

        #endregion ConnectAADOnline

        #region ConnectAzureRM

        public bool ConnectAzureRM
        {
            get
            {
                return (this.ConnectAzureRM_PROP);
            }
            set
            {
                if (this.ConnectAzureRM_PROP == value)
                {
                    return;
                }
                SchemaProperties.ConnectAzureRM.SetData(this, value);
            }
        }

        #endregion ConnectAzureRM

        #region AzureModeAz

        public bool AzureModeAz
        {
            get
            {
                return (this.AzureModeAz_PROP);
            }
            set
            {
                if (this.AzureModeAz_PROP == value)
                {
                    return;
                }
                SchemaProperties.AzureModeAz.SetData(this, value);
            }
        }

        #endregion AzureModeAz

        #region ConnectMSOnline

        public bool ConnectMSOnline
        {
            get
            {
                return (this.ConnectMSOnline_PROP);
            }
            set
            {
                if (this.ConnectMSOnline_PROP == value)
                {
                    return;
                }
                SchemaProperties.ConnectMSOnline.SetData(this, value);
            }
        }

        #endregion ConnectMSOnline

        #region ConnectSPOnline

        public bool ConnectSPOnline
        {
            get
            {
                return (this.ConnectSPOnline_PROP);
            }
            set
            {
                if (this.ConnectSPOnline_PROP == value)
                {
                    return;
                }
                SchemaProperties.ConnectSPOnline.SetData(this, value);
            }
        }

        #endregion ConnectSPOnline

        #region ConnectSBOnline

        public bool ConnectSBOnline
        {
            get
            {
                return (this.ConnectSBOnline_PROP);
            }
            set
            {
                if (this.ConnectSBOnline_PROP == value)
                {
                    return;
                }
                SchemaProperties.ConnectSBOnline.SetData(this, value);
            }
        }

        #endregion ConnectSBOnline

        #region ConnectXCOnline

        public bool ConnectXCOnline
        {
            get
            {
                return (this.ConnectXCOnline_PROP);
            }
            set
            {
                if (this.ConnectXCOnline_PROP == value)
                {
                    return;
                }
                SchemaProperties.ConnectXCOnline.SetData(this, value);
            }
        }

        #endregion ConnectXCOnline

        #region ARMModule

        /// <summary>
        /// String == compares by value, so assigning an equal string is skipped. Assigning null to
        /// a new instance is not skipped: the field starts as "" and "" == null is false, so
        /// SetData receives null.
        /// </summary>
        public string ARMModule
        {
            get
            {
                return (this.ARMModule_PROP);
            }
            set
            {
                if (this.ARMModule_PROP == value)
                {
                    return;
                }
                SchemaProperties.ARMModule.SetData(this, value);
            }
        }

        #endregion ARMModule

        #region AADModule

        public string AADModule
        {
            get
            {
                return (this.AADModule_PROP);
            }
            set
            {
                if (this.AADModule_PROP == value)
                {
                    return;
                }
                SchemaProperties.AADModule.SetData(this, value);
            }
        }

        #endregion AADModule

        #region AADCloud

        /// <summary>
        /// The property type is AzureADEnv, but InitializeSchema registers AADCloud with
        /// typeof(int) rather than typeof(AzureADEnv).
        /// </summary>
        public AzureADEnv AADCloud
        {
            get
            {
                return (this.AADCloud_PROP);
            }
            set
            {
                if (this.AADCloud_PROP == value)
                {
                    return;
                }
                SchemaProperties.AADCloud.SetData(this, value);
            }
        }

        #endregion AADCloud

        #region MSModule

        public string MSModule
        {
            get
            {
                return (this.MSModule_PROP);
            }
            set
            {
                if (this.MSModule_PROP == value)
                {
                    return;
                }
                SchemaProperties.MSModule.SetData(this, value);
            }
        }

        #endregion MSModule

        #region SPModule

        public string SPModule
        {
            get
            {
                return (this.SPModule_PROP);
            }
            set
            {
                if (this.SPModule_PROP == value)
                {
                    return;
                }
                SchemaProperties.SPModule.SetData(this, value);
            }
        }

        #endregion SPModule

        #region SBModule

        public string SBModule
        {
            get
            {
                return (this.SBModule_PROP);
            }
            set
            {
                if (this.SBModule_PROP == value)
                {
                    return;
                }
                SchemaProperties.SBModule.SetData(this, value);
            }
        }

        #endregion SBModule

        #region SPDomain

        public string SPDomain
        {
            get
            {
                return (this.SPDomain_PROP);
            }
            set
            {
                if (this.SPDomain_PROP == value)
                {
                    return;
                }
                SchemaProperties.SPDomain.SetData(this, value);
            }
        }

        #endregion SPDomain

        #region ServicePrincipal

        public bool ServicePrincipal
        {
            get
            {
                return (this.ServicePrincipal_PROP);
            }
            set
            {
                if (this.ServicePrincipal_PROP == value)
                {
                    return;
                }
                SchemaProperties.ServicePrincipal.SetData(this, value);
            }
        }

        #endregion ServicePrincipal

        #region TenantID

        public string TenantID
        {
            get
            {
                return (this.TenantID_PROP);
            }
            set
            {
                if (this.TenantID_PROP == value)
                {
                    return;
                }
                SchemaProperties.TenantID.SetData(this, value);
            }
        }

        #endregion TenantID

        #endregion Properties

        #region Schema & Properties

        /// <summary>
        /// Creates and completes this type's schema. With partial true, as called from the static
        /// constructor, it only creates RawSchema when it is still null. With partial false, as
        /// called from Schema, it also finishes the schema, but only while RawSchema.Partial is
        /// set, so repeated Schema reads do not register the properties again.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                // Created only when missing, so the later call from Schema keeps the instance the
                // static constructor made; CreateEntity is given as the factory.
                RawSchema = new EntitySchema(typeof(TargetO365), CreateEntity, "targeto365", "TargetO365");
            }

            if ((!partial) && (RawSchema.Partial))
            {
                // Reading TargetServices.Schema runs that class's own finishing step, which in
                // turn reads TargetItem.Schema. The parent chain is therefore complete before this
                // type's properties are added to the schema that FinishSchema returns.
                EntitySchema schema = RawSchema.FinishSchema(TargetServices.Schema);

                // Each AddDataProperty result is kept in the SchemaProperties field of the same
                // name, which is the object the matching setter calls SetData on.
                SchemaProperties.ConnectAADOnline = schema.AddDataProperty(typeof(bool), "ConnectAADOnline");
                SchemaProperties.ConnectAzureRM = schema.AddDataProperty(typeof(bool), "ConnectAzureRM");
                SchemaProperties.AzureModeAz = schema.AddDataProperty(typeof(bool), "AzureModeAz");
                SchemaProperties.ConnectMSOnline = schema.AddDataProperty(typeof(bool), "ConnectMSOnline");
                SchemaProperties.ConnectSPOnline = schema.AddDataProperty(typeof(bool), "ConnectSPOnline");
                SchemaProperties.ConnectSBOnline = schema.AddDataProperty(typeof(bool), "ConnectSBOnline");
                SchemaProperties.ConnectXCOnline = schema.AddDataProperty(typeof(bool), "ConnectXCOnline");
                SchemaProperties.ARMModule = schema.AddDataProperty(typeof(string), "ARMModule");
                SchemaProperties.AADModule = schema.AddDataProperty(typeof(string), "AADModule");
                SchemaProperties.AADCloud = schema.AddDataProperty(typeof(int), "AADCloud");
                SchemaProperties.MSModule = schema.AddDataProperty(typeof(string), "MSModule");
                SchemaProperties.SPModule = schema.AddDataProperty(typeof(string), "SPModule");
                SchemaProperties.SBModule = schema.AddDataProperty(typeof(string), "SBModule");
                SchemaProperties.SPDomain = schema.AddDataProperty(typeof(string), "SPDomain");
                SchemaProperties.ServicePrincipal = schema.AddDataProperty(typeof(bool), "ServicePrincipal");
                SchemaProperties.TenantID = schema.AddDataProperty(typeof(string), "TenantID");
            }
        }

        /// <summary>
        /// Only the partial step runs here, and it reads no other type's schema; the finishing
        /// step, which does, waits for the first Schema read.
        /// </summary>
        static TargetO365()
        {
            InitializeSchema();
        }

        /// <summary>
        /// Holds the schema whether or not it is finished; reading it, unlike Schema, never
        /// triggers the finishing step.
        /// </summary>
        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// Each read calls InitializeSchema(false). Once the schema is finished, that call does
        /// nothing beyond its two checks, and RawSchema is returned.
        /// </summary>
        public static EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return (RawSchema);
            }
        }

        /// <summary>
        /// Overrides the base member, so a TargetO365 reached through a base-class reference still
        /// reports this type's finished schema.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                return (Schema);
            }
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides. A TargetO365 held in a
        /// TargetServices variable gives TargetServices.Schema from StaticSchema, but
        /// TargetO365.Schema from VirtualSchema.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema
        {
            get
            {
                return (Schema);
            }
        }

        /// <summary>
        /// Derives from TargetServices.SchemaProperties so inherited entries stay reachable through
        /// this class. Its sixteen fields are filled by InitializeSchema when the schema is
        /// finished and are null before that.
        /// </summary>
        public new class SchemaProperties : TargetServices.SchemaProperties
        {
            public static SchemaDataProperty ConnectAADOnline;
            public static SchemaDataProperty ConnectAzureRM;
            public static SchemaDataProperty AzureModeAz;
            public static SchemaDataProperty ConnectMSOnline;
            public static SchemaDataProperty ConnectSPOnline;
            public static SchemaDataProperty ConnectSBOnline;
            public static SchemaDataProperty ConnectXCOnline;
            public static SchemaDataProperty ARMModule;
            public static SchemaDataProperty AADModule;
            public static SchemaDataProperty AADCloud;
            public static SchemaDataProperty MSModule;
            public static SchemaDataProperty SPModule;
            public static SchemaDataProperty SBModule;
            public static SchemaDataProperty SPDomain;
            public static SchemaDataProperty ServicePrincipal;
            public static SchemaDataProperty TenantID;
        }

        #endregion Schema & Properties
    }
}
