/*
 * Adds a source string and a long-valued MyRoleRestriction_ID to the base connection entity and,
 * unlike its siblings here, gives its schema a factory. CreateEntity is passed to the EntitySchema
 * constructor, so code holding only the schema has a way to build new instances. Reads and writes
 * otherwise follow the parent's field-then-descriptor pattern, with the schema finished on the
 * first Schema read.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using System.Resources;
    using Com.JalteRix.Util.Entities.Framework;

    public class IConnectInstance : IConnect
    {
        #region Backing members
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_Source_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyRoleRestriction_ID_PROP = 0;
        #endregion

        #region Constructors
        /// <summary>
        /// Passed to EntitySchema as a method group below; it only calls the public parameterless
        /// constructor.
        /// </summary>
        internal static IConnectInstance CreateEntity() 
        {
            return new IConnectInstance();
        }

        public IConnectInstance () 
            : base()
        {
        }
        #endregion

        #region Properties
        public string RT_Source 
        { 
            get 
            {
                return RT_Source_PROP;
            } 
            set 
            {
                if (RT_Source_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_Source.SetData(this, value);
            }
        }
        /// <summary>
        /// The only virtual property in these entities, so a subclass can replace both accessors;
        /// the default of 0 stays until a different value is set through the descriptor.
        /// </summary>
        public virtual long MyRoleRestriction_ID 
        { 
            get 
            {
                return MyRoleRestriction_ID_PROP;
            } 
            set 
            {
                if (MyRoleRestriction_ID_PROP == value)
                {
                    return;
                }
                SchemaProperties.MyRoleRestriction_ID.SetData(this, value);
            }
        }
        #endregion
        #region Schema

        #pragma warning disable 0109
        public new class SchemaProperties : IConnect.SchemaProperties
        {
            #region Schema properties
            public static new SchemaDataProperty RT_Source;
            public static new SchemaDataProperty MyRoleRestriction_ID;
            #endregion
        }
        #pragma warning restore 0109

        internal new static EntitySchema RawSchema {get; private set;}
        public new static EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get { return Schema; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema
        {
            get { return Schema; }
        }

        static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                // CreateEntity here is the only non-null factory among these entity schemas; the
                // other classes pass null.
                RawSchema = new EntitySchema(typeof(IConnectInstance), CreateEntity, "iconnectinstance", "IConnectInstance");
            }

            if (!partial && RawSchema.Partial)
            {
                // Reading IConnect.Schema finishes the parent first; this schema does not pass
                // through IConnectSettings, so it gains neither RT_StatusInfo nor CredUser.
                EntitySchema schema = RawSchema.FinishSchema(IConnect.Schema);

                SchemaProperties.RT_Source = schema.AddDataProperty(typeof(string), "RT_Source");
                SchemaProperties.MyRoleRestriction_ID = schema.AddDataProperty(typeof(long), "MyRoleRestriction_ID");
            }
        }

        static IConnectInstance()
        {
            InitializeSchema();
        }
        #endregion
    }
}
