/*
 * Base OData controller that wraps FrameworkController reads, patches and deletes with an optional
 * per-type lock, an optional owner-only policy and timed logging. Every action needs the
 * CurrentRoles object that OwinHelper.RegisterCurrentRoles stored in the request properties
 * earlier in the pipeline. GetRequestInfo reads that object once, builds a RequestInfo from it and
 * caches it for the controller instance. The owner checks and the IdentityName used in every log
 * line all go through that cached value. Subclasses change the policy flags and the
 * SynchGet/SynchSet switches after the base constructor sets the defaults.
 */
using System;
using System.Linq;
using System.Net;
using System.Linq.Expressions;
using System.Web.Http;
using System.Web.Http.Controllers;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Results;


using Com.JalteRix.Util.Entities.Code;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.Services;
using System.Collections.Generic;
using System.Net.Http;
using Microsoft.Owin;
using System.Security.Claims;
using Microsoft.Owin.Security.ActiveDirectory;
using System.Security.Principal;
using Com.JalteRix.VSR.Base.ModelData;
using System.Security;
using Com.JalteRix.VSR.Base.Settings;
using System.Security.Authentication;
using System.Web.Http.Results;
using Microsoft.Owin.Security.OAuth;

namespace Com.JalteRix.VSR.SCR.WebApiHost {

