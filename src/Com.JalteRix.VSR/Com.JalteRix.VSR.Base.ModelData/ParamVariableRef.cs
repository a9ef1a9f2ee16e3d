/*
 * Makes ParamVariableRef a concrete parameter value that refers to a variable by name in VarName
 * and by a TargetVariable ID link. Its other partial binds RT_StringVal to VarName, so
 * GetStringValue and SetStringValue on the base read and write that name. Its schema follows the
 * same two stages as its bases: it finishes on ParamValueItemImpl.Schema and adds the two
 * properties on the first read of Schema.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public partial class ParamVariableRef : ParamValueItemImpl
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string VarName_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyTargetVariable_ID_PROP;

        public ParamVariableRef()
        {
            // VarName starts empty rather than null, and a target ID of 0 means no variable is
            // linked.
            VarName_PROP = "";
            MyTargetVariable_ID_PROP = 0L;
        }

        internal static ParamVariableRef CreateEntity()
        {
            return new ParamVariableRef();
        }

        public virtual string VarName
        {
            get { return VarName_PROP; }
            set
            {
                // String equality compares content, so setting the same name again does not reach
                // SetData.
                if (VarName_PROP == value)
                    return;
                SchemaProperties.VarName.SetData(this, value);
            }
        }

        public virtual TargetVariable MyTargetVariable
        {
            get { return GetMyTargetVariable(); }
            set { SetMyTargetVariable(value); }
        }

        public virtual TargetVariable GetMyTargetVariable()
        {
            // Resolves the variable through the MyTargetVariable navigation property and hands it
            // to the filter hook, which returns it unchanged here.
            TargetVariable variable = Navigate1<TargetVariable>(TargetVariable.Schema, SchemaProperties.MyTargetVariable);
            variable = FilterGetMyTargetVariable(variable);
            return variable;
        }

        protected virtual TargetVariable FilterGetMyTargetVariable(TargetVariable result)
        {
            return result;
        }

        public virtual void SetMyTargetVariable(TargetVariable value)
        {
            // Null clears the link by storing 0 through MyTargetVariable_ID.
            MyTargetVariable_ID = value == null ? 0L : value.ID;
        }

        public virtual long MyTargetVariable_ID
        {
            get { return MyTargetVariable_ID_PROP; }
            set
            {
                if (MyTargetVariable_ID_PROP == value)
                    return;
                SchemaProperties.MyTargetVariable.SetData(this, value);
            }
        }

        private static void InitializeSchema(bool partialOnly = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(ParamVariableRef), CreateEntity, "paramvariableref", "ParamVariableRef");
            if (!partialOnly && RawSchema.Partial)
            {
                // Reading ParamValueItemImpl.Schema first finishes the whole base chain, through
                // ParamValueItem down to BaseEntity's schema.
                EntitySchema schema = RawSchema.FinishSchema(ParamValueItemImpl.Schema);
                SchemaProperties.VarName = schema.AddDataProperty(typeof(string), "VarName");
                SchemaProperties.MyTargetVariable = schema.AddNavLProperty("MyTargetVariable", TargetVariable.RawSchema, "MyTargetVariable_ID_PROP");
            }
        }

        static ParamVariableRef()
        {
            InitializeSchema(true);
        }

        internal static new EntitySchema RawSchema { get; private set; }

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
        public new EntitySchema StaticSchema { get { return Schema; } }

        public new class SchemaProperties : ParamValueItemImpl.SchemaProperties
        {
            public static SchemaDataProperty VarName;
            public static SchemaNavLProperty MyTargetVariable;
        }
    }
}
