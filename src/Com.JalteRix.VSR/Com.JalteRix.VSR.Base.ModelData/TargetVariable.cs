using Com.JalteRix.Util.DynDict;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData {
    public partial class TargetVariable : BaseEntity {
    }
}
