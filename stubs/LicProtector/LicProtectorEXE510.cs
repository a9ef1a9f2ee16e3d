// Stand-in of the third-party LicProtector 5.10 licence component (LicProtectorEXE510). It has no licence to give:
// no licence file opens (PrepareAdvanced refuses), and every licence, module, key and activation is refused.
using System;

namespace LicProtector
{
    public class LicProtectorEXE510
    {
        private const LPStatusEXE510 REFUSED = LPStatusEXE510.lpInvalidLicFile;

        public LPStatusEXE510 LastReturnCode { get; private set; }
        public bool CheckSysdateChanged { get; set; }
        public bool UseLocalProxy { get; set; }
        public bool UseLocalIEProxy { get; set; }
        public string LocalProxyServer { get; set; }
        public int LocalProxyPort { get; set; }

        LPStatusEXE510 _Refuse()
        {
            LastReturnCode = REFUSED;
            return REFUSED;
        }

        public void SetLogging(bool enabled, string file) { }
        public LPStatusEXE510 PrepareAdvanced(string licFile, string readKey) { return _Refuse(); }
        public LPStatusEXE510 Quit() { return LPStatusEXE510.lpLicSuccess; }
        public string GetErrorMessage(LPStatusEXE510 status) { return "No licence (LicProtector is not available): " + status; }

        public LPStatusEXE510 Validate(string moduleID, string licensee, bool dongleCheck) { return _Refuse(); }
        public LPStatusEXE510 ValidateEx(string moduleID, string licensee, bool dongleCheck, ref string tag) { return _Refuse(); }
        public int RemainingDays(string moduleID) { return 0; }
        public DateTime ExpiredOn(string moduleID) { return DateTime.MinValue; }
        public DateTime GetNextVerificationOfModule(string moduleID) { return DateTime.MinValue; }
        public double GetRemainingSubGraceDays(string moduleID) { return -1; }
        public int RemainingLicences(string moduleID) { return 0; }
        public int TotalLicences(string moduleID) { return 0; }
        public int NoOfDays(string moduleID) { return 0; }
        public string GetTagValue(string moduleID) { return ""; }
        public string GetModuleList(bool all, bool withNames) { return ""; }
        public bool ExistsModule(string moduleID) { return false; }
        public int GetWebActivation(string moduleID) { return 0; }
        public string GetVal(string moduleID, string token) { return ""; }
        public string GetSerial(string moduleID) { return ""; }
        public LPStatusEXE510 SetVal(string moduleID, string token, string value) { return _Refuse(); }

        public LPStatusEXE510 CheckModuleSubscription(string webService, string moduleID, string sno, bool ForceCheck, bool TestOnly,
                                                      string Method, string FallbackSubscription, bool cacheWebResult) { return _Refuse(); }
        public LPStatusEXE510 WebRegisterExt(string webService, string moduleID, string key, string registrant, bool justCheck,
                                             string eMail, string Specialvalue, bool cacheWebResult) { return _Refuse(); }
        public LPStatusEXE510 AddModule(string modID, string modName, int moduleType, int count, bool paramset, DateTime fromDate, int days,
                                        DateTime expires, string tag, bool demoEntry, int functionCount, int modReleaseCount,
                                        int syncState, int syncCount) { return _Refuse(); }
        public LPStatusEXE510 SendCustomerinfo(string webService, string Key, string CosName, string Company, string Firstname, string Lastname,
                                               string Fon, string FAX, string ProgName, string Street, string POBox, string ZIPCode, string City,
                                               string State, string Country, string VAT, string WWW, string Mailaddress, string Language,
                                               string EnvVar, bool Register, bool WithActivation, bool WithoutUpdate, bool WithoutMaintenance,
                                               string CopyProtection, string SpecialValue, int Gender) { return _Refuse(); }

        public LPStatusEXE510 ApplyActivationKey(string key) { return _Refuse(); }
        public bool IsKeyValid(string key) { return false; }
        public bool GetKeyIsSerial(string key) { return false; }
        public string GetKeyModule(string key) { return ""; }
        public DateTime GetKeyExpiryDate(string key) { return DateTime.MinValue; }

        public bool ExistsEntry(string moduleID, string licensee) { return false; }
        public LPStatusEXE510 ActivateEntry(string moduleID, string licensee) { return _Refuse(); }
        public LPStatusEXE510 DeactivateEntry(string moduleID, string licensee) { return _Refuse(); }
        public LPStatusEXE510 RemoveDeactivated(string moduleID) { return _Refuse(); }
        public string GetEntriesOfModule(string moduleID, bool activated, string separator) { return ""; }

        public LPStatusEXE510 BeginCache() { return _Refuse(); }
        public LPStatusEXE510 EndCache() { return _Refuse(); }
        public LPStatusEXE510 RevertCache() { return _Refuse(); }
        public LPStatusEXE510 SetConfig(string key, string value, bool visible) { return _Refuse(); }
        public bool ExistsConfig(string key) { return false; }
        public string GetConfig(string key) { return ""; }

        public string GetInstCode(LPCopyProtectEXE510 protection) { return ""; }
        public string GetLPComputername() { return Environment.MachineName; }
        public void ShowLicViewer() { }
        public void SetLicViewerButton(int button, int state) { }
        public LPStatusEXE510 UploadLic(string webService, string moduleID, string serial, string backupName, string comment, bool overwrite) { return _Refuse(); }
    }
}
