/*
 * Converts a context's entities into one EntityXML document and back. Each entity's schema class
 * key becomes the element name, and its data properties become child elements. Writing orders the
 * entities by ID. It can skip entities in ShrinkMode and RUNTIME-tagged properties, and it always
 * skips VIRTUAL ones. Reading creates each entity through the context, sets its stored ID and
 * properties, publishes it, and then restores Created and LastChanged. Values pass through
 * invariant-culture text both ways. Open resets the running count and Close logs it, so callers
 * place each load or save between the two.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// Writes and reads entities as EntityXML:
    /// <code>
    /// &lt;EntityXML&gt;
    ///   &lt;roleassignment ID="12" Created="2020-01-02T03:04:05.0000000Z" LastChanged="..."&gt;   (element: schema class key)
    ///     &lt;DisplayName&gt;Admins&lt;/DisplayName&gt;                                            (data properties by name)
    ///     &lt;Role&gt;3&lt;/Role&gt;                                                            (pointers: the ID; IDLISTs: "1,2")
    ///   &lt;/roleassignment&gt;
    /// &lt;/EntityXML&gt;
    /// </code>
    /// A null value has no element; on reading, a missing element keeps the default of the entity.
    /// </summary>
    public class SerializerXML
    {
        public const string ROOT = "EntityXML";
        public const string ATTR_ID = "ID";
        public const string ATTR_CREATED = "Created";
        public const string ATTR_LASTCHANGED = "LastChanged";

        private string _dbgName;
        /// <summary>
        /// The number of entities handled since the last Open, summed over calls; only Close reads
        /// it.
        /// </summary>
        private int _count;

        public SerializerXML(string dbgName)
        {
            _dbgName = dbgName;
        }

        /// <summary>When set, entities that refuse it (DoSerializeOnShrink) are left out.</summary>
        public bool ShrinkMode { get; set; }

        public void Open()
        {
            _count = 0;
        }

        public void Close()
        {
            Log.FrmWrk.DebugFormat("EntityXML '{0}': {1} entities", _dbgName, _count);
        }

        #region Writing
        /// <param name="withRuntime">write the RUNTIME-tagged properties too</param>
        /// <returns>the number of entities written</returns>
        public int SaveEntities(EntityContext ctx, TextWriter writer, bool withRuntime = true)
        {
            // Sorting by ID fixes the order of elements in the file, independent of the order the
            // context holds the entities in.
            var entities = ctx._GetEntities(null).OrderBy(e => e.ID).Where(e => !ShrinkMode || e.DoSerializeOnShrink());
            return _Write(entities, writer, withRuntime);
        }

        public void SaveEntity(BaseEntity entity, TextWriter writer)
        {
            // Always includes runtime properties, and writes a full EntityXML document around the
            // single entity.
            _Write(new[] { entity }, writer, true);
        }

        int _Write(IEnumerable<BaseEntity> entities, TextWriter writer, bool withRuntime)
        {
            var root = new XElement(ROOT);
            int count = 0;
            // All elements are built before the XmlWriter is created, so an exception while
            // reading property values leaves the output untouched.
            foreach (var e in entities)
            {
                root.Add(_ToElement(e, withRuntime));
                count++;
            }
            // entitized line breaks and control characters keep texts (e.g. script reports) as they were
            var settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize, CheckCharacters = false };
            // Disposing the XmlWriter finishes the document, but CloseOutput is false by default,
            // so the TextWriter stays open and owned by the caller; it is only flushed.
            using (var xw = XmlWriter.Create(writer, settings))
            {
                new XDocument(root).Save(xw);
            }
            writer.Flush();
            // Added only after the document was written, so a failed save leaves the running total
            // unchanged.
            _count += count;
            return count;
        }

        static XElement _ToElement(BaseEntity e, bool withRuntime)
        {
            // VirtualSchema gives the concrete type's schema, so the properties declared by
            // subclasses are included.
            var schema = e.VirtualSchema;
            var elem = new XElement(schema.ClassKey,
                                    new XAttribute(ATTR_ID, e.ID),
                                    new XAttribute(ATTR_CREATED, _ToText(e.Created)),
                                    new XAttribute(ATTR_LASTCHANGED, _ToText(e.LastChanged)));
            foreach (var p in schema.DataProperties)
            {
                // VIRTUAL-tagged properties are never written; RUNTIME-tagged ones only when
                // withRuntime is true.
                if (p.HasTag(DYNTAGS.VIRTUAL) || (!withRuntime && p.HasTag(DYNTAGS.RUNTIME)))
                    continue;
                var value = p.GetData(e);
                if (value != null)
                    elem.Add(new XElement(p.Name, _ToText(value)));
            }
            return elem;
        }

        static string _ToText(object value)
        {
            // The round-trip "o" format, e.g. 2020-01-02T03:04:05.0000000Z for a UTC time.
            // _FromText parses it back with RoundtripKind to the same Kind.
            if (value is DateTime)
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            // Lower-case true and false, the XML boolean form; Convert.ToString would give True
            // and False.
            if (value is bool)
                return (bool)value ? "true" : "false";
            // Numbers in invariant culture, e.g. 1.5 rather than 1,5.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        #endregion

        #region Reading
        /// <summary>Reads the entities and publishes them with their IDs.</summary>
        /// <returns>the number of entities read</returns>
        public int LoadEntities(EntityContext ctx, TextReader reader)
        {
            XDocument doc;
            // CheckCharacters false matches the writer, so control characters it wrote are
            // accepted when read back.
            using (var xr = XmlReader.Create(reader, new XmlReaderSettings { CheckCharacters = false }))
            {
                doc = XDocument.Load(xr);
            }
            // A document whose root is not EntityXML fails with InvalidDataException before any
            // entity is created.
            if (doc.Root == null || doc.Root.Name.LocalName != ROOT)
                throw new InvalidDataException(string.Format("EntityXML '{0}': root element '{1}' expected", _dbgName, ROOT));

            int count = 0;
            foreach (var elem in doc.Root.Elements())
            {
                var schema = ctx.GetRegisteredSchema(elem.Name.LocalName);
                // Unknown and abstract schemas are logged and skipped, so a stray element does not
                // stop the load.
                if (schema == null || schema.Abstract)
                {
                    Log.FrmWrk.WarnFormat("EntityXML '{0}': ignoring unknown entity '{1}'", _dbgName, elem.Name.LocalName);
                    continue;
                }
                var e = ctx.CreatePrivateEntity(schema);
                // The explicit long conversion throws when the ID attribute is missing or is not a
                // number, which ends the whole load.
                e._SetID((long)elem.Attribute(ATTR_ID));
                foreach (var pe in elem.Elements())
                {
                    var p = schema.GetPropertySchema(pe.Name.LocalName) as SchemaDataProperty;
                    // Only plain data properties that are not framework properties are set from
                    // child elements; anything else is logged and skipped.
                    if (p == null || p.IsFrameworkProperty())
                    {
                        Log.FrmWrk.WarnFormat("EntityXML '{0}': ignoring unknown property {1}.{2}", _dbgName, schema.ClassName, pe.Name.LocalName);
                        continue;
                    }
                    // Parsed to the property's CLR type; an unparsable value throws and aborts the
                    // load.
                    p.SetDataPrivileged(e, _FromText(p.ClrType, pe.Value));
                }
                e.Publish(ctx, true, true);
                // Set after Publish, so the timestamps from the file replace anything Publish
                // assigned.
                e.Created = _ReadDate(elem, ATTR_CREATED);
                e.LastChanged = _ReadDate(elem, ATTR_LASTCHANGED);
                count++;
            }
            _count += count;
            return count;
        }

        public void LoadEntity(EntityContext ctx, TextReader reader)
        {
            LoadEntities(ctx, reader);
        }

        static DateTime _ReadDate(XElement elem, string name)
        {
            var attr = elem.Attribute(name);
            // A missing attribute gives DateTime.MinValue.
            return (attr == null) ? DateTime.MinValue : (DateTime)_FromText(typeof(DateTime), attr.Value);
        }

        static object _FromText(Type type, string text)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // Lower-cased first, so "True" also parses; XmlConvert itself accepts only lower-case
            // true and false, or 1 and 0.
            if (type == typeof(bool))
                return XmlConvert.ToBoolean(text.ToLowerInvariant());
            // Other types go through ChangeType with invariant culture, e.g. "42" becomes the int
            // 42.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
