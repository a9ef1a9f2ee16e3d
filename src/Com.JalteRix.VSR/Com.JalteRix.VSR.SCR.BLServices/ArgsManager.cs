using System;
using System.Collections.Generic;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.SCR.BLServices {
    // Provides methods which allow action implementations to access the parameter values of the active ScriptRunEntry.
    internal class ArgsManager {
        private IList<ParamValueItem> _args;
        private EntityContext _ctx;
        /// <summary>
        /// This is only increased by the Create methods and is not reduced by DeleteArgsLeft.
        /// </summary>
        private int _created = 0;       // number of ParamValueItem entities created

        public ArgsManager(IList<ParamValueItem> args, EntityContext ctx) {
            _args = args; _ctx = ctx;
        }

        // Returns the number of created ParamValueItem entities.
        public int GetCreatedCount() { return _created; }

        // Returns the parameter value item which was provided for "param" (or null, if it wasn't provided).
        // If "checkType" is true, the parameter value item must either be the query (if "isQuery" is set to
        // true), or not the query (if isQuery is set to false).
        public ParamValueItem Extract(ScriptParameter param, bool checkType = false, bool isQuery = false) {
            long ppid = param.MyParamProxy_ID;
            // A parameter without a proxy id never matches a value, and the list is left
            // untouched.
            if (ppid == 0) { return null; }
            // If several values share the proxy id, only the first is returned and removed; the
            // others remain for later calls or deletion.
            ParamValueItem result = _args.FirstOrDefault(a => a.MyParamProxy_ID == ppid);
            if (checkType) {
                bool argIsQuery = result is ParamQueryRef;
                // check for type mismatch: treat param value as not provided
                if (isQuery != argIsQuery) { result = null; }
            }
            if (result != null) {
                // Removing the match means each value can be extracted only once. Whatever is
                // never extracted stays in the list and is later deleted by DeleteArgsLeft, and so
                // is a value rejected for a type mismatch.
                _args.Remove(result);
            }
            return result;
        }

        // Deletes all parameter values left in the list (e.g. values of arguments which weren't consumed) and returns their number.
        public int DeleteArgsLeft(ActionContextItem me) {
            // On an empty list nothing is logged or deleted and 0 is returned.
            int cnt = _args.Count;
            if (cnt > 0) {
                IList<ParamValueItem> pvalsToRemove = _args;
                _args = new List<ParamValueItem>();     // make sure we won't find them anymore
                // The display names are shortened by the helper so the log line stays bounded
                // however many values are deleted.
                var names = StrHelper.TruncateListToShortString(
                    (from val in pvalsToRemove select val.DisplayName), 200, ",", "...", 3
                    );
                Log.ASR.InfoFormat("[{0}] Deleting {1} parameter values: {2}", me, cnt, names);
                _ctx.DeleteEntities(pvalsToRemove);
            }
            return cnt;
        }

        // Creates a ParamValueItem for the given parameter proxy and initializes it.
        public ParamValueItem CreatePrivateParamValueItem(ScriptParameter param, string newValue, bool isQuery = false) {
            ParamValueItem result = null;
            // isQuery takes precedence over the parameter type.
            if (isQuery) {
                result = CreatePrivateParamQueryRef(param);
            } else if (param.ParamType == ParamType.MyVSubmitterCredentialType) {
                result = CreatePrivateParamCredentialRef(param, newValue);
            } else if (param.ParamType == ParamType.MyElemarBooleanType) {
                result = CreatePrivateParamBool(param, newValue);
            } else if (param.ParamType == ParamType.MyBooleanType) {
                result = CreatePrivateParamBool(param, newValue);
            } else if (param.ParamType == ParamType.MyStringType 
                || param.ParamType == ParamType.MyElemarStringType
                || param.ParamType == ParamType.MyNumberType
                || param.ParamType == ParamType.MyDateTimeType
                || param.ParamType == ParamType.MyElemarDateType
                ) {
                result = CreatePrivateParamValue(param, newValue);
            } else {
                // Unlisted types are reported through the assertion but still get a plain string
                // ParamValue, so this method never returns null.
                Log.ASR.DbgAssertFormat(false, "Unimplemented ParamValueItem creation for param type {0}", param.ParamType);
                result = CreatePrivateParamValue(param, newValue);
            }
            return result;
        }

        // Creates a ParamQueryRef for the given parameter proxy and initializes it.
        private ParamValueItem CreatePrivateParamQueryRef(ScriptParameter param) {
            ParamQueryRef result = _ctx.CreatePrivateEntity<ParamQueryRef>();
            // The count is raised right after creation, before initialization, so it also includes
            // an entity whose initialization throws.
            _created++;
            _SetParamProps(result, param);
            return result;
        }

        // Creates a ParamCredentialRef for the given parameter proxy and initializes it.
        private ParamCredentialRef CreatePrivateParamCredentialRef(ScriptParameter param, string newValue) {
            ParamCredentialRef result = _ctx.CreatePrivateEntity<ParamCredentialRef>();
            _created++;
            result.SetStringValue(_ctx, newValue);
            _SetParamProps(result, param);
            return result;
        }

        // Creates a ParamBool for the given parameter proxy and initializes it.
        private ParamValue CreatePrivateParamBool(ScriptParameter param, string newValue) {
            ParamValue result = _ctx.CreatePrivateEntity<ParamValue>();
            _created++;
            // normalize the casing of boolean literals
            if (newValue.Equals("$true", StringComparison.OrdinalIgnoreCase)) {
                newValue = "$true";
            } else if (newValue.Equals("$false", StringComparison.OrdinalIgnoreCase)) {
                newValue = "$false";
            }
            result.StringVal = newValue;
            _SetParamProps(result, param);
            return result;
        }

        // Creates a ParamValue for the given parameter proxy and initializes it.
        private ParamValue CreatePrivateParamValue(ScriptParameter param, string newValue) {
            ParamValue result = _ctx.CreatePrivateEntity<ParamValue>();
            _created++;
            result.StringVal = newValue;
            _SetParamProps(result, param);
            return result;
        }

        // Sets fields of the given ParamValueItem entity using proxies, ParamType and DisplayName of the given script param super proxy.
        private void _SetParamProps(ParamValueItem result, ScriptParameter param) {
            ParamProxy pp = param.GetMyParamProxy();
            // A missing proxy is only reported here, and null is still passed to SetMyParamProxy.
            Log.ASR.DbgAssertFormat(pp != null, "ParamProxy missing for {0} (on-demand creation?!)", param.GUID);
            result.SetMyParamProxy(pp);
            result.ParamType = param.ParamType;
            result.DisplayName = param.DisplayName;
        }

    }
}
