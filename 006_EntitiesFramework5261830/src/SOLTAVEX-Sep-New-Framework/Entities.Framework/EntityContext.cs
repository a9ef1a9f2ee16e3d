using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// In-memory store of the entities of one model: private ones (created, not yet published) and published ones by ID.
    /// </summary>
    public class EntityContext : ISchemaRegistry
    {
        private readonly object _lock = new object();
        private readonly ISchemaRegistry _registry;
        private readonly Dictionary<long, BaseEntity> _published = new Dictionary<long, BaseEntity>();
        private readonly HashSet<BaseEntity> _private = new HashSet<BaseEntity>();
        private long _nextID = 1;

        public EntityContext(ISchemaRegistry registry)
        {
            _registry = registry;
        }

        /// <summary>A copy of all published entities, with their IDs.</summary>
        public EntityContext(EntityContext other)
            : this(other._registry)
        {
            foreach (var e in other._GetEntities(null))
            {
                var copy = e.VirtualSchema.CreateEntity();
                BaseEntity._CopyRaw(copy, e);
                copy._ctx = this;
                _Insert(copy);
            }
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
            get { lock (_lock) { return _published.Count; } }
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
                return _published.Values.Where(e => schema == null || schema.IsDerivedSchema(e.VirtualSchema)).ToList();
            }
        }

        public IEnumerable<T> GetEntities<T>(bool validOnly = true) where T : BaseEntity
        {
            lock (_lock)
            {
                return _published.Values.OfType<T>().ToList();
            }
        }

        /// <summary>The entities with the IDs; IDs that name no entity are left out.</summary>
        public IEnumerable<T> GetEntities<T>(IEnumerable<long> ids, bool validOnly) where T : BaseEntity
        {
            var result = new List<T>();
            foreach (var id in ids)
            {
                var e = GetEntity<T>(id);
                if (e != null)
                    result.Add(e);
                else if (!validOnly && id != 0)
                    Log.FrmWrk.DebugFormat("{0}: unknown ID {1} left out", typeof(T).Name, id);
            }
            return result;
        }

        public IEnumerable<BaseEntity> GetEntities(EntitySchema schema, IEnumerable<long> ids, bool validOnly)
        {
            return GetEntities<BaseEntity>(ids, validOnly).Where(e => schema.IsDerivedSchema(e.VirtualSchema)).ToList();
        }

        public T GetEntity<T>(long id) where T : BaseEntity
        {
            BaseEntity e;
            lock (_lock)
            {
                _published.TryGetValue(id, out e);
            }
            return e as T;
        }
        #endregion

        #region Creating
        public BaseEntity CreatePrivateEntity(EntitySchema schema)
        {
            var e = schema.CreateEntity();
            if (e == null)
                throw new ArgumentException(string.Format("Can't create an entity of the abstract schema {0}", schema.ClassName));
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

        EntitySchema _GetSchema(Type type)
        {
            var schema = _registry.GetRegisteredSchema(type);
            if (schema == null)
            {
                // a type of the framework or an unregistered one: its static Schema
                var prop = type.GetProperty("Schema", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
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
                if (e._published && e._ctx == this)
                    return;
                if (insertID && e.ID != 0 && _published.ContainsKey(e.ID))
                {
                    var msg = string.Format("Can't publish {0}: ID {1} is taken", e.ToStringD(), e.ID);
                    if (throwOnError) throw new InvalidOperationException(msg);
                    Log.FrmWrk.DbgAssert(false, msg);
                    return;
                }
                if (!insertID || e.ID == 0)
                    e._SetID(_nextID);
                if (e._ctx != null && e._ctx != this)
                    e._ctx._Forget(e);
                _private.Remove(e);
                e._ctx = this;
                e._zombieCtx = null;
                if (e.Created == DateTime.MinValue)
                    e.Created = DateTime.UtcNow;
                e.LastChanged = DateTime.UtcNow;
                _Insert(e);
            }
        }

        void _Insert(BaseEntity e)
        {
            _published[e.ID] = e;
            e._published = true;
            if (e.ID >= _nextID)
                _nextID = e.ID + 1;
        }

        internal void _ChangeID(BaseEntity e, long id)
        {
            lock (_lock)
            {
                if (_published.ContainsKey(id))
                    throw new InvalidOperationException(string.Format("Can't change the ID of {0}: ID {1} is taken", e.ToStringD(), id));
                _published.Remove(e.ID);
                e._SetID(id);
                _Insert(e);
            }
        }

        void _Forget(BaseEntity e)
        {
            lock (_lock)
            {
                _private.Remove(e);
                if (e._published)
                    _published.Remove(e.ID);
                e._published = false;
                e._ctx = null;
            }
        }
        #endregion

        #region Deleting
        /// <summary>Removes the entity, the MN rows that link it and the children it deletes in cascade; it becomes a zombie.</summary>
        public void DeleteEntity(BaseEntity e)
        {
            if (e == null || e._ctx != this) return;
            if (e._published)
            {
                foreach (var p in e.VirtualSchema.GetSpecificMembers<SchemaNavRProperty>().Where(p => !(p is SchemaNavMNProperty) && p.HasTag(DYNTAGS.DELETECASCADE)).ToList())
                    DeleteEntities(e.Navigate(p));
                foreach (var mn in _GetEntities(null).Where(x => x is IMN && (((IMN)x).GetToM_ID() == e.ID || ((IMN)x).GetToN_ID() == e.ID)))
                    _Forget(mn);
            }
            _Forget(e);
        }

        public void DeleteEntities(IEnumerable<BaseEntity> entities)
        {
            foreach (var e in entities.ToList())
                DeleteEntity(e);
        }

        /// <summary>Deletes the entity and clears the pointers (NavL) of other entities to it.</summary>
        public void SafeDeleteEntity(BaseEntity e)
        {
            if (e == null) return;
            long id = e.ID;
            var schema = e.VirtualSchema;
            DeleteEntity(e);
            foreach (var other in _GetEntities(null))
            {
                foreach (var p in other.VirtualSchema.GetSpecificMembers<SchemaNavLProperty>())
                {
                    if ((long)p.GetData(other) == id && p.TargetSchema.IsDerivedSchema(schema))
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
                    if (id == 0 || e is IMN) continue;
                    var target = GetEntity<BaseEntity>(id);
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
