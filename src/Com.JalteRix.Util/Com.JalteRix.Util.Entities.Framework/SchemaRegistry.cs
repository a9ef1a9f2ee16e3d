/*
 * Keeps the model's schemas in registration order and indexes each one by class key, by class name
 * and by CLR type. Keys and names share one case-insensitive table. A repeated class key ends
 * registration after a debug assertion, and a class name that is already present does not replace
 * the earlier entry. Name lookups return null for unknown or null names instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// The schemas of a model, by class key, class name and CLR type. The framework's own AppConfig is always registered.
    /// </summary>
    public class SchemaRegistry : ISchemaRegistry
    {
        private readonly List<EntitySchema> _schemata = new List<EntitySchema>();
        /// <summary>
        /// Keys and names share this table and compare case-insensitively, so "Proxy" and "proxy"
        /// are the same entry.
        /// </summary>
        private readonly Dictionary<string, EntitySchema> _byName = new Dictionary<string, EntitySchema>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Type, EntitySchema> _byType = new Dictionary<Type, EntitySchema>();

        public SchemaRegistry()
        {
            RegisterSchema(AppConfig.Schema);
        }

        public void RegisterSchema(EntitySchema schema)
        {
            EntitySchema known;
            // A key already present, as a key or as a name, ends registration. The assertion fires
            // only when it maps to a different schema, so registering the same schema again is a
            // quiet no-op.
            if (_byName.TryGetValue(schema.ClassKey, out known))
            {
                Log.FrmWrk.DbgAssertFormat(known == schema, "Schema class key '{0}' registered twice ({1}, {2})", schema.ClassKey, known.ClassName, schema.ClassName);
                return;
            }
            _schemata.Add(schema);
            _byName[schema.ClassKey] = schema;
            // A class name is added only when it is free, so the first schema to claim a name
            // keeps it.
            if (!_byName.ContainsKey(schema.ClassName))
                _byName[schema.ClassName] = schema;
            // The type index is overwritten with no check, so a later schema with the same CLR
            // type replaces the earlier one here while its name entries stay.
            _byType[schema.ClrType] = schema;
        }

        public long SchemaCount { get { return _schemata.Count; } }

        public IEnumerable<EntitySchema> GetRegisteredSchemata()
        {
            // Returns a copy, so callers can enumerate it while more schemas are registered.
            return _schemata.ToList();
        }

        public bool HasRegisteredSchema(string name)
        {
            return GetRegisteredSchema(name) != null;
        }

        public bool HasRegisteredSchema(Type clrType)
        {
            return GetRegisteredSchema(clrType) != null;
        }

        /// <summary>By class key or class name.</summary>
        public EntitySchema GetRegisteredSchema(string name)
        {
            EntitySchema schema;
            return (name != null && _byName.TryGetValue(name, out schema)) ? schema : null;
        }

        public EntitySchema GetRegisteredSchema(Type clrType)
        {
            EntitySchema schema;
            // Unlike the name lookup, a null type is not guarded, and the Dictionary throws
            // ArgumentNullException.
            return _byType.TryGetValue(clrType, out schema) ? schema : null;
        }
    }
}
