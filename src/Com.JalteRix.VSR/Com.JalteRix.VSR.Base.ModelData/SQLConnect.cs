/*
 * Defines an entity that holds a connection string and a link to a user credential, stored only as
 * the credential's numeric ID. Each setter returns early on an unchanged value and otherwise hands
 * the value to the matching SchemaProperties entry's SetData, rather than writing the backing
 * field itself. The schema is built in two steps. The static constructor creates a partial schema,
 * and the first read of Schema finishes it against the IConnectCred schema and fills the
 * SchemaProperties fields that the setters and navigation need.
 */
using System.Diagnostics;
using System.Timers;
using Framework = Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.Base.ModelData
{
    public class SQLConnect : IConnectCred
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ConnectionString_PROP;
        /// <summary>
        /// Holds only the linked credential's ID, where 0 means nothing is linked. Its name is
        /// passed as a plain string to AddNavLProperty, so renaming the field does not update that
        /// argument.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyUserCredential_ID_PROP;

        public SQLConnect()
            : base()
        { 
            ConnectionString_PROP = "";
            MyUserCredential_ID_PROP = 0;
        }

        internal static SQLConnect CreateEntity()
        {
            return new SQLConnect();
        }

        public virtual string ConnectionString
        {
            get { return ConnectionString_PROP; }
            set
            {
                // Equal values return here, so SetData runs only on a real change. Within this
                // class SchemaProperties.ConnectionString is assigned only in
                // InitializeSchema(false), so it stays null until Schema has been read.
                if (ConnectionString_PROP == value)
                    return;
                SchemaProperties.ConnectionString.SetData(this, value);
            }
        }

        public virtual UserCredentials MyUserCredential
        {
            get { return GetMyUserCredential(); }
            set { SetMyUserCredential(value); }
        }

        public virtual UserCredentials GetMyUserCredential()
        {
            // Resolves the credential from the stored ID through the navigation property. The
            // result then goes through the overridable filter, which returns it unchanged here.
            UserCredentials result = base.Navigate1<UserCredentials>(UserCredentials.Schema, SchemaProperties.MyUserCredential);
            result = FilterGetMyUserCredential(result);
            return result;
        }

        protected virtual UserCredentials FilterGetMyUserCredential(UserCredentials result)
        {
            return result;
        }

        public virtual void SetMyUserCredential(UserCredentials value)
        {
            // Only the ID is kept. Null stores 0, and a credential with ID 42 stores 42, which
            // reaches SetData only if the current ID is not already 42.
            MyUserCredential_ID = value == null ? 0L : value.ID;
        }

        public virtual long MyUserCredential_ID
        {
            get { return MyUserCredential_ID_PROP; }
            set
            {
                // The explicit cast below requires the navigation property object to also be a
                // SchemaDataProperty at run time; otherwise it throws InvalidCastException.
                if (MyUserCredential_ID_PROP == value)
                    return;
                ((Framework.SchemaDataProperty)SchemaProperties.MyUserCredential).SetData(this, value);
            }
        }

        internal static Framework.EntitySchema RawSchema { get; private set; }

        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
                RawSchema = new Framework.EntitySchema(typeof(SQLConnect), new Framework.EntitySchema.CreationDelegate(CreateEntity), "sqlconnect", "SQLConnect");
            if (!partial && RawSchema.Partial)  // double check incase of concurrency
            {
                Framework.EntitySchema mySchema = RawSchema.FinishSchema(IConnectCred.Schema);
                SchemaProperties.ConnectionString = mySchema.AddDataProperty(typeof(string), "ConnectionString");
                SchemaProperties.MyUserCredential = mySchema.AddNavLProperty("MyUserCredential", UserCredentials.RawSchema, "MyUserCredential_ID_PROP");
            }
        }

        static SQLConnect()
        {
            InitializeSchema(true);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override Framework.EntitySchema VirtualSchema { get { return Schema; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Framework.EntitySchema StaticSchema { get { return Schema; } }

        public static Framework.EntitySchema Schema
        {
            get
            {
                // This runs on every read. It is the step that registers ConnectionString and
                // MyUserCredential, so it must happen before either setter is used.
                InitializeSchema(false);
                return RawSchema;
            }
        }

        /// <summary>
        /// Falls back to CredUser when no credential is linked. Each read navigates again instead
        /// of caching the credential.
        /// </summary>
        public override string RT_DisplayValue { get { UserCredentials cred = MyUserCredential; return cred == null ? CredUser : cred.DisplayName; } }


        public class SchemaProperties : IConnectCred.SchemaProperties
        {
            public static Framework.SchemaDataProperty ConnectionString;
            public static Framework.SchemaNavLProperty MyUserCredential;
        };

    }
}
