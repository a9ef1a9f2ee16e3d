/*
 * Declares what inbound email processing calls on: an enabled check, verifying an action against
 * connector instances with an error out-parameter, a runner, action lookup by name and a license
 * check.
 */
using System.Collections.Generic;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.Base.Services
{
    public interface IEmailInServices
    {
        bool GetEmailInEnabled();

        EmailInInstance VerifyEmailIn(ActionContextItem me, IEnumerable<EmailInInstance> eins, RequestInfo ReqInfo, out string error);

        IEnumerable<EmailInInstance> CheckEInInstance(RequestInfo req);

        IRunner GetRunner();

        ActionContextItem NameToAction(string name);

        bool IsStartActionLicensed();
    }
}
