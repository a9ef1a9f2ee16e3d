/*
 * Base entity that holds eight values (six strings, a ScriptType and a bool) and registers them on
 * a schema whose parent is ScriptItem's. ScriptRef and ScriptSequence finish their schemas against
 * this one, so reading their Schema finishes this schema first. The setters skip unchanged values
 * and pass changes to the matching schema property's SetData. The static SchemaProperties slots
 * are filled only by the lazy finish in the Schema getter.
 */
#pragma warning disable CS0054

using System;
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class ScriptSpec : ScriptItem
    {
        #region class SchemaProperties

        /// <summary>
        /// Hides ScriptItem.SchemaProperties while inheriting it. Derived classes hide this class
        /// in turn and inherit these eight slots.
        /// </summary>
        public new class SchemaProperties : ScriptItem.SchemaProperties
        {
            public static SchemaDataProperty IDLIST_Tags;
            public static SchemaDataProperty RT_IDLIST_ParamIDs;
            public static SchemaDataProperty FQScriptName;
            public static SchemaDataProperty RT_LIST_TagNames;
            public static SchemaDataProperty Type;
            public static SchemaDataProperty RT_IDLIST_ScriptIDs;
            public static SchemaDataProperty RT_ErrorMsg;
            public static SchemaDataProperty RT_HasError;
        }

        #endregion class SchemaProperties

        #region Members

        #region Private

        /// <summary>
        /// These fields are protected, so derived entities can read and write them directly,
        /// bypassing SetData.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string IDLIST_Tags_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string RT_IDLIST_ParamIDs_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string FQScriptName_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string RT_LIST_TagNames_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] protected ScriptType Type_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string RT_IDLIST_ScriptIDs_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] protected string RT_ErrorMsg_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] protected bool RT_HasError_PROP;

        #endregion Private

        #endregion Members

        #region Constructors

        /// <summary>
        /// Defaults: every string is "", Type is ScriptType.Unknown and RT_HasError is false.
        /// Derived constructors run after this one.
        /// </summary>
        public ScriptSpec()
        {
            IDLIST_Tags_PROP = "";
            RT_IDLIST_ParamIDs_PROP = "";
            FQScriptName_PROP = "";
            RT_LIST_TagNames_PROP = "";
            Type_PROP = ScriptType.Unknown;
            RT_IDLIST_ScriptIDs_PROP = "";
            RT_ErrorMsg_PROP = "";
            RT_HasError_PROP = false;
        }

        #endregion Constructors

        #region Properties

        public string IDLIST_Tags
        {
            get { return IDLIST_Tags_PROP; }
            set
            {
                if (IDLIST_Tags_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.IDLIST_Tags.SetData(this, newValue);
            }
        }

        public string RT_IDLIST_ParamIDs
        {
            get { return RT_IDLIST_ParamIDs_PROP; }
            set
            {
                if (RT_IDLIST_ParamIDs_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.RT_IDLIST_ParamIDs.SetData(this, newValue);
            }
        }

        public string FQScriptName
        {
            get { return FQScriptName_PROP; }
            set
            {
                if (FQScriptName_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.FQScriptName.SetData(this, newValue);
            }
        }

        public string RT_LIST_TagNames
        {
            get { return RT_LIST_TagNames_PROP; }
            set
            {
                if (RT_LIST_TagNames_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.RT_LIST_TagNames.SetData(this, newValue);
            }
        }

        public ScriptType Type
        {
            get { return Type_PROP; }
            set
            {
                // For the enum, == compares underlying values. Assigning the current ScriptType
                // returns before SetData.
                if (Type_PROP == value)
                    return;
                ScriptType newValue = value;
                // The enum value is passed to SetData here, while the schema slot for Type is
                // registered with int.
                SchemaProperties.Type.SetData(this, newValue);
            }
        }

        public string RT_IDLIST_ScriptIDs
        {
            get { return RT_IDLIST_ScriptIDs_PROP; }
            set
            {
                if (RT_IDLIST_ScriptIDs_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.RT_IDLIST_ScriptIDs.SetData(this, newValue);
            }
        }

        public string RT_ErrorMsg
        {
            get { return RT_ErrorMsg_PROP; }
            set
            {
                if (RT_ErrorMsg_PROP == value)
                    return;
                string newValue = value;
                SchemaProperties.RT_ErrorMsg.SetData(this, newValue);
            }
        }

        public bool RT_HasError
        {
            get { return RT_HasError_PROP; }
            set
            {
                // Example: on a new instance RT_HasError_PROP is false. Setting false returns
                // here, and only true reaches SetData.
                if (RT_HasError_PROP == value)
                    return;
                bool newValue = value;
                SchemaProperties.RT_HasError.SetData(this, newValue);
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
                // The factory argument is null, so unlike the derived schemas this one has no
                // delegate with which to construct instances.
                RawSchema = new EntitySchema(typeof (ScriptSpec), null, "scriptspec", @"ScriptSpec");
            }
            if (!partial && RawSchema.Partial)
            {
                // Reading ScriptItem.Schema supplies the parent schema before this one registers
                // its own eight properties.
                EntitySchema schema = RawSchema.FinishSchema(ScriptItem.Schema);

                SchemaProperties.IDLIST_Tags = schema.AddDataProperty(typeof (string), "IDLIST_Tags");
                SchemaProperties.RT_IDLIST_ParamIDs = schema.AddDataProperty(typeof (string), "RT_IDLIST_ParamIDs");
                SchemaProperties.FQScriptName = schema.AddDataProperty(typeof (string), "FQScriptName");
                SchemaProperties.RT_LIST_TagNames = schema.AddDataProperty(typeof (string), "RT_LIST_TagNames");
                // Type is registered as int although the property and its field are ScriptType.
                // Code that reads the stored data through this slot sees the int type.
                SchemaProperties.Type = schema.AddDataProperty(typeof (int), "Type");
                SchemaProperties.RT_IDLIST_ScriptIDs = schema.AddDataProperty(typeof (string), "RT_IDLIST_ScriptIDs");
                SchemaProperties.RT_ErrorMsg = schema.AddDataProperty(typeof (string), "RT_ErrorMsg");
                SchemaProperties.RT_HasError = schema.AddDataProperty(typeof (bool), "RT_HasError");
            }
        }

        /// <summary>
        /// Only creates the partial schema. The property slots stay null until the first read of
        /// Schema.
        /// </summary>
        static ScriptSpec()
        {
            InitializeSchema();
        }

        #endregion Schema initialization

        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// The first read finishes this schema. Derived classes also reach it indirectly, because
        /// their finishing step reads ScriptSpec.Schema.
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
