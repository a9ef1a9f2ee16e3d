/*
 * Defines two enums, one naming the license modules internally and one public registry type with
 * User, EndUser and Action.
 */
using Com.JalteRix.Shared.License;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using System;
using Com.JalteRix.LicenseX;

namespace Com.JalteRix.VSR.BE.License
{
    internal enum LicenseModule { licBase, licMnt, licOEM, licWsvc, licSql, licEmail, licEndUser, licPwdServer, licEval, licReEnable }

    public enum RegistryType { User, EndUser, Action}
}
