// Stand-in of System.Net.ICertificatePolicy of the .NET Framework (a server certificate check of WebRequest), which
// .NET lacks; the PowerShell module's SRTrustPolicy implements it.
using System.Security.Cryptography.X509Certificates;

namespace System.Net
{
    public interface ICertificatePolicy
    {
        bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem);
    }
}
