/*
 * Defines a ScriptParameter subtype that adds two data properties, ParameterSetSelection (a
 * string) and DelegateRequireReason (a flag). Both are read from protected backing fields and
 * written through the matching schema properties. Those schema properties are registered when the
 * first read of Schema finishes the schema on top of ScriptParameter's. The static constructor
 * creates only a partial shell, so the Schema getter must have run before either setter is used.
 */
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
 {
    public class ParameterInfo : ScriptParameter
    {

    #region Schema and Repository
    #region Schema


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string ParameterSetSelection_PROP = "";

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected bool DelegateRequireReason_PROP = false;

        public ParameterInfo()
        {
        }

        internal static new ParameterInfo CreateEntity()
        {
            return new ParameterInfo();
        }


        #region Properties

		public virtual string ParameterSetSelection
		{   
            get { return ParameterSetSelection_PROP; }
            set
            {
                // Equal values return early and skip SetData; the string comparison is ordinal and
                // case-sensitive.
                if (ParameterSetSelection_PROP == value) return;
                SchemaProperties.ParameterSetSelection.SetData(this, value);
            }
		}

		public virtual bool DelegateRequireReason
		{   
            get { return DelegateRequireReason_PROP; }
            set
            {
                if (DelegateRequireReason_PROP == value) return;
                SchemaProperties.DelegateRequireReason.SetData(this, value);
            }
		}

        #endregion Properties

        #region Initialization

        private static void InitializeSchema(bool @partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(ParameterInfo), CreateEntity, "parameterinfo", "ParameterInfo");
            }

            if (!@partial && RawSchema.Partial)
            {
                // The base ScriptParameter schema is passed in first so this type's schema extends
                // it, and the two properties are added only in this finishing pass.
                var current = RawSchema.FinishSchema(ScriptParameter.Schema);
                SchemaProperties.ParameterSetSelection = current.AddDataProperty(typeof(string), "ParameterSetSelection");
                SchemaProperties.DelegateRequireReason = current.AddDataProperty(typeof(bool), "DelegateRequireReason");
            }
        }

        static ParameterInfo()
        {
            InitializeSchema(true);
        }

        #endregion Initialization

        internal static EntitySchema RawSchema { get; private set; }

        /// <summary>
        /// Every read calls InitializeSchema(false), which does the finishing work only while
        /// RawSchema still reports Partial.
        /// </summary>
        public static EntitySchema Schema
        {
            get
            {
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

        public class SchemaProperties : ScriptParameter.SchemaProperties
        {
            public static SchemaDataProperty ParameterSetSelection;
            public static SchemaDataProperty DelegateRequireReason;
        }

    #endregion Schema

        #endregion Schema and Repository

        #region Extensions

        #endregion Extensions

    }
}
