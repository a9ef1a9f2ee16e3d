using Com.JalteRix.VSR.Base.ModelData;


namespace Com.JalteRix.VSR.BE.License
{
    //----------------------------------------------------------------------------------------------------------------
    // Com.JalteRix.VSR.BE.License Public API methods. Do not remove and do not change signatures
    //
    public partial class LicenseOperations
    {
        // Defined here, because it's only used by this DLL's methods
        public static string LicenseFile = null;
    }
}
