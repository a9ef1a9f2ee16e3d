/*
 * Defines an association entity type that links TargetContainer with TargetItem via the generic
 * MNEntity base, with no fields or properties of its own. Its static constructor creates an
 * unfinished schema. The first read of Schema, VirtualSchema or StaticSchema sets up the generic
 * base from the raw schemas of both ends, then finishes this schema with the base schema as
 * parent.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    ///<summary>
    ///VSR.UI.ClientModel
    ///<para>Entity 'mncontainertarget'</para>
    ///<para>Class 'MNContainerTarget' schema definition</para>
    ///</summary>
    public class MNContainerTarget : MNEntity<TargetContainer, TargetItem>
    {

        /////////////////////////////////////////////
        // Ctor

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public MNContainerTarget()
        {
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static MNContainerTarget CreateEntity()
        {
            return new MNContainerTarget();
        }


        /////////////////////////////////////////////
        // Schema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                // Only the bare EntitySchema is made here, once, with CreateEntity passed to it as
                // the factory.
                RawSchema = new EntitySchema(typeof(MNContainerTarget), CreateEntity, "mncontainertarget", "MNContainerTarget");
            }
            if (!partial && RawSchema.Partial)
            {
                // InitMNSchemata takes the TargetContainer and TargetItem RawSchema values and
                // runs before MNEntity<TargetContainer, TargetItem>.Schema is read on the next
                // line.
                MNEntity<TargetContainer, TargetItem>.InitMNSchemata(TargetContainer.RawSchema, TargetItem.RawSchema);
                RawSchema.FinishSchema(MNEntity<TargetContainer, TargetItem>.Schema);

            }
        }
        //-- InitializeSchema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        static MNContainerTarget()
        {
            InitializeSchema();
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static EntitySchema RawSchema
        {
            get;
            private set;
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public static EntitySchema Schema
        {
            get
            {
                // Passing partial as false is what lets the finishing branch run; the static
                // constructor never passes it.
                InitializeSchema(partial: false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                return Schema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get
            {
                return Schema;
            }
        }


    } //-- MNContainerTarget


} //-- namespace
