/*
 * Base for link rows that join an M entity to an N entity. Each closed generic type has its own
 * static schema and its own SchemaProperties fields. The static constructor creates the schema
 * under the shared MN class key. InitMNSchemata must run before any setter or navigation: it
 * finishes the schema once and fills ToM, ToN and SeqNumber, which stay null until then. The
 * setters and SetTo methods write through those schema properties, while the getters read the
 * backing fields directly.
 */
using System;
using System.Diagnostics;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// A row linking an M entity (ToM) with an N entity (ToN); one schema per closed type, class key "mnentity".
    /// </summary>
    public abstract class MNEntity<TM, TN> : BaseEntity, IMN
        where TM : BaseEntity
        where TN : BaseEntity
    {
        public new class SchemaProperties : BaseEntity.SchemaProperties
        {
            /// <summary>
            /// Static fields of a class nested in a generic type exist once per closed
            /// MNEntity&lt;TM, TN&gt;, so each pairing has its own property objects.
            /// </summary>
            public static SchemaNavLProperty ToM;
            public static SchemaNavLProperty ToN;
            public static SchemaDataProperty SeqNumber;
        }

        /// <summary>
        /// Its name is passed as a string to AddNavLProperty below, so the field name and that
        /// string must stay the same.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long ToM_ID_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long ToN_ID_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int SeqNumber_PROP;

        internal static EntitySchema RawSchema { get; private set; }

        static MNEntity()
        {
            // Created without properties; InitMNSchemata finishes it.
            RawSchema = new EntitySchema(typeof(MNEntity<TM, TN>), null, EntitySchema.MNCLASSKEY, EntitySchema.MNCLASSNAME);
        }

        /// <summary>Finishes the schema with the pointers to both ends; the derived MN classes call it first.</summary>
        public static void InitMNSchemata(EntitySchema mSchema, EntitySchema nSchema)
        {
            // Returns at once once the schema is finished. Every derived MN class can therefore
            // call this, but only the first call for a closed type adds the properties; later
            // calls ignore their arguments.
            if (!RawSchema.Partial) return;
            // Finished against BaseEntity.Schema before the three link properties are added.
            var schema = RawSchema.FinishSchema(BaseEntity.Schema);
            SchemaProperties.ToM = schema.AddNavLProperty("ToM", mSchema, "ToM_ID_PROP");
            SchemaProperties.ToN = schema.AddNavLProperty("ToN", nSchema, "ToN_ID_PROP");
            SchemaProperties.SeqNumber = schema.AddDataProperty(typeof(int), "SeqNumber");
        }

        public new static EntitySchema Schema { get { return RawSchema; } }

        public override EntitySchema VirtualSchema { get { return Schema; } }

        public long ToM_ID
        {
            get { return ToM_ID_PROP; }
            set
            {
                // An unchanged ID returns here and never reaches SetData.
                if (ToM_ID_PROP == value) return;
                SchemaProperties.ToM.SetData(this, value);
            }
        }

        public long ToN_ID
        {
            get { return ToN_ID_PROP; }
            set
            {
                if (ToN_ID_PROP == value) return;
                SchemaProperties.ToN.SetData(this, value);
            }
        }

        /// <summary>
        /// Resolves the end from the stored ID through Navigate1, using the target schema that
        /// InitMNSchemata recorded.
        /// </summary>
        public TM GetToM() { return Navigate1<TM>(SchemaProperties.ToM.TargetSchema, SchemaProperties.ToM); }
        public TN GetToN() { return Navigate1<TN>(SchemaProperties.ToN.TargetSchema, SchemaProperties.ToN); }
        public void SetToM(TM value) { SchemaProperties.ToM.SetNavEntity(this, value); }
        public void SetToN(TN value) { SchemaProperties.ToN.SetNavEntity(this, value); }

        public BaseEntity GetToMBase() { return GetToM(); }
        public BaseEntity GetToNBase() { return GetToN(); }
        public long GetToM_ID() { return ToM_ID; }
        public long GetToN_ID() { return ToN_ID; }
        public int GetSeqNumber() { return SeqNumber_PROP; }
        public void SetSeqNumber(int value) { SchemaProperties.SeqNumber.SetData(this, value); }
    }
}
