/*
 * Replaces the stored script-parameter link of ParamValueItem with one read through MyParamProxy,
 * which makes RT_MyScriptParameter read-only.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Logging;
namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>Implementation classes for database polymorphism</summary>
    public abstract partial class ParamValueItemImpl
    {
        /// <summary>
        /// was: SetMyScriptParameter
        /// </summary>
        public override long RT_MyScriptParameter_ID
        {
            get
            {
                // Yields 0 when there is no proxy, when the proxy reports RT_RefMissing, or when
                // it has no script parameter; each check reads MyParamProxy again, and each read
                // navigates anew.
                return MyParamProxy != null && !MyParamProxy.RT_RefMissing
                    && MyParamProxy.MyScriptParameter != null
                    ? MyParamProxy.MyScriptParameter.ID : 0;
            }
            set { Log.ASR.DbgAssertFormat("Don't set ParamValue.RT_MyScriptParameter shortcut of {0} - read-only RUNTIME property!", this.ToStringD()); }
        }
        /// <summary>
        /// was: GetMyScriptParameter
        /// </summary>
        public override ScriptParameter GetRT_MyScriptParameter()
        {
            if (MyParamProxy == null)
                return null;
            return MyParamProxy.MyScriptParameter;
        }
    }
}
