/*
 * Translates job run records between the database row BaseEntities_JobControl and the framework
 * JobControl entity. ToJobControl builds the entity through the given EntityContext and copies the
 * scalar fields, replacing nulls with 0, false, empty strings or DateTime.MinValue. It then either
 * loads the large report fields through FillJobControl or blanks them through CleanJobControl, and
 * calls Publish after that. ToDbJobControl goes the other way: it leaves Id at 0 and passes most
 * text through StrHelper.Truncate with the limits from ActionReportEntities. FillJobControl and
 * CleanJobControl are public, so a caller can load or drop the report fields of an entity it
 * already holds.
 */
using System;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.DataMgr.Base
{
    public static class JobControlConvert
    {
        /// <summary>
        /// Copies the fields of a <see cref="BaseEntities_JobControl"/> object into a newly allocated JobControl object.
        /// </summary>
        /// <param name="jobControl">The input <see cref="BaseEntities_JobControl">JobControl object</see>
        /// for the conversion. A <c>null</c> value will result in no allocation, thus the returned value will be <c>null</c> too.</param>
        /// <param name="appContext">The <see cref="EntityContext">EntityContext</see> that is used for the generation of the resulting JobControl object.</param>
        /// <param name="full">If set to <c>true</c> then the report and other string singal fields are copied too. By default they are copied empty.</param>
        /// <returns>A new instance of a <see cref="JobControl">JobControl object</see>.</returns>
        public static JobControl ToJobControl(BaseEntities_JobControl jobControl, EntityContext appContext, bool full = false)
        {
            // A null row yields null without asking the context for an entity.
            if (jobControl == null) { return null; }

            var newJobControl = appContext.CreatePrivateEntity<JobControl>();

            // The row key is kept in RT_DBID. ToDbJobControl does not carry it back, because it
            // always sets Id to 0.
            newJobControl.RT_DBID = jobControl.Id;

            newJobControl.DisplayName = jobControl.DisplayName;
            newJobControl.Comment = jobControl.Comment;
            // A missing timestamp becomes DateTime.MinValue. SpecifyKind only marks the value as
            // UTC and does not shift its clock time, so the stored time is taken as UTC as it
            // stands. Created and LastChanged are set by name through __SetFrmwkProp rather than
            // by direct assignment.
            BaseEntity.__SetFrmwkProp(newJobControl, "Created", DateTime.SpecifyKind(jobControl.Created ?? DateTime.MinValue, DateTimeKind.Utc));
            BaseEntity.__SetFrmwkProp(newJobControl, "LastChanged", DateTime.SpecifyKind(jobControl.LastChanged ?? DateTime.MinValue, DateTimeKind.Utc));

            newJobControl.InParams = jobControl.InParams;
            newJobControl.InTarget = jobControl.InTarget;
            newJobControl.InUser = jobControl.InUser;

            newJobControl.IsError = jobControl.IsError;
            newJobControl.MyContext_ID = jobControl.MyContext_Id;
            // An absent foreign key reads as 0, so a caller sees 0 rather than null for an unused
            // target or credential.
            newJobControl.MyUsedTarget_ID = (jobControl.MyUsedTarget_Id ?? 0);
            newJobControl.MyUsedUserCredentials_ID = (jobControl.MyUsedUserCredentials_Id ?? 0);
            newJobControl.MyScriptProxy_ID = jobControl.MyScriptProxy_Id;

            newJobControl.OutNumErrors = jobControl.OutNumErrors;
            newJobControl.OutRuntime = jobControl.OutRuntime;

            // StartUTC is not nullable in the row, so it only gets its kind set to UTC.
            newJobControl.StartUTC = DateTime.SpecifyKind(jobControl.StartUTC, DateTimeKind.Utc);
            newJobControl.LIST_TagNames = jobControl.TagNames;
            newJobControl.Owner = jobControl.Owner;

            newJobControl.AsyncExec = (jobControl.AsyncExec ?? false);

            // From here on, these optional text fields hold empty strings instead of null.
            newJobControl.OutResultMessage = jobControl.OutResultMessage ?? string.Empty;
            newJobControl.Reason = jobControl.Reason ?? string.Empty;

            newJobControl.RunFlags = (jobControl.RunFlags ?? 0);
            newJobControl.SRInstance = jobControl.SRInstance ?? string.Empty;
            newJobControl.SourceIP = jobControl.SourceIP ?? string.Empty;

            newJobControl.MyQuery_ID = (jobControl.MyQuery_Id ?? 0);
            newJobControl.MyOwner_ID = (jobControl.MyOwner_Id ?? 0);

            // A missing value is cast to the enum member whose number is 0.
            newJobControl.ExecutionSource = (ExecutionSource)(jobControl.ExecutionSource ?? 0);
            newJobControl.OutResultLink = jobControl.OutResultLink ?? string.Empty;

            // Both branches run before Publish, so the report fields are settled by the time the
            // entity is published.
            if (full)
            {
                FillJobControl(jobControl, newJobControl);
            }
            else
            {
                CleanJobControl(newJobControl);
            }

            newJobControl.Publish();

            return newJobControl;
        }

        /// <summary>
        /// Copies the four report fields from an existing row into an existing entity, and returns
        /// without changes if either argument is null. Only OutErrorString is turned into an empty
        /// string when null; the other three stay null if the row holds null.
        /// </summary>
        public static void FillJobControl(BaseEntities_JobControl dbentry, JobControl jc)
        {
            if (jc == null) { return; }
            if (dbentry == null) { return; }

            jc.OutReportString = dbentry.OutReportString;
            jc.OutMetaReport = dbentry.OutMetaReport;
            jc.OutSerializedPSObjects = dbentry.OutSerializedPSObjects;
            jc.OutErrorString = dbentry.OutErrorString ?? string.Empty;

        }

        /// <summary>
        /// Sets the same four report fields that FillJobControl fills to empty strings, so a load
        /// without full carries no report text.
        /// </summary>
        public static void CleanJobControl(JobControl jc)
        {
            if (jc == null) { return; }

            jc.OutReportString = string.Empty;
            jc.OutMetaReport = string.Empty;
            jc.OutSerializedPSObjects = string.Empty;
            jc.OutErrorString = string.Empty;
        }

        /// <summary>
        /// Builds a new row from the entity, or returns null for a null entity. Short identifying
        /// text is truncated at 256, and parameters, tags, owner, serialized objects and error text
        /// at 4000. OutReportString, OutMetaReport, OutResultMessage, Reason and OutResultLink are
        /// copied unchanged. ExecutionSource is written as its enum number, the inverse of the cast
        /// in ToJobControl.
        /// </summary>
        public static BaseEntities_JobControl ToDbJobControl(JobControl jobControl)
        {
            if (jobControl == null) { return null; }

            var ret = new BaseEntities_JobControl()
            {
                Id = 0, // not allowed to be copied! ID is assigned from within the database

                DisplayName = StrHelper.Truncate(jobControl.DisplayName, ActionReportEntities.MAX_COLUMN_LENGTH_BYTE),
                Comment = StrHelper.Truncate(jobControl.Comment, ActionReportEntities.MAX_COLUMN_LENGTH_BYTE),
                Created = jobControl.Created,
                LastChanged = jobControl.LastChanged,

                InParams = StrHelper.Truncate(jobControl.InParams, ActionReportEntities.MAX_COLUMN_LENGTH_SHORT),
                InTarget = StrHelper.Truncate(jobControl.InTarget, ActionReportEntities.MAX_COLUMN_LENGTH_SHORT),
                InUser = StrHelper.Truncate(jobControl.InUser, ActionReportEntities.MAX_COLUMN_LENGTH_SHORT),

                IsError = jobControl.IsError,
                MyContext_Id = jobControl.MyContext_ID,
                MyUsedTarget_Id = jobControl.MyUsedTarget_ID,
                MyUsedUserCredentials_Id = jobControl.MyUsedUserCredentials_ID,
                MyScriptProxy_Id = jobControl.MyScriptProxy_ID,

                OutNumErrors = jobControl.OutNumErrors,
                OutReportString = jobControl.OutReportString,
                OutMetaReport = jobControl.OutMetaReport,

                OutRuntime = jobControl.OutRuntime,
                OutSerializedPSObjects = StrHelper.Truncate(jobControl.OutSerializedPSObjects, ActionReportEntities.MAX_COLUMN_LENGTH_SHORT),
                StartUTC = jobControl.StartUTC,

                TagNames = StrHelper.Truncate(jobControl.LIST_TagNames, ActionReportEntities.MAX_COLUMN_LENGTH_SHORT),
                Owner = StrHelper.Truncate(jobControl.Owner, ActionReportEntities.MAX_COLUMN_LENGTH_SHORT),

                AsyncExec = jobControl.AsyncExec,
                OutResultMessage = jobControl.OutResultMessage,

                Reason = jobControl.Reason,
                RunFlags = jobControl.RunFlags,
                OutErrorString = StrHelper.Truncate(jobControl.OutErrorString, ActionReportEntities.MAX_COLUMN_LENGTH_SHORT),
                SRInstance = StrHelper.Truncate(jobControl.SRInstance, ActionReportEntities.MAX_COLUMN_LENGTH_BYTE),
                SourceIP = StrHelper.Truncate(jobControl.SourceIP, ActionReportEntities.MAX_COLUMN_LENGTH_BYTE),

                MyQuery_Id = jobControl.MyQuery_ID,
                MyOwner_Id = jobControl.MyOwner_ID,

                ExecutionSource = (int)jobControl.ExecutionSource,
                OutResultLink = jobControl.OutResultLink,
            };

            return ret;
        }
    }
}
