/*
 * Stores entities in a concurrent dictionary keyed by each entity's ID, so lookups return the
 * stored entity or null instead of throwing. Batch lookups resolve each ID through GetEntity and
 * drop unknown ones. Every add, from the constructor or the batch TryAdd, goes through the
 * single-entity TryAdd, which can raise a debug assert when a different entity already holds that
 * ID.
 */
using Com.JalteRix.Util.Logging;

using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Com.JalteRix.Util.Entities.Framework
{
    public class SparseArray<EntityType> : ConcurrentDictionary<System.Int64, EntityType>
        where EntityType : BaseEntity
    {
        /// <summary>
        /// A null sequence adds nothing, and the result of the initial adds is discarded, so ID
        /// clashes show up only through the debug assert.
        /// </summary>
        public SparseArray(IEnumerable<EntityType> entities = null, bool checkMultiples = true)
        {
            if (entities != null) { this.TryAdd(entities, checkMultiples); }
        }

        public EntityType GetEntity(System.Int64 ID)
        {
            EntityType value;

            if (this.TryGetValue(ID, out value)) { return value; }

            return null;
        }

        /// <summary>
        /// Results follow the order of IDs, skip unknown IDs and go into a new list; for example,
        /// IDs 5,9 with only 9 stored yield just entity 9.
        /// </summary>
        public IEnumerable<EntityType> GetEntities(IEnumerable<System.Int64> IDs)
        {
            List<EntityType> list = new List<EntityType>();

            foreach (var ID in IDs)
            {
                EntityType entity = GetEntity(ID);

                if (entity != null) { list.Add(entity); }
            }

            return list;
        }

        public IEnumerable<EntityType> GetEntities(string idlist)
        {
            IEnumerable<System.Int64> IDs = IDList.ToIDs(idlist, ',');

            return GetEntities(IDs);
        }

        public bool TryAdd(EntityType entity, bool checkMultiples = true)
        {
            // A null entity is rejected before entity.ID is read.
            if (entity == null) { return false; }

            bool success = this.TryAdd(entity.ID, entity);

            // if checking for multiples and adding is not successfull, we need to figure out if multiples have been added or an error has occurred

            if (checkMultiples & !success)
            {
                BaseEntity existingEntity = (BaseEntity)GetEntity(entity.ID);

                // Adding an entity that is already stored under its ID fails without an assert;
                // only a different entity under an ID that is already taken triggers it.
                if (existingEntity != null && existingEntity != entity)
                {
                    // an entity with the same ID already exists

                    Log.FrmWrk.DbgAssertFormat(false, "Error adding {0}: Entity {1} does already exist - \'{2}\'", BaseEntity.DbgStringDisplay(entity), existingEntity, existingEntity.DisplayName);
                }
            }

            return success;
        }

        public bool TryAdd(IEnumerable<EntityType> entities, bool checkMultiples = true)
        {
            bool failure = false;

            // Keeps adding after a failure and returns true only if every add succeeded, which
            // includes an empty sequence.
            foreach (EntityType entity in entities)
            {
                failure |= !TryAdd(entity, checkMultiples);
            }

            return !failure;
        }
    }
}
