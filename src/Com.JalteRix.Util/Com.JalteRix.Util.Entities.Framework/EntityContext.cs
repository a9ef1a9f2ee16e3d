/*
 * Keeps the entities of one model in memory: a set of private entities that are created but not
 * yet published, and per-table dictionaries of published entities keyed by ID, with an ID counter
 * for each table. Entities start in CreatePrivateEntity, enter the tables through _Publish and
 * _Insert, and leave through _Forget. DeleteEntity, the verify methods and publishing into another
 * context all end in _Forget. Schema lookups go to the wrapped registry, falling back to a type's
 * own static Schema property. One lock guards the tables, the counters and the private set, and
 * the reading methods return copied lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// In-memory store of the entities of one model: private ones (created, not yet published) and published ones by ID.
    /// IDs are unique per table: the base schema below BaseEntity/BaseOwnedEntity (e.g. Role, TagItem, TargetItem).
    /// </summary>
    public class EntityContext : ISchemaRegistry
    {
        /// <summary>
        /// Guards _tables, _nextIDs and _private. Monitor locks are re-entrant, so methods that
        /// call each other while holding it do not block themselves.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ISchemaRegistry _registry;
        /// <summary>
        /// Published entities, keyed first by the base schema of their virtual schema (the table)
        /// and then by ID. An ID is unique within one table but may recur in another.
        /// </summary>
        private readonly Dictionary<EntitySchema, Dictionary<long, BaseEntity>> _tables = new Dictionary<EntitySchema, Dictionary<long, BaseEntity>>();
        /// <summary>
        /// For each table, one more than the highest ID inserted so far. A table with no entry here
        /// starts its automatic IDs at 1.
        /// </summary>
        private readonly Dictionary<EntitySchema, long> _nextIDs = new Dictionary<EntitySchema, long>();
        /// <summary>
        /// Entities created here but not yet published. Size does not count them and the lookups do
        /// not find them.
        /// </summary>
        private readonly HashSet<BaseEntity> _private = new HashSet<BaseEntity>();

        public EntityContext(ISchemaRegistry registry)
        {
            _registry = registry;
        }

        /// <summary>A new, empty context of the other one's model (e.g. for an export, or a what-if run).</summary>
        public EntityContext(EntityContext other)
            : this(other._registry)
        {
        }

        #region ISchemaRegistry
        public long SchemaCount { get { return _registry.SchemaCount; } }
        public IEnumerable<EntitySchema> GetRegisteredSchemata() { return _registry.GetRegisteredSchemata(); }
        public bool HasRegisteredSchema(string name) { return _registry.HasRegisteredSchema(name); }
        public bool HasRegisteredSchema(Type clrType) { return _registry.HasRegisteredSchema(clrType); }
        public EntitySchema GetRegisteredSchema(string name) { return _registry.GetRegisteredSchema(name); }
        public EntitySchema GetRegisteredSchema(Type clrType) { return _registry.GetRegisteredSchema(clrType); }
        #endregion

        #region Reading
        public int Size
        {
            get { lock (_lock) { return _tables.Values.Sum(t => t.Count); } }
        }

        public int GetSize(EntitySchema schema)
        {
            return _GetEntities(schema).Count;
        }

        /// <summary>The published entities of the schema and its derived schemas (all, when null).</summary>
        internal List<BaseEntity> _GetEntities(EntitySchema schema)
        {
            lock (_lock)
            {
                // A null schema returns every published entity. Otherwise IsDerivedSchema also
                // keeps subtypes, and the search runs across all tables.
                return _tables.Values.SelectMany(t => t.Values).Where(e => schema == null || schema.IsDerivedSchema(e.VirtualSchema)).ToList();
            }
        }

        public IEnumerable<T> GetEntities<T>(bool validOnly = true) where T : BaseEntity
        {
            lock (_lock)
            {
                // Filters by CLR type rather than by schema, over every table.
                return _tables.Values.SelectMany(t => t.Values).OfType<T>().ToList();
            }
        }

        /// <summary>The entities with the IDs; IDs that name no entity are left out.</summary>
        public IEnumerable<T> GetEntities<T>(IEnumerable<long> ids, bool validOnly) where T : BaseEntity
        {
            // OfType drops entities whose schema matched but whose CLR type is not T.
            return _GetEntities(_GetSchema(typeof(T)), ids, validOnly).OfType<T>().ToList();
        }

        public IEnumerable<BaseEntity> GetEntities(EntitySchema schema, IEnumerable<long> ids, bool validOnly)
        {
            return _GetEntities(schema, ids, validOnly);
        }

        List<BaseEntity> _GetEntities(EntitySchema schema, IEnumerable<long> ids, bool validOnly)
        {
            var result = new List<BaseEntity>();
            // The result follows the order of ids, and a repeated ID gives a repeated entry. An
            // unknown ID 0 is left out without logging.
            foreach (var id in ids)
            {
                var e = _GetEntity(schema, id);
                if (e != null)
                    result.Add(e);
                else if (!validOnly && id != 0)
                    Log.FrmWrk.DebugFormat("{0}: unknown ID {1} left out", schema.ClassName, id);
            }
            return result;
        }

        public T GetEntity<T>(long id) where T : BaseEntity
        {
            return _GetEntity(_GetSchema(typeof(T)), id) as T;
        }

        /// <summary>The published entity of the schema's table (any table for the framework roots) with the ID.</summary>
        internal BaseEntity _GetEntity(EntitySchema schema, long id)
        {
            lock (_lock)
            {
                BaseEntity e;
                // For a schema other than a root, only the table of its base schema is searched.
                // The entity found there must also pass IsDerivedSchema, so an ID held by another
                // subtype of the same table gives null.
                if (schema != BaseEntity.Schema && schema != BaseOwnedEntity.Schema)
                {
                    Dictionary<long, BaseEntity> table;
                    return (_tables.TryGetValue(schema.BaseSchema, out table) && table.TryGetValue(id, out e) && schema.IsDerivedSchema(e.VirtualSchema)) ? e : null;
                }
                // The roots span every table, so the same ID may exist in several of them; the
                // first table enumerated that holds it wins.
                foreach (var table in _tables.Values)
                    if (table.TryGetValue(id, out e) && schema.IsDerivedSchema(e.VirtualSchema))
                        return e;
                return null;
            }
        }

        /// <summary>
        /// Creates the table of the entity's base schema on first use. Callers hold the lock.
        /// </summary>
        Dictionary<long, BaseEntity> _Table(BaseEntity e)
        {
            var key = e.VirtualSchema.BaseSchema;
            Dictionary<long, BaseEntity> table;
            if (!_tables.TryGetValue(key, out table))
                _tables[key] = table = new Dictionary<long, BaseEntity>();
            return table;
        }
        #endregion

        #region Creating
        public BaseEntity CreatePrivateEntity(EntitySchema schema)
        {
            // A null entity means the schema is abstract.
            var e = schema.CreateEntity();
            if (e == null)
                throw new ArgumentException(string.Format("Can't create an entity of the abstract schema {0}", schema.ClassName));
            // The context is set before publishing, so a never-published entity still belongs here
            // and DeleteEntity accepts it.
            e._ctx = this;
            lock (_lock)
            {
                _private.Add(e);
            }
            return e;
        }

        public T CreatePrivateEntity<T>() where T : BaseEntity
        {
            return (T)CreatePrivateEntity(_GetSchema(typeof(T)));
        }

        public T CreatePublishedEntity<T>() where T : BaseEntity
        {
            var e = CreatePrivateEntity<T>();
            e.Publish();
            return e;
        }

        /// <summary>Gets the entity with the ID, or creates and publishes it with this ID.</summary>
        public T __GrantEntity<T>(long id, out bool isNew) where T : BaseEntity
        {
            lock (_lock)
            {
                // Lookup and creation run under one lock, so two callers granting the same ID
                // cannot both create it.
                var e = GetEntity<T>(id);
                isNew = (e == null);
                if (isNew)
                {
                    e = CreatePrivateEntity<T>();
                    e._SetID(id);
                    e.Publish(null, true);
                }
                return e;
            }
        }

        internal EntitySchema _GetSchema(Type type)
        {
            var schema = _registry.GetRegisteredSchema(type);
            if (schema == null)
            {
                // a type of the framework or an unregistered one: its static Schema
                var prop = type.GetProperty("Schema", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                // DeclaredOnly ignores a Schema property inherited from a base class, so a type
                // without its own property reaches the exception below.
                schema = (prop != null) ? (EntitySchema)prop.GetValue(null) : null;
            }
            if (schema == null)
                throw new ArgumentException(string.Format("No schema registered for {0}", type.FullName));
            return schema;
        }

        internal void _Publish(BaseEntity e, bool insertID, bool throwOnError)
        {
            lock (_lock)
            {
                // Publishing again into the same context does nothing and keeps the ID.
                if (e._published && e._ctx == this)
                    return;
                var table = _Table(e);
                // The collision check runs before the entity leaves its old context, so a refused
                // publish leaves the entity where it was.
                if (insertID && e.ID != 0 && table.ContainsKey(e.ID))
                {
                    var msg = string.Format("Can't publish {0}: ID {1} is taken", e.ToStringD(), e.ID);
                    if (throwOnError) throw new InvalidOperationException(msg);
                    Log.FrmWrk.DbgAssert(false, msg);
                    return;
                }
                // An entity of another context is first removed from that context under its old
                // ID.
                if (e._ctx != null && e._ctx != this)
                    e._ctx._Forget(e);
                // Without insertID, or with ID 0, the entity takes the table's next ID. For
                // example, after IDs 1 and 2 the counter is 3. In an empty table TryGetValue
                // leaves next at 0, and Math.Max lifts it to 1.
                if (!insertID || e.ID == 0)
                {
                    long next;
                    _nextIDs.TryGetValue(e.VirtualSchema.BaseSchema, out next);
                    e._SetID(Math.Max(next, 1));
                }
                _private.Remove(e);
                e._ctx = this;
                e._zombieCtx = null;
                // Created keeps the time of the first publish, while LastChanged is reset on every
                // publish.
                if (e.Created == DateTime.MinValue)
                    e.Created = DateTime.UtcNow;
                e.LastChanged = DateTime.UtcNow;
                _Insert(e);
            }
        }

        void _Insert(BaseEntity e)
        {
            _Table(e)[e.ID] = e;
            e._published = true;
            long next;
            var key = e.VirtualSchema.BaseSchema;
            // The counter only grows: inserting ID 5 while it stands at 8 leaves 8. A first entity
            // with ID -2 stores -1, which Math.Max in _Publish turns into 1.
            if (!_nextIDs.TryGetValue(key, out next) || e.ID >= next)
                _nextIDs[key] = e.ID + 1;
        }

        internal void _ChangeID(BaseEntity e, long id)
        {
            lock (_lock)
            {
                var table = _Table(e);
                // The entity's own current ID also counts as taken, so changing to the same ID
                // throws.
                if (table.ContainsKey(id))
                    throw new InvalidOperationException(string.Format("Can't change the ID of {0}: ID {1} is taken", e.ToStringD(), id));
                // The old key is removed first so the entity sits under one ID only. _Insert then
                // raises the counter past the new ID.
                table.Remove(e.ID);
                e._SetID(id);
                _Insert(e);
            }
        }

        void _Forget(BaseEntity e)
        {
            lock (_lock)
            {
                // Works on private and published entities alike. Clearing _ctx makes later
                // DeleteEntity calls on the entity return 0.
                _private.Remove(e);
                if (e._published)
                    _Table(e).Remove(e.ID);
                e._published = false;
                e._ctx = null;
            }
        }
        #endregion

        #region Deleting
        /// <summary>Removes the entity, the MN rows that link it and the children it deletes in cascade; it becomes a zombie.</summary>
        /// <returns>How many entities were deleted: the entity and its cascade, without the MN rows.</returns>
        public int DeleteEntity(BaseEntity e)
        {
            // Entities of other contexts, and ones already forgotten, are left alone.
            if (e == null || e._ctx != this) return 0;
            int num = 1;
            if (e._published)
            {
                // Cascade first: each child deletion recurses and adds its own count. MN
                // navigations are excluded because the MN rows are removed below and are not
                // counted.
                foreach (var p in e.VirtualSchema.GetSpecificMembers<SchemaNavRProperty>().Where(p => !(p is SchemaNavMNProperty) && p.HasTag(DYNTAGS.DELETECASCADE)).ToList())
                    num += DeleteEntities(e.Navigate(p));
                // _GetEntities returns a copy, so forgetting rows during the loop does not disturb
                // the enumeration.
                foreach (var mn in _GetEntities(null).Where(x => x is IMN && (((IMN)x).GetToMBase() == e || ((IMN)x).GetToNBase() == e)))
                    _Forget(mn);
            }
            _Forget(e);
            return num;
        }

        public int DeleteEntities(IEnumerable<BaseEntity> entities)
        {
            int num = 0;
            // ToList copies the input, so a lazy query over this context is not changed by the
            // deletions inside the loop.
            foreach (var e in entities.ToList())
                num += DeleteEntity(e);
            return num;
        }

        /// <summary>Deletes the entity and clears the pointers (NavL) of other entities to it.</summary>
        public void SafeDeleteEntity(BaseEntity e)
        {
            if (e == null) return;
            // The ID and schema are read before the deletion, for the pointer scan that follows
            // it.
            long id = e.ID;
            var schema = e.VirtualSchema;
            DeleteEntity(e);
            foreach (var other in _GetEntities(null))
            {
                foreach (var p in other.VirtualSchema.GetSpecificMembers<SchemaNavLProperty>())
                {
                    // Only pointers into the deleted entity's table are cleared, because the same
                    // ID may name an entity of another table.
                    if ((long)p.GetData(other) == id && p.TargetSchema.BaseSchema == schema.BaseSchema)
                        p.SetDataPrivileged(other, 0L);
                }
            }
        }
        #endregion

        #region Checks
        /// <summary>Clears the pointers (NavL) to entities that do not exist; returns how many.</summary>
        public int VerifyNavLPointers()
        {
            int count = 0;
            foreach (var e in _GetEntities(null))
            {
                foreach (var p in e.VirtualSchema.GetSpecificMembers<SchemaNavLProperty>())
                {
                    long id = (long)p.GetData(e);
                    // MN rows are skipped because their pointers are their ends, which
                    // VerifyMNEntities checks instead.
                    if (id == 0 || e is IMN) continue;
                    var target = _GetEntity(p.TargetSchema, id);
                    if (target == null || !p.TargetSchema.IsDerivedSchema(target.VirtualSchema))
                    {
                        Log.FrmWrk.WarnFormat("Clearing invalid pointer {0}.{1} = {2}", e.ToStringD(), p.Name, id);
                        p.SetDataPrivileged(e, 0L);
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>Deletes the MN rows of the schema that miss one of their ends; returns how many.</summary>
        public int VerifyMNEntities(EntitySchema schema)
        {
            // A null schema checks every published entity.
            var broken = _GetEntities(schema).Where(e => e is IMN && (((IMN)e).GetToMBase() == null || ((IMN)e).GetToNBase() == null)).ToList();
            foreach (var e in broken)
            {
                Log.FrmWrk.WarnFormat("Deleting incomplete MN entity {0}", e.ToStringD());
                _Forget(e);
            }
            return broken.Count;
        }
        #endregion
    }
}
