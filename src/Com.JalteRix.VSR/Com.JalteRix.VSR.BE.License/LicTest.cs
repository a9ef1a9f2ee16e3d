/*
 * Test license implementation that keeps its license entities in an XML file named
 * lictest.testlic, read and written through an IEntityXMLStreamProvider. _Init loads the entity
 * context and builds the handler that WriteLic saves through, so each read starts from the file.
 * ReadLic creates a 30-day demo when no license exists, then chooses between the full and demo
 * entities. ActivateLicense picks its change by key prefix and saves the result, and the TEST_
 * methods expose both operations to callers.
 */
using System;
using System.Linq;
using System.Management.Automation;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Helper;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using static Com.JalteRix.VSR.Base.ModelData.Generated;

namespace Com.JalteRix.VSR.BE.License
{
    internal class LicTest : LicCode
    {
        /// <summary>
        /// Replaced on every _Init together with _handler, which is bound to it, so the two must
        /// always be recreated as a pair.
        /// </summary>
        private EntityContext _licctx;
        private readonly IEntityXMLStreamProvider _provider;
        private readonly string _testlic;
        private EntityXMLHandler _handler;
        private static readonly string _licfilename = "lictest.testlic";

        /// <summary>
        /// Only the directory of path is kept. For example, a path "C:\cfg\app.config" gives
        /// "C:\cfg\lictest.testlic", while an empty or whitespace path leaves the bare file name.
        /// </summary>
        public LicTest(string path = "")
        {
            _provider = new EntityXMLFileStreamProvider();
            if (!string.IsNullOrWhiteSpace(path))
            {
                var configpath = System.IO.Path.GetDirectoryName(path);
                _testlic = System.IO.Path.Combine(configpath, LicTest._licfilename);
            }
            else
            {
                _testlic = LicTest._licfilename;
            }
            _Init();
        }

        /// <summary>
        /// Uses the injected provider with the bare file name.
        /// </summary>
        public LicTest(IEntityXMLStreamProvider provider)
        {
            _provider = provider;
            _testlic = LicTest._licfilename;
            _Init();
        }

        public LicInfo TEST_ReadLicense()
        {
            return ReadLicense();
        }

        public bool TEST_ActivateLicense(string activationKey, out bool isReused, LicInfo fromLic)
        {
            return ActivateLicense(activationKey, out isReused, fromLic);
        }

        /// <summary>
        /// Reloads the file before every read, so the in-memory context is thrown away and replaced
        /// each time.
        /// </summary>
        internal override LicInfo ReadLicense()
        {
            _Init();
            return ReadLic();
        }

        /// <summary>
        /// isReused is always false. An empty key fails at once. Otherwise the current license is
        /// read and saved before any change, so a failing save stops activation with LastError set.
        /// A null fromLic falls back to the license just read as the customer-data source. The
        /// method's result is that of the final save.
        /// </summary>
        internal override bool ActivateLicense(string activationKey, out bool isReused, LicInfo fromLic)
        {
            isReused = false;
            if (string.IsNullOrEmpty(activationKey))
            {
                RuntimeFeedback.ErrorEvent("Invalid activation key, unable to activate.");
                LastError = "Invalid activation key";
                return false;
            }
            var result = ReadLic();
            if (!WriteLic())
            {
                RuntimeFeedback.ErrorEvent("Activation failed: {0}", new object[] { LastError });
                return false;
            }
            if (fromLic == null)
            {
                fromLic = result;
            }
            LicInfo res = null;

            // Prefixes are compared ignoring case, so "MNTTT-1" also selects maintenance.
            if (activationKey.StartsWith("mnttt", StringComparison.InvariantCultureIgnoreCase))
            {
                if (result is LicFull full)
                {
                    res = result;
                    var now = DateTime.Today.AddDays(5); // auch wenn jetzt eine nach dem Nutzungsende liegende Maintenance gerade installiert wird soll die Nutzung für 5 Tage ohne Verlängerung erlaubt werden
                    LicCode._SetMntUntil(full, now);

                    RuntimeFeedback.SuccessEvent("MNT activation successful.");
                }
                else
                {
                    LastError = "Maintenance requires a full license.";
                    RuntimeFeedback.ErrorEvent(LastError);
                    return false;
                }
            }            
            else if (activationKey.StartsWith("webss", StringComparison.InvariantCultureIgnoreCase))
            {
                // The webss and sqlll branches change the current license in place, whatever its
                // type.
                res = result;
                res.WebsLimit = 2;
                LicCode._AddLicFeature(res, LicenseFeature.lf_WEBSVC);
                RuntimeFeedback.SuccessEvent("WebSvc Connector activation successful.");
            }
            else if (activationKey.StartsWith("sqlll", StringComparison.InvariantCultureIgnoreCase))
            {
                res = result;
                LicCode._AddLicFeature(res, LicenseFeature.lf_SQLDB);
                RuntimeFeedback.SuccessEvent("SQL-DB Connector activation successful.");
            }
            else
            {
                // Any other key swaps the current license for a new LicFull. Customer data is
                // copied from the old license by _ReplaceLicense and then overwritten from
                // fromLic. The fixed expiry date and a 10-user limit are set.
                res = this._ReplaceLicense<LicFull>(result);
                res.LicenseType = LicenseTypes.ltFull;
                LicCode._CopyCustomerData(fromLic, res);
                LicCode._SetExpiry(res, new DateTime(2020, 12, 30));
                res.UserLimit = 10;
                res.UsersRemaining = 10;

                RuntimeFeedback.SuccessEvent("FULL activation successful.");
            }
            return WriteLic();
        }

