/*
 * Defines EntityInfo, a BaseOwnedEntity with five settings. SourceID is the only numeric value and
 * is a long; SourceType, SourceHint, IDLIST_Tags and RT_LIST_TagNames are strings the constructor
 * seeds as empty. As in the other entities, setters ignore unchanged values and otherwise forward
 * to a SchemaDataProperty handle. Those handles exist only after Schema has been read, which
 * completes the schema on top of BaseOwnedEntity's.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.UI.ClientModel;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    // Entity class: EntityInfo

    public class EntityInfo : BaseOwnedEntity
    {
        #region basic constructor stuff - generated code

        /// <summary>
        /// SourceID starts at 0 and every string at "". They are assigned to fields directly, so no
        /// SetData runs during construction.
        /// </summary>
        public EntityInfo()
        {
            this.SourceType_PROP = "";
            this.SourceID_PROP = 0;
            this.SourceHint_PROP = "";
            this.IDLIST_Tags_PROP = "";
            this.RT_LIST_TagNames_PROP = "";
        }

        internal static EntityInfo CreateEntity() => new EntityInfo();

        #endregion

        #region properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SourceType_PROP;
        public string SourceType
        {
            get { return SourceType_PROP; }
            set
            {
                if (SourceType_PROP == value)
                    return;

                SchemaProperties.SourceType.SetData(this, value);
            }
        }
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long SourceID_PROP;
        public long SourceID
        {
            get { return SourceID_PROP; }
            set
            {
                // Plain long comparison. Assigning 0 to a new instance returns without calling
                // SetData.
                if (SourceID_PROP == value)
                    return;

                // This handle was registered with typeof(long), matching the property and field
                // type.
                SchemaProperties.SourceID.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SourceHint_PROP;
        public string SourceHint
        {
            get { return SourceHint_PROP; }
            set
            {
                if (SourceHint_PROP == value)
                    return;

                SchemaProperties.SourceHint.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string IDLIST_Tags_PROP;
        /// <summary>
        /// Held as a single string. Nothing in this class parses or checks its contents before
        /// forwarding.
        /// </summary>
        public string IDLIST_Tags
        {
            get { return IDLIST_Tags_PROP; }
            set
            {
                if (IDLIST_Tags_PROP == value)
                    return;

                SchemaProperties.IDLIST_Tags.SetData(this, value);
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_LIST_TagNames_PROP;
        /// <summary>
        /// Like IDLIST_Tags, a plain string with no parsing here; its setter follows the same
        /// skip-then-forward rule.
        /// </summary>
        public string RT_LIST_TagNames
        {
            get { return RT_LIST_TagNames_PROP; }
            set
            {
                if (RT_LIST_TagNames_PROP == value)
                    return;

                SchemaProperties.RT_LIST_TagNames.SetData(this, value);
            }
        }

        #endregion

        #region schema - generated code

        /// <summary>
        /// With partial=false, while RawSchema still reports Partial, the schema is completed
        /// against BaseOwnedEntity's schema rather than a connection base type.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(EntityInfo), CreateEntity, "entityinfo", "EntityInfo");

            if (!partial && RawSchema.Partial)
            {
                // Reading BaseOwnedEntity.Schema provides the base that the five properties below
                // are added to.
                var baseSchema = RawSchema.FinishSchema(BaseOwnedEntity.Schema);

                // Registration order follows declaration order. Each returned handle is stored for
                // its matching setter.
                SchemaProperties.SourceType = baseSchema.AddDataProperty(typeof(string), "SourceType");
                SchemaProperties.SourceID = baseSchema.AddDataProperty(typeof(long), "SourceID");
                SchemaProperties.SourceHint = baseSchema.AddDataProperty(typeof(string), "SourceHint");
                SchemaProperties.IDLIST_Tags = baseSchema.AddDataProperty(typeof(string), "IDLIST_Tags");
                SchemaProperties.RT_LIST_TagNames = baseSchema.AddDataProperty(typeof(string), "RT_LIST_TagNames");
            }
        }

        static EntityInfo() => InitializeSchema(true);

        internal static EntitySchema RawSchema { get; private set; }

        public static new EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);

                return RawSchema;
            }
        }

        /// <summary>
        /// Override so code holding a BaseOwnedEntity reference gets this class's completed schema.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema => Schema;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema => Schema;

        /// <summary>
        /// Inherits the base handles and adds five more; all five stay null until the registration
        /// branch has run.
        /// </summary>
        new public class SchemaProperties : BaseOwnedEntity.SchemaProperties
        {
            public static SchemaDataProperty SourceType;
            public static SchemaDataProperty SourceID;
            public static SchemaDataProperty SourceHint;
            public static SchemaDataProperty IDLIST_Tags;
            public static SchemaDataProperty RT_LIST_TagNames;
        }

        #endregion
    }
}
