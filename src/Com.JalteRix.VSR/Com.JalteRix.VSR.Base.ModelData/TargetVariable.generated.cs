/*
 * Generated data half of TargetVariable: a name, links to one TargetItem and one ParamValue stored
 * as numeric IDs, and a read-only collection of ParamVariableRef entities. Single links resolve
 * through Navigate1 and the collection through NavigateN, and each result passes an overridable
 * Filter hook. Setting a link stores only the target's ID, or 0 for none, through the matching
 * schema entry, so Schema must be read before a changed value is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Com.JalteRix.Util.DynDict;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData {
    public partial class TargetVariable : BaseEntity {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected String VarName_PROP;
        /// <summary>
        /// ID of the linked TargetItem; 0 means no link. The schema names this field as the string
        /// "MyTarget_ID_PROP", so renaming it breaks MyTarget.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyTarget_ID_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyValue_ID_PROP;
        public TargetVariable() {
            this.VarName_PROP = "";
            this.MyTarget_ID_PROP = 0;
            this.MyValue_ID_PROP = 0;
        }

        public virtual String VarName {
            get {
                return VarName_PROP;
            }
            set {
                if (this.VarName_PROP == value) 
                    return;
                SchemaProperties.VarName.SetData(this, value);
            }
        }
        public virtual TargetItem MyTarget {
            get {
                return this.GetMyTarget();
            }
            set {
                this.SetMyTarget(value);
            }
        }
        /// <summary>
        /// Navigates the MyTarget entry against TargetItem.Schema, then passes the result through
        /// FilterGetMyTarget.
        /// </summary>
        public virtual TargetItem GetMyTarget() {
            TargetItem result = this.Navigate1<TargetItem>(TargetItem.Schema, SchemaProperties.MyTarget);
            result = FilterGetMyTarget(result);
            return result;
        }
        /// <summary>
        /// Subclasses can override this to replace the resolved target; by default it is returned
        /// unchanged.
        /// </summary>
        protected virtual TargetItem FilterGetMyTarget(TargetItem result) {
            return result;
        }
        /// <summary>
        /// Stores only the ID: null becomes 0, and an entity whose ID is 42 becomes 42.
        /// </summary>
        public virtual void SetMyTarget(TargetItem value) {
            this.MyTarget_ID = value == null ? 0 : ((BaseEntity)value).ID;
        }
        /// <summary>
        /// The setter routes through the MyTarget navigation entry cast to SchemaDataProperty, the
        /// path SetMyTarget also takes. An unchanged ID returns early.
        /// </summary>
        public virtual long MyTarget_ID {
            get {
                return MyTarget_ID_PROP;
            }
            set {
                if (this.MyTarget_ID_PROP == value) 
                    return;
                ((SchemaDataProperty)SchemaProperties.MyTarget).SetData(this, value);
            }
        }
        /// <summary>
        /// There is no setter; items are added with More_MyRefs.
        /// </summary>
        public virtual IEnumerable<ParamVariableRef> MyRefs {
            get {
                return this.GetMyRefs();
            }
        }
        public virtual IEnumerable<ParamVariableRef> GetMyRefs() {
            IEnumerable<ParamVariableRef> result = this.NavigateN<ParamVariableRef>(ParamVariableRef.Schema, SchemaProperties.MyRefs);
            result = FilterGetMyRefs(result);
            return result;
        }
        protected virtual IEnumerable<ParamVariableRef> FilterGetMyRefs(IEnumerable<ParamVariableRef> result) {
            return result;
        }
        /// <summary>
        /// Hands toAdd to AddToOpposite with the MyRefs entry, which the schema pairs with
        /// ParamVariableRef's MyTargetVariable. This entity has no list field of its own.
        /// </summary>
        public void More_MyRefs(ParamVariableRef toAdd) {
            this.AddToOpposite(toAdd, SchemaProperties.MyRefs);
        }
        public virtual ParamValue MyValue {
            get {
                return this.GetMyValue();
            }
            set {
                this.SetMyValue(value);
            }
        }
        public virtual ParamValue GetMyValue() {
            ParamValue result = this.Navigate1<ParamValue>(ParamValue.Schema, SchemaProperties.MyValue);
            result = FilterGetMyValue(result);
            return result;
        }
        protected virtual ParamValue FilterGetMyValue(ParamValue result) {
            return result;
        }
        /// <summary>
        /// Same rule as SetMyTarget: null stores 0.
        /// </summary>
        public virtual void SetMyValue(ParamValue value) {
            this.MyValue_ID = value == null ? 0 : value.ID;
        }
        public virtual long MyValue_ID {
            get {
                return MyValue_ID_PROP;
            }
            set {
                if (this.MyValue_ID_PROP == value) 
                    return;
                ((SchemaDataProperty)SchemaProperties.MyValue).SetData(this, value);
            }
        }
        public new class SchemaProperties : BaseEntity.SchemaProperties {
            public static SchemaDataProperty VarName;
            public static SchemaNavLProperty MyTarget;
            public static SchemaNavRProperty MyRefs;
            public static SchemaNavLProperty MyValue;
        }

        /// <summary>
        /// Finishes onto BaseEntity.Schema and registers one data entry and three navigation
        /// entries. The NavL entries take the linked types' RawSchema, which may still be partial
        /// here, and name their ID fields as strings.
        /// </summary>
        private static void InitializeSchema(bool partial = true) {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(TargetVariable), null, "targetvariable", "TargetVariable");
            if (!partial && RawSchema.Partial) {
                EntitySchema bs = RawSchema.FinishSchema(BaseEntity.Schema);
                SchemaProperties.VarName = bs.AddDataProperty(typeof(String), "VarName");
                SchemaProperties.MyTarget = bs.AddNavLProperty("MyTarget", TargetItem.RawSchema, "MyTarget_ID_PROP");
                SchemaProperties.MyRefs = bs.AddNavRProperty("MyRefs", ParamVariableRef.RawSchema, "MyTargetVariable");
                SchemaProperties.MyValue = bs.AddNavLProperty("MyValue", ParamValue.RawSchema, "MyValue_ID_PROP");
            }
        }
        static TargetVariable() {
            InitializeSchema();
        }
        internal static EntitySchema RawSchema {
                get;
                private set;
        }
        /// <summary>
        /// Reading this assigns VarName, MyTarget, MyRefs and MyValue; until then, a setter given a
        /// changed value has no entry to call.
        /// </summary>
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
