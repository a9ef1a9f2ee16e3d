/*
 * Models a selection query derived from ISelection: two string values, plus ids for the recipient
 * credential and the chosen item, described by an EntitySchema. The static constructor creates a
 * partial schema without a factory, because this class declares no CreateEntity. Reading Schema
 * finishes it against ISelection.Schema and assigns the four descriptors. The two string setters
 * store through their descriptors' SetData, while the two id setters write their fields directly.
 */
namespace Com.JalteRix.VSR.UI.ClientModel {
    using System.Diagnostics;
    using Com.JalteRix.Util;
    using Com.JalteRix.Util.Entities.Framework;
    
    
    public class SelectionQuery : ISelection {
        
        #region Backing properties 
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ValParamInputs_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ValInputNames_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyUserCredential_ID_PROP;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyTargetItem_ID_PROP;
        
        #endregion Backing properties
        
        /// <summary>
        /// A new instance has "" in both strings and 0 in both ids, so no getter returns null until
        /// something else is assigned.
        /// </summary>
        public SelectionQuery() {
            ValParamInputs_PROP = "";
            ValInputNames_PROP = "";
            MyUserCredential_ID_PROP = 0;
            MyTargetItem_ID_PROP = 0;
        }
        
        #region Public properties

        public string ValParamInputs {
            get { return ValParamInputs_PROP; }
            set {
                // String == is ordinal. Assigning "" to a new instance returns here, while
                // assigning null continues to SetData.
                if (ValParamInputs_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.SelectionQuery.SchemaProperties.ValParamInputs.SetData(this, value);
            }
        }
        
        public string ValInputNames {
            get { return ValInputNames_PROP; }
            set {
                if (ValInputNames_PROP == value) {
                    return;
                }
                // Like ValParamInputs, the value goes to the descriptor, which stays null until
                // Schema has been read once.
                Com.JalteRix.VSR.UI.ClientModel.SelectionQuery.SchemaProperties.ValInputNames.SetData(this, value);
            }
        }
        
        /// <summary>
        ///  Получатель запроса
        /// </summary>
        public virtual long MyUserCredential_ID {
            get { return MyUserCredential_ID_PROP; }
            set {
                if (MyUserCredential_ID_PROP == value) {
                    return;
                }
                // Writes the field directly, without SchemaProperties.MyUserCredential_ID.
                this.MyUserCredential_ID_PROP = value;
            }
        }
        
        /// <summary>
        ///  Выбранный объект
        /// </summary>
        public virtual long MyTargetItem_ID {
            get { return MyTargetItem_ID_PROP; }
            set {
                if (MyTargetItem_ID_PROP == value) {
                    return;
                }
                // Also bypasses the descriptor; only the equality check runs before the field is
                // written.
                this.MyTargetItem_ID_PROP = value;
            }
        }
        
        #endregion Public properties
        
        #region Schema

        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// With partial true it only creates RawSchema if it is missing. With partial false and a
        /// schema still marked Partial, it finishes the schema and registers the four data
        /// properties under their public names.
        /// </summary>
        private static void InitializeSchema(bool partial = true) {
            if (RawSchema == null) {
                // null takes the factory argument that sibling entities fill with CreateEntity,
                // since this class has no such method.
                RawSchema = new EntitySchema(typeof(SelectionQuery), null, "selectionquery", "SelectionQuery");
            }
            if (!partial && RawSchema.Partial) {
                // AddDataProperty is then called on the schema that FinishSchema returns.
                EntitySchema myParentSchema = RawSchema.FinishSchema(ISelection.Schema);
                SchemaProperties.ValParamInputs = myParentSchema.AddDataProperty(typeof(string), "ValParamInputs");
                SchemaProperties.ValInputNames = myParentSchema.AddDataProperty(typeof(string), "ValInputNames");
                SchemaProperties.MyUserCredential_ID = myParentSchema.AddDataProperty(typeof(long), "MyUserCredential_ID");
                SchemaProperties.MyTargetItem_ID = myParentSchema.AddDataProperty(typeof(long), "MyTargetItem_ID");
            }
        }
        
        /// <summary>
        /// Leaves every SchemaProperties field null; only the partial: false path assigns them.
        /// </summary>
        static SelectionQuery() {
            InitializeSchema(partial: true);
        }
        
        /// <summary>
        /// Информация об описателе сущности класса
        /// </summary>
        public static EntitySchema Schema {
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
            // The override makes an ISelection-typed reference report this class's schema;
            // StaticSchema gives the same result without virtual dispatch.
            get {
                return SelectionQuery.Schema;
            }
        }
        
        /// <summary>
        /// Информация об описателе сущности текущей реализации
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema {
            get {
                return SelectionQuery.Schema;
            }
        }
        
        #endregion Schema
        
        /// <summary>
        /// The new keyword hides ISelection.SchemaProperties while deriving from it, which keeps
        /// the parent's descriptors reachable.
        /// </summary>
        public new class SchemaProperties : ISelection.SchemaProperties {
            public static SchemaDataProperty ValParamInputs;
            
            public static SchemaDataProperty ValInputNames;
            
            public static SchemaDataProperty MyUserCredential_ID;
            
            public static SchemaDataProperty MyTargetItem_ID;
        }
    }
}
