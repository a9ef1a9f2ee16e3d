/*
 * Defines EmailInInstance, an IConnectInstance entity with one string setting, SourceEmail. Its
 * constructor seeds a backing field, its setter forwards changes to a schema handle, and that
 * handle is registered only when Schema is first read.
 */
using System.Diagnostics;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.UI.ClientModel;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    // Entity class: EmailInInstance

    public class EmailInInstance : IConnectInstance
    {
        #region basic constructor stuff - generated code

        public EmailInInstance()
        {
            // Written to the field directly, so construction makes no SetData call and the value
            // starts empty rather than null.
            this.SourceEmail_PROP = "";
        }

        internal static EmailInInstance CreateEntity() => new EmailInInstance();

        #endregion

        #region properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string SourceEmail_PROP;
        public string SourceEmail
        {
            get { return SourceEmail_PROP; }
            set
            {
                // Equal strings return early. A change from "" to null, or back, still reaches
                // SetData.
                if (SourceEmail_PROP == value)
                    return;

                // SchemaProperties.SourceEmail is filled only by the full InitializeSchema branch,
                // so this line relies on Schema having been read beforehand.
                SchemaProperties.SourceEmail.SetData(this, value);
            }
        }

        #endregion

        #region schema - generated code

        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null)
                RawSchema = new EntitySchema(typeof(EmailInInstance), CreateEntity, "emailininstance", "EmailInInstance");

            if (!partial && RawSchema.Partial)
            {
                // The base here is IConnectInstance's schema, unlike the connection entities that
                // build on IHostConnect.
                var baseSchema = RawSchema.FinishSchema(IConnectInstance.Schema);

                SchemaProperties.SourceEmail = baseSchema.AddDataProperty(typeof(string), "SourceEmail");
            }
        }

        static EmailInInstance() => InitializeSchema(true);

        internal static EntitySchema RawSchema { get; private set; }

        public static new EntitySchema Schema
        {
            get
            {
                InitializeSchema(false);

                return RawSchema;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override EntitySchema VirtualSchema => Schema;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public new EntitySchema StaticSchema => Schema;

        new public class SchemaProperties : IConnectInstance.SchemaProperties
        {
            public static SchemaDataProperty SourceEmail;
        }

        #endregion
    }
}
