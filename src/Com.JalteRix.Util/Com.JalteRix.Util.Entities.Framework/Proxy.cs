/*
 * Base entity for an item kept outside the context. On top of the owned-entity base it adds match
 * bookkeeping (last match time, unmatched count) and a runtime-only missing flag. The schema is
 * built lazily on the first read of Schema, which also fills the static SchemaProperties. Every
 * setter uses those fields, so Schema must have been read before any setter runs. Each setter
 * returns early on an equal value and otherwise writes through SetData.
 */
using System;
using System.Diagnostics;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// Stands for an external item (e.g. a script in the library), matched by ExtRef; see ProxyHelper.
    /// </summary>
    public abstract class Proxy : BaseOwnedEntity
    {
        public new class SchemaProperties : BaseOwnedEntity.SchemaProperties
        {
            public static SchemaDataProperty ExtRef;
            public static SchemaDataProperty LastMatched;
            public static SchemaDataProperty UnmatchedCount;
            public static SchemaDataProperty RT_RefMissing;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ExtRef_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected DateTime LastMatched_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int UnmatchedCount_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_RefMissing_PROP;

        protected Proxy()
        {
            // Starts ExtRef as empty rather than null, so the getter of a new proxy never returns
            // null.
            ExtRef_PROP = "";
        }

        /// <summary>
        /// The cached finished schema; null until the first read of Schema.
        /// </summary>
        private static EntitySchema _Schema;

        public new static EntitySchema Schema
        {
            get
            {
                // Built on the first read only. The four SchemaProperties fields are filled in the
                // same step.
                if (_Schema == null)
                {
                    // Finished against BaseOwnedEntity.Schema, its parent, before the four proxy
                    // properties are added.
                    var schema = new EntitySchema(typeof(Proxy), null, "proxy", "Proxy").FinishSchema(BaseOwnedEntity.Schema);
                    SchemaProperties.ExtRef = schema.AddDataProperty(typeof(string), "ExtRef");
                    SchemaProperties.LastMatched = schema.AddDataProperty(typeof(DateTime), "LastMatched");
                    SchemaProperties.UnmatchedCount = schema.AddDataProperty(typeof(int), "UnmatchedCount");
                    SchemaProperties.RT_RefMissing = schema.AddDataProperty(typeof(bool), "RT_RefMissing");
                    // The RUNTIME tag lets SerializerXML leave this property out when it saves
                    // with withRuntime false. By default it is still written.
                    SchemaProperties.RT_RefMissing.SetTag(DYNTAGS.RUNTIME, true);
                    // Assigned last, so the null check above stays true until all four properties
                    // are set.
                    _Schema = schema;
                }
                return _Schema;
            }
        }

        public override EntitySchema VirtualSchema { get { return Schema; } }

        public string ExtRef
        {
            get { return ExtRef_PROP; }
            set
            {
                // The string == is an ordinal value compare, so equal text, including two nulls,
                // skips SetData.
                if (ExtRef_PROP == value) return;
                SchemaProperties.ExtRef.SetData(this, value);
            }
        }

        public DateTime LastMatched
        {
            get { return LastMatched_PROP; }
            set
            {
                if (LastMatched_PROP == value) return;
                SchemaProperties.LastMatched.SetData(this, value);
            }
        }

        public int UnmatchedCount
        {
            get { return UnmatchedCount_PROP; }
            set
            {
                if (UnmatchedCount_PROP == value) return;
                SchemaProperties.UnmatchedCount.SetData(this, value);
            }
        }

        public bool RT_RefMissing
        {
            get { return RT_RefMissing_PROP; }
            set
            {
                if (RT_RefMissing_PROP == value) return;
                SchemaProperties.RT_RefMissing.SetData(this, value);
            }
        }
    }
}
