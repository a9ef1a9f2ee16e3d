/*
 * Declares one call that returns a staged string for a script and request.
 */
namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// Service Interface
    /// </summary>
    public interface IStagingMgr
    {
        string GetStaged(Com.JalteRix.VSR.Base.ModelData.PSScript script, RequestInfo ReqInfo);
    }
}
