/*
 * Defines a link entity that joins an ActionContextItem (the M end of MNEntity) to a
 * RoleAssignment (the N end). Each end is exposed as a property backed by a Get method, a
 * protected virtual Filter hook and a Set method. Reads go through the filter, while writes go
 * straight to the base without it. The static constructor creates the schema as a partial shell,
 * and the first read of Schema finishes it.
 */
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public class MNRoleActionRestriction : MNEntity<ActionContextItem, RoleAssignment>
    {

    #region Schema and Repository
    #region Schema


        public MNRoleActionRestriction()
        {
        }

        internal static new MNRoleActionRestriction CreateEntity()
        {
            return new MNRoleActionRestriction();
        }


        #region Properties

		/// <summary>
		/// RoleAssignment is the N end, so it maps to GetToN and SetToN even though it is declared
		/// first here.
		/// </summary>
		public virtual RoleAssignment RoleAssignment
        {
            get {
                return GetRoleAssignment();
            }
            set { SetRoleAssignment(value); }
		}
		public virtual RoleAssignment GetRoleAssignment()
		{
            RoleAssignment result = GetToN();
            result = FilterGetRoleAssignment(result);
			return result;
		}
        protected virtual RoleAssignment FilterGetRoleAssignment(RoleAssignment result)
        {
			return result;
		}


		public virtual void SetRoleAssignment(RoleAssignment value)
		{
			SetToN(value);
		}

		public virtual ActionContextItem ActionContextItem
        {
            get {
                return GetActionContextItem();
            }
            set { SetActionContextItem(value); }
		}
		public virtual ActionContextItem GetActionContextItem()
		{
            // This is the M end: the raw value from GetToM is handed to the filter hook before
            // being returned.
            ActionContextItem result = GetToM();
            result = FilterGetActionContextItem(result);
			return result;
		}
        protected virtual ActionContextItem FilterGetActionContextItem(ActionContextItem result)
        {
			return result;
		}


		public virtual void SetActionContextItem(ActionContextItem value)
		{
			SetToM(value);
		}

        #endregion Properties

        #region Initialization

        private static void InitializeSchema(bool @partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(MNRoleActionRestriction), CreateEntity, "mnroleactionrestriction", "MNRoleActionRestriction");
            }

            if (!@partial && RawSchema.Partial)
            {
                // The argument order matches the generic order, ActionContextItem then
                // RoleAssignment. RawSchema is read so the endpoints are not forced to finish
                // here.
                MNEntity<ActionContextItem, RoleAssignment>.InitMNSchemata(Com.JalteRix.VSR.Base.ModelData.ActionContextItem.RawSchema, Com.JalteRix.VSR.Base.ModelData.RoleAssignment.RawSchema);
                var current = RawSchema.FinishSchema(MNEntity<ActionContextItem, RoleAssignment>.Schema);
            }
        }

        static MNRoleActionRestriction()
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

        /// <summary>
        /// Overrides the virtual schema so that code holding a base reference still gets this
        /// type's schema, finished on demand.
        /// </summary>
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
