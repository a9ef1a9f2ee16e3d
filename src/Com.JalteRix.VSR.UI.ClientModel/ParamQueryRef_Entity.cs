/*
 * Defines an entity type derived from ParamValueItemImpl that carries fourteen values: seven
 * strings, six flags and one long. The static constructor only creates an unfinished EntitySchema.
 * The first read of Schema, VirtualSchema or StaticSchema finishes it on top of
 * ParamValueItemImpl.Schema and registers all fourteen values as data properties, keeping each
 * handle in SchemaProperties. Twelve setters send changed values through those handles' SetData,
 * while the MySelection_ID and IDLIST_MyMMInputRefs setters write their fields directly. Every
 * getter returns its backing field.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    ///<summary>
    ///VSR.UI.ClientModel
    ///<para>Entity 'paramqueryref'</para>
    ///<para>Class 'ParamQueryRef' schema definition</para>
    ///</summary>
    public class ParamQueryRef : ParamValueItemImpl
    {

        /////////////////////////////////////////////
        // Property Definitions
        /////////////////////////////////////////////
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string LIST_InputRefs_PROP;

        /// <summary>
        /// Backing fields from here down are hidden from debugger variable windows; the public
        /// properties of the same names show their values instead.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Editable_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ValInputNames_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_InputNames_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_QueryName_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_Realtime_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_Interactive_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_AutoLoad_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_IsValidator_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_Dynamic_PROP;

        /// <summary>
        /// Like every string field in this class, this starts as "" rather than null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_CachedKeySet_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_CachedDisplaySet_PROP;

        /// <summary>
        /// Written directly by the MySelection_ID setter, without a SetData call.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MySelection_ID_PROP;

        /// <summary>
        /// Kept as a single string rather than a collection; its setter, like that of
        /// MySelection_ID, assigns it directly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string IDLIST_MyMMInputRefs_PROP;

        /////////////////////////////////////////////
        // Ctor

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public ParamQueryRef()
        {
            // Every string starts as "", every flag as false and MySelection_ID as 0L, so a new
            // instance returns these defaults from all fourteen getters.
            LIST_InputRefs_PROP = "";
            Editable_PROP = false;
            ValInputNames_PROP = "";
            RT_InputNames_PROP = "";
            RT_QueryName_PROP = "";
            RT_Realtime_PROP = false;
            RT_Interactive_PROP = false;
            RT_AutoLoad_PROP = false;
            RT_IsValidator_PROP = false;
            RT_Dynamic_PROP = false;
            RT_CachedKeySet_PROP = "";
            RT_CachedDisplaySet_PROP = "";
            // 0L is the starting link value, so setting 0 on a fresh instance does nothing because
            // of the equality check in the setter.
            MySelection_ID_PROP = 0L;
            IDLIST_MyMMInputRefs_PROP = "";
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static ParamQueryRef CreateEntity()
        {
            return new ParamQueryRef();
        }

        /////////////////////////////////////////////
        // Non-association properties

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public string LIST_InputRefs
        {
            get
            {
                return LIST_InputRefs_PROP;
            }
            set
            {
                // Strings are compared by content, so assigning an equal string built elsewhere
                // also returns early. Null differs from the default "" and is passed on.
                if (LIST_InputRefs_PROP == value)
                {
                    return;
                }
                // The setter leaves LIST_InputRefs_PROP untouched; SetData receives the entity and
                // the new value. SchemaProperties.LIST_InputRefs is null until Schema has been
                // read once, so that read must come first.
                SchemaProperties.LIST_InputRefs.SetData(this, value);

            }
        } //-- string

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public bool Editable
        {
            get
            {
                return Editable_PROP;
            }
            set
            {
                // For flags, the check means only a real change reaches SetData: on a new
                // instance, Editable = false returns here, while Editable = true goes on.
                if (Editable_PROP == value)
                {
                    return;
                }
                SchemaProperties.Editable.SetData(this, value);

            }
        } //-- bool

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public string ValInputNames
        {
            get
            {
                return ValInputNames_PROP;
            }
            set
            {
                if (ValInputNames_PROP == value)
                {
                    return;
                }
                SchemaProperties.ValInputNames.SetData(this, value);

            }
        } //-- string

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public string RT_InputNames
        {
            get
            {
                return RT_InputNames_PROP;
            }
            set
            {
                if (RT_InputNames_PROP == value)
                {
                    return;
                }
                // RT_InputNames and ValInputNames are distinct properties with distinct handles,
                // so a change to one reaches SetData only for that one.
                SchemaProperties.RT_InputNames.SetData(this, value);

            }
        } //-- string

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public string RT_QueryName
        {
            get
            {
                // Getters do no schema work, so they can be used before Schema has been read, and
                // they return the constructor defaults until a value is set.
                return RT_QueryName_PROP;
            }
            set
            {
                if (RT_QueryName_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_QueryName.SetData(this, value);

            }
        } //-- string

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public bool RT_Realtime
        {
            get
            {
                return RT_Realtime_PROP;
            }
            set
            {
                if (RT_Realtime_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_Realtime.SetData(this, value);

            }
        } //-- bool

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public bool RT_Interactive
        {
            get
            {
                return RT_Interactive_PROP;
            }
            set
            {
                if (RT_Interactive_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_Interactive.SetData(this, value);

            }
        } //-- bool

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public bool RT_AutoLoad
        {
            get
            {
                return RT_AutoLoad_PROP;
            }
            set
            {
                if (RT_AutoLoad_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_AutoLoad.SetData(this, value);

            }
        } //-- bool

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public bool RT_IsValidator
        {
            get
            {
                return RT_IsValidator_PROP;
            }
            set
            {
                if (RT_IsValidator_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_IsValidator.SetData(this, value);

            }
        } //-- bool

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public bool RT_Dynamic
        {
            get
            {
                return RT_Dynamic_PROP;
            }
            set
            {
                if (RT_Dynamic_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_Dynamic.SetData(this, value);

            }
        } //-- bool

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public string RT_CachedKeySet
        {
            get
            {
                return RT_CachedKeySet_PROP;
            }
            set
            {
                if (RT_CachedKeySet_PROP == value)
                {
                    return;
                }
                // RT_CachedKeySet and RT_CachedDisplaySet are separate strings with separate
                // schema handles; setting one never touches the other.
                SchemaProperties.RT_CachedKeySet.SetData(this, value);

            }
        } //-- string

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public string RT_CachedDisplaySet
        {
            get
            {
                return RT_CachedDisplaySet_PROP;
            }
            set
            {
                if (RT_CachedDisplaySet_PROP == value)
                {
                    return;
                }
                // This is the last of the twelve data setters that delegate to SetData.
                SchemaProperties.RT_CachedDisplaySet.SetData(this, value);

            }
        } //-- string

        /////////////////////////////////////////////
        // Associations
        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public virtual long MySelection_ID
        {
            get
            {
                return MySelection_ID_PROP;
            }
            set
            {
                if (MySelection_ID_PROP == value)
                {
                    return;
                }
                // Unlike the data setters above, this stores the value directly, so it does not
                // need SchemaProperties.MySelection_ID and works even before Schema has been read.
                MySelection_ID_PROP = value;
            }
        } //-- SingleRowQuery[]

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public virtual string IDLIST_MyMMInputRefs
        {
            get
            {
                return IDLIST_MyMMInputRefs_PROP;
            }
            set
            {
                if (IDLIST_MyMMInputRefs_PROP == value)
                {
                    return;
                }
                // Stores the string as given, null included, with no SetData call; on a new
                // instance, setting "" does nothing.
                IDLIST_MyMMInputRefs_PROP = value;
            }
        } //-- ParamMMRef

        /////////////////////////////////////////////
        // Schema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            // The static constructor comes through here with partial set to true, so only this
            // null check and creation run then; the property list below waits for the first Schema
            // read.
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ParamQueryRef), CreateEntity, "paramqueryref", "ParamQueryRef");
            }
            // Runs only for a Schema read while RawSchema still reports Partial; the static
            // constructor's call never reaches here.
            if (!partial && RawSchema.Partial)
            {
                // The finished schema is built on ParamValueItemImpl.Schema, and the object
                // FinishSchema returns receives every AddDataProperty call below.
                EntitySchema schema = RawSchema.FinishSchema(ParamValueItemImpl.Schema);
                // Each call registers one name with its type, and the returned handle is stored
                // under the same name in SchemaProperties, where the matching setter reads it.
                SchemaProperties.LIST_InputRefs = schema.
                  AddDataProperty(typeof(string), "LIST_InputRefs");
                SchemaProperties.Editable = schema.
                  AddDataProperty(typeof(bool), "Editable");
                SchemaProperties.ValInputNames = schema.
                  AddDataProperty(typeof(string), "ValInputNames");
                SchemaProperties.RT_InputNames = schema.
                  AddDataProperty(typeof(string), "RT_InputNames");
                SchemaProperties.RT_QueryName = schema.
                  AddDataProperty(typeof(string), "RT_QueryName");
                SchemaProperties.RT_Realtime = schema.
                  AddDataProperty(typeof(bool), "RT_Realtime");
                SchemaProperties.RT_Interactive = schema.
                  AddDataProperty(typeof(bool), "RT_Interactive");
                SchemaProperties.RT_AutoLoad = schema.
                  AddDataProperty(typeof(bool), "RT_AutoLoad");
                SchemaProperties.RT_IsValidator = schema.
                  AddDataProperty(typeof(bool), "RT_IsValidator");
                SchemaProperties.RT_Dynamic = schema.
                  AddDataProperty(typeof(bool), "RT_Dynamic");
                SchemaProperties.RT_CachedKeySet = schema.
                  AddDataProperty(typeof(string), "RT_CachedKeySet");
                SchemaProperties.RT_CachedDisplaySet = schema.
                  AddDataProperty(typeof(string), "RT_CachedDisplaySet");
                // MySelection_ID and IDLIST_MyMMInputRefs are registered like the others, even
                // though their setters bypass SetData.
                SchemaProperties.MySelection_ID = schema.
                  AddDataProperty(typeof(long), "MySelection_ID");
                // This is the fourteenth registration, matching the fourteen handle fields in
                // SchemaProperties.
                SchemaProperties.IDLIST_MyMMInputRefs = schema.
                  AddDataProperty(typeof(string), "IDLIST_MyMMInputRefs");

            }
        }
        //-- InitializeSchema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        static ParamQueryRef()
        {
            // Runs once before first use of the type, creating RawSchema but leaving it
            // unfinished.
            InitializeSchema();
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static EntitySchema RawSchema
        {
            get;
            private set;
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public static EntitySchema Schema
        {
            get
            {
                // Every read passes partial as false, so the first read finishes the schema and
                // fills SchemaProperties. Later reads skip creation because RawSchema is already
                // set.
                InitializeSchema(partial: false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                // Virtual dispatch lets a base-typed reference reach this type's finished schema.
                return Schema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get
            {
                // Returns the same static Schema as VirtualSchema, without virtual dispatch.
                return Schema;
            }
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public new class SchemaProperties : ParamValueItemImpl.SchemaProperties
        {
            /////////////////////////////////////////////
            // Schema Properties
            public static SchemaDataProperty LIST_InputRefs;
            /// <summary>
            /// Like LIST_InputRefs above, this handle and every one below it stays null until the
            /// first Schema read finishes the schema.
            /// </summary>
            public static SchemaDataProperty Editable;
            public static SchemaDataProperty ValInputNames;
            public static SchemaDataProperty RT_InputNames;
            public static SchemaDataProperty RT_QueryName;
            public static SchemaDataProperty RT_Realtime;
            public static SchemaDataProperty RT_Interactive;
            public static SchemaDataProperty RT_AutoLoad;
            public static SchemaDataProperty RT_IsValidator;
            public static SchemaDataProperty RT_Dynamic;
            public static SchemaDataProperty RT_CachedKeySet;
            public static SchemaDataProperty RT_CachedDisplaySet;
            /// <summary>
            /// Assigned during finishing but not read by the MySelection_ID setter in this class.
            /// </summary>
            public static SchemaDataProperty MySelection_ID;
            public static SchemaDataProperty IDLIST_MyMMInputRefs;

        }
        //-- SchemaProperties


    } //-- ParamQueryRef


} //-- namespace
