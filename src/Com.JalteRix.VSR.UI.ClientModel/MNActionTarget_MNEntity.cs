/*
 * Defines an association entity type that pairs ActionContext with TargetItem through the generic
 * MNEntity base, and adds no properties of its own. The static constructor creates an unfinished
 * schema. The first read of Schema, VirtualSchema or StaticSchema initialises the generic base
 * with the raw schemas of both ends, then finishes this type's schema on top of the base schema.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using Com.JalteRix.Util.Entities.Framework;

    ///<summary>
    ///VSR.UI.ClientModel
    ///<para>Entity 'mnactiontarget'</para>
    ///<para>Class 'MNActionTarget' schema definition</para>
    ///</summary>
    public class MNActionTarget : MNEntity<ActionContext, TargetItem>
    {

        /////////////////////////////////////////////
        // Ctor

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        public MNActionTarget()
        {
        }

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        internal static MNActionTarget CreateEntity()
        {
            return new MNActionTarget();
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
                RawSchema = new EntitySchema(typeof(MNActionTarget), CreateEntity, "mnactiontarget", "MNActionTarget");
            }
            // The static constructor passes partial as true, so its call never enters this branch.
            if (!partial && RawSchema.Partial)
            {
                // The raw schemas of the two ends go to the generic base before its Schema is read
                // on the next line. The value FinishSchema returns is not kept, since nothing is
                // added after it.
                MNEntity<ActionContext, TargetItem>.InitMNSchemata(ActionContext.RawSchema, TargetItem.RawSchema);
                RawSchema.FinishSchema(MNEntity<ActionContext, TargetItem>.Schema);

            }
        }
        //-- InitializeSchema

        /// <summary>
        /// Created by CodeGenerator
        /// </summary>
        static MNActionTarget()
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
                InitializeSchema(partial: false);
                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get
            {
                // Reading this through a base-typed reference still gives this type's finished
                // schema, not the generic base's.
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


    } //-- MNActionTarget


} //-- namespace
