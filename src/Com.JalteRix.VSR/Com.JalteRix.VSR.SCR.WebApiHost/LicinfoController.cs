using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.SCR.WebApiHost {
    /// <summary>
    /// LicInfo microapp controller
    /// </summary>
    [AllowRole(Roles = "LicEditor")]
    public class LicInfoController : AuthorizedController<LicInfo> {

        /// <summary>
        /// Filters results for Get requests
        /// </summary>
        protected override IEnumerable<LicInfo> FilterGetEntities(IEnumerable<LicInfo> entities) {
            // Base filtering runs first. The Deny calls throw rather than return, so EndUser and
            // Operator callers get an error even though the class allows the LicEditor role.
            entities = base.FilterGetEntities(entities);
            var reqInfo = GetRequestInfo(); 
            ODataHelper.DenyEndUserRole(reqInfo);
            ODataHelper.DenyOperatorRole(reqInfo);

            // The proxy is looked up once per request and stamped onto every returned entity as a
            // runtime value.
            string proxy = ODataHelper.GetISystem(_Context).GetInternetProxy();
            foreach (var licinfo in entities) {
                licinfo.RT_InternetProxy = proxy;
            }

            return entities;
        }

        /// <summary>
        /// Filters result for Get requests
        /// </summary>
        protected override bool FilterGetEntity(LicInfo entity) {
            // This is the single-entity path. An entity hidden by the base filter returns false
            // before any role check or proxy lookup.
            if (!base.FilterGetEntity(entity)) { return false; }
            var reqInfo = GetRequestInfo();
            ODataHelper.DenyEndUserRole(reqInfo);
            ODataHelper.DenyOperatorRole(reqInfo);

            string proxy = ODataHelper.GetISystem(_Context).GetInternetProxy();
            entity.RT_InternetProxy = proxy;

            return true;
        }

        /// <summary>
        /// Returns the microapp's schema
        /// </summary>
        public override EntitySchema TypeSchema {
            get { return LicInfo.Schema; }
        }

        public LicInfoController(IEntitiesHandler handler)
            : base(handler) {
        }

        #region Actions

        /// <summary>
        /// Registers Actions for OData conventional routing
        /// </summary>
        internal static int RegisterActions(ODataConventionModelBuilder modelBuilder) {
            int count = 0;

            // NOTE: this is a bit bogus since we have no entities => we can't distinguish between a Key and Collection mapping (Collection mapping in either case !)
            modelBuilder.EntityType<LicInfo>().Collection.Action("ValidateLicense").ReturnsCollectionFromEntitySet<LicInfo>("LicInfo");
            // Each registration adds one to the count, which is logged and added to the total in
            // ODataHelper.RegisterODataActions.
            ++count;

            // Method : Register a demo version after end-users request
            var regDemoVersionAction = modelBuilder.EntityType<LicInfo>().Collection.Action("RegisterDemoVersion");
            // Parameter names must match the keys RegisterDemoVersion reads from
            // ODataActionParameters.
            regDemoVersionAction.Parameter<string>("Company");
            regDemoVersionAction.Parameter<string>("MailAddress");
            // NOTE: Technically, this should be a Key(...) binding ( not a Collection binding ! ) -- but bindings via Key not posible due to DB error though ! Why ?!
            regDemoVersionAction.ReturnsCollectionFromEntitySet<LicInfo>("LicInfo");
            ++count;


            Log.OData.InfoFormat("LicInfoController: {0} OData actions registered.", count);
            return count;
        }


        /// <summary>
        /// POST .../dev/api/LicInfo/RegisterDemoVersion
        /// </summary>
        [HttpPost]
        public IHttpActionResult RegisterDemoVersion(ODataActionParameters parameters) {
            var rt = new ASRuntime();

            LicDemo licinfo = new LicDemo();
            // A missing key throws from the indexer. A null value throws on ToString.
            licinfo.Company = parameters["Company"].ToString();
            licinfo.MailAddress = parameters["MailAddress"].ToString();

            var reqInfo = GetRequestInfo();
            Log.OData.InfoFormat("[{0}]: RegisterDemoVersion request for '{1}' ({2})...", IdentityName(), licinfo.Company,
          licinfo.MailAddress);

            LicInfo resultEx;
            // The locker is requested with this schema and the current method's name, so renaming
            // the method changes what it is requested with.
            using (LockerFactory.GetLocker(this.TypeSchema, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                // create the Demo account
                resultEx = ODataHelper.GetILicMgr(_Context).RegisterDemoVersion(reqInfo, licinfo);
            } // using

            // A null result from RegisterDemoVersion gives an empty collection, not null.
            return Ok(ODataHelper.AsQueryable(resultEx));
        } // method


        /// <summary>
        /// POST .../dev/api/LicInfo/ValidateLicense
        /// </summary>
        [HttpPost]
        public IHttpActionResult ValidateLicense(ODataActionParameters parameters) {
            ASRuntime rt = new ASRuntime();

            LicInfo resultEx;
            ILicMgr licmgr = ODataHelper.GetILicMgr(_Context);
            // The owner name is read from the request before entering the lock.
            string RequestOwnerName = OwinHelper.GetRequestOwnerName(this.ActionContext); 
            using (LockerFactory.GetLocker(this.TypeSchema, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                // check license validity and build LicenseInfo entity
                resultEx = licmgr.ValidateLicense();
                string ErroMessage;
                // The user license check runs inside the same lock, right after ValidateLicense
                // builds the result entity.
                licmgr.CheckUserLicense(RequestOwnerName, out ErroMessage);
            } // using

            Log.OData.InfoFormat("[{0}] License check complete ({1}).", IdentityName(), rt.Elapsed);
            return Ok(ODataHelper.AsQueryable(resultEx));
        } // method


        #endregion // Actions
    }
}
