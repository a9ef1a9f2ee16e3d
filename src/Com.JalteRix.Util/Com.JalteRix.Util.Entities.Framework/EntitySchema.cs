/*
 * Describes one entity class: its key, name, CLR type, factory delegate, parent schema and the
 * ordered list of property schemata, each indexed by a case-insensitive name. A schema starts
 * partial. Callers add its own properties through the Add*Property methods, then call
 * FinishSchema, which links the parent (BaseEntity.Schema by default) and copies in the parent's
 * properties. After that, hierarchy queries, entity creation and tag lookups walk the Parent
 * chain. Tags resolve from this schema first and then from each ancestor in turn. A schema without
 * a creation delegate is abstract and yields no entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Entities.Framework
{
    [DebuggerDisplay("{DebuggerDisplay, nq}", Type = "EntitySchema")]
    public sealed class EntitySchema : TaggedClass
    {
        /// <summary>
        /// Class key that marks the schema of many-to-many link entities; IsMNEntity compares
        /// ClassKey to it case-sensitively.
        /// </summary>
        internal static string MNCLASSKEY = "mnentity";
        internal static string MNCLASSNAME = "MNEntity";

        /// <summary>
        /// Factory for new entity instances; passing null to the constructor makes the schema
        /// abstract.
        /// </summary>
        public delegate BaseEntity CreationDelegate();
        
        private CreationDelegate _creationDelegate;

        private string DebuggerDisplay
        {
            get
            {
                return string.Format("EntitySchema {0}: {1} attributes", ClassName, PropertyCount);
            }
        }
        public override string ToString()
        {
            return ClassName;
        }


        public string ClassName { get; private set; }
        public string ClassKey { get; private set; }
        public Type ClrType { get; private set; }
        public EntitySchema Parent { get; private set; }
        public bool Abstract { get; private set; }
        public bool Partial { get; private set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _LockObject1 = new object();
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object _LockObject2 = new object();

        public object GetSchemaLock() { return _LockObject1; }
        public object GetCreationLock() { return _LockObject2; }

        /// <summary>
        /// Keyed case-insensitively by both the bare property name and "ClassKey.Name" of the
        /// owning schema, so each property occupies two keys; see _AddProperty.
        /// </summary>
        private IDictionary<string, PropertySchema> _PropertySchemaRegistry { get; set; }
        /// <summary>
        /// Properties in insertion order: own properties first, then the parent's, appended by
        /// FinishSchema.
        /// </summary>
        private List<PropertySchema> _PropertySchemata { get; set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int PropertyCount
        {
            get
            {
                return _PropertySchemata.Count;
            }
        }

        /// <summary>
        /// Accepts a bare name or a qualified one such as "item.Title", ignoring case, and returns
        /// null when the name is unknown.
        /// </summary>
        public PropertySchema GetPropertySchema(string name)
        {
            if(_PropertySchemaRegistry.Keys.Contains(name))
                return _PropertySchemaRegistry[name];
            return null;
        }
        /// <summary>
        /// Same lookup, but it also returns null when the found property is not of the requested
        /// subtype.
        /// </summary>
        public PropertySchemaType GetPropertySchema<PropertySchemaType>(string name) where PropertySchemaType : PropertySchema
        {
            if (_PropertySchemaRegistry.Keys.Contains(name))
                return _PropertySchemaRegistry[name] as PropertySchemaType;
            return null;
        }

        /// <summary>
        /// Skips names the framework reserves, per BaseEntity.IsFrameworkProperty; to-one and
        /// to-many navigation properties derive from SchemaDataProperty and are therefore included.
        /// </summary>
        public IEnumerable<SchemaDataProperty> DataProperties
        {
            get
            {
                return _PropertySchemata.Where(ps => !ps.IsFrameworkProperty()).OfType<SchemaDataProperty>();
            }
        }

        /// <summary>
        /// Those whose GetNavigationTarget is non-null, i.e. the to-one and to-many kinds plus any
        /// other subclass that reports a target.
        /// </summary>
        public IEnumerable<PropertySchema> NavigationProperties
        {
            get
            {
                return _PropertySchemata.Where(ese => ese.IsNavigationType());
            }
        }

        public IEnumerable<PropertySchemaType> GetSpecificMembers<PropertySchemaType>() where PropertySchemaType : PropertySchema
        {
            return _PropertySchemata.Where(ps => ps is PropertySchemaType).Select(ps => (PropertySchemaType)ps);
        }

        /// <summary>
        /// Keeps only properties declared on this schema; inherited entries keep their parent as
        /// Owner and are dropped.
        /// </summary>
        public IEnumerable<PropertySchemaType> FilterOwnProperties<PropertySchemaType>(IEnumerable<PropertySchema> properties) where PropertySchemaType : PropertySchema
        {
            return properties.Where(p => p.Owner == this).OfType<PropertySchemaType>();
        }

        public SchemaDataProperty AddDataProperty(Type t, string name, EntityProps props)
        {
            var dataProperty = new SchemaDataProperty(this, name, t, props);
            _AddProperty(dataProperty);
            return dataProperty;
        }

        /// <summary>
        /// The 0 converts implicitly to an EntityProps with no flags set.
        /// </summary>
        public SchemaDataProperty AddDataProperty(Type t, string name)
        {
            return this.AddDataProperty(t, name, 0);
        }

        /// <summary>
        /// An empty navname lets the property derive its storage name from name.
        /// </summary>
        public SchemaNavLProperty AddNavLProperty(string name, EntitySchema targetSchema, string navname = "")
        {
            var p = new SchemaNavLProperty(this, name, targetSchema, navname);
            _AddProperty(p);
            return p;
        }

        public SchemaNavRProperty AddNavRProperty(string name, EntitySchema targetSchema, string oppositePtr)
        {
            var p = new SchemaNavRProperty(this, name, targetSchema, oppositePtr);
            _AddProperty(p);
            return p;
        }

        public SchemaNavLMProperty AddNavLMProperty(string name, EntitySchema targetSchema, string navname = "")
        {
            var p = new SchemaNavLMProperty(this, name, targetSchema, navname);
            _AddProperty(p);
            return p;
        }

        public SchemaNavRMProperty AddNavRMProperty(string name, EntitySchema targetSchema, string oppositePtr)
        {
            var p = new SchemaNavRMProperty(this, name, targetSchema, oppositePtr);
            _AddProperty(p);
            return p;
        }

        public SchemaNavMNProperty AddNavMNProperty(string name, EntitySchema targetSchema, EntitySchema MNSchema, bool oppIsB)
        {
            var p = new SchemaNavMNProperty(this, name, targetSchema, MNSchema, oppIsB);
            _AddProperty(p);
            return p;
        }

        /// <summary>
        /// BaseEntity.Schema and BaseOwnedEntity.Schema act as roots, and the walk stops just below
        /// them. Example: for C whose Parent is B, whose Parent is BaseEntity.Schema, the result is
        /// B. A schema whose Parent is a root or null returns itself.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public EntitySchema BaseSchema
        {
            get
            {
                EntitySchema theBase = this;
                while (theBase.Parent != null &&
                       theBase.Parent != BaseEntity.Schema &&
                       theBase.Parent != BaseOwnedEntity.Schema)
                    theBase = theBase.Parent;
                return theBase;
            }
        }

        public static EntitySchema GetBaseSchema(EntitySchema schema)
        {
            return schema.BaseSchema;
        }

        /// <summary>
        /// Walks from derived up through its Parent chain, so a schema counts as derived from
        /// itself, and a null derived returns false. Example: B.IsDerivedSchema(C) is true when C's
        /// Parent is B, while C.IsDerivedSchema(B) is false.
        /// </summary>
        public bool IsDerivedSchema(EntitySchema derived)
        {
            Log.FrmWrk.DbgAssertFormat(!this.Partial, "Incomplete schema! Schema {0} is partially created", this.ClassName);
            while (derived != null)
            {
                if (this.Equals(derived))
                    return true;
                derived = derived.Parent;
            }
            return false;
        }

        public static bool IsDerivedSchema(EntitySchema parent, EntitySchema derived)
        {
            return parent.IsDerivedSchema(derived);
        }

        public bool IsMNEntity()
        {
            return (ClassKey == MNCLASSKEY);
        }
        /// <summary>
        /// True when this schema or any ancestor has the many-to-many class key.
        /// </summary>
        public bool IsMNEntityType()
        {
            Log.FrmWrk.DbgAssertFormat(!this.Partial, "Incomplete schema! Schema {0} is partially created", this.ClassName);
            EntitySchema schema = this;
            while (schema != null)
            {
                if (schema.IsMNEntity())
                    return true;
                schema = schema.Parent;
            }
            return false;
        }

        /// <summary>
        /// Parent stays null and Partial stays true until FinishSchema runs; the registry ignores
        /// case, so two names that differ only in case collide.
        /// </summary>
        public EntitySchema(Type clrType, CreationDelegate creationMethod, string classkey, string classname)
            : base(classkey)
        {
            _PropertySchemaRegistry = new Dictionary<string, PropertySchema>(StringComparer.OrdinalIgnoreCase);
            _PropertySchemata = new List<PropertySchema>();
            this.ClrType = clrType;
            this._creationDelegate = creationMethod;
            this.ClassKey = classkey;
            this.ClassName = classname;
            this.Parent = null;
            this.Abstract = (creationMethod == null);
            this.Partial = true;
        }

        /// <summary>
        /// Only a schema whose ClassKey is exactly "base" keeps a null Parent. The parent's current
        /// list is copied, so the parent should already be finished for grandparent properties to
        /// come along. Copied properties keep the parent as Owner and are also indexed under the
        /// parent's ClassKey. Dictionary.Add throws ArgumentException if an own property shares a
        /// name, ignoring case, with an inherited one. A second call copies nothing, because
        /// Partial is already false.
        /// </summary>
        public EntitySchema FinishSchema(EntitySchema parent = null)
        {
            Log.FrmWrk.DbgAssertFormat(this.Partial, "Multiple schema completion! Schema {0} is already finished", this.ClassName);
            if (this.Partial && !ClassKey.Equals("base"))
            {
                Parent = (parent == null) ? BaseEntity.Schema : parent;
                foreach (var ps in Parent._PropertySchemata)
                {
                    _AddProperty(ps);
                }
            }
            this.Partial = false;
            return this;
        }

        /// <summary>
        /// Returns null when there is no delegate (an abstract schema), after logging a debug
        /// assertion.
        /// </summary>
        internal BaseEntity CreateEntity()
        {
            Log.FrmWrk.DbgAssertFormat(!this.Partial, "Incomplete schema! Schema {0} is partially created", this.ClassName);
            if (_creationDelegate != null) return _creationDelegate();
            Log.FrmWrk.DbgAssertFormat(_creationDelegate != null, "FATAL: Schema {0} is missing the creation delegate - abstract?", this.ClassName);
            return null;
        }

        public bool HasOwnTag(string name)
        {
            return base.HasTag(name);
        }

        public string GetOwnTag(string name, string defaultval)
        {
            return base.GetTag(name, defaultval);
        }

        /// <summary>
        /// Searches this schema and then each ancestor, returning the nearest definition;
        /// defaultval comes back only when no schema in the chain has the tag.
        /// </summary>
        public override string GetTag(string name, string defaultval = "")
        {
            EntitySchema ss = this;
            if (ss.HasOwnTag(name))
                return ss.GetOwnTag(name, defaultval);

            while (ss.Parent != null)
            {
                ss = ss.Parent; // Read from parent in the hierarchy
                
                if (ss.HasOwnTag(name))
                    return ss.GetOwnTag(name, defaultval);
            }
            
            return defaultval;
        }

        /// <summary>
        /// Same chain walk as GetTag, so a tag set on any ancestor counts.
        /// </summary>
        public override bool HasTag(string name)
        {
            EntitySchema ss = this;
            if (ss.HasOwnTag(name))
                return true;

            while (ss.Parent != null)
            {
                ss = ss.Parent; // Read from parent in the hierarchy

                if (ss.HasOwnTag(name))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each property is stored once in the list but under two registry keys; a repeated key
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private void _AddProperty(PropertySchema ps)
        {
            _PropertySchemata.Add(ps);
            _PropertySchemaRegistry.Add(ps.Name, ps);
            _PropertySchemaRegistry.Add(ps.Owner.ClassKey + "." + ps.Name, ps);
        }
    }
}
