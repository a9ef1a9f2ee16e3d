/*
 * Declares sending a job result to several recipients, optionally detailed and with HTML result
 * text.
 */
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.Base.Services
{
    public interface IMessageNotifier
    {
        bool Notify(string[] to, string subject, JobControl jobresult, bool detailed, string resultHtml = null);
    }
}
