/*
 * Declares a data entity with a display string and two flags. Reads come straight from protected
 * fields, but writes go through schema property descriptors. The static constructor creates only a
 * partial EntitySchema. The first read of Schema finishes it on top of BaseEntity.Schema and
 * stores one descriptor per property in the nested SchemaProperties class. Setters depend on those
 * descriptors, so the schema has to be finished before any setter reaches SetData.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using System.Resources;
    using Com.JalteRix.Util.Entities.Framework;

    public class IConnect : BaseEntity
    {
        #region Backing members
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_DisplayValue_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool Active_PROP = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_NoLicense_PROP = false;
        #endregion

        #region Constructors
        public IConnect () 
            : base()
        {
        }
        #endregion

        #region Properties
        public string RT_DisplayValue 
        { 
            get 
            {
                return RT_DisplayValue_PROP;
            } 
            set 
            {
                // Assigning the value already held returns early, so SetData is skipped; for
                // strings == compares contents, so setting "" on a fresh instance does nothing.
                if (RT_DisplayValue_PROP == value)
                {
                    return;
                }
                // The backing field is never assigned here; the value is handed to the descriptor,
                // which stays null until InitializeSchema(false) has run.
                SchemaProperties.RT_DisplayValue.SetData(this, value);
            }
        }
        public bool Active 
        { 
            get 
            {
                return Active_PROP;
            } 
            set 
            {
                if (Active_PROP == value)
                {
                    return;
                }
                SchemaProperties.Active.SetData(this, value);
            }
        }
        public bool RT_NoLicense 
        { 
            get 
            {
                return RT_NoLicense_PROP;
            } 
            set 
            {
                if (RT_NoLicense_PROP == value)
                {
                    return;
                }
                SchemaProperties.RT_NoLicense.SetData(this, value);
            }
        }
        #endregion
        #region Schema

        #pragma warning disable 0109
        public new class SchemaProperties : BaseEntity.SchemaProperties
        {
            #region Schema properties
            public static new SchemaDataProperty RT_DisplayValue;
            public static new SchemaDataProperty Active;
            public static new SchemaDataProperty RT_NoLicense;
            #endregion
        }
        #pragma warning restore 0109

        internal new static EntitySchema RawSchema {get; private set;}
        public new static EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);
                return RawSchema;
            }
        }

        /// <summary>
        /// Overridden, so a caller holding a BaseEntity reference still gets this class's finished
        /// schema, while StaticSchema below only hides the base member and is chosen by the
        /// declared type of the reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get { return Schema; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema
        {
            get { return Schema; }
        }

        static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(IConnect), null, "iconnect", "IConnect");
            }

            // The static constructor passes partial = true and skips this block; only a Schema
            // read enters it, and only while the schema still reports itself partial.
            if (!partial && RawSchema.Partial)
            {
                // Reading BaseEntity.Schema here finishes the parent schema first, so the chain is
                // completed from the base downward.
                EntitySchema schema = RawSchema.FinishSchema(BaseEntity.Schema);

                SchemaProperties.RT_DisplayValue = schema.AddDataProperty(typeof(string), "RT_DisplayValue");
                SchemaProperties.Active = schema.AddDataProperty(typeof(bool), "Active");
                SchemaProperties.RT_NoLicense = schema.AddDataProperty(typeof(bool), "RT_NoLicense");
            }
        }

        static IConnect()
        {
            InitializeSchema();
        }
        #endregion
    }
}
