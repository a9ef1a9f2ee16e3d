/*
 * Inserts an abstract layer between ParamValueItem and its concrete types that adds no stored
 * properties. Finishing its schema only chains it onto ParamValueItem.Schema, so concrete
 * subclasses that finish on top of this schema inherit the base properties.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public abstract partial class ParamValueItemImpl : ParamValueItem
    {
        public ParamValueItemImpl()
        {
        }

        private static void InitializeSchema(bool partialOnly = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(ParamValueItemImpl), null, "paramvalueitemimpl", "ParamValueItemImpl");
            if (!partialOnly && RawSchema.Partial)
                RawSchema.FinishSchema(ParamValueItem.Schema);
        }

        static ParamValueItemImpl()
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

        public new class SchemaProperties : ParamValueItem.SchemaProperties
        {
        }
    }
}
