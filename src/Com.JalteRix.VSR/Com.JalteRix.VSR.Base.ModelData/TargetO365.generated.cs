/*
 * Holds the generated data half of TargetO365: sixteen protected backing fields, a constructor
 * that empties them before calling the hand-written initializer, and public properties whose
 * setters hand each change to a schema entry instead of writing the field. The schema entries live
 * in the nested SchemaProperties class and stay null until Schema is first read. The static
 * constructor builds only a partial EntitySchema, and InitializeSchema(false) finishes it on top
 * of TargetServices.Schema. Until some code has read Schema, directly or through VirtualSchema or
 * StaticSchema, a setter given a changed value calls SetData on a null entry.
 */
using System;
using System.Diagnostics;
using Com.JalteRix.Util.DynDict;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData {
    public partial class TargetO365 : TargetServices {
        /// <summary>
        /// In this class only the constructor and Initialize_TargetO365 assign these fields
        /// directly; the public setters leave the write to SchemaProperties entries. The fields are
        /// hidden from the debugger, so inspect the public properties instead.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ConnectAADOnline_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ConnectAzureRM_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool AzureModeAz_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ConnectMSOnline_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ConnectSPOnline_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ConnectSBOnline_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ConnectXCOnline_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String ARMModule_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String AADModule_PROP;
        /// <summary>
        /// Kept as the AzureADEnv enum, while InitializeSchema registers the AADCloud entry as
        /// typeof(int), not as AzureADEnv; keep the two in step.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected AzureADEnv AADCloud_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String MSModule_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String SPModule_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String SBModule_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String SPDomain_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ServicePrincipal_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String TenantID_PROP;
        /// <summary>
        /// Sets every field to a neutral default (false, "", AzureADEnv.AzureCloud) and calls
        /// Initialize_TargetO365 last, so the hand-written values win. For example, AADModule is
        /// emptied here and then ends as "AzureAD".
        /// </summary>
        public TargetO365() {
            this.ConnectAADOnline_PROP = false;
            this.ConnectAzureRM_PROP = false;
            this.AzureModeAz_PROP = false;
            this.ConnectMSOnline_PROP = false;
            this.ConnectSPOnline_PROP = false;
            this.ConnectSBOnline_PROP = false;
            this.ConnectXCOnline_PROP = false;
            this.ARMModule_PROP = "";
            this.AADModule_PROP = "";
            this.AADCloud_PROP = AzureADEnv.AzureCloud;
            this.MSModule_PROP = "";
            this.SPModule_PROP = "";
            this.SBModule_PROP = "";
            this.SPDomain_PROP = "";
            this.ServicePrincipal_PROP = false;
            this.TenantID_PROP = "";
            this.Initialize_TargetO365();
        }
        /// <summary>
        /// Declaration only; the body is in the hand-written part. If that body were absent, the C#
        /// compiler would drop the constructor's call and the empty defaults would stand.
        /// </summary>
        partial void Initialize_TargetO365();
        /// <summary>
        /// Passed as the factory to the EntitySchema constructor in InitializeSchema; new hides an
        /// inherited CreateEntity.
        /// </summary>
        internal new static TargetO365 CreateEntity() {
            return new TargetO365();
        }

        /// <summary>
        /// All properties follow this pattern. An unchanged value returns early with no SetData
        /// call. A changed value goes to the matching schema entry, which InitializeSchema(false)
        /// must already have assigned.
        /// </summary>
        public virtual bool ConnectAADOnline {
            get {
                return ConnectAADOnline_PROP;
            }
            set {
                if (this.ConnectAADOnline_PROP == value) 
                    return;
                SchemaProperties.ConnectAADOnline.SetData(this, value);
            }
        }
        /// <summary>
        /// Also drives RT_DisplayValue in the hand-written part: true shows "Azure", false shows
        /// "Office 365".
        /// </summary>
        public virtual bool ConnectAzureRM {
            get {
                return ConnectAzureRM_PROP;
            }
            set {
                if (this.ConnectAzureRM_PROP == value) 
                    return;
                SchemaProperties.ConnectAzureRM.SetData(this, value);
            }
        }
        public virtual bool AzureModeAz {
            get {
                return AzureModeAz_PROP;
            }
            set {
                if (this.AzureModeAz_PROP == value) 
                    return;
                SchemaProperties.AzureModeAz.SetData(this, value);
            }
        }
        public virtual bool ConnectMSOnline {
            get {
                return ConnectMSOnline_PROP;
            }
            set {
                if (this.ConnectMSOnline_PROP == value) 
                    return;
                SchemaProperties.ConnectMSOnline.SetData(this, value);
            }
        }
        public virtual bool ConnectSPOnline {
            get {
                return ConnectSPOnline_PROP;
            }
            set {
                if (this.ConnectSPOnline_PROP == value) 
                    return;
                SchemaProperties.ConnectSPOnline.SetData(this, value);
            }
        }
        public virtual bool ConnectSBOnline {
            get {
                return ConnectSBOnline_PROP;
            }
            set {
                if (this.ConnectSBOnline_PROP == value) 
                    return;
                SchemaProperties.ConnectSBOnline.SetData(this, value);
            }
        }
        public virtual bool ConnectXCOnline {
            get {
                return ConnectXCOnline_PROP;
            }
            set {
                if (this.ConnectXCOnline_PROP == value) 
                    return;
                SchemaProperties.ConnectXCOnline.SetData(this, value);
            }
        }
        /// <summary>
        /// String == compares by value, so an equal string returns early. null and "" differ, so
        /// setting null on a fresh entity, whose field is "", reaches SetData.
        /// </summary>
        public virtual String ARMModule {
            get {
                return ARMModule_PROP;
            }
            set {
                if (this.ARMModule_PROP == value) 
                    return;
                SchemaProperties.ARMModule.SetData(this, value);
            }
        }
        public virtual String AADModule {
            get {
                return AADModule_PROP;
            }
            set {
                if (this.AADModule_PROP == value) 
                    return;
                SchemaProperties.AADModule.SetData(this, value);
            }
        }
        /// <summary>
        /// Assigning AzureADEnv.AzureCloud to a fresh entity returns early, since both constructor
        /// steps set that value.
        /// </summary>
        public virtual AzureADEnv AADCloud {
            get {
                return AADCloud_PROP;
            }
            set {
                if (this.AADCloud_PROP == value) 
                    return;
                SchemaProperties.AADCloud.SetData(this, value);
            }
        }
        public virtual String MSModule {
            get {
                return MSModule_PROP;
            }
            set {
                if (this.MSModule_PROP == value) 
                    return;
                SchemaProperties.MSModule.SetData(this, value);
            }
        }
        public virtual String SPModule {
            get {
                return SPModule_PROP;
            }
            set {
                if (this.SPModule_PROP == value) 
                    return;
                SchemaProperties.SPModule.SetData(this, value);
            }
        }
        public virtual String SBModule {
            get {
                return SBModule_PROP;
            }
            set {
                if (this.SBModule_PROP == value) 
                    return;
                SchemaProperties.SBModule.SetData(this, value);
            }
        }
        public virtual String SPDomain {
            get {
                return SPDomain_PROP;
            }
            set {
                if (this.SPDomain_PROP == value) 
                    return;
                SchemaProperties.SPDomain.SetData(this, value);
            }
        }
        public virtual bool ServicePrincipal {
            get {
                return ServicePrincipal_PROP;
            }
            set {
                if (this.ServicePrincipal_PROP == value) 
                    return;
                SchemaProperties.ServicePrincipal.SetData(this, value);
            }
        }
        public virtual String TenantID {
            get {
                return TenantID_PROP;
            }
            set {
                if (this.TenantID_PROP == value) 
                    return;
                SchemaProperties.TenantID.SetData(this, value);
            }
        }
        /// <summary>
        /// One static handle per property, all sixteen null until InitializeSchema runs with
        /// partial false. It extends TargetServices.SchemaProperties and hides that inherited class
        /// name.
        /// </summary>
        public new class SchemaProperties : TargetServices.SchemaProperties {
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

        /// <summary>
        /// Two phases. With the default partial true, from the static constructor, it only creates
        /// RawSchema and passes CreateEntity as the factory. With partial false, from the Schema
        /// getter, and RawSchema still partial, it finishes the schema and stores each of the
        /// sixteen returned entries for the setters. The first Schema read runs that block; a later
        /// read skips it once RawSchema.Partial reports false.
        /// </summary>
        private static void InitializeSchema(bool partial = true) {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(TargetO365), CreateEntity, "targeto365", "TargetO365");
            if (!partial && RawSchema.Partial) {
                // Reading TargetServices.Schema first finishes the base chain, TargetServices onto
                // TargetItem, before this schema is finished on top of it.
                EntitySchema bs = RawSchema.FinishSchema(TargetServices.Schema);
                SchemaProperties.ConnectAADOnline = bs.AddDataProperty(typeof(bool), "ConnectAADOnline");
                SchemaProperties.ConnectAzureRM = bs.AddDataProperty(typeof(bool), "ConnectAzureRM");
                SchemaProperties.AzureModeAz = bs.AddDataProperty(typeof(bool), "AzureModeAz");
                SchemaProperties.ConnectMSOnline = bs.AddDataProperty(typeof(bool), "ConnectMSOnline");
                SchemaProperties.ConnectSPOnline = bs.AddDataProperty(typeof(bool), "ConnectSPOnline");
                SchemaProperties.ConnectSBOnline = bs.AddDataProperty(typeof(bool), "ConnectSBOnline");
                SchemaProperties.ConnectXCOnline = bs.AddDataProperty(typeof(bool), "ConnectXCOnline");
                SchemaProperties.ARMModule = bs.AddDataProperty(typeof(String), "ARMModule");
                SchemaProperties.AADModule = bs.AddDataProperty(typeof(String), "AADModule");
                SchemaProperties.AADCloud = bs.AddDataProperty(typeof(int), "AADCloud");
                SchemaProperties.MSModule = bs.AddDataProperty(typeof(String), "MSModule");
                SchemaProperties.SPModule = bs.AddDataProperty(typeof(String), "SPModule");
                SchemaProperties.SBModule = bs.AddDataProperty(typeof(String), "SBModule");
                SchemaProperties.SPDomain = bs.AddDataProperty(typeof(String), "SPDomain");
                SchemaProperties.ServicePrincipal = bs.AddDataProperty(typeof(bool), "ServicePrincipal");
                SchemaProperties.TenantID = bs.AddDataProperty(typeof(String), "TenantID");
            }
        }
        /// <summary>
        /// Runs once per type before first use and only builds the partial schema; properties are
        /// registered lazily through Schema.
        /// </summary>
        static TargetO365() {
            InitializeSchema();
        }
        /// <summary>
        /// Returns the schema even while partial, unlike Schema, which finishes it first.
        /// </summary>
        internal new static EntitySchema RawSchema {
                get;
                private set;
        }
        /// <summary>
        /// Reading this is what assigns the SchemaProperties entries.
        /// </summary>
        public static new EntitySchema Schema {
            get {
                InitializeSchema(false);
                return RawSchema;
            }
        }

        /// <summary>
        /// Virtual, so code holding a base-typed reference still gets TargetO365's schema.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }
        /// <summary>
        /// Hidden with new, not overridden, so a base-typed reference resolves to the base type's
        /// StaticSchema.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema { get { return Schema; } }
    }
}
