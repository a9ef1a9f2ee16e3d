/*
 * A role record with ten yes/no flags, each kept in a protected field, read straight from that
 * field and changed only through a schema data property. Schema setup runs in two stages. The
 * static constructor only creates the bare schema record, and the first read of Schema finishes it
 * on top of BaseEntity.Schema and fills the SchemaProperties fields. The setters use those fields,
 * so Schema must have been finished before any flag is changed. VirtualSchema and StaticSchema
 * both go through Schema, so reading either one also finishes the setup.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class Role : BaseEntity
    {
        /// <summary>
        /// Backing fields for the public flags: getters return these directly, while setters hand
        /// the new value to SetData and never write these fields themselves.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ActionOperator_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ActionEditor_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool CredsEditor_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool LicEditor_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RoleEditor_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ScriptEditor_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool TagEditor_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool TargetEditor_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool ConnectEditor_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool SelectionEditor_PROP;
        /// <summary>
        /// A new role starts with every flag false, so the flags only become true when a setter is
        /// called on them.
        /// </summary>
        public Role()
        {
            ActionOperator_PROP = false;
            ActionEditor_PROP = false;
            CredsEditor_PROP = false;
            LicEditor_PROP = false;
            RoleEditor_PROP = false;
            ScriptEditor_PROP = false;
            TagEditor_PROP = false;
            TargetEditor_PROP = false;
            ConnectEditor_PROP = false;
            SelectionEditor_PROP = false;
        }
        /// <summary>
        /// Handed to the EntitySchema constructor in InitializeSchema as the factory for this
        /// entity type.
        /// </summary>
        internal static Role CreateEntity()
        {
            return new Role();
        }
        public bool ActionOperator
        {
            get
            {
                return ActionOperator_PROP;
            }
            set
            {
                // An assignment that does not change the value returns here, so SetData is never
                // called for it; setting true on a flag that is already true does nothing.
                if (ActionOperator_PROP == value) return;
                // SchemaProperties.ActionOperator is only assigned when InitializeSchema runs with
                // partial false, so this line depends on Schema having been read first. Every flag
                // setter below follows the same pattern.
                SchemaProperties.ActionOperator.SetData(this, value);
            }
        }
        public bool ActionEditor
        {
            get
            {
                return ActionEditor_PROP;
            }
            set
            {
                if (ActionEditor_PROP == value) return;
                SchemaProperties.ActionEditor.SetData(this, value);
            }
        }
        public bool CredsEditor
        {
            get
            {
                return CredsEditor_PROP;
            }
            set
            {
                if (CredsEditor_PROP == value) return;
                SchemaProperties.CredsEditor.SetData(this, value);
            }
        }
        public bool LicEditor
        {
            get
            {
                return LicEditor_PROP;
            }
            set
            {
                if (LicEditor_PROP == value) return;
                SchemaProperties.LicEditor.SetData(this, value);
            }
        }
        public bool RoleEditor
        {
            get
            {
                return RoleEditor_PROP;
            }
            set
            {
                if (RoleEditor_PROP == value) return;
                SchemaProperties.RoleEditor.SetData(this, value);
            }
        }
        public bool ScriptEditor
        {
            get
            {
                return ScriptEditor_PROP;
            }
            set
            {
                if (ScriptEditor_PROP == value) return;
                SchemaProperties.ScriptEditor.SetData(this, value);
            }
        }
        public bool TagEditor
        {
            get
            {
                return TagEditor_PROP;
            }
            set
            {
                if (TagEditor_PROP == value) return;
                SchemaProperties.TagEditor.SetData(this, value);
            }
        }
        public bool TargetEditor
        {
            get
            {
                return TargetEditor_PROP;
            }
            set
            {
                if (TargetEditor_PROP == value) return;
                SchemaProperties.TargetEditor.SetData(this, value);
            }
        }
        public bool ConnectEditor
        {
            get
            {
                return ConnectEditor_PROP;
            }
            set
            {
                if (ConnectEditor_PROP == value) return;
                SchemaProperties.ConnectEditor.SetData(this, value);
            }
        }
        public bool SelectionEditor
        {
            get
            {
                return SelectionEditor_PROP;
            }
            set
            {
                if (SelectionEditor_PROP == value) return;
                SchemaProperties.SelectionEditor.SetData(this, value);
            }
        }
        /// <summary>
        /// Runs once per type and uses partial mode, so only the RawSchema record is created here;
        /// no base schema is touched and no properties are added until Schema is first read.
        /// </summary>
        static Role()
        {
            InitializeSchema(partial: true);
        }
        /// <summary>
        /// May still hold an unfinished schema; internal code that reads it directly, instead of
        /// going through Schema, does not trigger the finishing step.
        /// </summary>
        internal static EntitySchema RawSchema { get; private set; }
        public static EntitySchema Schema
        {
            get
            {
                // Called on every read; the RawSchema.Partial check inside InitializeSchema
                // decides whether the finishing work runs again.
                InitializeSchema(@partial: false);
                return RawSchema;
            }
        }
        /// <summary>
        /// Code holding only a BaseEntity reference gets Role's full schema through this override,
        /// not the base one.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                return Schema;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get
            {
                return Schema;
            }
        }
        static void InitializeSchema(bool @partial = true)
        {
            // The static constructor normally creates the record already; this check keeps a
            // second call from replacing it.
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(Role), CreateEntity, "role", "Role");
            }
            // Property registration needs both a non-partial call and a schema still marked
            // partial; the static constructor's call fails the first test.
            if (!@partial && RawSchema.Partial)
            {
                // Reading BaseEntity.Schema finishes the base schema first, and the properties are
                // added to the schema that FinishSchema returns.
                EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);
                // Each name given here matches the public property it backs, and each result is
                // stored in the matching SchemaProperties field that the setter uses.
                SchemaProperties.ActionOperator = schema.AddDataProperty(typeof(bool), "ActionOperator");
                SchemaProperties.ActionEditor = schema.AddDataProperty(typeof(bool), "ActionEditor");
                SchemaProperties.CredsEditor = schema.AddDataProperty(typeof(bool), "CredsEditor");
                SchemaProperties.LicEditor = schema.AddDataProperty(typeof(bool), "LicEditor");
                SchemaProperties.RoleEditor = schema.AddDataProperty(typeof(bool), "RoleEditor");
                SchemaProperties.ScriptEditor = schema.AddDataProperty(typeof(bool), "ScriptEditor");
                SchemaProperties.TagEditor = schema.AddDataProperty(typeof(bool), "TagEditor");
                SchemaProperties.TargetEditor = schema.AddDataProperty(typeof(bool), "TargetEditor");
                SchemaProperties.ConnectEditor = schema.AddDataProperty(typeof(bool), "ConnectEditor");
                SchemaProperties.SelectionEditor = schema.AddDataProperty(typeof(bool), "SelectionEditor");
            }
        }
        /// <summary>
        /// Hides the base SchemaProperties with new but derives from it, so Role.SchemaProperties
        /// still exposes the base entries next to the ten flag entries.
        /// </summary>
        new public class SchemaProperties : BaseEntity.SchemaProperties
        {
            public static SchemaDataProperty ActionOperator;
            public static SchemaDataProperty ActionEditor;
            public static SchemaDataProperty CredsEditor;
            public static SchemaDataProperty LicEditor;
            public static SchemaDataProperty RoleEditor;
            public static SchemaDataProperty ScriptEditor;
            public static SchemaDataProperty TagEditor;
            public static SchemaDataProperty TargetEditor;
            public static SchemaDataProperty ConnectEditor;
            public static SchemaDataProperty SelectionEditor;
        }
    }
}
