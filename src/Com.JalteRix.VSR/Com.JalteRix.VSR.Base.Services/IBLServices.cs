namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// Marks the business layer that serves the service interfaces (ISystem, IActionMgr, ...).
    /// </summary>
    public interface IBLServices
    {
    }
}
