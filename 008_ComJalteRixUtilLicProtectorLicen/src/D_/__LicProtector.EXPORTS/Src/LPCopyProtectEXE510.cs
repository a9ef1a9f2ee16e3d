/*
 * Lists ways a licence can be tied to a machine or medium; the GUID fixes the type's COM identity.
 */
using System;
using System.Runtime.InteropServices;

namespace LicProtector
{
    [Guid("0214ADE4-80E2-4C7E-B306-1F3FEB6528E7")]
    public enum LPCopyProtectEXE510
    {
        lpCPNone = 0,
        lpCPVolumeId = 1,
        lpCPMACAddress = 2,
        lpCPHostname = 3,
        /// <summary>
        /// Explicit values make the out-of-order 5 harmless.
        /// </summary>
        lpCPVolumeId_Path = 5,
        lpCPNetBIOSName = 4,
        lpCPMACAddress_Path = 6,
        lpCPIPAddress = 7,
        lpCPVolMacHost_Path = 8,
        lpCPVolMacHost = 9,
        lpCPHostname_Path = 10,
        lpCPUSBStick = 11,
        lpCPWindowsDomain = 12,
        lpCPWindowsID = 13,
    }
}
