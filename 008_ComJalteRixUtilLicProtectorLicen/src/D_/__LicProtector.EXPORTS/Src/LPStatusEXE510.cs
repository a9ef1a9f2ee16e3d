/*
 * Status codes a licence check can return, with a fixed GUID for COM; several names share one
 * value, so callers compare numbers, not names.
 */
using System;
using System.Runtime.InteropServices;

namespace LicProtector
{
    [Guid("CB480E5A-E346-4D23-B60E-23502CDEA813")]
    public enum LPStatusEXE510
    {
        lpLicencePassed = 0,
        /// <summary>
        /// Alias of lpLicencePassed; both are 0, so either name tests the same success result.
        /// </summary>
        lpLicSuccess = lpLicencePassed,

        lpLicenceDemoMode = 0x1,
        /// <summary>
        /// Shares 1 with lpLicenceDemoMode, so a switch may label only one of them and ToString of
        /// 1 yields just one name.
        /// </summary>
        lpSignalIsAlreadySet = 0x1,

        lpLicFileNotRegistered = 0x2,

        lpModuleIsNo = 0x3,

        lpDoNotContinue = 0x4,

        lpResultPending = 0x5,

        lpLicenceExpired = 0x10,

        lpDemoLicenceExpired = 0x11,

        lpTooManyModuleUser = 0x20,

        lpUserIsDeactivated = 0x40,

        lpNoLicFileAccess = 0x80,

        lpNoRegistryAccess = 0x81,

        lpModuleNotFound = 0x100,

        lpKeyAlreadyUsed = 0x101,

        lpKeyNotReadable = 0x102,

        lpModuleIsLocked = 0x12C,

        lpInvalidLicence = 0x200,

        lpInvalidVolumeId = 0x400,
        /// <summary>
        /// Same 0x400 as lpInvalidVolumeId; a caller cannot tell these two apart from the value
        /// alone.
        /// </summary>
        lpInvalidInstCode = 0x400,

        lpInvalidLicFile = 0x800,
        lpEmptyInstcode = 0x801,

        lpWebserviceError = 0xbb9,

        lpNoUser = 0x1000,

        lpNoItem = 0x1001,

        lpEntryNotFound = 0x1002,

        lpInvalidType = 0x1003,

        lpModuleExists = 0x1004,

        lpInvalidParameter = 0x1005,

        lpInsufficientLicence = 0x1006,

        lpNoSerial = 0x1007,

        lpSerialIsNotAllowedHere = 0x1008,

        lpUserCancel = 0x1388,

        lpDataExtractionFailed = 0x1771,

        lpDecodingFailed = 0x1772,

        lpInvalidMDataName = 0x17D5,

        lpNoMDataSet = 0x17D6,

        /// <summary>
        /// Numbers here are not in declaration order: 0x17A2 lies below the preceding 0x17D5 and
        /// 0x17D6.
        /// </summary>
        lpSignalStateIsOff = 0x17A2,

        lpSendingSignalFailed = 0x17A3,

        lpSignalnameIsNotSet = 0x17A4,

        lpSystemSignalUnknown = 0x17AC,

        lpServerResultUnreadable = 0x1b59,

        lpUnsupportedVersion = 0x2000,

        lpUnknownLanguage = 0x2001,

        lpNotImplemented = 0x2002,

        lpObjectNotReachable = 0x2067,

        lpSysdateChanged = 0x3FFE,

        lpLicTampered = 0x3FFF,

        lpUnhandledError = 0x4000,

    }
}
