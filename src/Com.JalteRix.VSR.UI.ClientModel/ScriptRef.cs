/*
 * Defines an entity that extends ScriptSpec with thirteen values: twelve strings and one long,
 * each kept in a protected backing field and described by a static schema property. The static
 * constructor only creates a partial EntitySchema. The first read of Schema finishes it against
 * ScriptSpec's schema and fills every SchemaProperties slot. The string setters ignore a value
 * equal to the current one and otherwise pass the value to the matching schema property's SetData.
 * MyScriptProxy_ID is the exception and writes its field directly. Readers always see whatever the
 * backing field holds.
 */
#pragma warning disable CS0054

using System;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class ScriptRef : ScriptSpec
    {
        #region class SchemaProperties

        /// <summary>
        /// Declared with new so it hides ScriptSpec.SchemaProperties while inheriting it.
        /// ScriptRef.SchemaProperties therefore reaches both the base slots and these thirteen.
        /// </summary>
        public new class SchemaProperties : ScriptSpec.SchemaProperties
        {
            /// <summary>
            /// Every slot stays null until InitializeSchema(false) runs. Only the Schema getter
            /// makes that call, so Schema must be read before any setter passes a changed value to
            /// SetData.
            /// </summary>
            public static SchemaDataProperty GUID;
            public static SchemaDataProperty FilePath;
            public static SchemaDataProperty CallableName;
            public static SchemaDataProperty Category;
            public static SchemaDataProperty ScriptVersion;
            public static SchemaDataProperty LIST_OutputTypes;
            public static SchemaDataProperty LIST_ParameterSets;
            public static SchemaDataProperty DefaultParamSet;
            public static SchemaDataProperty HelpSynopsis;
            public static SchemaDataProperty HelpDescription;
            public static SchemaDataProperty HelpNotes;
            public static SchemaDataProperty HelpComponent;
            public static SchemaDataProperty MyScriptProxy_ID;
        }

        #endregion class SchemaProperties

        #region Members

        #region Private

        /// <summary>
        /// Backing fields hold the values the getters return. They are hidden from debugger
        /// variable windows, so inspect the public properties instead.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string GUID_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string FilePath_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string CallableName_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string Category_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ScriptVersion_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string LIST_OutputTypes_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string LIST_ParameterSets_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string DefaultParamSet_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string HelpSynopsis_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string HelpDescription_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string HelpNotes_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string HelpComponent_PROP;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long MyScriptProxy_ID_PROP;

        #endregion Private

        #endregion Members

        #region Constructors

        /// <summary>
        /// Starts every string at "" and the id at 0, so getters never return null on a new
        /// instance. Note that assigning null later counts as a change, because null != "".
        /// </summary>
        public ScriptRef()
        {
            GUID_PROP = "";
            FilePath_PROP = "";
            CallableName_PROP = "";
            Category_PROP = "";
            ScriptVersion_PROP = "";
            LIST_OutputTypes_PROP = "";
            LIST_ParameterSets_PROP = "";
            DefaultParamSet_PROP = "";
            HelpSynopsis_PROP = "";
            HelpDescription_PROP = "";
            HelpNotes_PROP = "";
            HelpComponent_PROP = "";
            MyScriptProxy_ID_PROP = 0;
        }

        /// <summary>
        /// Factory handed to the EntitySchema constructor, so the schema can build ScriptRef
        /// instances without calling the constructor by name.
        /// </summary>
        internal static ScriptRef CreateEntity()
        {
            return new ScriptRef();
        }

        #endregion Constructors

        #region Properties

        public string GUID
        {
            get { return GUID_PROP; }
            // The setters that follow share one pattern. The string == operator compares contents,
            // so assigning an equal value returns before SetData is reached.
            set
            {
                // Example: on a fresh instance GUID_PROP is "". Setting "" returns here, while
                // setting "abc" goes on to SetData. The field itself is assigned nowhere in this
                // setter.
                if (GUID_PROP == value)
                    return;
                string newValue = value;
                // The change is routed through the schema property rather than written to
                // GUID_PROP. The getter shows the new value only if SetData stores it in that
                // field.
                SchemaProperties.GUID.SetData(this, newValue);
            }
        }

        public string FilePath
        {
            get { return FilePath_PROP; }
            set
            {
                if (FilePath_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.FilePath.SetData(this, newValue);
            }
        }

        public string CallableName
        {
            get { return CallableName_PROP; }
            set
            {
                if (CallableName_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.CallableName.SetData(this, newValue);
            }
        }

        public string Category
        {
            get { return Category_PROP; }
            set
            {
                if (Category_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.Category.SetData(this, newValue);
            }
        }

        public string ScriptVersion
        {
            get { return ScriptVersion_PROP; }
            set
            {
                if (ScriptVersion_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.ScriptVersion.SetData(this, newValue);
            }
        }

        public string LIST_OutputTypes
        {
            get { return LIST_OutputTypes_PROP; }
            set
            {
                if (LIST_OutputTypes_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.LIST_OutputTypes.SetData(this, newValue);
            }
        }

        public string LIST_ParameterSets
        {
            get { return LIST_ParameterSets_PROP; }
            set
            {
                if (LIST_ParameterSets_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.LIST_ParameterSets.SetData(this, newValue);
            }
        }

        public string DefaultParamSet
        {
            get { return DefaultParamSet_PROP; }
            set
            {
                if (DefaultParamSet_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.DefaultParamSet.SetData(this, newValue);
            }
        }

        public string HelpSynopsis
        {
            get { return HelpSynopsis_PROP; }
            set
            {
                if (HelpSynopsis_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.HelpSynopsis.SetData(this, newValue);
            }
        }

        public string HelpDescription
        {
            get { return HelpDescription_PROP; }
            set
            {
                if (HelpDescription_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.HelpDescription.SetData(this, newValue);
            }
        }

        public string HelpNotes
        {
            get { return HelpNotes_PROP; }
            set
            {
                if (HelpNotes_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.HelpNotes.SetData(this, newValue);
            }
        }

        public string HelpComponent
        {
            get { return HelpComponent_PROP; }
            set
            {
                if (HelpComponent_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.HelpComponent.SetData(this, newValue);
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter assigns the field itself and never calls
        /// SchemaProperties.MyScriptProxy_ID.SetData, even though that slot is registered. It is
        /// virtual, so a subclass can replace both accessors.
        /// </summary>
        public virtual long MyScriptProxy_ID
        {
            get { return MyScriptProxy_ID_PROP; }
            set
            {
                if (MyScriptProxy_ID_PROP == value)
                    return;
                long newValue = value;
                MyScriptProxy_ID_PROP = newValue;
            }
        }

        #endregion Properties

        #region Schema

        #region Schema initialization

        /// <summary>
        /// Called with partial true, it only ensures RawSchema exists. Called with false, it also
        /// finishes the schema and registers the properties, but only while RawSchema still reports
        /// Partial.
        /// </summary>
        private static void InitializeSchema(bool partial = true)
        {
            // Initialize the schema.
            if (RawSchema == null)
            {
                // Created once, using the type, the factory delegate and two name strings. Later
                // calls find RawSchema non-null and skip this step.
                RawSchema = new EntitySchema(typeof (ScriptRef), CreateEntity, "scriptref", @"ScriptRef");
            }
            // Once the schema stops reporting Partial, this block is skipped, so the registrations
            // below do not run a second time.
            if (!partial && RawSchema.Partial)
            {
                // Reading ScriptSpec.Schema runs that class's own lazy finish before this one
                // continues. The chain is ScriptRef.Schema, then ScriptSpec's finish (which reads
                // ScriptItem.Schema), then the AddDataProperty calls below.
                EntitySchema schema = RawSchema.FinishSchema(ScriptSpec.Schema);

                // Each call stores its returned descriptor in the slot the matching setter uses.
                // The Type argument and the name string must stay in step with the property's type
                // and name.
                SchemaProperties.GUID = schema.AddDataProperty(typeof (string), "GUID");
                SchemaProperties.FilePath = schema.AddDataProperty(typeof (string), "FilePath");
                SchemaProperties.CallableName = schema.AddDataProperty(typeof (string), "CallableName");
                SchemaProperties.Category = schema.AddDataProperty(typeof (string), "Category");
                SchemaProperties.ScriptVersion = schema.AddDataProperty(typeof (string), "ScriptVersion");
                SchemaProperties.LIST_OutputTypes = schema.AddDataProperty(typeof (string), "LIST_OutputTypes");
                SchemaProperties.LIST_ParameterSets = schema.AddDataProperty(typeof (string), "LIST_ParameterSets");
                SchemaProperties.DefaultParamSet = schema.AddDataProperty(typeof (string), "DefaultParamSet");
                SchemaProperties.HelpSynopsis = schema.AddDataProperty(typeof (string), "HelpSynopsis");
                SchemaProperties.HelpDescription = schema.AddDataProperty(typeof (string), "HelpDescription");
                SchemaProperties.HelpNotes = schema.AddDataProperty(typeof (string), "HelpNotes");
                SchemaProperties.HelpComponent = schema.AddDataProperty(typeof (string), "HelpComponent");
                // Registered as long to match MyScriptProxy_ID_PROP, although the setter above
                // never calls into this slot.
                SchemaProperties.MyScriptProxy_ID = schema.AddDataProperty(typeof (long), "MyScriptProxy_ID");
            }
        }

        /// <summary>
        /// Runs before the first static or instance access to ScriptRef. It leaves the schema
        /// partial, so SchemaProperties are not yet filled.
        /// </summary>
        static ScriptRef()
        {
            InitializeSchema();
        }

        #endregion Schema initialization

        /// <summary>
        /// Only this class can assign it. Internal readers get the schema with no finishing step,
        /// so it may still be partial.
        /// </summary>
        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// Each read calls InitializeSchema(false). The first read finishes the schema, and later
        /// reads only pass the null and Partial checks.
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

        /// <summary>
        /// The override returns the same finished static schema, so code that holds a ScriptSpec or
        /// base reference reaches ScriptRef's schema.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema
        {
            get { return Schema; }
        }

        /// <summary>
        /// Identical to Schema but reachable through an instance. Both paths trigger the lazy
        /// finish.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema StaticSchema
        {
            get { return Schema; }
        }

        #endregion Schema
    }
}
#pragma warning restore CS0054