    public abstract class AuthorizedController<EntityType> : FrameworkController<EntityType>
    where EntityType : BaseEntity {

        public abstract EntitySchema TypeSchema { get; }
        /// <summary>
        /// Message handed to the forbidden error when the request carries no usable roles.
        /// </summary>
        private static readonly String PermissionDenied = "Permission denied.";

        // Request parameters including credentials.
        private RequestInfo _MyReqInfo;

        // Gets info specific to this request.
        // Throws if the request is incomplete (not authenticated).
        protected RequestInfo GetRequestInfo() {
            // The RequestInfo is built on the first call only; later calls, including those made
            // for logging, reuse the cached instance.
            if (_MyReqInfo == null) {
                var currentRoles = OwinHelper.GetCurrentRoles(base.ActionContext.Request);

                // A missing roles object and one that fails IsValid are refused the same way.
                if ((currentRoles == null) || !currentRoles.IsValid()) {
                    CtrlHelper.ThrowForbiddenError(string.Format("CurrentRoles object missing in {0} controller!",
                     this.TypeSchema.ClassName), PermissionDenied);
                }

                var requestIP = OwinHelper.GetRequestSourceIP(ActionContext);

                _MyReqInfo = new RequestInfo(currentRoles.Requestor, ActionContext.RequestContext.IsLocal,
                                         currentRoles, requestIP);
            }

            return _MyReqInfo;
        }
        public AuthorizedController(IEntitiesHandler data)
            : base(data) {
            // Defaults are read-only policy on and owner-only filtering off, with locking on for
            // both reads and writes; derived constructors run afterwards and may override them.
            base.IsPolicyReadOnly = true;
            base.IsPolicyRemoteReadOnly = false;
            base.IsPolicyLocalOnly = false;
            this.IsPolicyOwnerOnly = false;
            this.SynchGet = true;
            this.SynchSet = true;
        }

        protected bool SynchGet { get; set; }
        protected bool SynchSet { get; set; }
        protected bool IsPolicyOwnerOnly { get; set; }

        /// <summary>
        /// Materialises the entities the caller may see. Passing reqInfo lets a caller reuse a
        /// RequestInfo it already holds.
        /// </summary>
        protected IEnumerable<T> FilterReadForOwner<T>(IEnumerable<T> entities, RequestInfo reqInfo = null)
        where T : BaseEntity {
            if (reqInfo == null) {
                reqInfo = GetRequestInfo();
            }

            return reqInfo.Roles.FilterOwnerVisible(entities).ToList();
        }

        /// <summary>
        /// Returns true when the entity must be refused, that is, when the roles do not make it
        /// owner-visible.
        /// </summary>
        private bool _FilterReadForOwner(BaseOwnedEntity entity, RequestInfo reqInfo = null) {
            if (reqInfo == null) {
                reqInfo = GetRequestInfo();
            }

            if (reqInfo.Roles.IsOwnerVisible(entity)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writing needs membership in the owning team, which is a separate test from the
        /// visibility used for reads; true again means refuse.
        /// </summary>
        private bool _FilterWriteForOwner(BaseOwnedEntity entity) {
            var roles = GetRequestInfo().Roles;
            if (roles.IsInOwningTeamOf(entity)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops at the first entity that fails; earlier ones are not reported.
        /// </summary>
        protected void CheckReadOrThrow<T>(IEnumerable<T> entities, RequestInfo reqInfo = null)
        where T : BaseEntity {
            if (reqInfo == null) {
                reqInfo = GetRequestInfo();
            }
            foreach (var ee in entities) {
                CheckReadOrThrow(ee, reqInfo);
            }
        }

        protected void CheckReadOrThrow<T>(T entity, RequestInfo reqInfo = null)
        where T : BaseEntity {
            if (reqInfo == null) {
                reqInfo = GetRequestInfo();
            }

            // Null entities and entity types that do not derive from BaseOwnedEntity pass without
            // any check.
            if ((entity != null) && (entity is BaseOwnedEntity) && _FilterReadForOwner(entity as BaseOwnedEntity, reqInfo)) {
                CtrlHelper.ThrowForbiddenError("Not owning", "Not owning");
            }
        }

        /// <summary>
        /// Callers pass "entity as BaseOwnedEntity", so for entity types that are not owned this is
        /// null and the method returns without checking anything.
        /// </summary>
        private void CheckWriteOrThrow(BaseOwnedEntity entity, Delta<EntityType> patch) {
            if (entity == null) {
                return;
            }

            if (_FilterWriteForOwner(entity)) {
                CtrlHelper.ThrowForbiddenError("Not owning", "Not owning");
            }

            // Even a member of the owning team may not move the entity to another owner; a patch
            // that includes either owner field is refused. Delete passes a null patch, so only the
            // team check applies there.
            if (patch != null) {
                if (_HasValueChangedInternal(patch, BaseOwnedEntity.SchemaProperties.MyOwner_ID)) {
                    CtrlHelper.ThrowForbiddenError("Permission denied to change owner", "Permission denied to change owner");
                }
                if (_HasValueChangedInternal(patch, BaseOwnedEntity.SchemaProperties.RT_OwnerName)) {
                    CtrlHelper.ThrowForbiddenError("Permission denied to change owner", "Permission denied to change owner");
                }
            }
        }

        [AllowRole(Roles = "Everyone")]
        public override IQueryable<EntityType> Get() {
            var timer = new ASRuntime();
            var typename = this.TypeSchema.ClassName;
            var values = (IEnumerable<EntityType>)null;

            // The lock spans the ToList so that the whole set is read while the lock is held.
            // Owner filtering then runs outside the lock.
            if (this.SynchGet) {
                using(LockerFactory.GetLocker(TypeSchema, "Get")) {
                    values = base.Get().ToList();
                }
            } else {
                values = base.Get().ToList();
            }

            if (this.IsPolicyOwnerOnly) {
                values = FilterReadForOwner<EntityType>(values).ToList();
            }

            Log.OData.InfoFormat("[{0}] Get {1} {2} instances ({3}{4}).",
                                       IdentityName(),
                                       values.Count(),
                                       typename,
                                       this.IsPolicyOwnerOnly ? "OWNED:" : "",
                                       timer.Elapsed);
            // The result is an in-memory list exposed as IQueryable, so any further query
            // operators run over that list and not over the store.
            return values.AsQueryable();
        }

        [AllowRole(Roles = "Everyone")]
        public override IHttpActionResult Get([FromODataUri]long key) {
            return base.Get(key);
        }

        /// <summary>
        /// Reads under the "GetEntityByKey" lock when SynchGet is set. The owner check comes after
        /// the read and lets a null result through. A missing entity is logged as an error, and
        /// null is still returned.
        /// </summary>
        protected override EntityType GetEntityByKey(long key) {
            var timer = new ASRuntime();
            EntityType value = default(EntityType);
            if (this.SynchGet) {
                using(LockerFactory.GetLocker(TypeSchema, "GetEntityByKey")) {
                    value = base.GetEntityByKey(key);
                }
            }
            else {
                value = base.GetEntityByKey(key);
            }

            if (this.IsPolicyOwnerOnly) {
                CheckReadOrThrow<EntityType>(value);
            }

            if (value == null) {
                Log.OData.ErrorFormat("[{0}] No such entity: {1}{2}",
                                           IdentityName(),
                                           this.IsPolicyOwnerOnly ? "OWNED:" : "",
                                           BaseEntity.DbgString<EntityType>(key));
            } else {
                Log.OData.InfoFormat("[{0}] Get {1} ('{2}', {3}{4}).",
                                           IdentityName(),
                                           value,
                                           value.DisplayName,
                                           this.IsPolicyOwnerOnly ? "OWNED:" : "",
                                           timer.Elapsed);
            }
            return value;
        }

        [HttpPost]
        public virtual CreatedODataResult<EntityType> Post(EntityType entity) {
            // POST is turned away as a bad request; the Created call after it is only reached if
            // ThrowWebAPIError returns.
            CtrlHelper.ThrowWebAPIError(HttpStatusCode.BadRequest, "No 'POST'");
            return Created(entity);
        }

        [HttpPut]
        public virtual IHttpActionResult Put(long key, EntityType update) {
            // Full replacement is not offered; clients must send PATCH with only the changed
            // properties.
            return BadRequest("No 'PUT', use 'PATCH'");
        }

        /// <summary>
        /// Order: model validation, load the entity or fail, owner and owner-field checks, then
        /// apply the patch under the lock, log and return Updated. Refused requests therefore never
        /// wait for the lock.
        /// </summary>
        public virtual IHttpActionResult Patch(long key, Delta<EntityType> patch) {
            if (!ModelState.IsValid) {
                CtrlHelper.ThrowHttpError(WebApiHelper.MakeMessage(HttpStatusCode.BadRequest, Request, ModelState), "");
            }

            var timer = new ASRuntime();
            var entity = GetEntityOrThrow(key);
            if (this.IsPolicyOwnerOnly) {
                CheckWriteOrThrow(entity as BaseOwnedEntity, patch);
            }

            if (this.SynchSet) {
                using(LockerFactory.GetLocker(TypeSchema, "PatchEntity", 1, 5)) {
                    base.Patch(entity, patch);
                }
            } else {
                base.Patch(entity, patch);
            }

            Log.OData.InfoFormat("[{0}] {1} patched ({2}).",
                                       IdentityName(),
                                       entity,
                                       timer.Elapsed);
            return Updated(entity);
        }

        [HttpDelete]
        public virtual IHttpActionResult Delete([FromODataUri] long key) {
            if (!ModelState.IsValid) {
                CtrlHelper.ThrowHttpError(WebApiHelper.MakeMessage(HttpStatusCode.BadRequest, Request, ModelState), "");
            }
            var timer = new ASRuntime();
            // Deletes follow the same sequence as Patch: validate, load, owner check, delete under
            // the lock, then answer with 204 No Content.
            var entity = GetEntityOrThrow(key);
            if (this.IsPolicyOwnerOnly) {
                CheckWriteOrThrow(entity as BaseOwnedEntity, null);
            }

            if (this.SynchSet) {
                using(LockerFactory.GetLocker(TypeSchema, "Delete", 1, 5)) {
                    base.Delete(entity);
                }
            } else {
                base.Delete(entity);
            }

            Log.OData.InfoFormat("[{0}] {1} deleted ({2}).",
                                          IdentityName(),
                                          entity,
                                          timer.Elapsed);
            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Returns the identity only when it is authenticated; in every other case, including a
        /// missing User or Identity, it returns null.
        /// </summary>
        protected IIdentity Identity() {
            if (base.User == null) {
                return null;
            }
            if (base.User.Identity == null) {
                return null;
            }
            if (base.User.Identity.IsAuthenticated) {
                return base.User.Identity;
            }
            return null;
        }

        /// <summary>
        /// This goes through GetRequestInfo, so even a log line triggers the forbidden error on a
        /// request without valid roles.
        /// </summary>
        protected String IdentityName() {
            return GetRequestInfo().Roles.IdentityName;
        }

        /// <summary>
        /// The debug assertion expects the property to carry the COMPUTED tag; the test itself is
        /// the same as the internal one.
        /// </summary>
        protected static Boolean HasValueChanged(Delta<EntityType> Patch, SchemaDataProperty prop) {
            Log.OData.DbgAssertFormat(prop.HasTag(DYNTAGS.COMPUTED),
                                "Property is not COMPUTED: '{0}.{1}'.", Patch.StructuredType.Name, prop.Name);

            return _HasValueChangedInternal(Patch, prop);
        }

        /// <summary>
        /// Matches by property name, so the result says whether the patch includes the property,
        /// not whether its value differs from the stored one.
        /// </summary>
        private static Boolean _HasValueChangedInternal(Delta<EntityType> Patch, SchemaDataProperty prop) {
            if (Patch.GetChangedPropertyNames().Contains(prop.Name)) {
                return true;
            }
            return false;
        }
    }
}
