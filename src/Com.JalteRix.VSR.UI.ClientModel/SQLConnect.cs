/*
 * Models a remote-connection entity that holds a connection string and the id of its user
 * credential, derived from IConnectCred and described by an EntitySchema that is completed lazily.
 * The static constructor creates only a partial schema. The first read of Schema, VirtualSchema or
 * StaticSchema finishes it against IConnectCred.Schema and fills the SchemaProperties descriptors.
 * ConnectionString changes go through its descriptor, so that descriptor has to exist before the
 * first write; MyUserCredential_ID does not depend on it.
 */
namespace Com.JalteRix.VSR.UI.ClientModel {
    using System.Diagnostics;
    using Com.JalteRix.Util;
    using Com.JalteRix.Util.Entities.Framework;
    
    
    public class SQLConnect : IConnectCred {
        
        #region Backing properties 
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ConnectionString_PROP;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyUserCredential_ID_PROP;
        
        #endregion Backing properties
        
        public SQLConnect() {
            ConnectionString_PROP = "";
            MyUserCredential_ID_PROP = 0;
        }
        
        /// <summary>
        /// Hides the base factory with new; InitializeSchema hands this method to EntitySchema as
        /// the way to build blank SQLConnect instances.
        /// </summary>
        new internal static SQLConnect CreateEntity() {
            return new SQLConnect();
        }
        
        #region Public properties

        /// <summary>
        ///  Строка соединения с удаленной системой
        /// </summary>
        public string ConnectionString {
            get { return ConnectionString_PROP; }
            set {
                // Assigning the current value returns early, so for example setting "" on a new
                // instance makes no SetData call.
                if (ConnectionString_PROP == value) {
                    return;
                }
                // The value goes to the schema descriptor rather than straight into
                // ConnectionString_PROP, and that descriptor stays null until
                // InitializeSchema(partial: false) has run.
                Com.JalteRix.VSR.UI.ClientModel.SQLConnect.SchemaProperties.ConnectionString.SetData(this, value);
            }
        }
        
        /// <summary>
        ///  Пользователь этого соединения
        /// </summary>
        public virtual long MyUserCredential_ID {
            get { return MyUserCredential_ID_PROP; }
            set {
                if (MyUserCredential_ID_PROP == value) {
                    return;
                }
                // Unlike ConnectionString, this setter writes the backing field itself and does
                // not touch SchemaProperties.MyUserCredential_ID.
                this.MyUserCredential_ID_PROP = value;
            }
        }
        
        #endregion Public properties
        
        #region Schema

        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// With partial true it only creates RawSchema when missing. With partial false it also
        /// finishes a still-partial schema and registers both data properties under the same names
        /// as the public properties.
        /// </summary>
        private static void InitializeSchema(bool partial = true) {
            if (RawSchema == null) {
                RawSchema = new EntitySchema(typeof(SQLConnect), CreateEntity, "sqlconnect", "SQLConnect");
            }
            if (!partial && RawSchema.Partial) {
                EntitySchema myParentSchema = RawSchema.FinishSchema(IConnectCred.Schema);
                SchemaProperties.ConnectionString = myParentSchema.AddDataProperty(typeof(string), "ConnectionString");
                SchemaProperties.MyUserCredential_ID = myParentSchema.AddDataProperty(typeof(long), "MyUserCredential_ID");
            }
        }
        
        static SQLConnect() {
            InitializeSchema(partial: true);
        }
        
        /// <summary>
        /// Информация об описателе сущности класса
        /// </summary>
        public static EntitySchema Schema {
            get {
                // Each read repeats the call, and the finishing step runs only while
                // RawSchema.Partial is set.
                InitializeSchema(partial: false);
                return RawSchema;
            }
        }
        
        /// <summary>
        /// Информация об описателе сущности экземпляра
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema {
            get {
                return SQLConnect.Schema;
            }
        }
        
        /// <summary>
        /// Информация об описателе сущности текущей реализации
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema {
            get {
                return SQLConnect.Schema;
            }
        }
        
        #endregion Schema
        
        /// <summary>
        /// The new keyword hides IConnectCred.SchemaProperties while inheriting from it, so the
        /// parent's descriptors stay reachable through this nested class.
        /// </summary>
        public new class SchemaProperties : IConnectCred.SchemaProperties {
            public static SchemaDataProperty ConnectionString;
            
            public static SchemaDataProperty MyUserCredential_ID;
        }
    }
}
