/*
 * Defines an intermediate entity type between TargetItem and its subclasses that declares no
 * properties of its own, so its schema only links into the chain. The static constructor creates
 * it partial, and the first Schema read finishes it on top of TargetItem.Schema.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;

    using Com.JalteRix.Util.Entities.Framework;

    public class TargetServices : TargetItem
    {
        #region Constructors

        public TargetServices()
        {
        }

        #endregion Constructors

        #region Schema & Properties

        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                // null is passed as the factory; this type defines no CreateEntity.
                RawSchema = new EntitySchema(typeof(TargetServices), null, "targetservices", "TargetServices");
            }

            if ((!partial) && (RawSchema.Partial))
            {
                // The schema that FinishSchema returns is not kept, since there are no properties
                // to add to it.
                RawSchema.FinishSchema(TargetItem.Schema);
            }
        }

        static TargetServices()
        {
            InitializeSchema();
        }

        internal static EntitySchema RawSchema { get; private set; }

        public static EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return (RawSchema);
            }
        }

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                return (Schema);
            }
        }

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema
        {
            get
            {
                return (Schema);
            }
        }

        public new class SchemaProperties : TargetItem.SchemaProperties
        {
        }

        #endregion Schema & Properties
    }
}
