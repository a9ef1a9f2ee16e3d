/*
 * Holds twelve values for a credential entity derived from BaseOwnedEntity: Username, Domain,
 * CredManKey, a PwdSource StoreMode, Owner, the IDLIST_ and RT_ prefixed values, and a NoExport
 * flag. Getters return protected backing fields. Each setter skips an unchanged value and
 * otherwise hands the new one to the matching SchemaDataProperty's SetData. The static constructor
 * creates only a partial schema, and the first Schema read finishes it on BaseOwnedEntity.Schema
 * and fills the SchemaProperties fields the setters call. Schema must therefore have been read
 * before a setter receives a changed value.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;

    using Com.JalteRix.Util.Entities.Framework;

    public class UserCredentials : BaseOwnedEntity
    {
        #region Member Variables

        /// <summary>
        /// Backing fields are hidden from debugger variable views. They are protected, so derived
        /// types can read them without the setters.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string Username_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string Domain_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string CredManKey_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected PwdSource StoreMode_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string RT_Password_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string RT_Domain_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string IDLIST_Tags_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string RT_LIST_TagNames_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string Owner_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected bool RT_RefMissing_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected string RT_RefErrorMsg_PROP;
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        protected bool NoExport_PROP;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Assigns fields directly, so construction makes no SetData calls and needs no finished
        /// schema. Every string starts as "" rather than null, both flags start false, and
        /// StoreMode starts as PwdSource.CredMan.
        /// </summary>
        public UserCredentials()
        {
            this.Username_PROP = "";
            this.Domain_PROP = "";
            this.CredManKey_PROP = "";
            this.StoreMode_PROP = PwdSource.CredMan;
            this.RT_Password_PROP = "";
            this.RT_Domain_PROP = "";
            this.IDLIST_Tags_PROP = "";
            this.RT_LIST_TagNames_PROP = "";
            this.Owner_PROP = "";
            this.RT_RefMissing_PROP = default(bool);
            this.RT_RefErrorMsg_PROP = "";
            this.NoExport_PROP = default(bool);
        }

        #endregion Constructors

        #region Factories

        /// <summary>
        /// Given to the EntitySchema constructor in InitializeSchema as the factory for blank
        /// UserCredentials instances.
        /// </summary>
        internal static UserCredentials CreateEntity()
        {
            return new UserCredentials();
        }

        #endregion Factories

        #region	Properties

        #region Username

        /// <summary>
        /// Each property in this class follows this pattern. Because string == compares by value,
        /// setting Username to "" on a new instance returns early. Setting it to null calls
        /// SetData, since "" == null is false.
        /// </summary>
        public string Username
        {
            get
            {
                return (this.Username_PROP);
            }
            set
            {
                if (this.Username_PROP == value)
                {
                    return;
                }
                // The field is not assigned here; the change goes to SchemaProperties.Username,
                // which is null until the schema is finished.
                SchemaProperties.Username.SetData(this, value);
            }
        }

        #endregion Username

        #region Domain

        public string Domain
        {
            get
            {
                return (this.Domain_PROP);
            }
            set
            {
                if (this.Domain_PROP == value)
                {
                    return;
                }
                SchemaProperties.Domain.SetData(this, value);
            }
        }

        #endregion Domain

        #region CredManKey

        public string CredManKey
        {
            get
            {
                return (this.CredManKey_PROP);
            }
            set
            {
                if (this.CredManKey_PROP == value)
                {
                    return;
                }
                SchemaProperties.CredManKey.SetData(this, value);
            }
        }

        #endregion CredManKey

        #region StoreMode

        /// <summary>
        /// Compared as an enum here, but registered in the schema with typeof(int) rather than
        /// typeof(PwdSource).
        /// </summary>
        public PwdSource StoreMode
        {
            get
            {
                return (this.StoreMode_PROP);
            }
            set
            {
                if (this.StoreMode_PROP == value)
                {
                    return;
                }
                SchemaProperties.StoreMode.SetData(this, value);
            }
        }

        #endregion StoreMode

        #region RT_Password

        public string RT_Password
        {
            get
            {
                return (this.RT_Password_PROP);
            }
            set
            {
                if (this.RT_Password_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_Password.SetData(this, value);
            }
        }

        #endregion RT_Password

        #region RT_Domain

        public string RT_Domain
        {
            get
            {
                return (this.RT_Domain_PROP);
            }
            set
            {
                if (this.RT_Domain_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_Domain.SetData(this, value);
            }
        }

        #endregion RT_Domain

        #region IDLIST_Tags

        /// <summary>
        /// Held as a single string, so the change check compares the whole text, and any character
        /// difference reaches SetData.
        /// </summary>
        public string IDLIST_Tags
        {
            get
            {
                return (this.IDLIST_Tags_PROP);
            }
            set
            {
                if (this.IDLIST_Tags_PROP == value)
                {
                    return;
                }
                SchemaProperties.IDLIST_Tags.SetData(this, value);
            }
        }

        #endregion IDLIST_Tags

        #region RT_LIST_TagNames

        public string RT_LIST_TagNames
        {
            get
            {
                return (this.RT_LIST_TagNames_PROP);
            }
            set
            {
                if (this.RT_LIST_TagNames_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_LIST_TagNames.SetData(this, value);
            }
        }

        #endregion RT_LIST_TagNames

        #region Owner

        /// <summary>
        /// Registered under "Owner" in this type's own schema, separately from whatever
        /// BaseOwnedEntity.Schema contributes.
        /// </summary>
        public string Owner
        {
            get
            {
                return (this.Owner_PROP);
            }
            set
            {
                if (this.Owner_PROP == value)
                {
                    return;
                }
                SchemaProperties.Owner.SetData(this, value);
            }
        }

        #endregion Owner

        #region RT_RefMissing

        /// <summary>
        /// Bool properties use the same check, so setting RT_RefMissing to false on a new instance
        /// makes no call.
        /// </summary>
        public bool RT_RefMissing
        {
            get
            {
                return (this.RT_RefMissing_PROP);
            }
            set
            {
                if (this.RT_RefMissing_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_RefMissing.SetData(this, value);
            }
        }

        #endregion RT_RefMissing

        #region RT_RefErrorMsg

        public string RT_RefErrorMsg
        {
            get
            {
                return (this.RT_RefErrorMsg_PROP);
            }
            set
            {
                if (this.RT_RefErrorMsg_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_RefErrorMsg.SetData(this, value);
            }
        }

        #endregion RT_RefErrorMsg

        #region NoExport

        public bool NoExport
        {
            get
            {
                return (this.NoExport_PROP);
            }
            set
            {
                if (this.NoExport_PROP == value)
                {
                    return;
                }
                SchemaProperties.NoExport.SetData(this, value);
            }
        }

        #endregion NoExport

        #endregion Properties

        #region Schema & Properties

        /// <summary>
        /// With partial true, from the static constructor, this only creates RawSchema when it is
        /// null. With partial false, from Schema, it also finishes the schema while
        /// RawSchema.Partial is set and registers the twelve properties, so later reads do not
        /// register them twice.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(UserCredentials), CreateEntity, "usercredentials", "UserCredentials");
            }

            if ((!partial) && (RawSchema.Partial))
            {
                // BaseOwnedEntity.Schema is read before finishing, so the parent schema is
                // requested first. The returned schema is the one the properties are added to.
                EntitySchema schema = RawSchema.FinishSchema(BaseOwnedEntity.Schema);

                SchemaProperties.Username = schema.AddDataProperty(typeof(string), "Username");
                SchemaProperties.Domain = schema.AddDataProperty(typeof(string), "Domain");
                SchemaProperties.CredManKey = schema.AddDataProperty(typeof(string), "CredManKey");
                SchemaProperties.StoreMode = schema.AddDataProperty(typeof(int), "StoreMode");
                SchemaProperties.RT_Password = schema.AddDataProperty(typeof(string), "RT_Password");
                SchemaProperties.RT_Domain = schema.AddDataProperty(typeof(string), "RT_Domain");
                SchemaProperties.IDLIST_Tags = schema.AddDataProperty(typeof(string), "IDLIST_Tags");
                SchemaProperties.RT_LIST_TagNames = schema.AddDataProperty(typeof(string), "RT_LIST_TagNames");
                SchemaProperties.Owner = schema.AddDataProperty(typeof(string), "Owner");
                SchemaProperties.RT_RefMissing = schema.AddDataProperty(typeof(bool), "RT_RefMissing");
                SchemaProperties.RT_RefErrorMsg = schema.AddDataProperty(typeof(string), "RT_RefErrorMsg");
                SchemaProperties.NoExport = schema.AddDataProperty(typeof(bool), "NoExport");
            }
        }

        /// <summary>
        /// Runs only the partial step; the finishing step, which reads the parent schema, waits for
        /// the first Schema read.
        /// </summary>
        static UserCredentials()
        {
            InitializeSchema();
        }

        /// <summary>
        /// The schema whether finished or not; reading it never triggers finishing.
        /// </summary>
        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// Every read calls InitializeSchema(false), which after the first completed build does
        /// nothing more than its checks.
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
        /// Overrides the base member, so a UserCredentials reached through a base-class reference
        /// reports this type's schema.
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
        /// Hides the base member with new. Through a BaseOwnedEntity reference, StaticSchema
        /// resolves to the base version, while VirtualSchema still gives this one.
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
        /// Extends the base SchemaProperties so inherited entries stay reachable here. The twelve
        /// fields are null until the schema is finished.
        /// </summary>
        public new class SchemaProperties : BaseOwnedEntity.SchemaProperties
        {
            public static SchemaDataProperty Username;
            public static SchemaDataProperty Domain;
            public static SchemaDataProperty CredManKey;
            public static SchemaDataProperty StoreMode;
            public static SchemaDataProperty RT_Password;
            public static SchemaDataProperty RT_Domain;
            public static SchemaDataProperty IDLIST_Tags;
            public static SchemaDataProperty RT_LIST_TagNames;
            public static SchemaDataProperty Owner;
            public static SchemaDataProperty RT_RefMissing;
            public static SchemaDataProperty RT_RefErrorMsg;
            public static SchemaDataProperty NoExport;
        }

        #endregion Schema & Properties
    }
}
