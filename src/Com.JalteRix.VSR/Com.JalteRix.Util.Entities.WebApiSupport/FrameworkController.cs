using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Entities.WebApiSupport
{
    /// <summary>
    /// OData controller of one entity type of the configuration: GET of the set and of an entity, PATCH and DELETE,
    /// with the hooks that the derived controllers override and the policies that they set.
    /// </summary>
    public abstract class FrameworkController<T> : ODataController where T : BaseEntity
    {
        protected IEntitiesHandler _Context;

        protected FrameworkController(IEntitiesHandler handler)
        {
            _Context = handler;
        }

        /// <summary>No PATCH and no DELETE.</summary>
        protected bool IsPolicyReadOnly { get; set; }
        /// <summary>PATCH and DELETE only from this machine.</summary>
        protected bool IsPolicyRemoteReadOnly { get; set; }
        /// <summary>Any access only from this machine.</summary>
        protected bool IsPolicyLocalOnly { get; set; }

        /// <summary>The actions of the controller in the OData model; a controller with actions hides this.</summary>
        internal static int RegisterActions(ODataConventionModelBuilder modelBuilder)
        {
            return 0;
        }

        /// <summary>
        /// Loads every visible entity into a list so computed properties are set before OData
        /// applies the query options; those then run in memory, not in the database.
        /// </summary>
        public virtual IQueryable<T> Get()
        {
            _CheckPolicy(false);
            var entities = FilterGetEntities(_Context.GetCtx().GetEntities<T>()).ToList();
            BaseEntity.SetComputedProps(entities);
            return entities.AsQueryable();
        }

        /// <summary>
        /// Policy and visibility are checked in GetEntityOrThrow.
        /// </summary>
        public virtual IHttpActionResult Get([FromODataUri] long key)
        {
            var entity = GetEntityOrThrow(key);
            entity.SetComputedProps();
            return Ok(entity);
        }

        protected virtual T GetEntityByKey(long key)
        {
            return _Context.GetCtx().GetEntity<T>(key);
        }

        /// <summary>The visible entity with the key; 404 when there is none.</summary>
        protected T GetEntityOrThrow(long key)
        {
            _CheckPolicy(false);
            var entity = GetEntityByKey(key);
            if (entity == null || !FilterGetEntity(entity))
                CtrlHelper.ThrowNotFoundError(string.Format("No {0} with ID {1}.", typeof(T).Name, key));
            return entity;
        }

        /// <summary>Applies the patch to a copy, lets BeforeEntityUpdate check it and copies it over the entity when it agrees.</summary>
        protected void Patch(T entity, Delta<T> patch)
        {
            _CheckPolicy(true);
            var update = BaseEntity.CloneToZombie(entity);
            if (patch != null)
                patch.Patch(update);
            if (BeforeEntityUpdate(update, entity, patch))
                BaseEntity.CopyData(entity, update);
            entity.SetComputedProps();
            EntityUpdated(update, entity, patch);
            _Context.SaveChanges(false);
        }

        /// <summary>
        /// The policy check comes before the hook; false from BeforeDeleteEntity returns without
        /// deleting or saving.
        /// </summary>
        protected void Delete(T entity)
        {
            _CheckPolicy(true);
            if (!BeforeDeleteEntity(entity))
                return;
            _Context.GetCtx().SafeDeleteEntity(entity);
            EntityDeleted(entity);
            _Context.SaveChanges(false);
        }

        protected virtual IEnumerable<T> FilterGetEntities(IEnumerable<T> entities)
        {
            return entities;
        }

        /// <summary>False hides the entity.</summary>
        protected virtual bool FilterGetEntity(T entity)
        {
            return true;
        }

        /// <summary>False leaves the entity as it is (the override made the change itself).</summary>
        protected virtual bool BeforeEntityUpdate(T Update, T OriginalEntity, Delta<T> Patch = null)
        {
            return true;
        }

        protected virtual void EntityUpdated(T Update, T updatedEntity, Delta<T> Patch = null)
        {
        }

        /// <summary>False keeps the entity.</summary>
        protected virtual bool BeforeDeleteEntity(T entity)
        {
            return true;
        }

        protected virtual void EntityDeleted(T deletedEntity)
        {
        }

        #region Action parameters

        /// <summary>
        /// A null or missing dictionary or key answers 400; ThrowWebAPIError throws, so the indexer
        /// only runs when the key is there. The value itself may be null.
        /// </summary>
        protected object GetParamRequired(ODataActionParameters parameters, string name)
        {
            if (parameters == null || !parameters.ContainsKey(name))
                CtrlHelper.ThrowWebAPIError(string.Format("Parameter '{0}' missing.", name));
            return parameters[name];
        }

        /// <summary>The parameter, which must be there; def when it is null.</summary>
        protected V GetParamRequired<V>(ODataActionParameters parameters, string name, V def)
        {
            var value = GetParamRequired(parameters, name);
            // A value of another type throws InvalidCastException at the cast; a boxed int does
            // not cast to long, for example.
            return value == null ? def : (V)value;
        }

        protected V GetParamOptional<V>(ODataActionParameters parameters, string name, V def)
        {
            // An absent key and a null value both give def.
            if (parameters == null || !parameters.ContainsKey(name) || parameters[name] == null)
                return def;
            return (V)parameters[name];
        }

        protected V[] GetListParamRequired<V>(ODataActionParameters parameters, string name)
        {
            var value = GetParamRequired(parameters, name) as IEnumerable<V>;
            // A present value that is null or not an IEnumerable<V> gives an empty array, not an
            // error.
            return value == null ? new V[0] : value.ToArray();
        }

        protected V[] GetListParamOptional<V>(ODataActionParameters parameters, string name, V[] def = null)
        {
            // Absent or null gives def; a value that is not an IEnumerable<V> throws at the cast.
            var value = GetParamOptional<IEnumerable<V>>(parameters, name, null);
            return value == null ? def : value.ToArray();
        }

        #endregion

        /// <summary>
        /// Local-only applies to reads and writes, the two read-only flags only to writes. Each
        /// answers 403 and throws, so the first that matches ends the request.
        /// </summary>
        private void _CheckPolicy(bool write)
        {
            bool local = RequestContext.IsLocal;
            if (IsPolicyLocalOnly && !local)
                CtrlHelper.ThrowForbiddenError(string.Format("{0}: local access only.", typeof(T).Name));
            if (write && IsPolicyReadOnly)
                CtrlHelper.ThrowForbiddenError(string.Format("{0} is read-only.", typeof(T).Name));
            if (write && IsPolicyRemoteReadOnly && !local)
                CtrlHelper.ThrowForbiddenError(string.Format("{0} is read-only for remote access.", typeof(T).Name));
        }
    }
}
