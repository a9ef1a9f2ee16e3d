/*
 * A claim-to-role assignment record holding claim type/value pairs, a second pair, a name, a
 * domain, a scope, a colour and the id of a role. Every value except Role_ID is read from its
 * protected field and changed through a schema data property. Role_ID writes its field directly.
 * As with the other entities, the static constructor creates only the bare schema record. The
 * first read of Schema finishes it on top of BaseEntity.Schema and fills SchemaProperties, and the
 * setters need that to have happened.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class RoleAssignment : BaseEntity
    {
        /// <summary>
        /// Backing fields for the public properties: getters return these directly, and only
        /// Role_ID's setter writes its field itself.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ClaimType_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ClaimValue_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ClaimType2_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ClaimValue2_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_IDLIST_ActionIDs_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ClaimName_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Domain_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected ClaimScope Scope_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected TileColors TeamColor_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long Role_ID_PROP;
        /// <summary>
        /// Strings start as empty, not null, so a new assignment returns "" from every string
        /// getter. Scope starts as ClaimsBased, TeamColor as colChewbacca and Role_ID as 0.
        /// </summary>
        public RoleAssignment()
        {
            ClaimType_PROP = "";
            ClaimValue_PROP = "";
            ClaimType2_PROP = "";
            ClaimValue2_PROP = "";
            RT_IDLIST_ActionIDs_PROP = "";
            ClaimName_PROP = "";
            Domain_PROP = "";
            Scope_PROP = ClaimScope.ClaimsBased;
            TeamColor_PROP = TileColors.colChewbacca;
            Role_ID_PROP = 0;
        }
        internal static RoleAssignment CreateEntity()
        {
            return new RoleAssignment();
        }
        public string ClaimType
        {
            get
            {
                return ClaimType_PROP;
            }
            set
            {
                // String == compares by value, so assigning an equal string does nothing;
                // assigning null when the field holds "" counts as a change and reaches SetData.
                if (ClaimType_PROP == value) return;
                SchemaProperties.ClaimType.SetData(this, value);
            }
        }
        public string ClaimValue
        {
            get
            {
                return ClaimValue_PROP;
            }
            set
            {
                if (ClaimValue_PROP == value) return;
                SchemaProperties.ClaimValue.SetData(this, value);
            }
        }
        public string ClaimType2
        {
            get
            {
                return ClaimType2_PROP;
            }
            set
            {
                if (ClaimType2_PROP == value) return;
                SchemaProperties.ClaimType2.SetData(this, value);
            }
        }
        public string ClaimValue2
        {
            get
            {
                return ClaimValue2_PROP;
            }
            set
            {
                if (ClaimValue2_PROP == value) return;
                SchemaProperties.ClaimValue2.SetData(this, value);
            }
        }
        public string RT_IDLIST_ActionIDs
        {
            get
            {
                return RT_IDLIST_ActionIDs_PROP;
            }
            set
            {
                // Same rule as the other string setters: only an actual change in the text reaches
                // SetData.
                if (RT_IDLIST_ActionIDs_PROP == value) return;
                SchemaProperties.RT_IDLIST_ActionIDs.SetData(this, value);
            }
        }
        public string ClaimName
        {
            get
            {
                return ClaimName_PROP;
            }
            set
            {
                if (ClaimName_PROP == value) return;
                SchemaProperties.ClaimName.SetData(this, value);
            }
        }
        public string Domain
        {
            get
            {
                return Domain_PROP;
            }
            set
            {
                if (Domain_PROP == value) return;
                SchemaProperties.Domain.SetData(this, value);
            }
        }
        public ClaimScope Scope
        {
            get
            {
                return Scope_PROP;
            }
            set
            {
                // Enum values compare by their underlying value, so setting the same scope again
                // returns without calling SetData.
                if (Scope_PROP == value) return;
                SchemaProperties.Scope.SetData(this, value);
            }
        }
        public TileColors TeamColor
        {
            get
            {
                return TeamColor_PROP;
            }
            set
            {
                if (TeamColor_PROP == value) return;
                SchemaProperties.TeamColor.SetData(this, value);
            }
        }
        /// <summary>
        /// Unlike the other properties, this setter stores the value in the field itself and does
        /// not call SetData. It is also virtual, so a derived class can change how the id is read
        /// or written.
        /// </summary>
        public virtual long Role_ID
        {
            get
            {
                return Role_ID_PROP;
            }
            set
            {
                if (Role_ID_PROP == value) return;
                Role_ID_PROP = value;
            }
        }
        /// <summary>
        /// Partial mode only creates the RawSchema record; the properties are registered later, on
        /// the first read of Schema.
        /// </summary>
        static RoleAssignment()
        {
            InitializeSchema(partial: true);
        }
        internal static EntitySchema RawSchema { get; private set; }
        public static EntitySchema Schema
        {
            get
            {
                // Every read calls the finishing step; the RawSchema.Partial check inside
                // InitializeSchema decides whether the registration actually runs.
                InitializeSchema(@partial: false);
                return RawSchema;
            }
        }
        /// <summary>
        /// Lets code that holds only a BaseEntity reference get this type's finished schema.
        /// </summary>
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
        static void InitializeSchema(bool @partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(RoleAssignment), CreateEntity, "roleassignment", "RoleAssignment");
            }
            // Registration runs only for a non-partial call on a schema still marked partial; the
            // static constructor's call never gets past this check.
            if (!@partial && RawSchema.Partial)
            {
                // Reading BaseEntity.Schema makes sure the base schema is finished before this one
                // is built on it.
                EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);
                SchemaProperties.ClaimType = schema.AddDataProperty(typeof(string), "ClaimType");
                SchemaProperties.ClaimValue = schema.AddDataProperty(typeof(string), "ClaimValue");
                SchemaProperties.ClaimType2 = schema.AddDataProperty(typeof(string), "ClaimType2");
                SchemaProperties.ClaimValue2 = schema.AddDataProperty(typeof(string), "ClaimValue2");
                SchemaProperties.RT_IDLIST_ActionIDs = schema.AddDataProperty(typeof(string), "RT_IDLIST_ActionIDs");
                SchemaProperties.ClaimName = schema.AddDataProperty(typeof(string), "ClaimName");
                SchemaProperties.Domain = schema.AddDataProperty(typeof(string), "Domain");
                // Scope and TeamColor are registered as int, not as their enum types, so the
                // schema describes them as integer values.
                SchemaProperties.Scope = schema.AddDataProperty(typeof(int), "Scope");
                SchemaProperties.TeamColor = schema.AddDataProperty(typeof(int), "TeamColor");
                // Role_ID is registered as a long data property, but its setter never goes through
                // this entry.
                SchemaProperties.Role_ID = schema.AddDataProperty(typeof(long), "Role_ID");
            }
        }
        /// <summary>
        /// Hides the base SchemaProperties but derives from it, so the inherited base entries stay
        /// reachable here.
        /// </summary>
        new public class SchemaProperties : BaseEntity.SchemaProperties
        {
            public static SchemaDataProperty ClaimType;
            public static SchemaDataProperty ClaimValue;
            public static SchemaDataProperty ClaimType2;
            public static SchemaDataProperty ClaimValue2;
            public static SchemaDataProperty RT_IDLIST_ActionIDs;
            public static SchemaDataProperty ClaimName;
            public static SchemaDataProperty Domain;
            public static SchemaDataProperty Scope;
            public static SchemaDataProperty TeamColor;
            public static SchemaDataProperty Role_ID;
        }
    }
}
