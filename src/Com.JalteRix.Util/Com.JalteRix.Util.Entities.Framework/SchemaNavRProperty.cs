/*
 * Three property schemas for navigation in the reverse direction. Each stores the schema it leads
 * to and the name of the pointer on the other side, and reports a type name and a multiplicity
 * marker. SchemaNavMNProperty reuses the reverse property but runs through the rows of an MN
 * schema, choosing ToN or ToM as the opposite pointer from OppIsB.
 */
using System;

namespace Com.JalteRix.Util.Entities.Framework
{
    /* ================================================
     * SchemaNavRProperty Class    -- reverse of a NavL: the entities pointing here
     * ================================================ */
    public class SchemaNavRProperty : PropertySchema
    {
        /// <summary>
        /// The target and the pointer name are stored as given, without checks.
        /// </summary>
        public SchemaNavRProperty(EntitySchema owner, string name, EntitySchema target, string oppositePtr)
            : base(owner, name)
        {
            TargetSchema = target;
            OppositePtr = oppositePtr;
        }

        public EntitySchema TargetSchema { get; private set; }

        /// <summary>Name of the pointer in the target schema.</summary>
        public string OppositePtr { get; private set; }

        protected override string GetPropertyTypeName()
        {
            // A null target gives an empty type name instead of throwing.
            return (TargetSchema != null) ? TargetSchema.ClassName : string.Empty;
        }

        public override EntitySchema GetNavigationTarget()
        {
            return TargetSchema;
        }

        protected override string GetNavigationMultiplicity()
        {
            return "<- *";
        }
    }

    /* ================================================
     * SchemaNavRMProperty Class    -- reverse of a NavLM: the entities listing this one
     * ================================================ */
    public class SchemaNavRMProperty : PropertySchema
    {
        /// <summary>
        /// Same shape as SchemaNavRProperty but not derived from it, so a type test for
        /// SchemaNavRProperty does not match this class.
        /// </summary>
        public SchemaNavRMProperty(EntitySchema owner, string name, EntitySchema target, string oppositePtr)
            : base(owner, name)
        {
            TargetSchema = target;
            OppositePtr = oppositePtr;
        }

        public EntitySchema TargetSchema { get; private set; }

        /// <summary>
        /// Name of the opposite pointer in the target schema, as for SchemaNavRProperty.
        /// </summary>
        public string OppositePtr { get; private set; }

        protected override string GetPropertyTypeName()
        {
            return (TargetSchema != null) ? TargetSchema.ClassName : string.Empty;
        }

        public override EntitySchema GetNavigationTarget()
        {
            return TargetSchema;
        }

        protected override string GetNavigationMultiplicity()
        {
            return "<- *M";
        }
    }

    /* ================================================
     * SchemaNavMNProperty Class    -- many to many through the rows of an MN schema
     * ================================================ */
    public class SchemaNavMNProperty : SchemaNavRProperty
    {
        /// <param name="oppIsB">this schema stands on the N side (B) of the MN rows</param>
        public SchemaNavMNProperty(EntitySchema owner, string name, EntitySchema target, EntitySchema MNSchema, bool oppIsB)
            : base(owner, name, target, oppIsB ? "ToN" : "ToM")
        {
            // The opposite pointer follows the side: "ToN" when oppIsB is true, otherwise "ToM",
            // the same property names that MNEntity registers on its rows.
            this.MNSchema = MNSchema;
            OppIsB = oppIsB;
        }

        /// <summary>
        /// The schema of the link rows that are navigated through; TargetSchema holds the separate
        /// target passed in.
        /// </summary>
        public EntitySchema MNSchema { get; private set; }

        public bool OppIsB { get; private set; }

        /// <summary>
        /// Replaces the inherited "&lt;- *" marker, since this property is many to many.
        /// </summary>
        protected override string GetNavigationMultiplicity()
        {
            return "* <-> *";
        }
    }
}
