/*
 * Defines a settings entity with two string properties, ScriptLibraryFolder and
 * LIST_ImportModules, and registers them in an EntitySchema built on IConnectSettings.Schema. The
 * static constructor creates only a partial schema. The first read of Schema finishes it and
 * assigns the SchemaProperties handles. Setters skip unchanged values and otherwise pass the
 * change to those handles rather than writing the backing fields themselves.
 */
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.UI.ClientModel
{
    public class VCConnect : IConnectSettings
    {
        protected string ScriptLibraryFolder_PROP;
        protected string LIST_ImportModules_PROP;

        public VCConnect()
        {
            ScriptLibraryFolder_PROP = "";
            LIST_ImportModules_PROP = "";
        }


        internal static VCConnect CreateEntity()
        {
            return new VCConnect();
        }

        public string ScriptLibraryFolder
        {
            get { return ScriptLibraryFolder_PROP; }
            set
            {
                // An equal value returns before SetData is reached. The backing field is not
                // assigned in this setter, so the getter returns whatever SetData leaves there.
                if (ScriptLibraryFolder_PROP == value) return;
                SchemaProperties.ScriptLibraryFolder.SetData(this, value);
            }
        }

        public string LIST_ImportModules
        {
            get { return LIST_ImportModules_PROP; }
            set
            {
                if (LIST_ImportModules_PROP == value) return;
                SchemaProperties.LIST_ImportModules.SetData(this, value);
            }
        }

        private static void InitializeSchema(bool partial = true)
        {
            if (RawSchema == null) RawSchema = new EntitySchema(typeof(VCConnect), CreateEntity, "vcconnect", "VCConnect");

            // Runs when Schema is read while RawSchema is still partial. Within this class only
            // this branch assigns the SchemaProperties fields, so they stay null until Schema has
            // been read.
            if (partial == false && RawSchema.Partial == true)
            {
                EntitySchema tBaseSchema = RawSchema.FinishSchema(IConnectSettings.Schema);
                SchemaProperties.ScriptLibraryFolder = tBaseSchema.AddDataProperty(typeof(string), "ScriptLibraryFolder");
                SchemaProperties.LIST_ImportModules = tBaseSchema.AddDataProperty(typeof(string), "LIST_ImportModules");
            };
        }

        static VCConnect()
        {
            InitializeSchema(true);
        }

        internal static EntitySchema RawSchema { get; private set; }

        public static new EntitySchema Schema
        {
            get { InitializeSchema(false); return RawSchema; }
        }

        public new class SchemaProperties : IConnectSettings.SchemaProperties
        {
            public static SchemaDataProperty ScriptLibraryFolder;
            public static SchemaDataProperty LIST_ImportModules;
        }

        public override EntitySchema VirtualSchema => Schema;

        public EntitySchema StaticSchema => Schema;
    }
}
