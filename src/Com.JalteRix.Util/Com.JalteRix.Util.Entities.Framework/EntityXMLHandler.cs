/*
 * Holds one entity context that lives in an EntityXML spec, read and written through a stream
 * provider and optionally mirrored to a secondary spec. The loading constructor tries the primary
 * first. On any exception it falls back to the secondary when one is configured, and marks
 * IsLoadedFromSecondary. SaveChanges runs under a lock. It writes the primary unless the context
 * came from the secondary and no force was asked, then writes the secondary when one is
 * configured; a primary write clears the flag. The version and product-name queries read config
 * entities from the context through AppConfigHelper.
 */
using System;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// Keeps a context in an EntityXML file (the primary) and, when configured, in a secondary copy that serves when the primary can't be read.
    /// </summary>
    public class EntityXMLHandler : IEntitiesHandler
    {
        /// <summary>
        /// Keeps two SaveChanges calls on this handler from writing the same files, or changing
        /// IsLoadedFromSecondary, at the same time.
        /// </summary>
        private readonly object _saveLock = new object();
        private readonly IEntityXMLStreamProvider _provider;
        private readonly string _spec;
        /// <summary>
        /// Null or empty means no secondary copy. Only the loading constructor sets it, so handlers
        /// built by the other constructors never write a secondary.
        /// </summary>
        private readonly string _secondarySpec;
        private readonly Version _appVersion;
        private readonly string _dbgName;

        /// <summary>
        /// Set only by the constructors. The loading constructor starts from null and assigns
        /// whichever file loaded.
        /// </summary>
        public EntityContext _CTX { get; private set; }

        /// <summary>
        /// Uses the spec itself as the debug name for log lines.
        /// </summary>
        public EntityXMLHandler(EntityContext ctx, IEntityXMLStreamProvider provider, string spec, Version appVer)
            : this(ctx, provider, spec, appVer, spec)
        {
        }

        public EntityXMLHandler(EntityContext ctx, IEntityXMLStreamProvider provider, string spec, Version appVer, string dbgName)
        {
            _CTX = ctx;
            _provider = provider;
            _spec = spec;
            _appVersion = appVer;
            _dbgName = dbgName;
        }

        /// <summary>Loads the primary file, or the secondary one (secFileOption: its spec, empty for none) when the primary fails.</summary>
        public EntityXMLHandler(ISchemaRegistry model, IEntityXMLStreamProvider provider, string spec, string secFileOption, Version appVer, IDiagWriter diag)
            : this((EntityContext)null, provider, spec, appVer, spec)
        {
            // The chained constructor passed a null context, so _CTX stays null until one of the
            // loads below succeeds.
            _secondarySpec = secFileOption;
            try
            {
                _CTX = LoadEntityXML(provider, spec, model);
                if (diag != null) diag.DiagWriteVerbose("Loaded " + spec);
            }
            catch (Exception ex)
            {
                // Without a secondary, throw rethrows the original exception with its stack trace.
                // If the secondary load also fails, its exception escapes, and the primary's error
                // survives only in the log and diag output.
                if (string.IsNullOrEmpty(_secondarySpec))
                    throw;
                Log.FrmWrk.WarnFormat(ex, "EntityXML '{0}' failed to load, using '{1}'", spec, _secondarySpec);
                if (diag != null) diag.DiagWriteWarning(string.Format("{0} failed to load ({1}), using {2}", spec, ex.Message, _secondarySpec));
                _CTX = LoadEntityXML(provider, _secondarySpec, model);
                // Set only after the secondary has loaded. SaveChanges reads it so that it doesn't
                // write over the primary that failed to load, unless forced.
                IsLoadedFromSecondary = true;
            }
        }

        /// <summary>
        /// Builds a fresh context for the model and fills it from the spec. The reader is disposed
        /// even when parsing throws, but Close, which only logs the count, is then skipped.
        /// </summary>
        public static EntityContext LoadEntityXML(IEntityXMLStreamProvider provider, string spec, ISchemaRegistry model)
        {
            var ctx = new EntityContext(model);
            var serializer = new SerializerXML(spec);
            serializer.Open();
            using (var reader = provider.GetEntityXMLStreamToRead(spec))
            {
                serializer.LoadEntities(ctx, reader);
            }
            serializer.Close();
            return ctx;
        }

        /// <returns>the number of entities written</returns>
        public static int SaveEntityXML(EntityContext ctx, IEntityXMLStreamProvider provider, string spec)
        {
            // Serialises every entity of the context into one document, with ShrinkMode off and
            // runtime properties included. The writer is disposed before Close logs the count.
            var serializer = new SerializerXML(spec);
            serializer.Open();
            int count;
            using (var writer = provider.GetEntityXMLStreamToWrite(spec))
            {
                count = serializer.SaveEntities(ctx, writer);
            }
            serializer.Close();
            return count;
        }

        public EntityContext GetCtx()
        {
            return _CTX;
        }

        /// <summary>Writes the primary file (after a load from the secondary only when forced) and the secondary.</summary>
        /// <returns>the milliseconds it took</returns>
        public long SaveChanges(bool forcePrimary = false)
        {
            // Started before the lock is taken, so the reported time includes any wait for another
            // save.
            var runtime = new ASRuntime();
            lock (_saveLock)
            {
                // Example: after a fallback load with forcePrimary false, only the secondary is
                // written and the flag stays true. With forcePrimary true, the primary is
                // rewritten from the context and the flag clears, so later saves write both files.
                if (!IsLoadedFromSecondary || forcePrimary)
                {
                    SaveEntityXML(_CTX, _provider, _spec);
                    IsLoadedFromSecondary = false;
                }
                if (!string.IsNullOrEmpty(_secondarySpec))
                    SaveEntityXML(_CTX, _provider, _secondarySpec);
            }
            Log.FrmWrk.DebugFormat("EntityXML '{0}' saved ({1})", _dbgName, runtime.Elapsed);
            // The cast truncates to whole milliseconds, e.g. 12.7 ms returns 12.
            return (long)runtime.Elapsed.TotalMilliseconds;
        }

        public bool IsLoadedFromSecondary { get; private set; }

        public bool IsInofficialBuild
        {
            // A missing version, or a major number of 0, counts as inofficial: 0.9.3 is
            // inofficial, 1.0 is not.
            get { return _appVersion == null || _appVersion.Major == 0; }
        }

        public Version SchemaVersion
        {
            // Read from the context on every access, not cached, so it follows config changes made
            // in the context.
            get { return AppConfigHelper.ReadSchemaVersion(_CTX); }
        }

        public Version GetSchemaVersion()
        {
            return SchemaVersion;
        }

        public Version GetAppVersion()
        {
            return _appVersion;
        }

        public string GetProductName()
        {
            var cfg = AppConfigHelper.ReadProductNameCfg(_CTX);
            // Returns an empty string, not null, when the context holds no product-name config.
            return (cfg == null) ? string.Empty : cfg.CfgValue1;
        }
    }
}
