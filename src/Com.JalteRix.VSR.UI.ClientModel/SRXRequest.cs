/*
 * Models an entity that carries one SRX job request: job identity and text fields, a payload with
 * its PayloadKind and profile, import and snap-in lists, who and from which IP the job was
 * started, a timeout in seconds, a token, options and the id of the effective target. It is built
 * on BaseEntity and described by an EntitySchema that the static constructor creates only in
 * partial form. Reading Schema finishes that schema and assigns the 15 SchemaProperties
 * descriptors, one for each backing field. Every setter except MyEffectiveTarget_ID passes changes
 * through its descriptor's SetData, so the schema must be finished before those setters can store
 * anything.
 */
namespace Com.JalteRix.VSR.UI.ClientModel {
    using System.Diagnostics;
    using Com.JalteRix.Util;
    using Com.JalteRix.Util.Entities.Framework;
    
    
    public class SRXRequest : BaseEntity {
        
        #region Backing properties 
        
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
        
        /// <summary>
        /// Holds the enum value, while the schema registers this member as typeof(int).
        /// </summary>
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
        /// Starts at 0 in the constructor; this class puts no range on the value, and any limit
        /// depends on the code that reads it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long srxSRXTimeoutSec_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string srxToken_PROP;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string optOptions_PROP;

        /// <summary>
        /// Its setter is the only one in this class that writes its backing field directly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyEffectiveTarget_ID_PROP;
        
        #endregion Backing properties
        
