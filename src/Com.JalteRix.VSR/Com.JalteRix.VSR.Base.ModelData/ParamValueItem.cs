/*
 * Defines the abstract base entity for parameter values. It has stored fields for the parameter
 * type, a hide-on-run flag and ID links to an action, a parameter proxy and a script parameter,
 * plus an abstract RT_StringVal that each concrete type maps to its own data. Every setter skips
 * an unchanged value and otherwise writes through the matching SchemaProperties entry with SetData
 * instead of assigning the backing field. Links are kept as IDs; the object getters resolve them
 * with Navigate1 and pass the result through an overridable filter hook. The schema is created
 * partially in the static constructor and finished on the first read of Schema.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public abstract partial class ParamValueItem : BaseEntity
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected ParamType ParamType_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool HideOnRun_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyAction_ID_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyParamProxy_ID_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long RT_MyScriptParameter_ID_PROP;

        /// <summary>
        /// Concrete subclasses decide what this string is bound to; GetStringValue and
        /// SetStringValue in the other partial read and write it.
        /// </summary>
        public abstract string RT_StringVal { get; set; }

        public ParamValueItem()
        {
            // An ID of 0 means no linked entity; SetMyAction and the other link setters store 0
            // for null under the same rule.
            ParamType_PROP = ParamType.ptDefault;
            HideOnRun_PROP = false;
            MyAction_ID_PROP = 0L;
            MyParamProxy_ID_PROP = 0L;
            RT_MyScriptParameter_ID_PROP = 0L;
        }

        public virtual ParamType ParamType
        {
            get { return ParamType_PROP; }
            set
            {
                // Returning early on an equal value means SetData is not called when nothing
                // changes.
                if (ParamType_PROP == value)
                    return;
                // The field is not assigned here; the new value reaches ParamType_PROP only by way
                // of SetData.
                SchemaProperties.ParamType.SetData(this, value);
            }
        }

        public virtual bool HideOnRun
        {
            get { return HideOnRun_PROP; }
            set
            {
                if (HideOnRun_PROP == value)
                    return;
                SchemaProperties.HideOnRun.SetData(this, value);
            }
        }

        public virtual ActionContext MyAction
        {
            get { return GetMyAction(); }
            set { SetMyAction(value); }
        }

        public virtual ActionContext GetMyAction()
        {
            // Navigate1 resolves the entity linked through the MyAction navigation property, whose
            // ID is held in MyAction_ID_PROP.
            ActionContext action = Navigate1<ActionContext>(ActionContext.Schema, SchemaProperties.MyAction);
            action = FilterGetMyAction(action);
            return action;
        }

        /// <summary>
        /// Hook for subclasses to adjust or replace the resolved action; here it returns the action
        /// unchanged.
        /// </summary>
        protected virtual ActionContext FilterGetMyAction(ActionContext result)
        {
            return result;
        }

        public virtual void SetMyAction(ActionContext value)
        {
            // A null action stores 0 and clears the link; otherwise the action's ID goes through
            // MyAction_ID, so the same early-return and SetData path applies.
            MyAction_ID = value == null ? 0L : value.ID;
        }

        public virtual long MyAction_ID
        {
            get { return MyAction_ID_PROP; }
            set
            {
                if (MyAction_ID_PROP == value)
                    return;
                SchemaProperties.MyAction.SetData(this, value);
            }
        }

        public virtual ParamProxy MyParamProxy
        {
            get { return GetMyParamProxy(); }
            set { SetMyParamProxy(value); }
        }

        public virtual ParamProxy GetMyParamProxy()
        {
            ParamProxy proxy = Navigate1<ParamProxy>(ParamProxy.Schema, SchemaProperties.MyParamProxy);
            proxy = FilterGetMyParamProxy(proxy);
            return proxy;
        }

        protected virtual ParamProxy FilterGetMyParamProxy(ParamProxy result)
        {
            return result;
        }

        public virtual void SetMyParamProxy(ParamProxy value)
        {
            MyParamProxy_ID = value == null ? 0L : value.ID;
        }

        public virtual long MyParamProxy_ID
        {
            get { return MyParamProxy_ID_PROP; }
            set
            {
                if (MyParamProxy_ID_PROP == value)
                    return;
                SchemaProperties.MyParamProxy.SetData(this, value);
            }
        }

        /// <summary>
        /// ParamValueItemImpl overrides the getter and ID of this link so that both are derived
        /// from MyParamProxy.
        /// </summary>
        public virtual ScriptParameter RT_MyScriptParameter
        {
            get { return GetRT_MyScriptParameter(); }
            set { SetRT_MyScriptParameter(value); }
        }

        public virtual ScriptParameter GetRT_MyScriptParameter()
        {
            ScriptParameter parameter = Navigate1<ScriptParameter>(ScriptParameter.Schema, SchemaProperties.RT_MyScriptParameter);
            parameter = FilterGetRT_MyScriptParameter(parameter);
            return parameter;
        }

        protected virtual ScriptParameter FilterGetRT_MyScriptParameter(ScriptParameter result)
        {
            return result;
        }

        public virtual void SetRT_MyScriptParameter(ScriptParameter value)
        {
            RT_MyScriptParameter_ID = value == null ? 0L : value.ID;
        }

        public virtual long RT_MyScriptParameter_ID
        {
            get { return RT_MyScriptParameter_ID_PROP; }
            set
            {
                if (RT_MyScriptParameter_ID_PROP == value)
                    return;
                SchemaProperties.RT_MyScriptParameter.SetData(this, value);
            }
        }

        private static void InitializeSchema(bool partialOnly = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(ParamValueItem), null, "paramvalueitem", "ParamValueItem");
            if (!partialOnly && RawSchema.Partial)
            {
                // Reading BaseEntity.Schema finishes the base schema before these properties are
                // added on top of it.
                EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);
                // The ParamType enum is registered with int as its data type.
                SchemaProperties.ParamType = schema.AddDataProperty(typeof(int), "ParamType");
                SchemaProperties.HideOnRun = schema.AddDataProperty(typeof(bool), "HideOnRun");
                SchemaProperties.RT_StringVal = schema.AddDataProperty(typeof(string), "RT_StringVal");
                // RT_StringVal is tagged virtual, runtime and computed, since each subclass
                // computes it from its own data.
                SchemaProperties.RT_StringVal.SetTag(DYNTAGS.VIRTUAL, true);
                SchemaProperties.RT_StringVal.SetTag(DYNTAGS.RUNTIME, true);
                SchemaProperties.RT_StringVal.SetTag(DYNTAGS.COMPUTED, true);
                // Each navigation property takes the target's RawSchema rather than its Schema
                // getter, which in the classes shown is the one that finishes a schema. Its third
                // argument names the backing ID field as a string.
                SchemaProperties.MyAction = schema.AddNavLProperty("MyAction", ActionContext.RawSchema, "MyAction_ID_PROP");
                SchemaProperties.MyParamProxy = schema.AddNavLProperty("MyParamProxy", ParamProxy.RawSchema, "MyParamProxy_ID_PROP");
                SchemaProperties.RT_MyScriptParameter = schema.AddNavLProperty("RT_MyScriptParameter", ScriptParameter.RawSchema, "RT_MyScriptParameter_ID_PROP");
            }
        }

        static ParamValueItem()
        {
            InitializeSchema(true);
        }

        internal static EntitySchema RawSchema { get; private set; }

        public static new EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema { get { return Schema; } }

        public new class SchemaProperties : BaseEntity.SchemaProperties
        {
            public static SchemaDataProperty ParamType;
            public static SchemaDataProperty HideOnRun;
            public static SchemaDataProperty RT_StringVal;
            public static SchemaNavLProperty MyAction;
            public static SchemaNavLProperty MyParamProxy;
            public static SchemaNavLProperty RT_MyScriptParameter;
        }
    }
}
