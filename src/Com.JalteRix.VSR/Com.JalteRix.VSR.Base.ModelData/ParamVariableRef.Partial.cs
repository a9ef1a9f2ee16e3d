using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Base;
namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>
    /// ParamVariableRef
    /// </summary>
    public partial class ParamVariableRef
    {
        /// <summary>
        /// Provide binding for RT_StringVal
        /// </summary>
        public override string RT_StringVal { get { return VarName; } set { VarName = value; } }
    }
}
