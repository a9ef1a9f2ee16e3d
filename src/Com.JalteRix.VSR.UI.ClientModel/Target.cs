/*
 * Extends TargetConnection with one LogonBatch flag and registers the result as its own "target"
 * schema. The static constructor creates a partial schema, and reading Schema finishes it against
 * TargetConnection.Schema, then adds the LogonBatch descriptor. The LogonBatch setter depends on
 * that descriptor, so the schema must be completed before the flag is changed.
 */
namespace Com.JalteRix.VSR.UI.ClientModel {
    using System.Diagnostics;
    using Com.JalteRix.Util;
    using Com.JalteRix.Util.Entities.Framework;
    
    
    public class Target : TargetConnection {
        
        #region Backing properties 
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool LogonBatch_PROP;
        
        #endregion Backing properties
        
        /// <summary>
        /// The TargetConnection constructor runs before this one, so only the flag is initialised
        /// here, to false.
        /// </summary>
        public Target() {
            LogonBatch_PROP = false;
        }
        
        /// <summary>
        /// Hides the inherited factory with new, so the schema builds Target instances rather than
        /// TargetConnection ones.
        /// </summary>
        new internal static Target CreateEntity() {
            return new Target();
        }
        
        #region Public properties

        public bool LogonBatch {
            get { return LogonBatch_PROP; }
            set {
                // Setting false on a new instance returns here; only true reaches SetData.
                if (LogonBatch_PROP == value) {
                    return;
                }
                Com.JalteRix.VSR.UI.ClientModel.Target.SchemaProperties.LogonBatch.SetData(this, value);
            }
        }
        
        #endregion Public properties
        
        #region Schema

        internal static EntitySchema RawSchema { get; private set; }

        private static void InitializeSchema(bool partial = true) {
            if (RawSchema == null) {
                RawSchema = new EntitySchema(typeof(Target), CreateEntity, "target", "Target");
            }
            if (!partial && RawSchema.Partial) {
                // Finishing against TargetConnection.Schema places this schema under the
                // connection schema; LogonBatch is then added to the schema that FinishSchema
                // returns.
                EntitySchema myParentSchema = RawSchema.FinishSchema(TargetConnection.Schema);
                SchemaProperties.LogonBatch = myParentSchema.AddDataProperty(typeof(bool), "LogonBatch");
            }
        }
        
        static Target() {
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
            // The override makes a TargetConnection reference to a Target report Target's schema
            // instead of the parent's.
            get {
                return Target.Schema;
            }
        }
        
        /// <summary>
        /// Информация об описателе сущности текущей реализации
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema {
            get {
                return Target.Schema;
            }
        }
        
        #endregion Schema
        
        /// <summary>
        /// LogonBatch stays null until InitializeSchema(partial: false) runs. Descriptors inherited
        /// from TargetConnection.SchemaProperties remain reachable through this class.
        /// </summary>
        public new class SchemaProperties : TargetConnection.SchemaProperties {
            public static SchemaDataProperty LogonBatch;
        }
    }
}
