/*
 * Adds a status-info string to the base connection entity and serves as the parent of the
 * credential entity. As in IConnect, the static constructor creates a partial schema named
 * iconnectsettings. The first Schema read finishes it over IConnect.Schema and registers the
 * RT_StatusInfo descriptor the setter needs.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using System.Resources;
    using Com.JalteRix.Util.Entities.Framework;

    public class IConnectSettings : IConnect
    {
        #region Backing members
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string RT_StatusInfo_PROP = "";
        #endregion

        #region Constructors
        public IConnectSettings () 
            : base()
        {
        }
        #endregion

        #region Properties
        public string RT_StatusInfo 
        { 
            get 
            {
                return RT_StatusInfo_PROP;
            } 
            set 
            {
                if (RT_StatusInfo_PROP == value)
                {
                    return;
                }
                // No field write happens here; RT_StatusInfo_PROP keeps its old value unless
                // SetData stores the new one.
                SchemaProperties.RT_StatusInfo.SetData(this, value);
            }
        }
        #endregion
        #region Schema

        #pragma warning disable 0109
        public new class SchemaProperties : IConnect.SchemaProperties
        {
            #region Schema properties
            public static new SchemaDataProperty RT_StatusInfo;
            #endregion
        }
        #pragma warning restore 0109

        internal new static EntitySchema RawSchema {get; private set;}
        public new static EntitySchema Schema
        {
            get
            {
                // Every read passes partial = false, so the descriptor is added whenever the
                // schema still reports itself partial; otherwise RawSchema is returned as is.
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
        public new EntitySchema StaticSchema
        {
            get { return Schema; }
        }

        static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
            {
                // A null factory is passed, unlike IConnectInstance, which passes CreateEntity.
                RawSchema = new EntitySchema(typeof(IConnectSettings), null, "iconnectsettings", "IConnectSettings");
            }

            if (!partial && RawSchema.Partial)
            {
                EntitySchema schema = RawSchema.FinishSchema(IConnect.Schema);

                SchemaProperties.RT_StatusInfo = schema.AddDataProperty(typeof(string), "RT_StatusInfo");
            }
        }

        static IConnectSettings()
        {
            InitializeSchema();
        }
        #endregion
    }
}
