/*
 * Writes the service's event log entries through the EventlogWriter base, with one public method
 * per kind of event. Each method that writes uses a fixed event ID of its own and fills a message
 * template from its arguments. Most method names start with I, W or E, matching the info, warning
 * or error entry they write. Private helpers format actions, job results and the licensed product
 * name so that related events read alike. Two filters held by the instance gate the rejected-user
 * and rejected-WebAPI entries, so only those two methods can skip writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Helper;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.Base.Services
{
    public class ServiceEventLogger : EventlogWriter, ILog.IAssertWriter
    {
        /// <summary>
        /// Gates EUserNotLicensed by user name and is built with OrdinalIgnoreCase as its
        /// comparison, so names that differ only in case share one key; an entry is written only
        /// when its ShouldI returns true.
        /// </summary>
        private SubsequentEventFilter _userFilter = new SubsequentEventFilter(StringComparison.OrdinalIgnoreCase, true);
        /// <summary>
        /// Gates EWebAPIRejected by the caller-supplied filter key together with _span; the
        /// rejection text is not part of the key, so different messages under one key are gated
        /// together.
        /// </summary>
        private OrdinalEventFilter _uriFilter = new OrdinalEventFilter(false, true);
        /// <summary>
        /// One-minute span passed to the URI filter on each EWebAPIRejected call; nothing else here
        /// reads it.
        /// </summary>
        private TimeSpan _span = TimeSpan.FromMinutes(1D);

        /// <summary>
        /// Writes under the given event source; the parameterless constructor instead passes an
        /// empty source and true to the base class.
        /// </summary>
        public ServiceEventLogger(string source) : base(source, false)
        {
        }

        public ServiceEventLogger() : base("", true)
        {
        }

        /// <summary>
        /// Formats an action as its quoted display name, then its script name and its own ToString
        /// text; for example, display name Nightly and script Backup.ps1 give 'Nightly'
        /// (Backup.ps1, …) with the action text last. The scheduler methods pass ActionContext
        /// values here, and none of them checks for null, so the action must be set.
        /// </summary>
        private string _ActionDisplayString(ActionContextItem action)
        {
            return string.Format("'{0}' ({1}, {2})", new object[]
            {
                action.DisplayName,
                action.RT_ScriptName,
                action
            });
        }

        /// <summary>
        /// First line of a result entry, built from the context ID and IsError; for example, ID 42
        /// with IsError true gives Action:42 failed.
        /// </summary>
        private string _GetActionResultLine(JobControl actionresult)
        {
            return string.Format("Action:{0} {1}", new object[]
            {
                actionresult.MyContext_ID,
                actionresult.IsError ? "failed" : "success"
            });
        }

        /// <summary>
        /// Shared by IActionSuccess and WActionError so that both format StartUTC through the same
        /// StrHelper call.
        /// </summary>
        private string _GetActionStartUTC(JobControl actionresult)
        {
            return StrHelper.DateTimeToString(actionresult.StartUTC);
        }

        /// <summary>
        /// Events 1 to 4 form the lifecycle set: a command received and a completion, for startup
        /// and for shutdown, each naming the product and version.
        /// </summary>
        public void IStartupCommand(string product, Version productversion, string machinename)
        {
            base.WriteEventLogInfo(1, "{0} {1} received a startup command. Starting... ({2})", new object[]
            {
                product,
                productversion,
                machinename
            });
        }

        public void IStartupSuccess(string product, Version productversion, string urlmsg, string machinename)
        {
            base.WriteEventLogInfo(2, "{0} {1} startup successful, listening on {2} on {3}.", new object[]
            {
                product,
                productversion,
                urlmsg,
                machinename
            });
        }

        public void IShutdownCommand(string product, Version productversion)
        {
            base.WriteEventLogInfo(3, "{0} {1} received a shutdown command and is shutting down...", new object[]
            {
                product,
                productversion
            });
        }

        /// <summary>
        /// uptime uses the default TimeSpan format; for example, 1 day, 2 h, 3 min and 4 s prints
        /// as 1.02:03:04.
        /// </summary>
        public void IShutdownSuccess(string product, Version productversion, TimeSpan uptime)
        {
            base.WriteEventLogInfo(4, "{0} {1} shutdown complete. Uptime was {2}", new object[]
            {
                product,
                productversion,
                uptime
            });
        }

        /// <summary>
        /// The entry text says the service is shutting down, but this method only writes event 5
        /// and stops nothing itself.
        /// </summary>
        public void EApplicationError(string product, Version productversion, string message)
        {
            base.WriteEventLogError(5, "{0} {1} received a serious error and is shutting down. Error message: {2}", new object[]
            {
                product,
                productversion,
                message
            });
        }

        /// <summary>
        /// The reason is built up in steps: first reason and an opening parenthesis, then source
        /// and a comma when source is non-empty, then script name and action text when an action is
        /// given, then the closing parenthesis. For example, reason Busy, source Web, script N.ps1
        /// and display name Nightly give: ScriptRunner did not start Action 'Nightly'. Reason: Busy
        /// (Web, N.ps1, &lt;action text&gt;).
        /// </summary>
        public void WStartAction(ActionContextItem action, string reason, string source = "")
        {
            string text = "";
            string message = reason + " (";
            if (!string.IsNullOrEmpty(source))
            {
                message = message + source + ", ";
            }
            if (action != null)
            {
                // The leading space keeps "Action 'Nightly'" readable, and because text stays
                // empty when action is null, the entry then reads "Action." instead.
                text = string.Format(" '{0}'", action.DisplayName);
                message = message + action.RT_ScriptName + ", " + action.ToString();
            }
            message += ")";
            base.WriteEventLogWarning(6, "ScriptRunner did not start Action{0}. Reason: {1}", new object[]
            {
                text,
                message
            });
        }

        /// <summary>
        /// ServiceWorkerFactory.ErrorOccured sends its formatted scope, task ID, exception text and
        /// stack trace here as error.
        /// </summary>
        public void EWorkerTask(string error)
        {
            base.WriteEventLogError(7, "ScriptRunner failed to run background task. The reported error was: {0}", new object[]
            {
                error
            });
        }

        public void EError(Exception ex, string msg)
        {
            // With an exception, the text comes from ILog.GetInnerExceptionsString with msg passed
            // in; with ex null, msg is logged alone. ELicense, the database and export-queue
            // errors and ESendNotification repeat this pattern.
            string text = (ex != null) ? ILog.GetInnerExceptionsString(ex, msg, "", false, false) : msg;
            base.WriteEventLogError(8, "ScriptRunner runtime exception: {0}", new object[]
            {
                text
            });
        }

        public void WWarning(string msg, string comment = "")
        {
            // comment is put in parentheses only when non-empty; for example, msg Low disk and
            // comment C: give ScriptRunner Warning: Low disk (C:). Without a comment, the entry
            // ends in a trailing space.
            string text = string.IsNullOrEmpty(comment) ? "" : string.Format("({0})", comment);
            base.WriteEventLogWarning(9, "ScriptRunner Warning: {0} {1}", new object[]
            {
                msg,
                text
            });
        }

        /// <summary>
        /// A null lic falls back to the fixed product name, so ENoLicense, ILicense,
        /// ELicenseExpired, ELicense, WLicense and EUserNotLicensed all accept a null license.
        /// </summary>
        private string _GetLicProduct(LicInfo lic)
        {
            if (lic != null)
            {
                return lic.GetLicensedProduct();
            }
            return "ScriptRunner";
        }

        /// <summary>
        /// lic must not be null here: after the product lookup, MntUntil, UserLimit, ExpiresOn and
        /// RT_LicOwner are read directly from it. Both branches write event 10 and differ only in
        /// wording. Dates go through ToShortDateString and so follow the current culture.
        /// </summary>
        public void IFullLicenseValid(LicFull lic)
        {
            string text = _GetLicProduct(lic);
            // DateTime.Today is the local date at midnight, so a maintenance date equal to today
            // still counts as current and takes this branch.
            if (lic.MntUntil >= DateTime.Today)
            {
                base.WriteEventLogInfo(10, "{0} License ({1}-User until {2}): {3}, maintenance until {4}.", new object[]
                {
                    text,
                    lic.UserLimit,
                    lic.ExpiresOn.ToShortDateString(),
                    lic.RT_LicOwner,
                    lic.MntUntil.ToShortDateString()
                });
                return;
            }
            base.WriteEventLogInfo(10, "{0} License ({1}-User until {2}): {3}, no maintenance since {4}.", new object[]
            {
                text,
                lic.UserLimit,
                lic.ExpiresOn.ToShortDateString(),
                lic.RT_LicOwner,
                lic.MntUntil.ToShortDateString()
            });
        }

        /// <summary>
        /// lic must not be null, since Comment, UserLimit and RemainingDays are read from it.
        /// </summary>
        public void WEvalLicenseValid(LicDemo lic)
        {
            string text = _GetLicProduct(lic);
            string comment = lic.Comment;
            // A non-empty comment is put in parentheses; a null or empty one prints as nothing,
            // because string.Format renders null as an empty string.
            if (!string.IsNullOrEmpty(comment))
            {
                comment = "(" + comment + ")";
            }
            base.WriteEventLogWarning(12, "{0} Evaluation License ({1} Users). This license will expire in {2} days. {3}", new object[]
            {
                text,
                lic.UserLimit,
                lic.RemainingDays,
                comment
            });
        }

        public void ENoLicense(LicInfo lic, string message)
        {
            string text = _GetLicProduct(lic);
            // message carries the reason text as given; lic only supplies the product name and may
            // be null.
            base.WriteEventLogError(13, "Error reading {0} license: {1}", new object[]
            {
                text,
                message
            });
        }

        public void ILicense(LicInfo lic, string message)
        {
            string text = _GetLicProduct(lic);
            base.WriteEventLogInfo(14, "{0} license: {1}", new object[]
            {
                text,
                message
            });
        }

        public void ELicenseExpired(LicInfo lic)
        {
            string text = _GetLicProduct(lic);
            base.WriteEventLogError(15, "{0} license expired. All functions have been disabled.", new object[]
            {
                text
            });
        }

        /// <summary>
        /// Every parameter except message is optional: with no exception, message appears alone,
        /// and with no license, the default product name is used.
        /// </summary>
        public void ELicense(string message, Exception ex = null, LicInfo lic = null)
        {
            string text = _GetLicProduct(lic);
            string text2 = (ex != null) ? ILog.GetInnerExceptionsString(ex, message, "", false, false) : message;
            base.WriteEventLogError(17, "{0} License: {1}", new object[]
            {
                text,
                text2
            });
        }

        public void WLicense(LicInfo lic, string message)
        {
            string text = _GetLicProduct(lic);
            base.WriteEventLogWarning(18, "{0} License: {1}", new object[]
            {
                text,
                message
            });
        }

        /// <summary>
        /// The product name is computed before the filter check, even when the entry is then
        /// skipped. licensedUsers is logged as passed and is not read from lic.
        /// </summary>
        public void EUserNotLicensed(LicInfo lic, string user, int licensedUsers, string reason)
        {
            string text = _GetLicProduct(lic);
            // The cast selects the string-keyed IEventFilter view of the filter and passes null as
            // its second argument, whereas the WebAPI filter receives a time span.
            if (((IEventFilter<string, object>)this._userFilter).ShouldI(user, null))
            {
                base.WriteEventLogError(19, "{0} License ({1} Users): rejecting user '{2}'. Reason: {3}", new object[]
                {
                    text,
                    licensedUsers,
                    user,
                    reason
                });
            }
        }

        public void IStartScheduledAction(ActionContext action)
        {
            string arg = this._ActionDisplayString(action);
            // Targets are materialized from GetMyTargets and rendered by BaseEntity.DisplayList
            // into a single string.
            string arg2 = BaseEntity.DisplayList(action.GetMyTargets().ToList<TargetItem>());
            base.WriteEventLogInfo(20, "ScriptRunner Scheduler: Starting action on schedule: {0} on targets: {1}", new object[]
            {
                arg,
                arg2
            });
        }

        public void IScheduledEnd(ActionContext action, DateTime nextScheduled)
        {
            string arg = this._ActionDisplayString(action);
            // nextScheduled and ScheduleEnd use the default DateTime format of the current
            // culture.
            base.WriteEventLogInfo(21, "ScriptRunner Scheduler: End of Schedule reached for action {0}. Schedule set to OFF (next schedule: {1}, end of schedule: {2}).", new object[]
            {
                arg,
                nextScheduled,
                action.ScheduleEnd
            });
        }

        public void EStartScheduledAction(ActionContext action, string error)
        {
            string arg = this._ActionDisplayString(action);
            base.WriteEventLogError(22, "ScriptRunner Scheduler: Failed to start scheduled action {0}. The reported error was: {1}", new object[]
            {
                arg,
                error
            });
        }

        public void WScheduleDisabled(ActionContext action, string error)
        {
            string arg = this._ActionDisplayString(action);
            base.WriteEventLogError(23, "ScriptRunner Scheduler: Invalid schedule disabled for action {0}. The reported error was: {1}", new object[]
            {
                arg,
                error
            });
        }

        public void WStartScheduledActionDelayed(ActionContext action, string error)
        {
            string arg = this._ActionDisplayString(action);
            // error follows the action text directly, after a period and space, with no Reason
            // label.
            base.WriteEventLogWarning(24, "ScriptRunner Scheduler: Deferring scheduled action {0}. {1}", new object[]
            {
                arg,
                error
            });
        }

        /// <summary>
        /// Dispatches on IsError: a failed result goes to WActionError as warning event 26, and any
        /// other to IActionSuccess as info event 25. Both write the same four lines, so only the
        /// level and ID tell them apart.
        /// </summary>
        public void ActionResult(JobControl actionresult)
        {
            if (actionresult.IsError)
            {
                this.WActionError(actionresult);
                return;
            }
            this.IActionSuccess(actionresult);
        }

        public void IActionSuccess(JobControl actionresult)
        {
            string arg = this._GetActionResultLine(actionresult);
            // The entry body is four CRLF-separated lines: the result line, the start time, the
            // display name and OutResultMessage.
            base.WriteEventLogInfo(25, "{0}\r\n{1}\r\n{2}\r\n{3}", new object[]
            {
                arg,
                this._GetActionStartUTC(actionresult),
                actionresult.DisplayName,
                actionresult.OutResultMessage
            });
        }

        public void WActionError(JobControl actionresult)
        {
            string arg = this._GetActionResultLine(actionresult);
            base.WriteEventLogWarning(26, "{0}\r\n{1}\r\n{2}\r\n{3}", new object[]
            {
                arg,
                this._GetActionStartUTC(actionresult),
                actionresult.DisplayName,
                actionresult.OutResultMessage
            });
        }

        /// <summary>
        /// Both name lists are merged into one and shortened by StrHelper.TruncateListToShortString
        /// with a 2000 limit, a comma separator and an ellipsis marker, while the counts come from
        /// the original sequences. Each sequence is enumerated twice, once by the copy and once by
        /// Count, so it must yield the same items both times; a lazy query would be run again.
        /// </summary>
        public void WScriptProxyDeleted(IEnumerable<string> deletedScriptProxies, IEnumerable<string> deletedParamProxies)
        {
            List<string> list = new List<string>(deletedScriptProxies);
            list.AddRange(deletedParamProxies);
            string arg = StrHelper.TruncateListToShortString(list, 2000, ",", "...", 3);
            base.WriteEventLogWarning(30, "ScriptRunner script library status: {0} old script references and {1} old script parameter references deleted: {2}", new object[]
            {
                deletedScriptProxies.Count<string>(),
                deletedParamProxies.Count<string>(),
                arg
            });
        }

        public void IScriptReload(string lib, int newScripts, int newScriptFunctions, int newParams, int removedParams, int newProxies, TimeSpan loadtime)
        {
            // A zero or negative function count leaves this bracketed part out entirely.
            string arg = (newScriptFunctions > 0) ? string.Format(" (with {0} script functions)", newScriptFunctions) : "";
            // Placeholders are filled out of signature order: {0} is loadtime, {4} is lib, and the
            // "new" count is newProxies rather than newParams. For example, a load time of
            // 00:00:02, 12 scripts, 3 functions, 40 parameters, lib Lib, 5 proxies and 1 removed
            // give: status (00:00:02): 12 scripts (with 3 script functions) loaded from script
            // library, with 40 parameters: Lib (5 new, 1 removed).
            base.WriteEventLogInfo(31, "ScriptRunner script library status ({0}): {1} scripts{2} loaded from script library, with {3} parameters: {4} ({5} new, {6} removed).", new object[]
            {
                loadtime,
                newScripts,
                arg,
                newParams,
                lib,
                newProxies,
                removedParams
            });
        }

        /// <summary>
        /// Uses the same merge, truncation and double enumeration as WScriptProxyDeleted, but
        /// reports missing references as info event 32 with the load time first.
        /// </summary>
        public void IScriptProxyStatus(IEnumerable<string> missingScriptProxies, IEnumerable<string> missingParamProxies, TimeSpan loadtime)
        {
            List<string> list = new List<string>(missingScriptProxies);
            list.AddRange(missingParamProxies);
            string arg = StrHelper.TruncateListToShortString(list, 2000, ",", "...", 3);
            base.WriteEventLogInfo(32, "ScriptRunner script library status ({0}): {1} scripts and {2} script parameters missing from script library references: {3}", new object[]
            {
                loadtime,
                missingScriptProxies.Count<string>(),
                missingParamProxies.Count<string>(),
                arg
            });
        }

        public void WCredsMissing(List<string> missingKeys, string account)
        {
            // The count is taken from the list itself and the keys are joined with a comma and
            // space, so missingKeys must not be null.
            int count = missingKeys.Count;
            base.WriteEventLogWarning(34, "ScriptRunner: {0} credentials missing in Windows Credential Manager ({1}): {2}", new object[]
            {
                count,
                account,
                string.Join(", ", missingKeys)
            });
        }

        public void WScriptParsing(string path, string message)
        {
            // This only logs; the text says the file is ignored, but skipping it is not done here.
            base.WriteEventLogWarning(35, "ScriptRunner: Error reading script library - file will be ignored! '{0}': {1}", new object[]
            {
                path,
                message
            });
        }

        public void WParamsParsing(string path, string message)
        {
            base.WriteEventLogWarning(36, "ScriptRunner: Error reading params - file will be ignored! '{0}': {1}", new object[]
            {
                path,
                message
            });
        }

        public void IModuleLoad(string module, int newScripts, int newParams, int newProxies, TimeSpan loadtime)
        {
            // Unlike IScriptReload, loadtime comes last here, after the new-proxy count; for
            // example, 10 cmdlets, 30 parameters, module M, 4 new and 00:00:01 give … from module:
            // M (4 new, 00:00:01).
            base.WriteEventLogInfo(38, "ScriptRunner: {0} cmdlets with {1} parameters loaded from module: {2} ({3} new, {4}).", new object[]
            {
                newScripts,
                newParams,
                module,
                newProxies,
                loadtime
            });
        }

        public void WModuleParsing(string module, string message, Exception ex = null)
        {
            if (ex != null)
            {
                // When an exception is given, message is replaced by text from
                // ILog.GetInnerExceptionsString built with the original message.
                message = ILog.GetInnerExceptionsString(ex, message, "", false, false);
            }
            base.WriteEventLogWarning(39, "ScriptRunner: Error reading module '{0}' - module will be ignored! {1}", new object[]
            {
                module,
                message
            });
        }

        public void ELocalDatabaseError(Exception ex, string dbFilePath, string msg)
        {
            string text = (ex != null) ? ILog.GetInnerExceptionsString(ex, msg, "", false, false) : msg;
            base.WriteEventLogError(41, "ScriptRunner DbManager: Local database error: {0}. Database: {1}", new object[]
            {
                text,
                dbFilePath
            });
        }

        public void WLocalDatabaseTooBig(Exception ex, string connectionInfo, string msg)
        {
            string text = (ex != null) ? ILog.GetInnerExceptionsString(ex, msg, "", false, false) : msg;
            // The warning (event 44) and error (event 45) variants share argument order and text
            // building; only the level, ID and wording differ.
            base.WriteEventLogWarning(44, "ScriptRunner DbManager: Local database force cleanup: {0}. Database: {1}", new object[]
            {
                text,
                connectionInfo
            });
        }

        public void ELocalDatabaseTooBig(Exception ex, string connectionInfo, string msg)
        {
            string text = (ex != null) ? ILog.GetInnerExceptionsString(ex, msg, "", false, false) : msg;
            base.WriteEventLogError(45, "ScriptRunner DbManager: Local database cleanup failed: {0}. Database: {1}", new object[]
            {
                text,
                connectionInfo
            });
        }

        public void IDatabaseInitialized(string providerConnectionString)
        {
            base.WriteEventLogInfo(50, "ScriptRunner DbManager: External database connection initialized. ConnectionString: '{0}'", new object[]
            {
                providerConnectionString
            });
        }

        public void EExternalDatabaseLost(string name, string elemInfo)
        {
            // name is shown as the element ID in the local database, and elemInfo follows it in
            // parentheses.
            base.WriteEventLogError(51, "ScriptRunner DbManager: Failed to export report to the external database - element may be missing! The element is ID={0} in the local database ({1}).", new object[]
            {
                name,
                elemInfo
            });
        }

        public void EExternalDatabaseError(string connectionInfo, string msg)
        {
            // This overload logs msg as given under event 52; the exception overload below uses
            // event 53 and builds the text from ex when one is present.
            base.WriteEventLogError(52, "ScriptRunner DbManager: External database error: {0}. Database: {1}", new object[]
            {
                msg,
                connectionInfo
            });
        }

        public void EExternalDatabaseError(Exception ex, string connectionInfo, string msg)
        {
            string text = (ex != null) ? ILog.GetInnerExceptionsString(ex, msg, "", false, false) : msg;
            base.WriteEventLogError(53, "ScriptRunner DbManager: External database error: {0}. Database: {1}", new object[]
            {
                text,
                connectionInfo
            });
        }

        public void WExportQueueFull(string path, int total, int limit)
        {
            // Arguments are placed as total, limit and path, matching {0}, {1} and {2} of the
            // message.
            base.WriteEventLogWarning(54, "ScriptRunner DbManager: There are {0} report elements queued in the local filesystem buffer, waiting for the external report database. Make sure your external database is operational and connected, so that ScriptRunner can successfully write these reports to the external database! The buffer size is limited to {1} reports; if the buffer is full, your external database may start missing reports. The local filesystem buffer is: {2}", new object[]
            {
                total,
                limit,
                path
            });
        }

        public void EExportQueueError(Exception ex, string path, string msg)
        {
            string text = (ex != null) ? ILog.GetInnerExceptionsString(ex, msg, "", false, false) : msg;
            base.WriteEventLogError(55, "ScriptRunner DbManager: Local filesystem buffer error: {0}. If the local filesystem buffer does not work, your external database may start missing reports. The local filesystem buffer is: {1}", new object[]
            {
                text,
                path
            });
        }

        public void IExportQueueRetrying(int count)
        {
            // Events 56 and 57 give the queued-report count at the start and at the end of a retry
            // run.
            base.WriteEventLogInfo(56, "ScriptRunner DbManager: Successfully reconnected to the external database! Starting to retry {0} queued reports...", new object[]
            {
                count
            });
        }

        public void IExportQueueRetryDone(int count)
        {
            base.WriteEventLogInfo(57, "ScriptRunner DbManager: Finished retrying {0} queued reports, external database is up to date.", new object[]
            {
                count
            });
        }

        public void ESendNotification(string msg, string to, string note, Exception ex = null)
        {
            string text = (ex != null) ? ILog.GetInnerExceptionsString(ex, msg, "", false, false) : msg;
            // With to null or empty, the recipient is left out of the parentheses; both forms use
            // event 60. For example, to ops and note Job 5 give (ops, Job 5).
            if (string.IsNullOrEmpty(to))
            {
                base.WriteEventLogError(60, "ScriptRunner E-Mail Notifier: Email notification failed ({0}). Reason: {1}", new object[]
                {
                    note,
                    text
                });
                return;
            }
            base.WriteEventLogError(60, "ScriptRunner E-Mail Notifier: Email notification failed ({0}, {1}). Reason: {2}", new object[]
            {
                to,
                note,
                text
            });
        }

        public void IIMAPEmailConnected(string folder, string imapserver, int msgcount)
        {
            base.WriteEventLogInfo(61, "ScriptRunner E-Mail Inbound Connector: Successfully connected to mailbox folder '{0}' on '{1}' ({2} messages).", new object[]
            {
                folder,
                imapserver,
                msgcount
            });
        }

        public void IIMAPEmailListening(string folder, string details)
        {
            base.WriteEventLogInfo(62, "ScriptRunner E-Mail Inbound Connector: Listening on '{0}' ({1})...", new object[]
            {
                folder,
                details
            });
        }

        public void IIMAPEmailReceived(string email, int iniSize)
        {
            base.WriteEventLogInfo(63, "ScriptRunner E-Mail Inbound Connector: Email {0} received and queued for processing: {1} properties.", new object[]
            {
                email,
                iniSize
            });
        }

        public void EIMAPError(string error, string msg, Exception ex = null)
        {
            // The parameters swap roles in the message: error, combined with ex when given,
            // becomes the Reason, while msg is shown in parentheses before it.
            string text = (ex != null) ? ILog.GetInnerExceptionsString(ex, error, "", false, false) : error;
            base.WriteEventLogError(64, "ScriptRunner E-Mail Inbound Connector: Email processing failed ({0}). Reason: {1}", new object[]
            {
                msg,
                text
            });
        }

        public void WIMAPEmailSkipped(int running, string msg)
        {
            base.WriteEventLogWarning(65, "ScriptRunner E-Mail Inbound Connector: Shutting down but {0} jobs may be still running: {1}", new object[]
            {
                running,
                msg
            });
        }

        public void EPwdServerFailed(string server, string error, Exception ex = null)
        {
            // error is the reason text, combined with ex when given, and the server name is quoted
            // ahead of it.
            string text = (ex != null) ? ILog.GetInnerExceptionsString(ex, error, "", false, false) : error;
            base.WriteEventLogError(66, "ScriptRunner Password Server Connector: Failed to connect to '{0}'. Reason: {1}", new object[]
            {
                server,
                text
            });
        }

        public void IPwdServerSuccess(string msg, TimeSpan connecttime)
        {
            base.WriteEventLogInfo(67, "ScriptRunner Password Server Connector: {0} ({1})", new object[]
            {
                msg,
                connecttime
            });
        }

        public void EWebAPIRejected(string msg, string filter)
        {
            // Writes only when the URI filter's ShouldI accepts the filter key with the one-minute
            // span; otherwise the rejection is dropped without any entry.
            if (((IEventFilter<string, TimeSpan>)this._uriFilter).ShouldI(filter, this._span))
            {
                base.WriteEventLogError(77, "ScriptRunner WebAPI: {0}", new object[]
                {
                    msg
                });
            }
        }

        /// <summary>
        /// error defaults to Failed., so a call with only msg logs msg: Failed.
        /// </summary>
        public void WQueryExecError(string msg, string error = "Failed.")
        {
            base.WriteEventLogWarning(80, "{0}: {1}", new object[]
            {
                msg,
                error
            });
        }

        /// <summary>
        /// errmsg defaults to empty, which leaves a trailing space after the reference text.
        /// </summary>
        public void WQueryChoiceMissing(string info, string errmsg = "")
        {
            base.WriteEventLogWarning(81, "Can't resolve Choice reference {0}. {1}", new object[]
            {
                info,
                errmsg
            });
        }

        public void EJobExecutionError(JobControl job, string error)
        {
            // job must not be null; only its DisplayName appears in the entry.
            base.WriteEventLogError(90, "ScriptRunner: Error executing Action '{0}': {1}", new object[]
            {
                job.DisplayName,
                error
            });
        }

        /// <summary>
        /// Fulfils ILog.IAssertWriter, so assertion failures reported through it become error event
        /// 99.
        /// </summary>
        public void WriteAssertError(string message)
        {
            base.WriteEventLogError(99, "ScriptRunner Service internal error (Assert error): {0}", new object[]
            {
                message
            });
        }
    }
}
