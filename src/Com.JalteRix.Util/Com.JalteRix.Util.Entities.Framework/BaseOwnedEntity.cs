using System;
using System.Diagnostics;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// An entity that may belong to an owner entity (MyOwner_ID); 0 means public.
    /// </summary>
    public abstract class BaseOwnedEntity : BaseEntity
    {
        public new class SchemaProperties : BaseEntity.SchemaProperties
        {
            public static SchemaDataProperty MyOwner_ID;
            public static SchemaDataProperty RT_OwnerName;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyOwner_ID_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_OwnerName_PROP;

        protected BaseOwnedEntity()
        {
            RT_OwnerName_PROP = "";
        }

        private static EntitySchema _Schema;

        public new static EntitySchema Schema
        {
            get
            {
                // Built on first read. Until then the SchemaProperties fields are null, so the
                // property setters below depend on Schema having been read once.
                if (_Schema == null)
                {
                    var schema = new EntitySchema(typeof(BaseOwnedEntity), null, "baseowned", "BaseOwnedEntity").FinishSchema(BaseEntity.Schema);
                    SchemaProperties.MyOwner_ID = schema.AddDataProperty(typeof(long), "MyOwner_ID");
                    SchemaProperties.RT_OwnerName = schema.AddDataProperty(typeof(string), "RT_OwnerName");
                    // Only RT_OwnerName carries the DYNTAGS.RUNTIME tag; MyOwner_ID is a plain
                    // data property.
                    SchemaProperties.RT_OwnerName.SetTag(DYNTAGS.RUNTIME, true);
                    _Schema = schema;
                }
                return _Schema;
            }
        }

        public override EntitySchema VirtualSchema { get { return Schema; } }

        public long MyOwner_ID
        {
            get { return MyOwner_ID_PROP; }
            set
            {
                // An equal value returns early, so SetData runs only on a real change.
                if (MyOwner_ID_PROP == value) return;
                SchemaProperties.MyOwner_ID.SetData(this, value);
            }
        }

        public string RT_OwnerName
        {
            get { return RT_OwnerName_PROP; }
            set
            {
                if (RT_OwnerName_PROP == value) return;
                SchemaProperties.RT_OwnerName.SetData(this, value);
            }
        }

        public T GetMyOwner<T>(EntityContext ctx = null) where T : BaseEntity
        {
            ctx = ctx ?? NavigationContext;
            // A public entity (MyOwner_ID 0) or a missing context gives null without any lookup.
            if (ctx == null || MyOwner_ID == 0) return null;
            return ctx.GetEntity<T>(MyOwner_ID);
        }

        public void SetMyOwner(BaseEntity owner)
        {
            // A null owner makes the entity public again by storing 0.
            MyOwner_ID = (owner == null) ? 0 : owner.ID;
        }

        public bool IsOwnedPrivate()
        {
            return MyOwner_ID != 0;
        }
    }
}
