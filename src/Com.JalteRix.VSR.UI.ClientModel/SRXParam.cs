/*
 * Models a named parameter with a string value, a ParamType kind and a hidden flag, built on
 * BaseEntity and described by an EntitySchema. The static constructor sets up only a partial
 * schema. Reading Schema completes it against BaseEntity.Schema and assigns the four
 * SchemaProperties descriptors. Each setter skips equal values and otherwise hands the value to
 * its descriptor's SetData, so the schema must be completed before the first real change. A new
 * instance starts with empty strings, ptDefault and false.
 */
namespace Com.JalteRix.VSR.UI.ClientModel {
    using System.Diagnostics;
    using Com.JalteRix.Util;
    using Com.JalteRix.Util.Entities.Framework;
    
    
    public class SRXParam : BaseEntity {
        
        #region Backing properties 
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string prmName_PROP;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string prmValue_PROP;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected ParamType prmType_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool prmHidden_PROP;
        
        #endregion Backing properties
        
        public SRXParam() {
            prmName_PROP = "";
            prmValue_PROP = "";
            prmType_PROP = ParamType.ptDefault;
            prmHidden_PROP = false;
        }
        
        /// <summary>
        /// Hides the base factory with new; it is passed to EntitySchema so the schema can create
        /// blank SRXParam instances.
        /// </summary>
        new internal static SRXParam CreateEntity() {
            return new SRXParam();
        }
        
        #region Public properties
        public string prmName {
            get { return prmName_PROP; }
            set {
                // C# string == compares ordinally, so a change in letter case alone still reaches
                // SetData, while assigning the identical text does not.
                if (prmName_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXParam.SchemaProperties.prmName.SetData(this, value);
            }
        }
        
        public string prmValue {
            get { return prmValue_PROP; }
            set {
                if (prmValue_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXParam.SchemaProperties.prmValue.SetData(this, value);
            }
        }
        
        public ParamType prmType {
            get { return prmType_PROP; }
            set {
                // Enum values compare by their underlying number, so reassigning the current
                // ParamType is ignored.
                if (prmType_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXParam.SchemaProperties.prmType.SetData(this, value);
            }
        }
        
        public bool prmHidden {
            get { return prmHidden_PROP; }
            set {
                if (prmHidden_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SRXParam.SchemaProperties.prmHidden.SetData(this, value);
            }
        }
        #endregion Public properties
        
        #region Schema

        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// With partial true it only creates RawSchema if it is missing. With partial false and a
        /// schema still marked Partial, it finishes the schema and registers prmName, prmValue,
        /// prmType and prmHidden on the schema that FinishSchema returns.
        /// </summary>
        private static void InitializeSchema(bool partial = true) {
            if (RawSchema == null) {
                RawSchema = new EntitySchema(typeof(SRXParam), CreateEntity, "srxparam", "SRXParam");
            }
            if (!partial && RawSchema.Partial) {
                EntitySchema myParentSchema = RawSchema.FinishSchema(BaseEntity.Schema);
                SchemaProperties.prmName = myParentSchema.AddDataProperty(typeof(string), "prmName");
                SchemaProperties.prmValue = myParentSchema.AddDataProperty(typeof(string), "prmValue");
                // prmType is registered as typeof(int) although the property is a ParamType, so
                // the schema describes it by its integer value.
                SchemaProperties.prmType = myParentSchema.AddDataProperty(typeof(int), "prmType");
                SchemaProperties.prmHidden = myParentSchema.AddDataProperty(typeof(bool), "prmHidden");
            }
        }
        
        /// <summary>
        /// Runs once, before the type is first used, and leaves the descriptors null; only the
        /// partial: false path fills them.
        /// </summary>
        static SRXParam() {
            InitializeSchema(partial: true);
        }
        
        /// <summary>
        /// Информация об описателе сущности класса
        /// </summary>
        public static EntitySchema Schema {
            // Every read repeats the call; the finishing work is gated on RawSchema.Partial.
            get {
                InitializeSchema(partial: false);
                return RawSchema;
            }
        }
        
        /// <summary>
        /// Информация об описателе сущности экземпляра
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema {
            // The override lets code that holds a BaseEntity reference get SRXParam's schema;
            // StaticSchema returns the same object without virtual dispatch.
            get {
                return SRXParam.Schema;
            }
        }
        
        /// <summary>
        /// Информация об описателе сущности текущей реализации
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema {
            get {
                return SRXParam.Schema;
            }
        }
        
        #endregion Schema
        
        /// <summary>
        /// The new keyword hides BaseEntity.SchemaProperties while deriving from it, so the
        /// inherited descriptors remain reachable here.
        /// </summary>
        public new class SchemaProperties : BaseEntity.SchemaProperties {
            public static SchemaDataProperty prmName;
            
            public static SchemaDataProperty prmValue;
            
            public static SchemaDataProperty prmType;
            
            public static SchemaDataProperty prmHidden;
        }
    }
}
