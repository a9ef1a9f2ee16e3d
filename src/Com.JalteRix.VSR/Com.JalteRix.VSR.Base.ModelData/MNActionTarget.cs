/*
 * Defines a link entity that joins one ActionContext (the M end) to one TargetItem (the N end)
 * through the generic MNEntity base. Each end has a property, a Get method, a protected Filter
 * hook and a Set method. The getter reads the base's GetToM or GetToN and passes the result
 * through the filter, while the setter writes straight to SetToM or SetToN without filtering. The
 * schema starts as a partial shell in the static constructor and is finished on the first read of
 * Schema.
 */
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public class MNActionTarget : MNEntity<ActionContext, TargetItem>
    {

    #region Schema and Repository
    #region Schema


        public MNActionTarget()
        {
        }

        internal static new MNActionTarget CreateEntity()
        {
            return new MNActionTarget();
        }


        #region Properties

		public virtual ActionContext MyActionContext
        {
            get {
                return GetMyActionContext();
            }
            set { SetMyActionContext(value); }
		}
		public virtual ActionContext GetMyActionContext()
		{
            ActionContext result = GetToM();
            result = FilterGetMyActionContext(result);
			return result;
		}
        /// <summary>
        /// Override hook for post-processing the loaded context. This default returns its input
        /// unchanged, including null.
        /// </summary>
        protected virtual ActionContext FilterGetMyActionContext(ActionContext result)
        {
			return result;
		}


		public virtual void SetMyActionContext(ActionContext value)
		{
			SetToM(value);
		}

		public virtual TargetItem MyTargetItem
        {
            get {
                return GetMyTargetItem();
            }
            set { SetMyTargetItem(value); }
		}
		public virtual TargetItem GetMyTargetItem()
		{
            TargetItem result = GetToN();
            result = FilterGetMyTargetItem(result);
			return result;
		}
        protected virtual TargetItem FilterGetMyTargetItem(TargetItem result)
        {
			return result;
		}


		public virtual void SetMyTargetItem(TargetItem value)
		{
			SetToN(value);
		}

        #endregion Properties

        #region Initialization

        /// <summary>
        /// With partial true only the shell is created. With false and a still-partial schema, the
        /// endpoint schemata are first handed to InitMNSchemata, and only then is this schema
        /// finished on the MNEntity base schema.
        /// </summary>
        private static void InitializeSchema(bool @partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(MNActionTarget), CreateEntity, "mnactiontarget", "MNActionTarget");
            }

            if (!@partial && RawSchema.Partial)
            {
                // Uses the endpoints' RawSchema rather than their Schema getter, so this call does
                // not itself force those types to finish their schemata.
                MNEntity<ActionContext, TargetItem>.InitMNSchemata(Com.JalteRix.VSR.Base.ModelData.ActionContext.RawSchema, Com.JalteRix.VSR.Base.ModelData.TargetItem.RawSchema);
                var current = RawSchema.FinishSchema(MNEntity<ActionContext, TargetItem>.Schema);
            }
        }

        static MNActionTarget()
        {
            InitializeSchema(true);
        }

        #endregion Initialization

        internal static EntitySchema RawSchema { get; private set; }

        public static EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get { return Schema; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get { return Schema; }
        }

    #endregion Schema

        #endregion Schema and Repository

        #region Extensions

        #endregion Extensions

    }
}
