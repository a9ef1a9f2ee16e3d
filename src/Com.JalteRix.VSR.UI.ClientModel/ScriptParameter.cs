/*
 * Holds the values that describe one script parameter: its type, name, order, description,
 * validation settings, set filters, default value and two numeric IDs, each registered as a data
 * property in an entity schema. The constructor fills every field with a non-null starting value.
 * Public setters ignore a value equal to the current one and pass any other value to the matching
 * SchemaProperties entry's SetData; the two ID setters write their fields directly instead. The
 * static constructor only creates a partial RawSchema. The first read of Schema, VirtualSchema or
 * StaticSchema finishes it against BaseEntity.Schema and fills SchemaProperties, which the setters
 * depend on.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    public class ScriptParameter 
        : BaseEntity
    {
        /// <summary>
        /// Every backing field starts with a non-null value: strings are empty, numbers zero, flags
        /// false and ParamType is ptDefault, so getters on a new instance never return null.
        /// </summary>
        public ScriptParameter()
        {
            ParamType_PROP = ParamType.ptDefault;
            RawType_PROP = @"";
            IsArray_PROP = false;
            Name_PROP = @"";
            Order_PROP = 0;
            Description_PROP = @"";
            GUID_PROP = @"";
            ValidateSet_PROP = @"";
            ASRChoiceRef_PROP = @"";
            ValidatePattern_PROP = @"";
            ValidatePatternOptions_PROP = 0;
            ValidateRangeMin_PROP = 0;
            ValidateRangeMax_PROP = 0;
            ValidateLengthMin_PROP = 0;
            ValidateLengthMax_PROP = 0;
            IsMandatory_PROP = false;
            ASRDisplay_PROP = 0;
            LIST_ParamSetFilter_PROP = @"";
            LIST_MandatoryParamSetFilter_PROP = @"";
            DefaultValue_PROP = @"";
            DefaultValueRawType_PROP = @"";
            MyParamProxy_ID_PROP = 0;
            MyScriptSpec_ID_PROP = 0;
        }

        #region Internal Methods

        /// <summary>
        /// This factory is passed to the EntitySchema constructor in InitializeSchema, so the
        /// schema can create instances of this type itself.
        /// </summary>
        internal static ScriptParameter CreateEntity()
        {
            return new ScriptParameter();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The backing field holds the ParamType enum, while InitializeSchema registers this schema
        /// property with typeof(int).
        /// </summary>
        public ParamType ParamType
        {
            get
            {
                return ParamType_PROP;
            }

            set
            {
                // Assigning the current value returns early, so SetData is reached only for a real
                // change; every data property setter below follows the same pattern.
                if (ParamType_PROP == value)
                {
                    return;
                }

                // The new value is not written to ParamType_PROP here; it is handed with this
                // entity to the registered schema property's SetData. SchemaProperties.ParamType
                // stays null until Schema has been read once, as only the finishing step in
                // InitializeSchema assigns it.
                SchemaProperties.ParamType.SetData(this, value);
            }
        }

        public string RawType
        {
            get
            {
                return RawType_PROP;
            }

            set
            {
                // String == compares by value, so "a" replacing an equal "a" is skipped, but null
                // is not equal to the initial empty string, so assigning null does reach SetData.
                if (RawType_PROP == value)
                {
                    return;
                }

                SchemaProperties.RawType.SetData(this, value);
            }
        }

        public bool IsArray
        {
            get
            {
                return IsArray_PROP;
            }

            set
            {
                if (IsArray_PROP == value)
                {
                    return;
                }

                SchemaProperties.IsArray.SetData(this, value);
            }
        }

        public string Name
        {
            get
            {
                return Name_PROP;
            }

            set
            {
                if (Name_PROP == value)
                {
                    return;
                }

                SchemaProperties.Name.SetData(this, value);
            }
        }

        /// <summary>
        /// A new instance has Order 0. The getter and setter do no range or uniqueness checks.
        /// </summary>
        public int Order
        {
            get
            {
                return Order_PROP;
            }

            set
            {
                if (Order_PROP == value)
                {
                    return;
                }

                SchemaProperties.Order.SetData(this, value);
            }
        }

        public string Description
        {
            get
            {
                return Description_PROP;
            }

            set
            {
                if (Description_PROP == value)
                {
                    return;
                }

                SchemaProperties.Description.SetData(this, value);
            }
        }

        public string GUID
        {
            get
            {
                return GUID_PROP;
            }

            set
            {
                if (GUID_PROP == value)
                {
                    return;
                }

                SchemaProperties.GUID.SetData(this, value);
            }
        }

        public string ValidateSet
        {
            get
            {
                return ValidateSet_PROP;
            }

            set
            {
                if (ValidateSet_PROP == value)
                {
                    return;
                }

                SchemaProperties.ValidateSet.SetData(this, value);
            }
        }

        public string ASRChoiceRef
        {
            get
            {
                return ASRChoiceRef_PROP;
            }

            set
            {
                if (ASRChoiceRef_PROP == value)
                {
                    return;
                }

                SchemaProperties.ASRChoiceRef.SetData(this, value);
            }
        }

        public string ValidatePattern
        {
            get
            {
                return ValidatePattern_PROP;
            }

            set
            {
                if (ValidatePattern_PROP == value)
                {
                    return;
                }

                SchemaProperties.ValidatePattern.SetData(this, value);
            }
        }

        public int ValidatePatternOptions
        {
            get
            {
                return ValidatePatternOptions_PROP;
            }

            set
            {
                if (ValidatePatternOptions_PROP == value)
                {
                    return;
                }

                SchemaProperties.ValidatePatternOptions.SetData(this, value);
            }
        }

        /// <summary>
        /// The setter does not compare this value with ValidateRangeMax, so the two bounds can be
        /// stored in either order. Both start at 0.
        /// </summary>
        public int ValidateRangeMin
        {
            get
            {
                return ValidateRangeMin_PROP;
            }

            set
            {
                if (ValidateRangeMin_PROP == value)
                {
                    return;
                }

                SchemaProperties.ValidateRangeMin.SetData(this, value);
            }
        }

        public int ValidateRangeMax
        {
            get
            {
                return ValidateRangeMax_PROP;
            }

            set
            {
                if (ValidateRangeMax_PROP == value)
                {
                    return;
                }

                SchemaProperties.ValidateRangeMax.SetData(this, value);
            }
        }

        /// <summary>
        /// Like the range pair, ValidateLengthMin is stored without checking it against
        /// ValidateLengthMax.
        /// </summary>
        public int ValidateLengthMin
        {
            get
            {
                return ValidateLengthMin_PROP;
            }

            set
            {
                if (ValidateLengthMin_PROP == value)
                {
                    return;
                }

                SchemaProperties.ValidateLengthMin.SetData(this, value);
            }
        }

        public int ValidateLengthMax
        {
            get
            {
                return ValidateLengthMax_PROP;
            }

            set
            {
                if (ValidateLengthMax_PROP == value)
                {
                    return;
                }

                SchemaProperties.ValidateLengthMax.SetData(this, value);
            }
        }

        /// <summary>
        /// Both bool properties compare with ==, so setting false on a new instance returns before
        /// SetData.
        /// </summary>
        public bool IsMandatory
        {
            get
            {
                return IsMandatory_PROP;
            }

            set
            {
                if (IsMandatory_PROP == value)
                {
                    return;
                }

                SchemaProperties.IsMandatory.SetData(this, value);
            }
        }

        public int ASRDisplay
        {
            get
            {
                return ASRDisplay_PROP;
            }

            set
            {
                if (ASRDisplay_PROP == value)
                {
                    return;
                }

                SchemaProperties.ASRDisplay.SetData(this, value);
            }
        }

        /// <summary>
        /// This string and LIST_MandatoryParamSetFilter are stored whole; nothing here parses or
        /// splits them.
        /// </summary>
        public string LIST_ParamSetFilter
        {
            get
            {
                return LIST_ParamSetFilter_PROP;
            }

            set
            {
                if (LIST_ParamSetFilter_PROP == value)
                {
                    return;
                }

                SchemaProperties.LIST_ParamSetFilter.SetData(this, value);
            }
        }

        public string LIST_MandatoryParamSetFilter
        {
            get
            {
                return LIST_MandatoryParamSetFilter_PROP;
            }

            set
            {
                if (LIST_MandatoryParamSetFilter_PROP == value)
                {
                    return;
                }

                SchemaProperties.LIST_MandatoryParamSetFilter.SetData(this, value);
            }
        }

        public string DefaultValue
        {
            get
            {
                return DefaultValue_PROP;
            }

            set
            {
                if (DefaultValue_PROP == value)
                {
                    return;
                }

                SchemaProperties.DefaultValue.SetData(this, value);
            }
        }

        public string DefaultValueRawType
        {
            get
            {
                return DefaultValueRawType_PROP;
            }

            set
            {
                if (DefaultValueRawType_PROP == value)
                {
                    return;
                }

                SchemaProperties.DefaultValueRawType.SetData(this, value);
            }
        }
        /// <summary>
        /// This ID is virtual and its setter assigns MyParamProxy_ID_PROP directly, without
        /// SetData, although InitializeSchema still registers a schema property named
        /// MyParamProxy_ID.
        /// </summary>
        public virtual long MyParamProxy_ID
        {
            get
            {
                return MyParamProxy_ID_PROP;
            }

            set
            {
                if (MyParamProxy_ID_PROP == value)
                {
                    return;
                }

                // This direct write is the only place the field changes besides the constructor.
                MyParamProxy_ID_PROP = value;
            }
        }

        /// <summary>
        /// Same pattern as MyParamProxy_ID: virtual, compared for equality, then written straight
        /// to the field.
        /// </summary>
        public virtual long MyScriptSpec_ID
        {
            get
            {
                return MyScriptSpec_ID_PROP;
            }

            set
            {
                if (MyScriptSpec_ID_PROP == value)
                {
                    return;
                }

                MyScriptSpec_ID_PROP = value;
            }
        }
        #endregion

        #region Schema

        /// <summary>
        /// Each read calls InitializeSchema(false), so the first read finishes the schema and
        /// registers all data properties. Later reads go through the finishing block again only
        /// while RawSchema.Partial is true.
        /// </summary>
        public static EntitySchema Schema
        {
            get
            {
                InitializeSchema(false); // the public one ensures that schema relationships are finished

                return RawSchema;
            }
        }

        /// <summary>
        /// Internal callers can read this without triggering finishing, so it may still be partial
        /// and SchemaProperties may still be null.
        /// </summary>
        internal static EntitySchema RawSchema
        {
            get;
            private set;
        }

        /// <summary>
        /// Initialisation happens in two stages. The default call, partial true, only makes sure
        /// RawSchema exists; a call with false also finishes it.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            // The null check means repeated calls reuse the same schema object rather than
            // building a new one.
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ScriptParameter),
                    CreateEntity,
                    "scriptparameter",
                    "ScriptParameter");
            }

            // The finishing block runs only when the caller asks for it and RawSchema still
            // reports Partial.
            if (!partial && RawSchema.Partial)
            {
                // BaseEntity.Schema is read first, which finishes the base schema before this one.
                // The properties are added to the schema returned by FinishSchema.
                EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);

                // Each AddDataProperty result is stored in the matching SchemaProperties field,
                // and the public setters later call SetData on that field. Registration follows
                // the order in which the properties are declared.
                SchemaProperties.ParamType = schema.AddDataProperty(
                    typeof(int),
                    "ParamType");
                SchemaProperties.RawType = schema.AddDataProperty(
                    typeof(string),
                    "RawType");
                SchemaProperties.IsArray = schema.AddDataProperty(
                    typeof(bool),
                    "IsArray");
                SchemaProperties.Name = schema.AddDataProperty(
                    typeof(string),
                    "Name");
                SchemaProperties.Order = schema.AddDataProperty(
                    typeof(int),
                    "Order");
                SchemaProperties.Description = schema.AddDataProperty(
                    typeof(string),
                    "Description");
                SchemaProperties.GUID = schema.AddDataProperty(
                    typeof(string),
                    "GUID");
                SchemaProperties.ValidateSet = schema.AddDataProperty(
                    typeof(string),
                    "ValidateSet");
                SchemaProperties.ASRChoiceRef = schema.AddDataProperty(
                    typeof(string),
                    "ASRChoiceRef");
                SchemaProperties.ValidatePattern = schema.AddDataProperty(
                    typeof(string),
                    "ValidatePattern");
                SchemaProperties.ValidatePatternOptions = schema.AddDataProperty(
                    typeof(int),
                    "ValidatePatternOptions");
                SchemaProperties.ValidateRangeMin = schema.AddDataProperty(
                    typeof(int),
                    "ValidateRangeMin");
                SchemaProperties.ValidateRangeMax = schema.AddDataProperty(
                    typeof(int),
                    "ValidateRangeMax");
                SchemaProperties.ValidateLengthMin = schema.AddDataProperty(
                    typeof(int),
                    "ValidateLengthMin");
                SchemaProperties.ValidateLengthMax = schema.AddDataProperty(
                    typeof(int),
                    "ValidateLengthMax");
                SchemaProperties.IsMandatory = schema.AddDataProperty(
                    typeof(bool),
                    "IsMandatory");
                SchemaProperties.ASRDisplay = schema.AddDataProperty(
                    typeof(int),
                    "ASRDisplay");
                SchemaProperties.LIST_ParamSetFilter = schema.AddDataProperty(
                    typeof(string),
                    "LIST_ParamSetFilter");
                SchemaProperties.LIST_MandatoryParamSetFilter = schema.AddDataProperty(
                    typeof(string),
                    "LIST_MandatoryParamSetFilter");
                SchemaProperties.DefaultValue = schema.AddDataProperty(
                    typeof(string),
                    "DefaultValue");
                SchemaProperties.DefaultValueRawType = schema.AddDataProperty(
                    typeof(string),
                    "DefaultValueRawType");
                // The two long IDs are registered like the other fields, but their setters never
                // call SetData on these entries.
                SchemaProperties.MyParamProxy_ID = schema.AddDataProperty(
                    typeof(long),
                    "MyParamProxy_ID");
                SchemaProperties.MyScriptSpec_ID = schema.AddDataProperty(
                    typeof(long),
                    "MyScriptSpec_ID");
            }
        }

        /// <summary>
        /// Instance code reaching the schema through this override also triggers finishing, because
        /// it returns Schema and not RawSchema.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                return Schema;
            }
        }

        /// <summary>
        /// Same result as VirtualSchema, exposed without override for code holding the concrete
        /// type.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get
            {
                return Schema;
            }
        }

        /// <summary>
        /// Runs once before the type is first used and only creates the partial RawSchema;
        /// finishing waits for the first read of Schema.
        /// </summary>
        static ScriptParameter()
        {
            InitializeSchema();
        }


        /// <summary>
        /// Inheriting BaseEntity.SchemaProperties puts base and derived property handles under one
        /// class name. Every field here stays null until InitializeSchema(false) has run its
        /// finishing block.
        /// </summary>
        public class SchemaProperties : BaseEntity.SchemaProperties
        {
            public static SchemaDataProperty ParamType;
            public static SchemaDataProperty RawType;
            public static SchemaDataProperty IsArray;
            public static SchemaDataProperty Name;
            public static SchemaDataProperty Order;
            public static SchemaDataProperty Description;
            public static SchemaDataProperty GUID;
            public static SchemaDataProperty ValidateSet;
            public static SchemaDataProperty ASRChoiceRef;
            public static SchemaDataProperty ValidatePattern;
            public static SchemaDataProperty ValidatePatternOptions;
            public static SchemaDataProperty ValidateRangeMin;
            public static SchemaDataProperty ValidateRangeMax;
            public static SchemaDataProperty ValidateLengthMin;
            public static SchemaDataProperty ValidateLengthMax;
            public static SchemaDataProperty IsMandatory;
            public static SchemaDataProperty ASRDisplay;
            public static SchemaDataProperty LIST_ParamSetFilter;
            public static SchemaDataProperty LIST_MandatoryParamSetFilter;
            public static SchemaDataProperty DefaultValue;
            public static SchemaDataProperty DefaultValueRawType;
            public static SchemaDataProperty MyParamProxy_ID;
            public static SchemaDataProperty MyScriptSpec_ID;
        }

        #region Data Members

        /// <summary>
        /// The backing fields are protected, so derived types can read them, and hidden from the
        /// debugger so that only the public properties appear there.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected ParamType ParamType_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RawType_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool IsArray_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Name_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int Order_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Description_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string GUID_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ValidateSet_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ASRChoiceRef_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ValidatePattern_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int ValidatePatternOptions_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int ValidateRangeMin_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int ValidateRangeMax_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int ValidateLengthMin_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int ValidateLengthMax_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool IsMandatory_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int ASRDisplay_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string LIST_ParamSetFilter_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string LIST_MandatoryParamSetFilter_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string DefaultValue_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string DefaultValueRawType_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyParamProxy_ID_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyScriptSpec_ID_PROP;

        #endregion

        #endregion
    }
}
