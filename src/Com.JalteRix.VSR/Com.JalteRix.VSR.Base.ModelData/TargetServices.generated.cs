/*
 * Gives TargetServices its own schema but no properties: the static constructor creates a partial
 * schema with a null factory, and reading Schema finishes it onto TargetItem.Schema without adding
 * entries.
 */
using System.Diagnostics;
using Com.JalteRix.Util.DynDict;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData {
    public partial class TargetServices : TargetItem {
        public TargetServices() {
        }


        public new class SchemaProperties : TargetItem.SchemaProperties {
        }

        /// <summary>
        /// Unlike TargetO365, this passes null as the factory. Finishing only chains to
        /// TargetItem.Schema; TargetO365's finishing step reads this Schema first.
        /// </summary>
        private static void InitializeSchema(bool partial = true) {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(TargetServices), null, "targetservices", "TargetServices");
            if (!partial && RawSchema.Partial) {
                EntitySchema bs = RawSchema.FinishSchema(TargetItem.Schema);
            }
        }
        static TargetServices() {
            InitializeSchema();
        }
        internal new static EntitySchema RawSchema {
                get;
                private set;
        }
        public static new EntitySchema Schema {
            get {
                InitializeSchema(false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema { get { return Schema; } }
    }
}
