/*
 * Defines a request entity with job fields, payload fields with a PayloadKind, srx fields
 * including a timeout held as a long, an options string, and a link to a TargetItem kept as its
 * ID. Every setter compares with the current backing value and, only on a change, passes the value
 * to the matching SchemaProperties entry's SetData. The static constructor creates a partial
 * schema. The first read of Schema finishes it against the BaseEntity schema and assigns all
 * fifteen SchemaProperties fields, which the setters and GetMyEffectiveTarget need to be non-null.
 */
using System.Diagnostics;
using System.Timers;
using Framework = Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.Base.ModelData
{
    public class SRXRequest : Framework.BaseEntity
    {
        /// <summary>
        /// A plain long value, not a navigation link; a new request holds 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long jobID_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string jobTitle_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string jobContext_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string jobReason_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string pldSRXPayload_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected PayloadKind pldSRXPayloadKind_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string pldSRXProfile_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string srxSRXImports_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string srxSRXSnapIns_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string srxSRXStartedBy_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string srxSRXStartedIP_PROP;
        /// <summary>
        /// Whole seconds held in a long; the constructor leaves it at 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long srxSRXTimeoutSec_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string srxToken_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string optOptions_PROP;
        /// <summary>
        /// ID of the linked TargetItem. 0 means none is linked, since SetMyEffectiveTarget stores 0
        /// for null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyEffectiveTarget_ID_PROP;

        public SRXRequest()
            : base()
        { 
            // Every string starts as empty rather than null, and the payload kind starts as
            // pldPSScript. A fresh request therefore compares equal to these defaults in the
            // setters.
            jobID_PROP = 0;
            jobTitle_PROP = "";
            jobContext_PROP = "";
            jobReason_PROP = "";
            pldSRXPayload_PROP = "";
            pldSRXPayloadKind_PROP = PayloadKind.pldPSScript;
            pldSRXProfile_PROP = "";
            srxSRXImports_PROP = "";
            srxSRXSnapIns_PROP = "";
            srxSRXStartedBy_PROP = "";
            srxSRXStartedIP_PROP = "";
            srxSRXTimeoutSec_PROP = 0;
            srxToken_PROP = "";
            optOptions_PROP = "";
            MyEffectiveTarget_ID_PROP = 0;
        }

        /// <summary>
        /// Factory passed to the schema as its CreationDelegate in InitializeSchema.
        /// </summary>
        internal static SRXRequest CreateEntity()
        {
            return new SRXRequest();
        }

        public virtual long jobID
        {
            get { return jobID_PROP; }
            set
            {
                if (jobID_PROP == value)
                    return;
                // Setting jobID to its current value, for example 0 on a new instance, returns
                // without calling SetData.
                SchemaProperties.jobID.SetData(this, value);
            }
        }

        public virtual string jobTitle
        {
            get { return jobTitle_PROP; }
            set
            {
                if (jobTitle_PROP == value)
                    return;
                SchemaProperties.jobTitle.SetData(this, value);
            }
        }

        public virtual string jobContext
        {
            get { return jobContext_PROP; }
            set
            {
                if (jobContext_PROP == value)
                    return;
                SchemaProperties.jobContext.SetData(this, value);
            }
        }

        public virtual string jobReason
        {
            get { return jobReason_PROP; }
            set
            {
                if (jobReason_PROP == value)
                    return;
                SchemaProperties.jobReason.SetData(this, value);
            }
        }

        public virtual string pldSRXPayload
        {
            get { return pldSRXPayload_PROP; }
            set
            {
                // Ordinal string comparison: a payload that differs only in letter case is still a
                // change and reaches SetData.
                if (pldSRXPayload_PROP == value)
                    return;
                SchemaProperties.pldSRXPayload.SetData(this, value);
            }
        }

        public virtual PayloadKind pldSRXPayloadKind
        {
            get { return pldSRXPayloadKind_PROP; }
            set
            {
                if (pldSRXPayloadKind_PROP == value)
                    return;
                // The PayloadKind value goes to a property registered with type int in
                // InitializeSchema.
                SchemaProperties.pldSRXPayloadKind.SetData(this, value);
            }
        }

        public virtual string pldSRXProfile
        {
            get { return pldSRXProfile_PROP; }
            set
            {
                if (pldSRXProfile_PROP == value)
                    return;
                SchemaProperties.pldSRXProfile.SetData(this, value);
            }
        }

        public virtual string srxSRXImports
        {
            get { return srxSRXImports_PROP; }
            set
            {
                if (srxSRXImports_PROP == value)
                    return;
                SchemaProperties.srxSRXImports.SetData(this, value);
            }
        }

        public virtual string srxSRXSnapIns
        {
            get { return srxSRXSnapIns_PROP; }
            set
            {
                if (srxSRXSnapIns_PROP == value)
                    return;
                SchemaProperties.srxSRXSnapIns.SetData(this, value);
            }
        }

        public virtual string srxSRXStartedBy
        {
            get { return srxSRXStartedBy_PROP; }
            set
            {
                if (srxSRXStartedBy_PROP == value)
                    return;
                SchemaProperties.srxSRXStartedBy.SetData(this, value);
            }
        }

        public virtual string srxSRXStartedIP
        {
            get { return srxSRXStartedIP_PROP; }
            set
            {
                if (srxSRXStartedIP_PROP == value)
                    return;
                SchemaProperties.srxSRXStartedIP.SetData(this, value);
            }
        }

        public virtual long srxSRXTimeoutSec
        {
            get { return srxSRXTimeoutSec_PROP; }
            set
            {
                if (srxSRXTimeoutSec_PROP == value)
                    return;
                // No range check is made; 0 or a negative count is passed on like any other
                // changed value.
                SchemaProperties.srxSRXTimeoutSec.SetData(this, value);
            }
        }

        public virtual string srxToken
        {
            get { return srxToken_PROP; }
            set
            {
                if (srxToken_PROP == value)
                    return;
                // Like the other string setters, it throws NullReferenceException on a changed
                // value if the schema has not been finished, because the SchemaProperties fields
                // start null.
                SchemaProperties.srxToken.SetData(this, value);
            }
        }

        public virtual string optOptions
        {
            get { return optOptions_PROP; }
            set
            {
                if (optOptions_PROP == value)
                    return;
                SchemaProperties.optOptions.SetData(this, value);
            }
        }

        public virtual TargetItem MyEffectiveTarget
        {
            // Each read navigates again through GetMyEffectiveTarget; a write stores only the
            // target's ID.
            get { return GetMyEffectiveTarget(); }
            set { SetMyEffectiveTarget(value); }
        }

        public virtual TargetItem GetMyEffectiveTarget()
        {
            // Looks up the TargetItem from the stored ID through the navigation property, then
            // applies the overridable filter, which returns it unchanged here.
            TargetItem result = base.Navigate1<TargetItem>(TargetItem.Schema, SchemaProperties.MyEffectiveTarget);
            result = FilterGetMyEffectiveTarget(result);
            return result;
        }

        /// <summary>
        /// Override point where a subclass can replace the navigated target; returning null makes
        /// MyEffectiveTarget report no target.
        /// </summary>
        protected virtual TargetItem FilterGetMyEffectiveTarget(TargetItem result)
        {
            return result;
        }

        public virtual void SetMyEffectiveTarget(TargetItem value)
        {
            // Null clears the link by storing 0. A target with ID 7 stores 7, and this reaches
            // SetData only when the current ID is not already 7.
            MyEffectiveTarget_ID = value == null ? 0L : value.ID;
        }

        public virtual long MyEffectiveTarget_ID
        {
            get { return MyEffectiveTarget_ID_PROP; }
            set
            {
                // The cast below requires the MyEffectiveTarget property object to be a
                // SchemaDataProperty at run time; otherwise InvalidCastException is thrown.
                if (MyEffectiveTarget_ID_PROP == value)
                    return;
                ((Framework.SchemaDataProperty)SchemaProperties.MyEffectiveTarget).SetData(this, value);
            }
        }

        /// <summary>
        /// Set by the first InitializeSchema call from the static constructor. It stays partial
        /// until InitializeSchema(false) runs.
        /// </summary>
        internal static Framework.EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// With partial true it only creates the raw schema, with CreateEntity as its factory. With
        /// false it also registers every property while RawSchema.Partial is still true.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
                RawSchema = new Framework.EntitySchema(typeof(SRXRequest), new Framework.EntitySchema.CreationDelegate(CreateEntity), "srxrequest", "SRXRequest");
            if (!partial && RawSchema.Partial)  // double check incase of concurrency
            {
                // Finishes against BaseEntity.Schema. pldSRXPayloadKind is registered as int even
                // though the property is typed PayloadKind.
                Framework.EntitySchema mySchema = RawSchema.FinishSchema(Framework.BaseEntity.Schema);
                SchemaProperties.jobID = mySchema.AddDataProperty(typeof(long), "jobID");
                SchemaProperties.jobTitle = mySchema.AddDataProperty(typeof(string), "jobTitle");
                SchemaProperties.jobContext = mySchema.AddDataProperty(typeof(string), "jobContext");
                SchemaProperties.jobReason = mySchema.AddDataProperty(typeof(string), "jobReason");
                SchemaProperties.pldSRXPayload = mySchema.AddDataProperty(typeof(string), "pldSRXPayload");
                SchemaProperties.pldSRXPayloadKind = mySchema.AddDataProperty(typeof(int), "pldSRXPayloadKind");
                SchemaProperties.pldSRXProfile = mySchema.AddDataProperty(typeof(string), "pldSRXProfile");
                SchemaProperties.srxSRXImports = mySchema.AddDataProperty(typeof(string), "srxSRXImports");
                SchemaProperties.srxSRXSnapIns = mySchema.AddDataProperty(typeof(string), "srxSRXSnapIns");
                SchemaProperties.srxSRXStartedBy = mySchema.AddDataProperty(typeof(string), "srxSRXStartedBy");
                SchemaProperties.srxSRXStartedIP = mySchema.AddDataProperty(typeof(string), "srxSRXStartedIP");
                SchemaProperties.srxSRXTimeoutSec = mySchema.AddDataProperty(typeof(long), "srxSRXTimeoutSec");
                SchemaProperties.srxToken = mySchema.AddDataProperty(typeof(string), "srxToken");
                SchemaProperties.optOptions = mySchema.AddDataProperty(typeof(string), "optOptions");
                // The backing field is named by a plain string, so renaming
                // MyEffectiveTarget_ID_PROP does not update this argument.
                SchemaProperties.MyEffectiveTarget = mySchema.AddNavLProperty("MyEffectiveTarget", TargetItem.RawSchema, "MyEffectiveTarget_ID_PROP");
            }
        }

        static SRXRequest()
        {
            // Only creates the partial schema; finishing waits until Schema is first read.
            InitializeSchema(true);
        }

        /// <summary>
        /// VirtualSchema and StaticSchema both go through Schema, so reading either one also
        /// finishes the schema.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override Framework.EntitySchema VirtualSchema { get { return Schema; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Framework.EntitySchema StaticSchema { get { return Schema; } }

        public static Framework.EntitySchema Schema
        {
            get
            {
                // Runs on every read; after the first full run, RawSchema.Partial decides whether
                // the registration block runs again.
                InitializeSchema(false);
                return RawSchema;
            }
        }

        /// <summary>
        /// Static handles for each registered property, shared by all SRXRequest instances and null
        /// until the schema is finished.
        /// </summary>
        public class SchemaProperties : Framework.BaseEntity.SchemaProperties
        {
            public static Framework.SchemaDataProperty jobID;
            public static Framework.SchemaDataProperty jobTitle;
            public static Framework.SchemaDataProperty jobContext;
            public static Framework.SchemaDataProperty jobReason;
            public static Framework.SchemaDataProperty pldSRXPayload;
            public static Framework.SchemaDataProperty pldSRXPayloadKind;
            public static Framework.SchemaDataProperty pldSRXProfile;
            public static Framework.SchemaDataProperty srxSRXImports;
            public static Framework.SchemaDataProperty srxSRXSnapIns;
            public static Framework.SchemaDataProperty srxSRXStartedBy;
            public static Framework.SchemaDataProperty srxSRXStartedIP;
            public static Framework.SchemaDataProperty srxSRXTimeoutSec;
            public static Framework.SchemaDataProperty srxToken;
            public static Framework.SchemaDataProperty optOptions;
            public static Framework.SchemaNavLProperty MyEffectiveTarget;
        };
    }
}
