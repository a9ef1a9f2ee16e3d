/*
 * Defines an entity derived from ISelection with four values: three strings and a bool, each held
 * in a protected field and described by a static schema property. The static constructor creates a
 * partial EntitySchema, and the first read of Schema finishes it against ISelection's schema and
 * fills the four slots. Setters skip unchanged values and otherwise pass the value to the matching
 * slot's SetData. For that reason, Schema must have been read before a changed value is assigned.
 */
#pragma warning disable CS0054

using System;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class SelectionChoice : ISelection
    {
        #region class SchemaProperties

        /// <summary>
        /// Hides ISelection.SchemaProperties while inheriting its slots. The four added here stay
        /// null until the schema is finished.
        /// </summary>
        public new class SchemaProperties : ISelection.SchemaProperties
        {
            public static SchemaDataProperty ChoiceName;
            public static SchemaDataProperty ContentSeparator;
            public static SchemaDataProperty RT_IsBuiltIn;
            public static SchemaDataProperty RT_SourceInfo;
        }

        #endregion class SchemaProperties

        #region Members

        #region Private

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ChoiceName_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ContentSeparator_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool RT_IsBuiltIn_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_SourceInfo_PROP;

        #endregion Private

        #endregion Members

        #region Constructors

        /// <summary>
        /// Strings start as "" and RT_IsBuiltIn as false. Assigning null later differs from "" and
        /// therefore reaches SetData.
        /// </summary>
        public SelectionChoice()
        {
            ChoiceName_PROP = "";
            ContentSeparator_PROP = "";
            RT_IsBuiltIn_PROP = false;
            RT_SourceInfo_PROP = "";
        }

        internal static SelectionChoice CreateEntity()
        {
            return new SelectionChoice();
        }

        #endregion Constructors

        #region Properties

        public string ChoiceName
        {
            get { return ChoiceName_PROP; }
            set
            {
                // Example: with ChoiceName_PROP equal to "", assigning "" returns here without any
                // call into the schema.
                if (ChoiceName_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.ChoiceName.SetData(this, newValue);
            }
        }

        public string ContentSeparator
        {
            get { return ContentSeparator_PROP; }
            set
            {
                if (ContentSeparator_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.ContentSeparator.SetData(this, newValue);
            }
        }

        public bool RT_IsBuiltIn
        {
            get { return RT_IsBuiltIn_PROP; }
            set
            {
                // A bool has only two states, so only the value opposite to the current one
                // reaches SetData.
                if (RT_IsBuiltIn_PROP == value)
                    return;
                bool newValue = value;
                SchemaProperties.RT_IsBuiltIn.SetData(this, newValue);
            }
        }

        public string RT_SourceInfo
        {
            get { return RT_SourceInfo_PROP; }
            set
            {
                if (RT_SourceInfo_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.RT_SourceInfo.SetData(this, newValue);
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
                // Registered with the CreateEntity factory and two name strings. The null check
                // keeps this to a single creation.
                RawSchema = new EntitySchema(typeof (SelectionChoice), CreateEntity, "selectionchoice",
                    @"SelectionChoice");
            }
            if (!partial && RawSchema.Partial)
            {
                // Reading ISelection.Schema provides the parent before the four properties are
                // added. The Partial check keeps the registration from repeating once the schema
                // reports it is finished.
                EntitySchema schema = RawSchema.FinishSchema(ISelection.Schema);

                SchemaProperties.ChoiceName = schema.AddDataProperty(typeof (string), "ChoiceName");
                SchemaProperties.ContentSeparator = schema.AddDataProperty(typeof (string), "ContentSeparator");
                SchemaProperties.RT_IsBuiltIn = schema.AddDataProperty(typeof (bool), "RT_IsBuiltIn");
                SchemaProperties.RT_SourceInfo = schema.AddDataProperty(typeof (string), "RT_SourceInfo");
            }
        }

        /// <summary>
        /// Leaves the schema partial. Filling the SchemaProperties slots is deferred to the Schema
        /// getter.
        /// </summary>
        static SelectionChoice()
        {
            InitializeSchema();
        }

        #endregion Schema initialization

        internal static EntitySchema RawSchema { get; private set; }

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
