/*
 * Declares an entity type with no data properties of its own, whose schema is built in two steps:
 * the static constructor only creates the raw EntitySchema with CreateEntity as its factory, and
 * the first read of Schema finishes it against BaseEntity.Schema.
 */
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public class TagItem : BaseEntity
    {
        #region Initialization

        public TagItem()
            : base()
        {
        }
        internal static TagItem CreateEntity()
        {
            return new TagItem();
        }
        /// <summary>
        /// With partial true only the raw schema is created; with partial false, and only while
        /// RawSchema still reports Partial, FinishSchema links it to BaseEntity.Schema, and no
        /// properties are added here.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(TagItem), CreateEntity, "tagitem", "TagItem");
            if (!partial && RawSchema.Partial)
            {
                var finishschema = RawSchema.FinishSchema(
                    BaseEntity.Schema
                    );
            }
        }
        static TagItem()
        {
            InitializeSchema(true);
        }
        #endregion

        #region Schema variable stuff

        internal static EntitySchema RawSchema { get; private set; }

        public static EntitySchema Schema { get { InitializeSchema(false); return RawSchema; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }

        /// <summary>
        /// 'Final' value, due to sealed access declaration
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema { get { return Schema; } }


        #endregion

        #region Properties

        public class SchemaProperties : BaseEntity.SchemaProperties
        {
        }
        #endregion
    }
}
