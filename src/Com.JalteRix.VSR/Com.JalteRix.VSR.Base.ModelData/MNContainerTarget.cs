/*
 * Defines a link entity that pairs one TargetContainer (the M end) with one TargetItem (the N end)
 * via MNEntity. MyContainer reads GetToM and MyTarget reads GetToN, and each result goes through a
 * protected virtual filter that by default returns it as is. The setters write SetToM and SetToN
 * directly, bypassing the filters. The schema is a partial shell after the static constructor and
 * is completed the first time Schema is read.
 */
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public class MNContainerTarget : MNEntity<TargetContainer, TargetItem>
    {

    #region Schema and Repository
    #region Schema


        public MNContainerTarget()
        {
        }

        internal static new MNContainerTarget CreateEntity()
        {
            return new MNContainerTarget();
        }


        #region Properties

		public virtual TargetContainer MyContainer
        {
            get {
                return GetMyContainer();
            }
            set { SetMyContainer(value); }
		}
		public virtual TargetContainer GetMyContainer()
		{
            TargetContainer result = GetToM();
            result = FilterGetMyContainer(result);
			return result;
		}
        /// <summary>
        /// Subclasses can override this to adjust or replace the container returned by
        /// GetMyContainer; null passes through untouched.
        /// </summary>
        protected virtual TargetContainer FilterGetMyContainer(TargetContainer result)
        {
			return result;
		}


		public virtual void SetMyContainer(TargetContainer value)
		{
			SetToM(value);
		}

		public virtual TargetItem MyTarget
        {
            get {
                return GetMyTarget();
            }
            set { SetMyTarget(value); }
		}
		public virtual TargetItem GetMyTarget()
		{
            TargetItem result = GetToN();
            result = FilterGetMyTarget(result);
			return result;
		}
        protected virtual TargetItem FilterGetMyTarget(TargetItem result)
        {
			return result;
		}


		public virtual void SetMyTarget(TargetItem value)
		{
			SetToN(value);
		}

        #endregion Properties

        #region Initialization

        private static void InitializeSchema(bool @partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(MNContainerTarget), CreateEntity, "mncontainertarget", "MNContainerTarget");
            }

            // Runs only from the Schema getter and only while the schema is still partial. The two
            // endpoint raw schemata go to InitMNSchemata before this schema is finished on the
            // MNEntity base.
            if (!@partial && RawSchema.Partial)
            {
                MNEntity<TargetContainer, TargetItem>.InitMNSchemata(Com.JalteRix.VSR.Base.ModelData.TargetContainer.RawSchema, Com.JalteRix.VSR.Base.ModelData.TargetItem.RawSchema);
                var current = RawSchema.FinishSchema(MNEntity<TargetContainer, TargetItem>.Schema);
            }
        }

        static MNContainerTarget()
        {
            InitializeSchema(true);
        }

        #endregion Initialization

        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// Prefer this over RawSchema outside initialization: RawSchema may still be the partial
        /// shell, while this getter completes it first.
        /// </summary>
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
