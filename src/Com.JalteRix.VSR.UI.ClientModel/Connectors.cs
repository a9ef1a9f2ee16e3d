/*
 * Defines an entity with a source IP string and two boolean modes, registered in an EntitySchema
 * built on IConnectInstance.Schema. Schema setup has two stages. The static constructor creates a
 * partial schema with the CreateEntity factory. The first read of Schema then calls FinishSchema
 * and adds the three data properties, filling the SchemaProperties handles. Each setter returns
 * early on an unchanged value and otherwise passes the new value to its handle's SetData instead
 * of assigning the field.
 */
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class WebSvcConnect : IConnectInstance
    {
        protected string SourceIP_PROP;
        protected bool WildcardMode_PROP;
        protected bool UnlimitedMode_PROP;

        public WebSvcConnect()
        {
            SourceIP_PROP = "";
            WildcardMode_PROP = false;
            UnlimitedMode_PROP = false;
        }


        internal static WebSvcConnect CreateEntity()
        {
            return new WebSvcConnect();
        }

        public string SourceIP
        {
            get { return SourceIP_PROP; }
            set
            {
                if (SourceIP_PROP == value) return;
                SchemaProperties.SourceIP.SetData(this, value);
            }
        }

        public bool WildcardMode
        {
            get { return WildcardMode_PROP; }
            set
            {
                // For a bool, the early return means that setting false on a new instance does
                // nothing, since the constructor leaves the field false.
                if (WildcardMode_PROP == value) return;
                SchemaProperties.WildcardMode.SetData(this, value);
            }
        }

        public bool UnlimitedMode
        {
            get { return UnlimitedMode_PROP; }
            set
            {
                if (UnlimitedMode_PROP == value) return;
                SchemaProperties.UnlimitedMode.SetData(this, value);
            }
        }

        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null) RawSchema = new EntitySchema(typeof(WebSvcConnect), CreateEntity, "websvcconnect", "WebSvcConnect");

            // Within this class the property handles are assigned only in this branch, so Schema
            // has to be read before any setter runs. VirtualSchema and StaticSchema both read it.
            if (partial == false && RawSchema.Partial == true)
            {
                EntitySchema tBaseSchema = RawSchema.FinishSchema(IConnectInstance.Schema);
                SchemaProperties.SourceIP = tBaseSchema.AddDataProperty(typeof(string), "SourceIP");
                SchemaProperties.WildcardMode = tBaseSchema.AddDataProperty(typeof(bool), "WildcardMode");
                SchemaProperties.UnlimitedMode = tBaseSchema.AddDataProperty(typeof(bool), "UnlimitedMode");
            };
        }

        static WebSvcConnect()
        {
            InitializeSchema(true);
        }

        internal static EntitySchema RawSchema { get; private set; }

        public static new EntitySchema Schema
        {
            get { InitializeSchema(false); return RawSchema; }
        }

        public new class SchemaProperties : IConnectInstance.SchemaProperties
        {
            public static SchemaDataProperty SourceIP;
            public static SchemaDataProperty WildcardMode;
            public static SchemaDataProperty UnlimitedMode;
        }

        public override EntitySchema VirtualSchema => Schema;

        public EntitySchema StaticSchema => Schema;
    }
}
