/*
 * Defines a link entity between a ScriptProxy (M end) and a ScriptSequence (N end), built on
 * MNEntity. MyScriptProxy and MyScriptSequence read through GetToM and GetToN respectively and
 * pass the value through an overridable filter that returns it unchanged by default. They write
 * back through SetToM and SetToN without filtering. The schema starts as a partial shell and is
 * completed on the first read of Schema.
 */
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Base;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.ModelData
{
    public class MNScriptSequence : MNEntity<ScriptProxy, ScriptSequence>
    {

    #region Schema and Repository
    #region Schema


        public MNScriptSequence()
        {
        }

        internal static new MNScriptSequence CreateEntity()
        {
            return new MNScriptSequence();
        }


        #region Properties

		/// <summary>
		/// ScriptSequence is the N end of the pair, so this property uses GetToN and SetToN
		/// although it is declared before the M end.
		/// </summary>
		public virtual ScriptSequence MyScriptSequence
        {
            get {
                return GetMyScriptSequence();
            }
            set { SetMyScriptSequence(value); }
		}
		public virtual ScriptSequence GetMyScriptSequence()
		{
            ScriptSequence result = GetToN();
            result = FilterGetMyScriptSequence(result);
			return result;
		}
        protected virtual ScriptSequence FilterGetMyScriptSequence(ScriptSequence result)
        {
			return result;
		}


		public virtual void SetMyScriptSequence(ScriptSequence value)
		{
			SetToN(value);
		}

		public virtual ScriptProxy MyScriptProxy
        {
            get {
                return GetMyScriptProxy();
            }
            set { SetMyScriptProxy(value); }
		}
		public virtual ScriptProxy GetMyScriptProxy()
		{
            ScriptProxy result = GetToM();
            result = FilterGetMyScriptProxy(result);
			return result;
		}
        protected virtual ScriptProxy FilterGetMyScriptProxy(ScriptProxy result)
        {
			return result;
		}


		/// <summary>
		/// Writes bypass FilterGetMyScriptProxy, so a value set here can read back differently if a
		/// subclass overrides the filter.
		/// </summary>
		public virtual void SetMyScriptProxy(ScriptProxy value)
		{
			SetToM(value);
		}

        #endregion Properties

        #region Initialization

        private static void InitializeSchema(bool @partial = true)
        {
            if (RawSchema == null)
            {
                RawSchema = new EntitySchema(typeof(MNScriptSequence), CreateEntity, "mnscriptsequence", "MNScriptSequence");
            }

            // Finishing happens only when called with partial false while the schema is still
            // partial. ScriptProxy's raw schema is passed as M and ScriptSequence's as N, then
            // this schema is finished on the MNEntity base.
            if (!@partial && RawSchema.Partial)
            {
                MNEntity<ScriptProxy, ScriptSequence>.InitMNSchemata(Com.JalteRix.VSR.Base.ModelData.ScriptProxy.RawSchema, Com.JalteRix.VSR.Base.ModelData.ScriptSequence.RawSchema);
                var current = RawSchema.FinishSchema(MNEntity<ScriptProxy, ScriptSequence>.Schema);
            }
        }

        static MNScriptSequence()
        {
            InitializeSchema(true);
        }

        #endregion Initialization

        internal static EntitySchema RawSchema { get; private set; }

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

    #endregion Schema

        #endregion Schema and Repository

        #region Extensions

        #endregion Extensions

    }
}
