/*
 * Defines an association entity type that joins ActionContextItem with RoleAssignment through the
 * generic MNEntity base, declaring no data of its own. The static constructor only creates an
 * unfinished schema. The first read of Schema, VirtualSchema or StaticSchema passes both ends' raw
 * schemas to the generic base, then finishes this type's schema with the base schema as its
 * parent.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    ///<summary>
    ///VSR.UI.ClientModel
    ///<para>Entity 'mnroleactionrestriction'</para>
    ///<para>Class 'MNRoleActionRestriction' schema definition</para>
    ///</summary>
    public class MNRoleActionRestriction : MNEntity<ActionContextItem, RoleAssignment>
    {

        /////////////////////////////////////////////
        // Ctor

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public MNRoleActionRestriction()
        {
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static MNRoleActionRestriction CreateEntity()
        {
            return new MNRoleActionRestriction();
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
                RawSchema = new EntitySchema(typeof(MNRoleActionRestriction), CreateEntity, "mnroleactionrestriction", "MNRoleActionRestriction");
            }
            // Runs only for a Schema read while RawSchema reports Partial. The static
            // constructor's call passes partial as true and stops after creation.
            if (!partial && RawSchema.Partial)
            {
                // The generic base receives the ActionContextItem and RoleAssignment raw schemas
                // first. Only then is its Schema read and passed to FinishSchema as the parent.
                MNEntity<ActionContextItem, RoleAssignment>.InitMNSchemata(ActionContextItem.RawSchema, RoleAssignment.RawSchema);
                RawSchema.FinishSchema(MNEntity<ActionContextItem, RoleAssignment>.Schema);

            }
        }
        //-- InitializeSchema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        static MNRoleActionRestriction()
        {
            // Runs once per type before first use, leaving RawSchema unfinished until Schema is
            // read.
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


    } //-- MNRoleActionRestriction


} //-- namespace
