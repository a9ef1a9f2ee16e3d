using System;
using System.Linq;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// The AppConfig records of a configuration: product name, product version, schema version and schema updates.
    /// </summary>
    public static class AppConfigHelper
    {
        public const string APPCFG_TYPE_SCHEMAVERSION = "SchemaVersion";
        public const string APPCFG_TYPE_SCHEMAVERSIONMIN = "SchemaVersionMin";
        public const string APPCFG_TYPE_PRODUCTNAME = "ProductName";
        public const string APPCFG_TYPE_PRODUCTVERSION = "ProductVersion";
        public const string APPCFG_TYPE_SCHEMAUPDATE = "SchemaUpdate";

        static AppConfig _Read(EntityContext ctx, string cfgType)
        {
            return ctx.GetEntities<AppConfig>().Where(c => cfgType.Equals(c.CfgType)).OrderBy(c => c.ID).FirstOrDefault();
        }

        static AppConfig _Add(EntityContext ctx, string cfgType, string value)
        {
            var cfg = ctx.CreatePrivateEntity<AppConfig>();
            cfg.CfgType = cfgType;
            cfg.CfgValue1 = value;
            cfg.Publish();
            return cfg;
        }

        public static AppConfig ReadSchemaVersionCfg(EntityContext ctx)
        {
            return _Read(ctx, APPCFG_TYPE_SCHEMAVERSION);
        }

        public static AppConfig ReadProductNameCfg(EntityContext ctx)
        {
            return _Read(ctx, APPCFG_TYPE_PRODUCTNAME);
        }

        public static AppConfig ReadProductVersionCfg(EntityContext ctx)
        {
            return _Read(ctx, APPCFG_TYPE_PRODUCTVERSION);
        }

        public static string ReadProductDisplayName(EntityContext ctx)
        {
            var cfg = ReadProductNameCfg(ctx);
            return (cfg == null) ? string.Empty : cfg.DisplayName;
        }

        /// <summary>The schema version of the configuration ("major.minor"); 0.0 when it has none.</summary>
        public static Version ReadSchemaVersion(EntityContext ctx)
        {
            Version version;
            var cfg = ReadSchemaVersionCfg(ctx);
            return (cfg != null && Version.TryParse(cfg.CfgValue1, out version)) ? version : new Version(0, 0);
        }

        public static AppConfig AddProductVersionCfg(EntityContext ctx, Version productVersion)
        {
            return _Add(ctx, APPCFG_TYPE_PRODUCTVERSION, productVersion.ToString());
        }

        /// <summary>Records an update of the schema by a product version and sets the schema version.</summary>
        public static AppConfig AddSchemaUpdate(EntityContext ctx, Version productVersion, Version fromVersion, Version toVersion)
        {
            var schemaVersion = ReadSchemaVersionCfg(ctx) ?? _Add(ctx, APPCFG_TYPE_SCHEMAVERSION, "");
            schemaVersion.CfgValue1 = toVersion.ToString(2);
            var update = _Add(ctx, APPCFG_TYPE_SCHEMAUPDATE, string.Format("{0} -> {1}", fromVersion.ToString(2), toVersion.ToString(2)));
            update.Comment = productVersion.ToString();
            return update;
        }
    }
}
