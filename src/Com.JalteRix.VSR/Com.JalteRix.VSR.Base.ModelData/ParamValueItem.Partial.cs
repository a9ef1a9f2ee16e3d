using System;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Base;
namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>
    /// ParamValueItem - an entity that can provide replacements for specified parameters.
    /// </summary>
    public abstract partial class ParamValueItem
    {
        /// <summary>
        /// String value. Depends a lot on the concrete type of this object.
        /// Used to be CurrentValue.
        /// </summary>
        public virtual string GetStringValue() { return RT_StringVal; }
        /// <summary>Forward to GetStringValue</summary>
        public static string GetStringValue(ParamValueItem param) { return param.GetStringValue(); }
        /// <summary>Set the string value.</summary>
        /// <param name="newValue">The new value.</param>
        public virtual void SetStringValue(string newValue) { RT_StringVal = newValue; }
        /// <summary>
        /// Forward to SetStringValue
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <param name="newValue">The new value.</param>
        public static void SetStringValue(ParamValueItem param, string newValue) { param.SetStringValue(newValue); }
    }
}
