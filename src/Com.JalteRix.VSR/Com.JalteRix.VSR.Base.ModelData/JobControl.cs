using System;

using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary generated="true">
    /// JobControl Description
    /// </summary>
    public class JobControl : BaseOwnedEntity, IOwner
    {
        /// <summary>
        /// Constructor provided for the XAF environment only. Can not be used on a datastore context. 
        /// </summary>
        public JobControl()
        {
            // Backing fields are written directly rather than through the properties. Construction
            // therefore never calls SetData and does not need the full schema. Strings start as ""
            // rather than null.
            OutSerializedPSObjects_PROP = "";
            OutRuntime_PROP = 0;
            OutNumErrors_PROP = 0L;
            OutErrorString_PROP = "";
            OutReportString_PROP = "";
            // The same value as new DateTime(0), which CreateFromStartingAction assigns later.
            StartUTC_PROP = default(DateTime);
            Running_PROP = false;
            SRInstance_PROP = "";
            InParams_PROP = "";
            InTarget_PROP = "";
            InUser_PROP = "";
            IsError_PROP = false;
            LIST_TagNames_PROP = "";
            RT_DBID_PROP = 0L;
            OutMetaReport_PROP = "";
            Owner_PROP = "";
            SourceIP_PROP = "";
            RunFlags_PROP = 0;
            ExecutionSource_PROP = ExecutionSource.exsUnknown;
            Reason_PROP = "";
            OutResultMessage_PROP = "";
            OutResultLink_PROP = "";
            RT_OutResultHtml_PROP = "";
            RT_OutResultList_PROP = "";
            RT_OutResultList2_PROP = "";
            AsyncExec_PROP = false;
            // 0 is the id the Set methods write for a missing link, so a new job starts with no
            // associations.
            MyContext_ID_PROP = 0L;
            MyUsedTarget_ID_PROP = 0L;
            MyUsedUserCredentials_ID_PROP = 0L;
            MyScriptProxy_ID_PROP = 0L;
            MyQuery_ID_PROP = 0L;
        }
        
        #region Primitive Properties

        /// <summary>
        /// The static schema description corresponding to this type.
        /// </summary>
        /// <value>
        /// OutSerializedPSObjects
        /// </value>
        public class SchemaProperties : BaseOwnedEntity.SchemaProperties
        {
            public static SchemaDataProperty OutSerializedPSObjects;
            public static SchemaDataProperty OutRuntime;
            public static SchemaDataProperty OutNumErrors;
            public static SchemaDataProperty OutErrorString;
            public static SchemaDataProperty OutReportString;
            public static SchemaDataProperty StartUTC;
            public static SchemaDataProperty Running;
            public static SchemaDataProperty SRInstance;
            public static SchemaDataProperty InParams;
            public static SchemaDataProperty InTarget;
            public static SchemaDataProperty InUser;
            public static SchemaDataProperty IsError;
            public static SchemaDataProperty LIST_TagNames;
            public static SchemaDataProperty RT_DBID;
            public static SchemaDataProperty OutMetaReport;
            public static SchemaDataProperty Owner;
            public static SchemaDataProperty SourceIP;
            public static SchemaDataProperty RunFlags;
            public static SchemaDataProperty ExecutionSource;
            public static SchemaDataProperty Reason;
            public static SchemaDataProperty OutResultMessage;
            public static SchemaDataProperty OutResultLink;
            public static SchemaDataProperty RT_OutResultHtml;
            public static SchemaDataProperty RT_OutResultList;
            public static SchemaDataProperty RT_OutResultList2;
            public static SchemaDataProperty AsyncExec;
            public static SchemaNavLProperty MyContext;
            public static SchemaNavLProperty MyUsedTarget;
            public static SchemaNavLProperty MyUsedUserCredentials;
            public static SchemaNavLProperty MyScriptProxy;
            public static SchemaNavLProperty MyQuery;
        }
        
        /// <summary>
        /// Backing fields are hidden from the debugger so that only the public properties show.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string OutSerializedPSObjects_PROP;
        /// <value>
        /// OutSerializedPSObjects
        /// </value>
        /// <remarks generated="true"/>
        public virtual string OutSerializedPSObjects
        {
            get { return OutSerializedPSObjects_PROP; }
            set
            {
                // The setter never assigns the field itself; the getter shows a new value only if
                // SetData stores it. An equal value returns early, so re-assigning the current
                // value never reaches SetData. String == compares contents, so null and "" count
                // as different and assigning null over the initial "" does reach SetData.
                if (OutSerializedPSObjects_PROP == value) { return; }
                JobControl.SchemaProperties.OutSerializedPSObjects.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected int OutRuntime_PROP;
        /// <value>
        /// OutRuntime
        /// </value>
        /// <remarks generated="true"/>
        public virtual int OutRuntime
        {
            get { return OutRuntime_PROP; }
            set
            {
                if (OutRuntime_PROP == value) { return; }
                JobControl.SchemaProperties.OutRuntime.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected long OutNumErrors_PROP;
        /// <value>
        /// OutNumErrors
        /// </value>
        /// <remarks generated="true"/>
        public virtual long OutNumErrors
        {
            get { return OutNumErrors_PROP; }
            set
            {
                if (OutNumErrors_PROP == value) { return; }
                JobControl.SchemaProperties.OutNumErrors.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string OutErrorString_PROP;
        /// <value>
        /// OutErrorString
        /// </value>
        /// <remarks generated="true"/>
        public virtual string OutErrorString
        {
            get { return OutErrorString_PROP; }
            set
            {
                if (OutErrorString_PROP == value) { return; }
                JobControl.SchemaProperties.OutErrorString.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string OutReportString_PROP;
        /// <value>
        /// OutReportString
        /// </value>
        /// <remarks generated="true"/>
        public virtual string OutReportString
        {
            get { return OutReportString_PROP; }
            set
            {
                if (OutReportString_PROP == value) { return; }
                JobControl.SchemaProperties.OutReportString.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected DateTime StartUTC_PROP;
        /// <summary>
        /// StartUTC Description
        /// </summary>
        /// <value>
        /// StartUTC
        /// </value>
        /// <remarks generated="true"/>
        public virtual DateTime StartUTC
        {
            get { return StartUTC_PROP; }
            set
            {
                // DateTime == compares ticks only and ignores Kind. A value with the same ticks
                // but a different Kind counts as unchanged and is dropped here.
                if (StartUTC_PROP == value) { return; }
                JobControl.SchemaProperties.StartUTC.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected bool Running_PROP;
        /// <summary>
        /// Running Description
        /// </summary>
        /// <value>
        /// Running
        /// </value>
        /// <remarks generated="true"/>
        public virtual bool Running
        {
            get { return Running_PROP; }
            set
            {
                if (Running_PROP == value) { return; }
                JobControl.SchemaProperties.Running.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string SRInstance_PROP;
        /// <summary>
        /// SRInstance Description
        /// </summary>
        /// <value>
        /// SRInstance
        /// </value>
        /// <remarks generated="true"/>
        public virtual string SRInstance
        {
            get { return SRInstance_PROP; }
            set
            {
                if (SRInstance_PROP == value) { return; }
                JobControl.SchemaProperties.SRInstance.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string InParams_PROP;
        /// <summary>
        /// InParams Description
        /// </summary>
        /// <value>
        /// InParams
        /// </value>
        /// <remarks generated="true"/>
        public virtual string InParams
        {
            get { return InParams_PROP; }
            set
            {
                if (InParams_PROP == value) { return; }
                JobControl.SchemaProperties.InParams.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string InTarget_PROP;
        /// <summary>
        /// InTarget Description
        /// </summary>
        /// <value>
        /// InTarget
        /// </value>
        /// <remarks generated="true"/>
        public virtual string InTarget
        {
            get { return InTarget_PROP; }
            set
            {
                if (InTarget_PROP == value) { return; }
                JobControl.SchemaProperties.InTarget.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string InUser_PROP;
        /// <summary>
        /// InUser Description
        /// </summary>
        /// <value>
        /// InUser
        /// </value>
        /// <remarks generated="true"/>
        public virtual string InUser
        {
            get { return InUser_PROP; }
            set
            {
                if (InUser_PROP == value) { return; }
                JobControl.SchemaProperties.InUser.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected bool IsError_PROP;
        /// <summary>
        /// IsError Description
        /// </summary>
        /// <value>
        /// IsError
        /// </value>
        /// <remarks generated="true"/>
        public virtual bool IsError
        {
            get { return IsError_PROP; }
            set
            {
                if (IsError_PROP == value) { return; }
                JobControl.SchemaProperties.IsError.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string LIST_TagNames_PROP;
        /// <summary>
        /// LIST_TagNames Description
        /// </summary>
        /// <value>
        /// LIST_TagNames
        /// </value>
        /// <remarks generated="true"/>
        public virtual string LIST_TagNames
        {
            get { return LIST_TagNames_PROP; }
            set
            {
                if (LIST_TagNames_PROP == value) { return; }
                JobControl.SchemaProperties.LIST_TagNames.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected long RT_DBID_PROP;
        /// <summary>
        /// RT_DBID Description
        /// </summary>
        /// <value>
        /// RT_DBID
        /// </value>
        /// <remarks generated="true"/>
        public virtual long RT_DBID
        {
            get { return RT_DBID_PROP; }
            set
            {
                if (RT_DBID_PROP == value) { return; }
                JobControl.SchemaProperties.RT_DBID.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string OutMetaReport_PROP;
        /// <summary>
        /// OutMetaReport Description
        /// </summary>
        /// <value>
        /// OutMetaReport
        /// </value>
        /// <remarks generated="true"/>
        public virtual string OutMetaReport
        {
            get { return OutMetaReport_PROP; }
            set
            {
                if (OutMetaReport_PROP == value) { return; }
                JobControl.SchemaProperties.OutMetaReport.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string Owner_PROP;
        /// <summary>
        /// Owner Description
        /// </summary>
        /// <value>
        /// Owner
        /// </value>
        /// <remarks generated="true"/>
        public virtual string Owner
        {
            get { return Owner_PROP; }
            set
            {
                if (Owner_PROP == value) { return; }
                JobControl.SchemaProperties.Owner.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string SourceIP_PROP;
        /// <summary>
        /// SourceIP Description
        /// </summary>
        /// <value>
        /// SourceIP
        /// </value>
        /// <remarks generated="true"/>
        public virtual string SourceIP
        {
            get { return SourceIP_PROP; }
            set
            {
                if (SourceIP_PROP == value) { return; }
                JobControl.SchemaProperties.SourceIP.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected int RunFlags_PROP;
        /// <summary>
        /// Encodes flags in two bytes. byte0: reactions, byte1: parameter reuse
        /// </summary>
        /// <value>
        /// RunFlags
        /// </value>
        /// <remarks generated="true"/>
        public virtual int RunFlags
        {
            // According to the summary, the low byte holds reaction flags and the next byte holds
            // parameter-reuse flags. For example, 0x0203 gives byte0 = value & 0xFF = 3 and byte1
            // = (value >> 8) & 0xFF = 2. Changing one byte means masking and shifting so the other
            // byte is kept.
            get { return RunFlags_PROP; }
            set
            {
                if (RunFlags_PROP == value) { return; }
                JobControl.SchemaProperties.RunFlags.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected ExecutionSource ExecutionSource_PROP;
        /// <summary>
        /// ExecutionSource Description
        /// </summary>
        /// <value>
        /// ExecutionSource
        /// </value>
        /// <remarks generated="true"/>
        public virtual ExecutionSource ExecutionSource
        {
            get { return ExecutionSource_PROP; }
            set
            {
                if (ExecutionSource_PROP == value) { return; }
                JobControl.SchemaProperties.ExecutionSource.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string Reason_PROP;
        /// <summary>
        /// Reason Description
        /// </summary>
        /// <value>
        /// Reason
        /// </value>
        /// <remarks generated="true"/>
        public virtual string Reason
        {
            get { return Reason_PROP; }
            set
            {
                if (Reason_PROP == value) { return; }
                JobControl.SchemaProperties.Reason.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string OutResultMessage_PROP;
        /// <summary>
        /// OutResultMessage Description
        /// </summary>
        /// <value>
        /// OutResultMessage
        /// </value>
        /// <remarks generated="true"/>
        public virtual string OutResultMessage
        {
            get { return OutResultMessage_PROP; }
            set
            {
                if (OutResultMessage_PROP == value) { return; }
                JobControl.SchemaProperties.OutResultMessage.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string OutResultLink_PROP;
        /// <summary>
        /// OutResultLink Description
        /// </summary>
        /// <value>
        /// OutResultLink
        /// </value>
        /// <remarks generated="true"/>
        public virtual string OutResultLink
        {
            get { return OutResultLink_PROP; }
            set
            {
                if (OutResultLink_PROP == value) { return; }
                JobControl.SchemaProperties.OutResultLink.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string RT_OutResultHtml_PROP;
        /// <summary>
        /// RT_OutResultHtml Description
        /// </summary>
        /// <value>
        /// RT_OutResultHtml
        /// </value>
        /// <remarks generated="true"/>
        public virtual string RT_OutResultHtml
        {
            get { return RT_OutResultHtml_PROP; }
            set
            {
                if (RT_OutResultHtml_PROP == value) { return; }
                JobControl.SchemaProperties.RT_OutResultHtml.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string RT_OutResultList_PROP;
        /// <summary>
        /// RT_OutResultList Description
        /// </summary>
        /// <value>
        /// RT_OutResultList
        /// </value>
        /// <remarks generated="true"/>
        public virtual string RT_OutResultList
        {
            get { return RT_OutResultList_PROP; }
            set
            {
                if (RT_OutResultList_PROP == value) { return; }
                JobControl.SchemaProperties.RT_OutResultList.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected string RT_OutResultList2_PROP;
        /// <summary>
        /// RT_OutResultList2 Description
        /// </summary>
        /// <value>
        /// RT_OutResultList2
        /// </value>
        /// <remarks generated="true"/>
        public virtual string RT_OutResultList2
        {
            get { return RT_OutResultList2_PROP; }
            set
            {
                if (RT_OutResultList2_PROP == value) { return; }
                JobControl.SchemaProperties.RT_OutResultList2.SetData(this, value);
            }
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected bool AsyncExec_PROP;
        /// <summary>
        /// AsyncExec Description
        /// </summary>
        /// <value>
        /// AsyncExec
        /// </value>
        /// <remarks generated="true"/>
        public virtual bool AsyncExec
        {
            get { return AsyncExec_PROP; }
            set
            {
                if (AsyncExec_PROP == value) { return; }
                JobControl.SchemaProperties.AsyncExec.SetData(this, value);
            }
        }
        #endregion
        
        #region Association Properties

        /// <summary>
        /// The id fields are plain longs. 0 means no related row, which is what the Set methods
        /// write for null.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected long MyContext_ID_PROP;
        /// <summary>
        /// Accessor for Row ID of MyContext
        /// </summary>
        /// <value>
        /// MyContext_ID
        /// </value>
        public virtual long MyContext_ID
        {
            get { return MyContext_ID_PROP; }
            set
            {
                if (MyContext_ID_PROP == value) { return; }
                // The id is written through the navigation schema property MyContext. No separate
                // data property is registered for MyContext_ID.
                JobControl.SchemaProperties.MyContext.SetData(this, value);
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected long MyUsedTarget_ID_PROP;
        /// <summary>
        /// Accessor for Row ID of MyUsedTarget
        /// </summary>
        /// <value>
        /// MyUsedTarget_ID
        /// </value>
        public virtual long MyUsedTarget_ID
        {
            get { return MyUsedTarget_ID_PROP; }
            set
            {
                if (MyUsedTarget_ID_PROP == value) { return; }
                JobControl.SchemaProperties.MyUsedTarget.SetData(this, value);
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected long MyUsedUserCredentials_ID_PROP;
        /// <summary>
        /// Accessor for Row ID of MyUsedUserCredentials
        /// </summary>
        /// <value>
        /// MyUsedUserCredentials_ID
        /// </value>
        public virtual long MyUsedUserCredentials_ID
        {
            get { return MyUsedUserCredentials_ID_PROP; }
            set
            {
                if (MyUsedUserCredentials_ID_PROP == value) { return; }
                JobControl.SchemaProperties.MyUsedUserCredentials.SetData(this, value);
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected long MyScriptProxy_ID_PROP;
        /// <summary>
        /// Accessor for Row ID of MyScriptProxy
        /// </summary>
        /// <value>
        /// MyScriptProxy_ID
        /// </value>
        public virtual long MyScriptProxy_ID
        {
            get { return MyScriptProxy_ID_PROP; }
            set
            {
                if (MyScriptProxy_ID_PROP == value) { return; }
                JobControl.SchemaProperties.MyScriptProxy.SetData(this, value);
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected long MyQuery_ID_PROP;
        /// <summary>
        /// Accessor for Row ID of MyQuery
        /// </summary>
        /// <value>
        /// MyQuery_ID
        /// </value>
        public virtual long MyQuery_ID
        {
            get { return MyQuery_ID_PROP; }
            set
            {
                if (MyQuery_ID_PROP == value) { return; }
                JobControl.SchemaProperties.MyQuery.SetData(this, value);
            }
        }
        #endregion
            
        #region Navigation Properties

        /// <summary>
        /// Hidden from the debugger so that inspecting a job does not evaluate this getter, which
        /// calls Navigate1.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual ActionContextItem MyContext
        {
            // Each read goes through GetMyContext again; this class keeps no cached reference.
            get { return GetMyContext(); }
            set { SetMyContext(value); }
        }
        /// <summary>
        /// Get navigation property MyContext without navigating to it. 
        /// </summary>
        /// <returns>MyContext associated with this JobControl</returns>
        public virtual ActionContextItem GetMyContext() {
            // The target type's Schema is passed here, so the first read completes
            // ActionContextItem's schema.
            ActionContextItem result = Navigate1<ActionContextItem>(ActionContextItem.Schema, SchemaProperties.MyContext);
            // The result always passes through the virtual filter hook. A subclass overrides
            // FilterGetMyContext to change what callers receive; by default the result comes back
            // unchanged.
            return FilterGetMyContext(result);
        }
        /// <summary>
        /// Hook to filter the results of GetMyContext
        /// </summary>
        /// <param name="result">The result to be filtered</param>
        /// <returns>The value to actually return as the result of GetMyContext</returns>
        protected virtual ActionContextItem FilterGetMyContext(ActionContextItem result) { return result; }
        /// <summary>
        /// Set the value of navigation property MyContext. Provided for NHibernate support. 
        /// </summary>
        /// <param name="value">the value to set</param>
        /// <returns>void</returns>
        public virtual void SetMyContext(ActionContextItem value) {
            // null becomes id 0, otherwise only the related entity's ID is copied. A related
            // entity whose ID is still 0 therefore looks the same as clearing the link. Going
            // through MyContext_ID keeps the equal-value early return.
            MyContext_ID = value == null ? 0L : value.ID;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual TargetItem MyUsedTarget
        {
            get { return GetMyUsedTarget(); }
            set { SetMyUsedTarget(value); }
        }
        /// <summary>
        /// Get navigation property MyUsedTarget without navigating to it. 
        /// </summary>
        /// <returns>MyUsedTarget associated with this JobControl</returns>
        public virtual TargetItem GetMyUsedTarget() {
            TargetItem result = Navigate1<TargetItem>(TargetItem.Schema, SchemaProperties.MyUsedTarget);
            return FilterGetMyUsedTarget(result);
        }
        /// <summary>
        /// Hook to filter the results of GetMyUsedTarget
        /// </summary>
        /// <param name="result">The result to be filtered</param>
        /// <returns>The value to actually return as the result of GetMyUsedTarget</returns>
        protected virtual TargetItem FilterGetMyUsedTarget(TargetItem result) { return result; }
        /// <summary>
        /// Set the value of navigation property MyUsedTarget. Provided for NHibernate support. 
        /// </summary>
        /// <param name="value">the value to set</param>
        /// <returns>void</returns>
        public virtual void SetMyUsedTarget(TargetItem value) {
            // Same null-to-0 rule as SetMyContext; only the ID is kept.
            MyUsedTarget_ID = value == null ? 0L : value.ID;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual UserCredentials MyUsedUserCredentials
        {
            get { return GetMyUsedUserCredentials(); }
            set { SetMyUsedUserCredentials(value); }
        }
        /// <summary>
        /// Get navigation property MyUsedUserCredentials without navigating to it. 
        /// </summary>
        /// <returns>MyUsedUserCredentials associated with this JobControl</returns>
        public virtual UserCredentials GetMyUsedUserCredentials() {
            UserCredentials result = Navigate1<UserCredentials>(UserCredentials.Schema, SchemaProperties.MyUsedUserCredentials);
            return FilterGetMyUsedUserCredentials(result);
        }
        /// <summary>
        /// Hook to filter the results of GetMyUsedUserCredentials
        /// </summary>
        /// <param name="result">The result to be filtered</param>
        /// <returns>The value to actually return as the result of GetMyUsedUserCredentials</returns>
        protected virtual UserCredentials FilterGetMyUsedUserCredentials(UserCredentials result) { return result; }
        /// <summary>
        /// Set the value of navigation property MyUsedUserCredentials. Provided for NHibernate support. 
        /// </summary>
        /// <param name="value">the value to set</param>
        /// <returns>void</returns>
        public virtual void SetMyUsedUserCredentials(UserCredentials value) {
            // Same null-to-0 rule as SetMyContext; only the ID is kept.
            MyUsedUserCredentials_ID = value == null ? 0L : value.ID;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual ScriptProxy MyScriptProxy
        {
            get { return GetMyScriptProxy(); }
            set { SetMyScriptProxy(value); }
        }
        /// <summary>
        /// Get navigation property MyScriptProxy without navigating to it. 
        /// </summary>
        /// <returns>MyScriptProxy associated with this JobControl</returns>
        public virtual ScriptProxy GetMyScriptProxy() {
            ScriptProxy result = Navigate1<ScriptProxy>(ScriptProxy.Schema, SchemaProperties.MyScriptProxy);
            return FilterGetMyScriptProxy(result);
        }
        /// <summary>
        /// Hook to filter the results of GetMyScriptProxy
        /// </summary>
        /// <param name="result">The result to be filtered</param>
        /// <returns>The value to actually return as the result of GetMyScriptProxy</returns>
        protected virtual ScriptProxy FilterGetMyScriptProxy(ScriptProxy result) { return result; }
        /// <summary>
        /// Set the value of navigation property MyScriptProxy. Provided for NHibernate support. 
        /// </summary>
        /// <param name="value">the value to set</param>
        /// <returns>void</returns>
        public virtual void SetMyScriptProxy(ScriptProxy value) {
            // Same null-to-0 rule as SetMyContext; only the ID is kept.
            MyScriptProxy_ID = value == null ? 0L : value.ID;
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public virtual SelectionQuery MyQuery
        {
            get { return GetMyQuery(); }
            set { SetMyQuery(value); }
        }
        /// <summary>
        /// Get navigation property MyQuery without navigating to it. 
        /// </summary>
        /// <returns>MyQuery associated with this JobControl</returns>
        public virtual SelectionQuery GetMyQuery() {
            SelectionQuery result = Navigate1<SelectionQuery>(SelectionQuery.Schema, SchemaProperties.MyQuery);
            return FilterGetMyQuery(result);
        }
        /// <summary>
        /// Hook to filter the results of GetMyQuery
        /// </summary>
        /// <param name="result">The result to be filtered</param>
        /// <returns>The value to actually return as the result of GetMyQuery</returns>
        protected virtual SelectionQuery FilterGetMyQuery(SelectionQuery result) { return result; }
        /// <summary>
        /// Set the value of navigation property MyQuery. Provided for NHibernate support. 
        /// </summary>
        /// <param name="value">the value to set</param>
        /// <returns>void</returns>
        public virtual void SetMyQuery(SelectionQuery value) {
            // Same null-to-0 rule as SetMyContext; only the ID is kept.
            MyQuery_ID = value == null ? 0L : value.ID;
        }
        #endregion
        
        #region Schema-related

        /// <summary>
        /// The schema is built in two phases. With partial=true it only makes sure RawSchema
        /// exists. With partial=false it also adds every property, once. RawSchema.Partial guards
        /// that second phase, so repeated Schema reads never add the properties twice.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            // Created only once. Later calls reuse the same instance, so all SchemaProperties
            // belong to this one schema object.
            if (RawSchema == null) {
                RawSchema = new EntitySchema(typeof(JobControl),
                    JobControl.CreateEntity, "jobcontrol", "JobControl");
            }
            if (!partial && RawSchema.Partial)
            {
                // The base schema is obtained through BaseOwnedEntity.Schema, which completes it
                // first. Inherited properties are therefore in place before the ones below are
                // added.
                EntitySchema fullSchema = RawSchema.FinishSchema(BaseOwnedEntity.Schema);
                // Every SchemaProperties field stays null until this block has run. The property
                // setters call SetData on these fields, so any setter that gets past its equality
                // check relies on Schema having been read at least once.
                JobControl.SchemaProperties.OutSerializedPSObjects = fullSchema.AddDataProperty(typeof(string), "OutSerializedPSObjects");
                JobControl.SchemaProperties.OutRuntime = fullSchema.AddDataProperty(typeof(int), "OutRuntime");
                JobControl.SchemaProperties.OutNumErrors = fullSchema.AddDataProperty(typeof(long), "OutNumErrors");
                JobControl.SchemaProperties.OutErrorString = fullSchema.AddDataProperty(typeof(string), "OutErrorString");
                JobControl.SchemaProperties.OutReportString = fullSchema.AddDataProperty(typeof(string), "OutReportString");
                JobControl.SchemaProperties.StartUTC = fullSchema.AddDataProperty(typeof(DateTime), "StartUTC");
                JobControl.SchemaProperties.Running = fullSchema.AddDataProperty(typeof(bool), "Running");
                JobControl.SchemaProperties.SRInstance = fullSchema.AddDataProperty(typeof(string), "SRInstance");
                JobControl.SchemaProperties.InParams = fullSchema.AddDataProperty(typeof(string), "InParams");
                JobControl.SchemaProperties.InTarget = fullSchema.AddDataProperty(typeof(string), "InTarget");
                JobControl.SchemaProperties.InUser = fullSchema.AddDataProperty(typeof(string), "InUser");
                JobControl.SchemaProperties.IsError = fullSchema.AddDataProperty(typeof(bool), "IsError");
                JobControl.SchemaProperties.LIST_TagNames = fullSchema.AddDataProperty(typeof(string), "LIST_TagNames");
                JobControl.SchemaProperties.RT_DBID = fullSchema.AddDataProperty(typeof(long), "RT_DBID");
                JobControl.SchemaProperties.OutMetaReport = fullSchema.AddDataProperty(typeof(string), "OutMetaReport");
                JobControl.SchemaProperties.Owner = fullSchema.AddDataProperty(typeof(string), "Owner");
                JobControl.SchemaProperties.SourceIP = fullSchema.AddDataProperty(typeof(string), "SourceIP");
                JobControl.SchemaProperties.RunFlags = fullSchema.AddDataProperty(typeof(int), "RunFlags");
                // The enum property is registered as int, so stored values are the enum's
                // underlying numbers. Renumbering ExecutionSource members changes what existing
                // stored values mean.
                JobControl.SchemaProperties.ExecutionSource = fullSchema.AddDataProperty(typeof(int), "ExecutionSource");
                JobControl.SchemaProperties.Reason = fullSchema.AddDataProperty(typeof(string), "Reason");
                JobControl.SchemaProperties.OutResultMessage = fullSchema.AddDataProperty(typeof(string), "OutResultMessage");
                JobControl.SchemaProperties.OutResultLink = fullSchema.AddDataProperty(typeof(string), "OutResultLink");
                JobControl.SchemaProperties.RT_OutResultHtml = fullSchema.AddDataProperty(typeof(string), "RT_OutResultHtml");
                JobControl.SchemaProperties.RT_OutResultList = fullSchema.AddDataProperty(typeof(string), "RT_OutResultList");
                JobControl.SchemaProperties.RT_OutResultList2 = fullSchema.AddDataProperty(typeof(string), "RT_OutResultList2");
                JobControl.SchemaProperties.AsyncExec = fullSchema.AddDataProperty(typeof(bool), "AsyncExec");
                // The last argument names the backing field that holds the row id. It is a plain
                // string, so renaming MyContext_ID_PROP without changing it here breaks the link.
                // The target is passed as RawSchema, not Schema, so finishing this schema does not
                // force the target's schema to finish.
                JobControl.SchemaProperties.MyContext = fullSchema.AddNavLProperty("MyContext", ActionContextItem.RawSchema, "MyContext_ID_PROP");
                // Same field-name rule as MyContext: the string must match MyUsedTarget_ID_PROP
                // exactly.
                JobControl.SchemaProperties.MyUsedTarget = fullSchema.AddNavLProperty("MyUsedTarget", TargetItem.RawSchema, "MyUsedTarget_ID_PROP");
                // The string must match MyUsedUserCredentials_ID_PROP exactly.
                JobControl.SchemaProperties.MyUsedUserCredentials = fullSchema.AddNavLProperty("MyUsedUserCredentials", UserCredentials.RawSchema, "MyUsedUserCredentials_ID_PROP");
                // The string must match MyScriptProxy_ID_PROP exactly.
                JobControl.SchemaProperties.MyScriptProxy = fullSchema.AddNavLProperty("MyScriptProxy", ScriptProxy.RawSchema, "MyScriptProxy_ID_PROP");
                // The string must match MyQuery_ID_PROP exactly.
                JobControl.SchemaProperties.MyQuery = fullSchema.AddNavLProperty("MyQuery", SelectionQuery.RawSchema, "MyQuery_ID_PROP");
            }
        }
        /// <summary>
        /// The static constructor registers only a partial schema with its factory and names.
        /// Properties are added on the first Schema read, so loading this type does not force the
        /// schemas of the types it links to.
        /// </summary>
        static JobControl()
        {
            InitializeSchema(true);
        }
        /// <summary>
        /// The new modifier hides the base CreateEntity. This is the factory handed to
        /// EntitySchema, so entities it creates start from the parameterless constructor's values.
        /// </summary>
        internal static new JobControl CreateEntity()
        {
            return new JobControl();
        }
               
        /// <summary>
        /// Internal so that other entity types in this assembly can refer to this schema while it
        /// is still partial, as this class does with its link targets.
        /// </summary>
        internal static EntitySchema RawSchema { get; private set; }
    
        /// <summary>
        /// Get static schema associated with type JobControl
        /// </summary>
        public static EntitySchema Schema
        {
            get
            {
                // Every read of Schema, including through VirtualSchema and StaticSchema,
                // completes the schema on first use. Later reads only return RawSchema.
                InitializeSchema(false);
                return RawSchema;
            }
        }
        /// <summary>
        /// Get the dynamically typed schema associated with this instance. 
        /// </summary>
        /// <value>
        /// <see cref="P:BaseEntity.VirtualSchema"/>
        /// </value>
        /// <remarks generated="false"/>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return JobControl.Schema; } }
        /// <summary>
        /// Get the statically typed schema for this type. This can not be overridden like the previous, but it is provided as a convenience for working with XAF
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema { get { return JobControl.Schema; } }
        #endregion

        #region instantiation
        /// <summary>
        /// Builds and publishes a job for an action that is being started. The action must not be
        /// null, because its DisplayName is read before anything else. The owner string is stored
        /// as given.
        /// </summary>
        public static JobControl CreateFromStartingAction(EntityContext ctx, ActionContextItem action, string owner)
        {
            // Created through the context rather than with new, because the constructor is
            // documented as unusable on a datastore context.
            JobControl job = ctx.CreatePrivateEntity<JobControl>();
            // Reading action.DisplayName throws if action is null, before anything has been set on
            // the job.
            job.DisplayName = action.DisplayName;
            job.SetMyContext(action);
            // new DateTime(0) is 0 ticks, equal to default(DateTime). On a job that starts from
            // the constructor's values, this setter returns early.
            job.StartUTC = new DateTime(0);
            // Tag names are derived from the action using the same context the job belongs to.
            job.LIST_TagNames = ModelHelper.ToTagNames(action, ctx);
            job.Owner = owner;
            // Runs after Owner is assigned, so nothing it sets on the job is overwritten by the
            // assignment above.
            ModelHelper.TransferOwner(action, job, ctx);
            // Publish comes last, so the job is published with the link, tags and owner already
            // set.
            job.Publish();
            return job;
        }
        #endregion
    }
}
