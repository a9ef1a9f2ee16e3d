/*
 * Extends the settings entity with a credential user name, following the same pattern as its
 * parents: reads come from a protected field, writes go through a schema descriptor, and the
 * schema is created partially when the type loads and finished on the first Schema read.
 */
namespace Com.JalteRix.VSR.UI.ClientModel
{
    using System.Diagnostics;
    using System.Resources;
    using Com.JalteRix.Util.Entities.Framework;

    public class IConnectCred : IConnectSettings
    {
        #region Backing members
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string CredUser_PROP = "";
        #endregion

        #region Constructors
        public IConnectCred () 
            : base()
        {
        }
        #endregion

        #region Properties
        public string CredUser 
        { 
            get 
            {
                return CredUser_PROP;
            } 
            set 
            {
                // An unchanged user name, including the initial empty string, never reaches
                // SetData.
                if (CredUser_PROP == value)
                {
                    return;
                }
                SchemaProperties.CredUser.SetData(this, value);
            }
        }
        #endregion
        #region Schema

        #pragma warning disable 0109
        /// <summary>
        /// Deriving from the parent's SchemaProperties keeps inherited descriptors such as
        /// RT_StatusInfo reachable through IConnectCred.SchemaProperties as well as CredUser.
        /// </summary>
        public new class SchemaProperties : IConnectSettings.SchemaProperties
        {
            #region Schema properties
            public static new SchemaDataProperty CredUser;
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
                RawSchema = new EntitySchema(typeof(IConnectCred), null, "iconnectcred", "IConnectCred");
            }

            if (!partial && RawSchema.Partial)
            {
                // Finishing on IConnectSettings.Schema also finishes IConnect's schema, since that
                // getter in turn reads IConnect.Schema; CredUser is added only after the inherited
                // properties are in place.
                EntitySchema schema = RawSchema.FinishSchema(IConnectSettings.Schema);

                SchemaProperties.CredUser = schema.AddDataProperty(typeof(string), "CredUser");
            }
        }

        static IConnectCred()
        {
            InitializeSchema();
        }
        #endregion
    }
}
