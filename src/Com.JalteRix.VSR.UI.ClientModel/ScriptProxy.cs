/*
 * Adds tag, lock, owner and last-edited data to the Proxy entity, using the same pattern as the
 * other entities here. Setters ignore equal values and send any other value to the matching
 * SchemaProperties entry's SetData. The static constructor creates a partial schema, and the first
 * read of Schema finishes it against Proxy.Schema and fills SchemaProperties.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System;
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    public class ScriptProxy 
        : Proxy
    {

        /// <summary>
        /// Only this type's own fields are set here; LastEdited starts as default(DateTime), which
        /// is DateTime.MinValue.
        /// </summary>
        public ScriptProxy()
        {
            IDLIST_Tags_PROP = @"";
            Locked_PROP = false;
            LockOwner_PROP = @"";
            Owner_PROP = @"";
            LastEdited_PROP = default(DateTime);
        }

        #region Internal Methods

        /// <summary>
        /// This factory is passed to the EntitySchema constructor so the schema can create
        /// ScriptProxy instances.
        /// </summary>
        internal static ScriptProxy CreateEntity()
        {
            return new ScriptProxy();
        }

        #endregion

        #region Public Properties

        public string IDLIST_Tags
        {
            get
            {
                return IDLIST_Tags_PROP;
            }

            set
            {
                // Because string == compares by value, null differs from the initial empty string
                // and is passed on to SetData.
                if (IDLIST_Tags_PROP == value)
                {
                    return;
                }

                SchemaProperties.IDLIST_Tags.SetData(this, value);
            }
        }

        public bool Locked
        {
            get
            {
                return Locked_PROP;
            }

            set
            {
                // Setting false on a new instance is skipped, as the field already starts as
                // false.
                if (Locked_PROP == value)
                {
                    return;
                }

                SchemaProperties.Locked.SetData(this, value);
            }
        }

        public string LockOwner
        {
            get
            {
                return LockOwner_PROP;
            }

            set
            {
                if (LockOwner_PROP == value)
                {
                    return;
                }

                SchemaProperties.LockOwner.SetData(this, value);
            }
        }

        public string Owner
        {
            get
            {
                return Owner_PROP;
            }

            set
            {
                if (Owner_PROP == value)
                {
                    return;
                }

                SchemaProperties.Owner.SetData(this, value);
            }
        }

        public DateTime LastEdited
        {
            get
            {
                return LastEdited_PROP;
            }

            set
            {
                // DateTime == compares ticks only, so a value with the same ticks but a different
                // Kind counts as equal and SetData is not called.
                if (LastEdited_PROP == value)
                {
                    return;
                }

                SchemaProperties.LastEdited.SetData(this, value);
            }
        }
        #endregion

        #region Schema

        public static EntitySchema Schema
        {
            get
            {
                // Reading Schema finishes the base Proxy schema first through
                // FinishSchema(Proxy.Schema), then registers the five properties below.
                InitializeSchema(false); // the public one ensures that schema relationships are finished

                return RawSchema;
            }
        }

        internal static EntitySchema RawSchema
        {
            get;
            private set;
        }

        /// <summary>
        /// With the default argument only RawSchema is created; passing false also finishes it and
        /// assigns the SchemaProperties fields.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ScriptProxy),
                    CreateEntity,
                    "scriptproxy",
                    "ScriptProxy");
            }

            if (!partial && RawSchema.Partial)
            {
                // The properties are added to the schema that FinishSchema returns, and each
                // handle is kept for the matching setter.
                EntitySchema schema = RawSchema.FinishSchema(Proxy.Schema);

                SchemaProperties.IDLIST_Tags = schema.AddDataProperty(
                    typeof(string),
                    "IDLIST_Tags");
                SchemaProperties.Locked = schema.AddDataProperty(
                    typeof(bool),
                    "Locked");
                SchemaProperties.LockOwner = schema.AddDataProperty(
                    typeof(string),
                    "LockOwner");
                SchemaProperties.Owner = schema.AddDataProperty(
                    typeof(string),
                    "Owner");
                SchemaProperties.LastEdited = schema.AddDataProperty(
                    typeof(DateTime),
                    "LastEdited");
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                return Schema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get
            {
                return Schema;
            }
        }

        /// <summary>
        /// Only the partial schema is built when the type is first used; finishing waits for the
        /// first read of Schema.
        /// </summary>
        static ScriptProxy()
        {
            InitializeSchema();
        }


        /// <summary>
        /// Inheriting Proxy.SchemaProperties keeps the base handles reachable through this nested
        /// class. These five fields stay null until finishing runs.
        /// </summary>
        public class SchemaProperties : Proxy.SchemaProperties
        {
            public static SchemaDataProperty IDLIST_Tags;
            public static SchemaDataProperty Locked;
            public static SchemaDataProperty LockOwner;
            public static SchemaDataProperty Owner;
            public static SchemaDataProperty LastEdited;
        }

        #region Data Members

        /// <summary>
        /// These protected fields back the public properties and are hidden from the debugger.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string IDLIST_Tags_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Locked_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string LockOwner_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Owner_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected DateTime LastEdited_PROP;

        #endregion

        #endregion

       
    }
}
