/*
 * Declares license validation and demo registration, both returning LicInfo, plus user and
 * end-user license checks that return a flag and give the reason through error.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Machine;
using Com.JalteRix.Util.Statistics;
using Com.JalteRix.Util.Timing;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.Base.Services
{
    public interface ILicMgr
    {
        LicInfo ValidateLicense();

        LicInfo RegisterDemoVersion(RequestInfo reqInfo, LicInfo licDummy);

        bool CheckUserLicense(string user, out string error);

        bool CheckEndUserLicense(string user, out string error);
    }
}
