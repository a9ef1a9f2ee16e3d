/*
 * Declares creation of web service and inbound email connector instances for a request, a refresh
 * of connector license status, and sending email through a connector with separate text and HTML
 * bodies.
 */
using System.Collections.Generic;

using Com.JalteRix.Util.Machine;
using Com.JalteRix.Util.Timing;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.Base.Services
{
    public interface IConnectorMgr
    {
        WebSvcConnect CreateWebSvc(RequestInfo reqInfo, string title, string comment, bool active);
        EmailInInstance CreateEmailInInstance(RequestInfo reqInfo, string title, string comment, bool active);

        IEnumerable<IConnectInstance> RefreshLicStatus();

        bool EmailConnectorSend(RequestInfo reqInfo, string to, string subject, string bodyT, string bodyH);
    }
}
