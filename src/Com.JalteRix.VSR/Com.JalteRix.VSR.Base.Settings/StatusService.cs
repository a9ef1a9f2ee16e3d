/*
 * Base for service status objects: it keeps the CancellationTokenSource passed in and exposes its
 * token, while subclasses define cancellation and error handling.
 */
using System.Threading;

namespace Com.JalteRix.VSR.Base.Settings
{
    public abstract class    IServiceStatus
    {
        protected IServiceStatus(CancellationTokenSource cancelTokenSrc)
        {
            _CancelService = cancelTokenSrc;
        }

        CancellationTokenSource _CancelService = null;
        public CancellationToken CancelServiceToken { get { return _CancelService.Token; } }

        public abstract void TryCancelService();
        public abstract void ErrorOccured();
    }

}