        /// <summary>
        /// Each string starts as "" rather than null, and jobID, srxSRXTimeoutSec and
        /// MyEffectiveTarget_ID start at 0. As a result, a new instance returns no null from any
        /// getter, and pldSRXPayloadKind starts at pldPSScript.
        /// </summary>
        public SRXRequest() {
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
        /// Hides the base factory with new; InitializeSchema passes it to EntitySchema so the
        /// schema can construct blank SRXRequest instances.
        /// </summary>
        new internal static SRXRequest CreateEntity() {
            return new SRXRequest();
        }
        
        #region Public properties
        public long jobID {
            get { return jobID_PROP; }
            set {
                // Equal values return early. On a new instance, jobID = 0 does nothing, while
                // jobID = 5 reaches SetData.
                if (jobID_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.jobID.SetData(this, value);
            }
        }
        
        public string jobTitle {
            get { return jobTitle_PROP; }
            set {
                // For strings, == compares ordinally: setting jobTitle to "" on a new instance
                // returns here, but setting it to null continues because null differs from "".
                if (jobTitle_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.jobTitle.SetData(this, value);
            }
        }
        
        public string jobContext {
            get { return jobContext_PROP; }
            set {
                if (jobContext_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.jobContext.SetData(this, value);
            }
        }
        
        public string jobReason {
            get { return jobReason_PROP; }
            set {
                if (jobReason_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.jobReason.SetData(this, value);
            }
        }
        
        public string pldSRXPayload {
            get { return pldSRXPayload_PROP; }
            set {
                if (pldSRXPayload_PROP == value) {
                    return;
                }
                // The payload text is passed to SetData unchanged; this class does not check it
                // against pldSRXPayloadKind.
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.pldSRXPayload.SetData(this, value);
            }
        }
        
        public PayloadKind pldSRXPayloadKind {
            get { return pldSRXPayloadKind_PROP; }
            set {
                // Enum equality compares the underlying values, so reassigning pldPSScript to a
                // new instance is ignored.
                if (pldSRXPayloadKind_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.pldSRXPayloadKind.SetData(this, value);
            }
        }
        
        public string pldSRXProfile {
            get { return pldSRXProfile_PROP; }
            set {
                if (pldSRXProfile_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.pldSRXProfile.SetData(this, value);
            }
        }
        
        public string srxSRXImports {
            get { return srxSRXImports_PROP; }
            set {
                if (srxSRXImports_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.srxSRXImports.SetData(this, value);
            }
        }
        
        public string srxSRXSnapIns {
            get { return srxSRXSnapIns_PROP; }
            set {
                if (srxSRXSnapIns_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.srxSRXSnapIns.SetData(this, value);
            }
        }
        
        public string srxSRXStartedBy {
            get { return srxSRXStartedBy_PROP; }
            set {
                if (srxSRXStartedBy_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.srxSRXStartedBy.SetData(this, value);
            }
        }
        
        public string srxSRXStartedIP {
            get { return srxSRXStartedIP_PROP; }
            set {
                if (srxSRXStartedIP_PROP == value) {
                    return;
                }
                // The address is kept as a plain string, and this class does not parse or validate
                // it.
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.srxSRXStartedIP.SetData(this, value);
            }
        }
        
        public long srxSRXTimeoutSec {
            get { return srxSRXTimeoutSec_PROP; }
            set {
                // A value assigned through this setter goes to SetData like the other members.
                // Only the equality check runs here, so negative or zero values are not rejected
                // in this class.
                if (srxSRXTimeoutSec_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.srxSRXTimeoutSec.SetData(this, value);
            }
        }
        
        public string srxToken {
            get { return srxToken_PROP; }
            set {
                if (srxToken_PROP == value) {
                    return;
                }
                // The token is handled like any other string member and is passed to SetData as
                // given.
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.srxToken.SetData(this, value);
            }
        }
        
        public string optOptions {
            get { return optOptions_PROP; }
            set {
                if (optOptions_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXRequest.SchemaProperties.optOptions.SetData(this, value);
            }
        }
        
        public virtual long MyEffectiveTarget_ID {
            get { return MyEffectiveTarget_ID_PROP; }
            set {
                if (MyEffectiveTarget_ID_PROP == value) {
                    return;
                }
                // The new id is written straight to MyEffectiveTarget_ID_PROP, so
                // SchemaProperties.MyEffectiveTarget_ID is not used on this path.
                this.MyEffectiveTarget_ID_PROP = value;
            }
        }
        
        #endregion Public properties
        
        #region Schema

        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// With partial true it only creates RawSchema when it is null. With partial false and a
        /// schema still marked Partial, it finishes the schema and registers the 15 data
        /// properties, each under the same name as its public property.
        /// </summary>
        private static void InitializeSchema(bool partial = true) {
            if (RawSchema == null) {
                RawSchema = new EntitySchema(typeof(SRXRequest), CreateEntity, "srxrequest", "SRXRequest");
            }
            if (!partial && RawSchema.Partial) {
                // AddDataProperty is called on the schema returned by FinishSchema, not on
                // RawSchema directly.
                EntitySchema myParentSchema = RawSchema.FinishSchema(BaseEntity.Schema);
                SchemaProperties.jobID = myParentSchema.AddDataProperty(typeof(long), "jobID");
                SchemaProperties.jobTitle = myParentSchema.AddDataProperty(typeof(string), "jobTitle");
                SchemaProperties.jobContext = myParentSchema.AddDataProperty(typeof(string), "jobContext");
                SchemaProperties.jobReason = myParentSchema.AddDataProperty(typeof(string), "jobReason");
                SchemaProperties.pldSRXPayload = myParentSchema.AddDataProperty(typeof(string), "pldSRXPayload");
                // As with other enums in this model, the PayloadKind member is registered as
                // typeof(int).
                SchemaProperties.pldSRXPayloadKind = myParentSchema.AddDataProperty(typeof(int), "pldSRXPayloadKind");
                SchemaProperties.pldSRXProfile = myParentSchema.AddDataProperty(typeof(string), "pldSRXProfile");
                SchemaProperties.srxSRXImports = myParentSchema.AddDataProperty(typeof(string), "srxSRXImports");
                SchemaProperties.srxSRXSnapIns = myParentSchema.AddDataProperty(typeof(string), "srxSRXSnapIns");
                SchemaProperties.srxSRXStartedBy = myParentSchema.AddDataProperty(typeof(string), "srxSRXStartedBy");
                SchemaProperties.srxSRXStartedIP = myParentSchema.AddDataProperty(typeof(string), "srxSRXStartedIP");
                SchemaProperties.srxSRXTimeoutSec = myParentSchema.AddDataProperty(typeof(long), "srxSRXTimeoutSec");
                SchemaProperties.srxToken = myParentSchema.AddDataProperty(typeof(string), "srxToken");
                SchemaProperties.optOptions = myParentSchema.AddDataProperty(typeof(string), "optOptions");
                // The descriptor is registered even though the MyEffectiveTarget_ID setter never
                // reads it.
                SchemaProperties.MyEffectiveTarget_ID = myParentSchema.AddDataProperty(typeof(long), "MyEffectiveTarget_ID");
            }
        }
        
        /// <summary>
        /// Runs once, before first use of the type; after it runs, the SchemaProperties fields are
        /// still null.
        /// </summary>
        static SRXRequest() {
            InitializeSchema(partial: true);
        }
        
        /// <summary>
        /// Информация об описателе сущности класса
        /// </summary>
        public static EntitySchema Schema {
            get {
                // Every read repeats this call, and the finishing step runs only while
                // RawSchema.Partial is set.
                InitializeSchema(partial: false);
                return RawSchema;
            }
        }
        
        /// <summary>
        /// Информация об описателе сущности экземпляра
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema {
            // The override lets a BaseEntity reference report SRXRequest's schema; StaticSchema
            // returns the same object without virtual dispatch.
            get {
                return SRXRequest.Schema;
            }
        }
        
        /// <summary>
        /// Информация об описателе сущности текущей реализации
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema {
            get {
                return SRXRequest.Schema;
            }
        }
        
        #endregion Schema
        
        /// <summary>
        /// Each static field is null until InitializeSchema(partial: false) assigns it. The new
        /// keyword hides BaseEntity.SchemaProperties while inheriting its descriptors.
        /// </summary>
        public new class SchemaProperties : BaseEntity.SchemaProperties {
            public static SchemaDataProperty jobID;
            
            public static SchemaDataProperty jobTitle;
            
            public static SchemaDataProperty jobContext;
            
            public static SchemaDataProperty jobReason;
            
            public static SchemaDataProperty pldSRXPayload;
            
            public static SchemaDataProperty pldSRXPayloadKind;
            
            public static SchemaDataProperty pldSRXProfile;
            
            public static SchemaDataProperty srxSRXImports;

            public static SchemaDataProperty srxSRXSnapIns;

            public static SchemaDataProperty srxSRXStartedBy;
            
            public static SchemaDataProperty srxSRXStartedIP;
            
            public static SchemaDataProperty srxSRXTimeoutSec;

            public static SchemaDataProperty srxToken;
            
            public static SchemaDataProperty optOptions;

            public static SchemaDataProperty MyEffectiveTarget_ID;
        }
    }
}
