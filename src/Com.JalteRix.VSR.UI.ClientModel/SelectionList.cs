/*
 * Defines an entity derived from ISelection that holds two strings, each in a protected field with
 * a matching static schema property. The static constructor creates a partial EntitySchema, and
 * the first read of Schema finishes it against ISelection's schema and registers both properties.
 * Setters ignore equal values and otherwise pass the new value to SetData. Both slots stay null
 * until Schema has been read.
 */
#pragma warning disable CS0054

using System;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class SelectionList : ISelection
    {
        #region class SchemaProperties

        /// <summary>
        /// Adds two slots to those inherited from ISelection.SchemaProperties, which this class
        /// hides with new.
        /// </summary>
        public new class SchemaProperties : ISelection.SchemaProperties
        {
            public static SchemaDataProperty Keys;
            public static SchemaDataProperty Displays;
        }

        #endregion class SchemaProperties

        #region Members

        #region Private

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Keys_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Displays_PROP;

        #endregion Private

        #endregion Members

        #region Constructors

        /// <summary>
        /// Both strings start as "", so a fresh instance returns empty strings rather than null.
        /// </summary>
        public SelectionList()
        {
            Keys_PROP = "";
            Displays_PROP = "";
        }

        internal static SelectionList CreateEntity()
        {
            return new SelectionList();
        }

        #endregion Constructors

        #region Properties

        public string Keys
        {
            get { return Keys_PROP; }
            set
            {
                // Example: if Keys_PROP is "", assigning "" returns here, while any other value,
                // including null, goes to SetData.
                if (Keys_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.Keys.SetData(this, newValue);
            }
        }

        public string Displays
        {
            get { return Displays_PROP; }
            set
            {
                if (Displays_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.Displays.SetData(this, newValue);
            }
        }

        #endregion Properties

        #region Schema

        #region Schema initialization

        private static void InitializeSchema(bool partial = true)
        {
            // Initialize the schema.
            if (RawSchema == null)
            {
                // Created once with the CreateEntity factory. Later calls see a non-null RawSchema
                // and skip this step.
                RawSchema = new EntitySchema(typeof (SelectionList), CreateEntity, "selectionlist", @"SelectionList");
            }
            if (!partial && RawSchema.Partial)
            {
                // Finishing reads ISelection.Schema first, then adds Keys and Displays in that
                // order.
                EntitySchema schema = RawSchema.FinishSchema(ISelection.Schema);

                SchemaProperties.Keys = schema.AddDataProperty(typeof (string), "Keys");
                SchemaProperties.Displays = schema.AddDataProperty(typeof (string), "Displays");
            }
        }

        static SelectionList()
        {
            InitializeSchema();
        }

        #endregion Schema initialization

        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// Each read calls InitializeSchema(false). Only the first read, while the schema is still
        /// partial, does the finishing work.
        /// </summary>
        public static EntitySchema Schema
        {
            get
            {
                // Lazy finish of schema.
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
    }
}
#pragma warning restore CS0054
