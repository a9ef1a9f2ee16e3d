using System;
using System.Diagnostics;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// A configuration record of the framework itself (product name, versions, schema updates); see AppConfigHelper.
    /// </summary>
    public class AppConfig : BaseEntity
    {
        public new class SchemaProperties : BaseEntity.SchemaProperties
        {
            public static SchemaDataProperty CfgType;
            public static SchemaDataProperty CfgValue1;
            public static SchemaDataProperty CfgValue2;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string CfgType_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected string CfgValue1_PROP;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected long CfgValue2_PROP;

        public AppConfig()
        {
            CfgType_PROP = "";
            CfgValue1_PROP = "";
        }

        private static EntitySchema _Schema;

        public new static EntitySchema Schema
        {
            get
            {
                if (_Schema == null)
                {
                    var schema = new EntitySchema(typeof(AppConfig), () => new AppConfig(), "appconfig", "AppConfig").FinishSchema(BaseEntity.Schema);
                    SchemaProperties.CfgType = schema.AddDataProperty(typeof(string), "CfgType");
                    SchemaProperties.CfgValue1 = schema.AddDataProperty(typeof(string), "CfgValue1");
                    SchemaProperties.CfgValue2 = schema.AddDataProperty(typeof(long), "CfgValue2");
                    _Schema = schema;
                }
                return _Schema;
            }
        }

        public override EntitySchema VirtualSchema { get { return Schema; } }

        public string CfgType
        {
            get { return CfgType_PROP; }
            set
            {
                if (CfgType_PROP == value) return;
                SchemaProperties.CfgType.SetData(this, value);
            }
        }

        public string CfgValue1
        {
            get { return CfgValue1_PROP; }
            set
            {
                if (CfgValue1_PROP == value) return;
                SchemaProperties.CfgValue1.SetData(this, value);
            }
        }

        public long CfgValue2
        {
            get { return CfgValue2_PROP; }
            set
            {
                if (CfgValue2_PROP == value) return;
                SchemaProperties.CfgValue2.SetData(this, value);
            }
        }
    }
}
