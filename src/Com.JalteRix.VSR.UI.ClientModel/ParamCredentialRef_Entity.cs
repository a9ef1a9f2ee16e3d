/*
 * Defines an entity type derived from ParamValueItemImpl that holds a credential name and a
 * numeric link field, with a schema built in two stages. The static constructor only creates the
 * unfinished schema. The first read of Schema, VirtualSchema or StaticSchema finishes it on top of
 * ParamValueItemImpl.Schema and registers both values as data properties. CredName changes go
 * through the registered property's SetData, while MyUserCredential_ID is written straight to its
 * field even though it is also registered.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    ///<summary>
    ///VSR.UI.ClientModel
    ///<para>Entity 'paramcredentialref'</para>
    ///<para>Class 'ParamCredentialRef' schema definition</para>
    ///</summary>
    public class ParamCredentialRef : ParamValueItemImpl
    {

        /////////////////////////////////////////////
        // Property Definitions
        /////////////////////////////////////////////
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string CredName_PROP;

        /// <summary>
        /// Stored directly by its setter, so in this class it changes without a SetData call.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyUserCredential_ID_PROP;

        /////////////////////////////////////////////
        // Ctor

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public ParamCredentialRef()
        {
            // A new instance returns "" from CredName and 0 from MyUserCredential_ID until a value
            // is set.
            CredName_PROP = "";
            MyUserCredential_ID_PROP = 0L;
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static ParamCredentialRef CreateEntity()
        {
            return new ParamCredentialRef();
        }

        /////////////////////////////////////////////
        // Non-association properties

        /// <summary>
        /// Created by CodeGenerator
        /// <para>NOT_SPECIFIED</para>
        /// </summary>
        public string CredName
        {
            get
            {
                return CredName_PROP;
            }
            set
            {
                // Equal values return early, so assigning the current name causes no SetData call;
                // null and "" count as different.
                if (CredName_PROP == value)
                {
                    return;
                }
                // SchemaProperties.CredName is assigned only when the schema is finished, so
                // Schema must have been read before a new name is set here.
                SchemaProperties.CredName.SetData(this, value);

            }
        } //-- string

        /////////////////////////////////////////////
        // Associations
        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public virtual long MyUserCredential_ID
        {
            get
            {
                return MyUserCredential_ID_PROP;
            }
            set
            {
                // On a fresh instance, setting 0 returns here and changes nothing, while setting
                // 42 stores 42 directly on the next line.
                if (MyUserCredential_ID_PROP == value)
                {
                    return;
                }
                MyUserCredential_ID_PROP = value;
            }
        } //-- UserCredential

        /////////////////////////////////////////////
        // Schema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ParamCredentialRef), CreateEntity, "paramcredentialref", "ParamCredentialRef");
            }
            if (!partial && RawSchema.Partial)
            {
                // FinishSchema returns the schema that the two data properties are added to. The
                // handles are stored in SchemaProperties, where the setters read them.
                EntitySchema schema = RawSchema.FinishSchema(ParamValueItemImpl.Schema);
                SchemaProperties.CredName = schema.
                  AddDataProperty(typeof(string), "CredName");
                SchemaProperties.MyUserCredential_ID = schema.
                  AddDataProperty(typeof(long), "MyUserCredential_ID");

            }
        }
        //-- InitializeSchema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        static ParamCredentialRef()
        {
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
                InitializeSchema(partial: false);
                return RawSchema;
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
        /// Created by CodeGenerator
        /// </summary>
        public new class SchemaProperties : ParamValueItemImpl.SchemaProperties
        {
            /////////////////////////////////////////////
            // Schema Properties
            public static SchemaDataProperty CredName;
            /// <summary>
            /// Assigned by InitializeSchema alongside CredName; the MyUserCredential_ID setter does
            /// not use it.
            /// </summary>
            public static SchemaDataProperty MyUserCredential_ID;
        }
        //-- SchemaProperties


    } //-- ParamCredentialRef


} //-- namespace
