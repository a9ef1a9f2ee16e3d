using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


using Com.JalteRix.Util.Entities.Framework;
using System.Security.Authentication;

using Com.JalteRix.Util.Logging;
using System.Runtime.CompilerServices;
using System.Collections;


namespace Com.JalteRix.VSR.Base.ModelData
{
    public class TargetContainer : TargetConnection
    {
        #region CTOR

        public TargetContainer()
            : base() // just to not forget transition in all MOD_FUNCTIONS!
        {
            // This is an empty hook called from the constructor. Put per-instance setup here so
            // that every construction path gets it.
            Initialize_TargetContainer();
        }
        private void Initialize_TargetContainer()
        {
        }
        internal static TargetContainer CreateEntity()
        {
            return new TargetContainer();
        }
        #endregion

        #region SCHEMA - RawValues and Properties

        public new class SchemaProperties : TargetConnection.SchemaProperties
        {
            public static SchemaDataProperty RT_IDLIST_Targets;
            public static SchemaDataProperty OverwriteChildSettings;
            //
            // new proposal: we only store the last submitted root mode
            //               to keep the virtual root alive (not, that it is removed from db by removing last contained component)
            //
            public static SchemaDataProperty ContainerModeLastIdx;
            /// <summary>
            /// The property is typed TargetContainerMode but registered as int, so it is stored as
            /// the enum's integer value. The default is tcAllParallel.
            /// </summary>
            public static SchemaDataProperty ContainerMode;  // val 'tcAllParallel'


            // new - use more composite relation for similar tasks
            public static SchemaNavMNProperty MyContainedTargets;
        }
        //
        // model data - v. 3.3 style....
        //


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_IDLIST_Targets_PROP = "";
        /// <summary>
        /// With the default false, TargetKind returns CUSTOM instead of the connection's own kind.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool OverwriteChildSettings_PROP = false; // default: do network set - target connection setting, not container locals - that is for function later, for now compilation needed
        //
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int ContainerModeLastIdx_PROP = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected TargetContainerMode ContainerMode_PROP = TargetContainerMode.tcAllParallel;

        public virtual string RT_IDLIST_Targets
        {
            get { return RT_IDLIST_Targets_PROP; }
            set
            {
                if (RT_IDLIST_Targets_PROP == value)
                    return;

                SchemaProperties.RT_IDLIST_Targets.SetData(this, value);

            }
        }
        public virtual bool OverwriteChildSettings
        {
            get { return OverwriteChildSettings_PROP; }
            set
            {
                if (OverwriteChildSettings_PROP == value)
                    return;

                SchemaProperties.OverwriteChildSettings.SetData(this, value);

            }
        }
        public virtual int ContainerModeLastIdx
        {
            get { return ContainerModeLastIdx_PROP; }
            set
            {
                if (ContainerModeLastIdx_PROP == value)
                    return;

                SchemaProperties.ContainerModeLastIdx.SetData(this, value);

            }
        }
        public virtual TargetContainerMode ContainerMode
        {
            get { return ContainerMode_PROP; }
            set
            {
                if (ContainerMode_PROP == value)
                    return;

                SchemaProperties.ContainerMode.SetData(this, value);

            }
        }

        //
        // ************************************
        //
        //   MyContainedTargets
        //
        // ************************************
        //
        public virtual IEnumerable<TargetItem> MyContainedTargets
        {
            get
            {
                return GetMyContainedTargets();
            }
        }


        public virtual IEnumerable<TargetItem> GetMyContainedTargets()
        {
            // This navigates the many-to-many link through MNContainerTarget, then passes the
            // result through the filter hook. It reads stored links, not computed ones.
            IEnumerable<TargetItem> result = NavigateN<TargetItem>(TargetItem.Schema, SchemaProperties.MyContainedTargets);
            //
            // OPEN-END extensions, this does not works on the computed interface links
            //
            result = FilterGetMyContainedTargets(result);
            return result;
        }

        /// <summary>
        /// Filters return collection in an advanced TargetContainer e.g. COMPOUND
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        protected virtual IEnumerable<TargetItem> FilterGetMyContainedTargets(IEnumerable<TargetItem> result)
        {
            // Pass-through by default. Derived containers override this to narrow the result.
            return result;
        }


        #endregion

        #region Compiled Schema
        //
        // compiled schema - startup
        //
        // comment 9/2013: same DAL performance as Generic Implementation - those makes no difference so far
        // Startup performance would need the interface to be stable and measurable....
        internal static EntitySchema RawSchema { get; private set; }

        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(TargetContainer), CreateEntity, "targetcontainer", "TargetContainer");
            if (!partial && RawSchema.Partial)
            {
                var finishschema =
                    RawSchema.FinishSchema(
                    TargetConnection.Schema
                    );

                // These SchemaProperties fields stay null until the schema is finished. Any setter
                // used before TargetContainer.Schema has been read would call SetData on null.
                SchemaProperties.RT_IDLIST_Targets = finishschema.AddDataProperty(typeof(string), "RT_IDLIST_Targets");
                SchemaProperties.OverwriteChildSettings = finishschema.AddDataProperty(typeof(bool), "OverwriteChildSettings");
                SchemaProperties.ContainerModeLastIdx = finishschema.AddDataProperty(typeof(int), "ContainerModeLastIdx");
                SchemaProperties.ContainerMode = finishschema.AddDataProperty(typeof(int), "ContainerMode");
                // RawSchema is passed for TargetItem and MNContainerTarget, so finishing this
                // schema does not force those two schemas to finish.
                SchemaProperties.MyContainedTargets = finishschema.AddNavMNProperty("MyContainedTargets", TargetItem.RawSchema, MNContainerTarget.RawSchema, false);
            }
        }


        static TargetContainer()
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

        /// <summary>
        ///  Properties Guideline: Deserialization - First alle Properties, second Containter - enables update of 'computed names' after @Post by direct delegation
        /// </summary>
        public override void SetComputedProps()
        {
            // The base runs first. This container's computed values are filled in afterwards, so
            // they can rely on the base state.
            base.SetComputedProps(); // only for non-zombie

            //
            // clear all nmy IDList Properties bei defin. of zombie - these should be not accessed - lazy!
            //
            RT_IDLIST_Targets = "";

            if (!this.IsZombie())
            {
                var nmyContainedTargetList = GetMyContainedTargets();
                RT_IDLIST_Targets = IDList.ToSerializedIDs(nmyContainedTargetList, true);
            }
            else
                Log.ASR.DbgAssertFormat("Zombie {0} in SetComputedProps", this);

            return;
        }

        public override String RT_DisplayValue
        {
            get
            {
                // A zombie's links should not be navigated, so it shows an empty string.
                if (IsZombie())
                    return "";
                var mycontained  = GetMyContainedTargets();
                return IDList.DisplayList(mycontained, null);
            }
        }

        public override LocalExecutionType LocalKind
        {
            get
            {
                // A container is never itself a local execution, whatever its children are.
                return LocalExecutionType.LocalNone;
            }
        }
        public override ConnectionType TargetKind
        {
            get
            {
                // Only when OverwriteChildSettings is set does the container's own connection kind
                // apply. Otherwise CUSTOM is returned, so each child's settings are used.
                if(OverwriteChildSettings)
                    return base.TargetKind;
                else
                    return ConnectionType.CUSTOM;  // don't return any special, we have a child, we are genric, we want to use it, this includes local - finish
            }
        }

    }
}