        /// <summary>
        /// unlockKey is ignored; the key is handled exactly like an online activation.
        /// </summary>
        internal override bool ActivateOfflineLicense(string unlockKey, string activationKey, out bool isReused, LicInfo fromLic)
        {
            return ActivateLicense(activationKey, out isReused, fromLic);
        }

        internal override string GetLicenseCode(byte id = 4)
        {
            return "TestLicense";
        }

        internal override bool CheckUserLicense(LicenseModule mod, LicInfo currLic, string username, bool enable = false)
        {
            return true;
        }

        internal override bool ExistUserLicense(LicenseModule mod, LicInfo currLic, string username)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A load failure is reported and replaced by an empty context, so later calls always have
        /// a context to work on. The method always returns true.
        /// </summary>
        private bool _Init()
        {
            // initialize licctx
            try
            {
                _licctx = EntityXMLHandler.LoadEntityXML(_provider, _testlic, ModelSchemaRegistry);
            }
            catch (Exception e)
            {
                RuntimeFeedback.ErrorEvent("Failed to load license file {0}: {1}", new object[] { _testlic, e.Message });
                _licctx = new EntityContext(ModelSchemaRegistry);
            }

            _handler = new EntityXMLHandler(_licctx, _provider, _testlic, new Version(0, 0, 111, 0), "LicTest");
            return true;
        }

        /// <summary>
        /// The RUNTIME tag on the LicInfo schema is turned off while SaveChanges runs. Any
        /// exception is caught, its message kept in LastError, and false returned.
        /// </summary>
        private bool WriteLic()
        {
            try
            {
                LicInfo.Schema.SetTag(DYNTAGS.RUNTIME, false);
                _handler.SaveChanges(false);
                LicInfo.Schema.SetTag(DYNTAGS.RUNTIME, true);
                return true;
            }
            catch (Exception everything)
            {
                this.LastError = everything.Message;
            }
            return false;
        }

        // Ersetze die aktuelle Komponente falls diese vorhanden ist, durch den neuen Type
        private LicType _ReplaceLicense<LicType>(LicInfo oldLic = null)
            where LicType : LicInfo
        {
            // The new entity is created published. Customer data is copied from oldLic before
            // oldLic is deleted from the context.
            var newLic = _licctx.CreatePublishedEntity<LicType>();
            if (oldLic != null)
            {
                _CopyCustomerData(oldLic, newLic);
                _licctx.DeleteEntity(oldLic);
            }
            return newLic;
        }
        /// <summary>
        /// Takes the first LicFull and recalculates its expiry from RemainingDays. The type is
        /// forced to ltFull unless it is developer or backup service.
        /// </summary>
        private LicFull _GetFullLicense(EntityContext ctx)
        {
            var lic = _licctx.GetEntities<LicFull>().FirstOrDefault();
            if (lic != null)
            {
                LicTest._SetExpiry(lic);
                if (lic.LicenseType != LicenseTypes.ltDeveloper && lic.LicenseType != LicenseTypes.ltBackupService)
                {
                    lic.LicenseType = LicenseTypes.ltFull;
                }
            }
            return lic;
        }
        /// <summary>
        /// Same as _GetFullLicense for LicDemo; only developer licenses keep their type.
        /// </summary>
        private LicDemo _GetDemoLicense(EntityContext ctx)
        {
            var lic = _licctx.GetEntities<LicDemo>().FirstOrDefault();
            if (lic != null)
            {
                LicTest._SetExpiry(lic);
                if (lic.LicenseType != LicenseTypes.ltDeveloper)
                {
                    lic.LicenseType = LicenseTypes.ltDemo;
                }
            }
            return lic;
        }

        /// <summary>
        /// Expiry is today plus RemainingDays; for example, 12 remaining days gives the date 12
        /// days from today. Returns the resulting Expired flag.
        /// </summary>
        private static bool _SetExpiry(LicInfo newLic)
        {
            var expire = DateTime.Today.AddDays(newLic.RemainingDays);
            LicCode._SetExpiry(newLic, expire);
            return newLic.Expired;
        }

        private LicInfo ReadLic()
        {
            LicInfo currLic = _licctx.GetEntities<LicInfo>().FirstOrDefault();
            if (currLic == null)
            {
                // First run: a private demo entity is created, given 30 trial days, 10 users and
                // an expiry 30 days out, then published and saved.
                var newLic = _licctx.CreatePrivateEntity<LicDemo>();
                newLic.LicenseType = LicenseTypes.ltDemo;
                newLic.TrialDays = 30;
                newLic.UserLimit = 10;
                newLic.UsersRemaining = newLic.UserLimit;
                LicCode._SetExpiry(newLic, DateTime.Today.AddDays(newLic.TrialDays));
                newLic.Publish(null, false);

                WriteLic();
            }

            // priorize licenses, try activation first
            var optLic = _GetFullLicense(_licctx);
            var demoLic = _GetDemoLicense(_licctx);
            // if either one is present and not expired, take that one
            // priorize all licenses over expired ones
            if (optLic != null && !optLic.Expired)
            {
                currLic = optLic;
            }
            else if (demoLic != null && !demoLic.Expired)
            {
                currLic = demoLic;
            }
            else if (optLic != null)
            {
                currLic = optLic;
            }
            else
            {
                currLic = demoLic;
            }
            // Features are added to whichever license was chosen, and LastError is cleared on
            // every successful read.
            LicCode._AddLicFeatures(currLic);
            LastError = string.Empty;
            return currLic;
        }
    }
}
