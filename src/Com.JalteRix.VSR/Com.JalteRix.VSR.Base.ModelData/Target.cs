/*
 * Adds a LogonBatch flag to TargetConnection and decides how a target runs locally from its ID and
 * computer name. Its schema follows the same two-step pattern as its base: the static constructor
 * creates the raw schema, and reading Schema finishes it on top of TargetConnection.Schema and
 * registers LogonBatch. LocalKind and RT_DisplayValue both read ComputerName, so changing that
 * value can change both the reported execution kind and the shown label.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

using Com.JalteRix.Util.Entities.Framework;

using Com.JalteRix.Util.Util;

using RuntimePropertyAttribute = Com.JalteRix.Util.Entities.Framework.RuntimePropertyAttribute;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public class Target : TargetConnection
    {
        #region Initialization

        public Target()
            : base()
        {
        }
        internal static Target CreateEntity()
        {
            return new Target();
        }
   
        #endregion

        #region List of Properties

        public new class SchemaProperties : TargetConnection.SchemaProperties
        {
            public static SchemaDataProperty LogonBatch;  
        }
        
      
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool LogonBatch_PROP = false;
        #endregion

        #region Advanced Properties

        // ************************************
        //
        // ************************************
        public virtual bool LogonBatch
        {
            get { return LogonBatch_PROP; }
            set
            {
                // Equal values return early, so SetData is only called for an actual change.
                if (LogonBatch_PROP == value)
                    return;

                // The change is routed through the LogonBatch schema property rather than the
                // field, so SchemaProperties.LogonBatch must already have been assigned by reading
                // Schema.
                SchemaProperties.LogonBatch.SetData(this, value);

            }
        }

#endregion

        #region Schema variable stuff

        internal static EntitySchema RawSchema { get; private set; }

        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(Target), CreateEntity, "target", "Target");
            if (!partial && RawSchema.Partial)
            {
                // Reading TargetConnection.Schema here runs the base class's own finishing first,
                // so its properties exist before LogonBatch is added.
                var finishschema = RawSchema.FinishSchema(
                    TargetConnection.Schema
                    );

                SchemaProperties.LogonBatch = finishschema.AddDataProperty(typeof(bool), "LogonBatch");
            }
        }


        static Target()
        {
            InitializeSchema(true);
        }

        public static EntitySchema Schema { get { InitializeSchema(false); return RawSchema; } }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema { get { return Schema; } }

        /// <summary>
        /// 'Final' value, due to sealed access declaration
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema { get { return Schema; } }

        #endregion

        #region Runtime/Computed Properties

        public override string RT_DisplayValue
        {
            get {
                // The checks run in this order, so when more than one local test holds the
                // loopback label wins; any other target shows its ComputerName.
                if (IsLocalLoopback())
                    return WellKnownStrings.TargetLocalLoopback;
                else if (IsLocalImpersonate())
                    return WellKnownStrings.TargetLocalImpersonate;
                else if (IsLocalRunAs())
                    return WellKnownStrings.TargetLocalRunAs;
                else
                    return ComputerName;
            }
        }

        #endregion

        public override LocalExecutionType LocalKind
        {
            get
            {
                // Both well-known IDs are checked before the name, so for example the
                // local-execution ID yields LocalRunAs even if ComputerName is "server01".
                string pszComputerName = StrHelper.GetTrimmed(ComputerName, "");
                //
                // (a) well known ID overrides ALL content checks!
                //
                if (ID == WellKnownIDs.ID_TARGETITEM_LOCALEXECUTION)
                    return LocalExecutionType.LocalRunAs;
                //
                if (ID == WellKnownIDs.ID_TARGETITEM_LOCALHOST)
                    return LocalExecutionType.LocalLoopback;

                //
                // NEW SCHEME
                //
                // "" ==> "Local via Impersonation"
                // "." ==> "Local via RunAs"
                // "localhost" ==> "Local via Loopback Connection"
                // everything else: as is "network connection"
                //
                if (string.IsNullOrEmpty(pszComputerName))
                    return LocalExecutionType.LocalImpersonate;
                if (pszComputerName.Equals("."))
                    return LocalExecutionType.LocalRunAs;
                // "localhost" matches in any case, e.g. "LocalHost", while "." must match exactly;
                // any other name falls through to the base class's LocalKind.
                if (pszComputerName.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                    return LocalExecutionType.LocalLoopback;

                return base.LocalKind;
                
            }
        }
    }
}
