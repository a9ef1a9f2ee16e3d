/*
 * Local execution kinds; LocalNone, 0, is the unset value.
 */
namespace Com.JalteRix.VSR.Base.ModelData
{
    public enum LocalExecutionType
    {
        LocalNone = 0,
        LocalRunAs = 1,
        LocalLoopback = 2,
        LocalImpersonate = 3
    }
}
