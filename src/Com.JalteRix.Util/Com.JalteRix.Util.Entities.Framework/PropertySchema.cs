/*
 * Describes single properties of an entity schema and moves their values in and out of entities. A
 * PropertySchema has an owning EntitySchema and a name. SchemaDataProperty adds a CLR type, flags
 * and an internal storage name, under which values are read and written through the entity's
 * _GetOwnProp and _SetOwnProp. Writes go through SetData, which honours READONLY, converts integer
 * and enum values to the declared type, rejects other type mismatches, turns dates from year 2000
 * on into UTC, stamps LastChanged and raises a change notification. The navigation subclasses
 * reuse that path: a to-one link stores the target's ID as a long, and a to-many link stores a
 * comma-joined ID list string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Entities.Framework
{
    [DebuggerDisplay("{DebuggerDisplay,nq}", Type = "PropertySchema")]
    public abstract class PropertySchema : TaggedClass
    {
        protected string DebuggerDisplay
        {
            get
            {
                // Renders, for example, "Order.Customer:  -> 1 Customer" for a to-one link; data
                // properties show an empty multiplicity and the CLR type's full name.
                return string.Format("{0}.{1}:  {2} {3}", Owner.ClassName, Name, Multiplicity, PropertyType);
            }
        }

        public override string ToString()
        {
            return DebuggerDisplay;
        }

        /// <summary>
        /// The tag key handed to TaggedClass is the owner's ClassName and the property name joined
        /// by a dot.
        /// </summary>
        protected PropertySchema(EntitySchema owner, string name)
            : base(owner.ClassName + "." + name)
        {
            Owner = owner;
            Name = name;
        }
        public EntitySchema Owner { get; private set; }
        public string Name { get; private set; }

        public string PropertyType { get { return GetPropertyTypeName(); } }
        public string Multiplicity { get { return GetNavigationMultiplicity(); } }

        public bool IsFrameworkProperty()
        {
            return BaseEntity.IsFrameworkProperty(this.Name);
        }

        /// <summary>
        /// Only subclasses that override GetNavigationTarget with a non-null target count as
        /// navigation properties.
        /// </summary>
        public bool IsNavigationType()
        {
            return GetNavigationTarget() != null;
        }

        public virtual EntitySchema GetNavigationTarget()
        {
            return null;
        }

        protected virtual string GetNavigationMultiplicity()
        {
            return String.Empty;
        }

        protected abstract string GetPropertyTypeName();

    }


    /* ================================================
     * SchemaDataProperty Class
     * ================================================ */
    public class SchemaDataProperty : PropertySchema
    {
        /// <summary>
        /// Lets subclasses choose their own storage name; flags start empty.
        /// </summary>
        protected SchemaDataProperty(EntitySchema owner, string name, Type type, string internalname)
            : base(owner, name)
        {
            this.InternalName = internalname;
            this.ClrType = type;
            this.Props = EntityProps.IS_NONE;
            Log.FrmWrk.DbgAssert(type != null, "Property CLR type missing!");
        }

        /// <summary>
        /// The storage name is the property name plus "_PROP", so "Title" is stored as
        /// "Title_PROP".
        /// </summary>
        public SchemaDataProperty(EntitySchema owner, string name, Type type, EntityProps props)
            : base(owner, name)
        {
            this.InternalName = name + "_PROP";
            this.ClrType = type;
            this.Props = props;
            Log.FrmWrk.DbgAssert(type != null, "Property CLR type missing!");
        }

        public Type ClrType { get; private set; }
        public EntityProps Props { get; private set; }
        protected string InternalName { get; private set; }

        protected override string GetPropertyTypeName()
        {
            return (ClrType != null) ? ClrType.FullName : string.Empty;
        }

        /// <summary>
        /// Skips READONLY and COMPUTED properties; otherwise it copies through the public SetData,
        /// so the target entity also gets LastChanged stamped and a change notification.
        /// </summary>
        public void CopyData(BaseEntity toEntity, BaseEntity fromEntity)
        {
            if (HasTag(DYNTAGS.READONLY) || HasTag(DYNTAGS.COMPUTED))
                return;
            var o = GetData(fromEntity);
            SetData(toEntity, o);
        }
        
        /// <summary>
        /// A READONLY property is left unchanged, with only a debug assertion. Otherwise the write
        /// stamps LastChanged, and the entity is notified once the value is stored.
        /// </summary>
        public void SetData(BaseEntity entity, object value)
        {
            if (HasTag(DYNTAGS.READONLY))
            {
                Log.FrmWrk.DbgAssertFormat(!HasTag(DYNTAGS.READONLY), "Ignoring {0}.{1}.SetData - READONLY dyntag", entity.ClassName, Name);
                return;
            }

            SetData(entity, value, true);
            entity.RaisePropertyChangedNotification(this);
        }

        /// <summary>
        /// Bypasses the READONLY check, the LastChanged stamp and the change notification.
        /// </summary>
        internal void SetDataPrivileged(BaseEntity entity, object value)
        {
            SetData(entity, value, false);
        }

        /// <summary>
        /// The schema check only asserts in debug builds; the type check below always throws on a
        /// mismatch.
        /// </summary>
        protected virtual void SetData(BaseEntity entity, object value, bool changeLastChanged)
        {
            var runningAsSchema = entity.VirtualSchema;
            Log.FrmWrk.DbgAssertFormat(this.Owner.IsDerivedSchema(runningAsSchema), "Framework reflection schema mismatch! Entity type {0} is not a {1} schema (for property '{2}').", runningAsSchema, (this.Owner), Name);

            Log.FrmWrk.DbgAssertFormat(!HasTag(DYNTAGS.VIRTUAL), "Can't low-level write VIRTUAL property {0}.{1}", entity.ToStringD(), Name);

            // CorrectIntType widens short, int and enum values for long properties, so an int 5 on
            // a long property passes, while a long on an int property throws ArgumentException;
            // null skips the check.
            object converted = CorrectIntType(value);
            // Only container type properties will have different type: int instead of long etc. do not do similar for NAV, because nav entity may be different.
            if (converted != null && ClrType != converted.GetType())
            {
                throw new System.ArgumentException("FATAL: Can't set a '" + converted.GetType().FullName + "' value to a '" + GetPropertyTypeName() + "' schema element.");
            }

        	// Only DateTime values are normalized to UTC; see CorrectDateType.
        	if (converted is DateTime)
        	{
        	    converted = CorrectDateType(entity, (DateTime) converted);
        	}

            entity._SetOwnProp(this, this.InternalName, converted);
            
            // Well, hack, but makes unveiling LastChanged ok. Should always work when called via SetData...
            if (changeLastChanged && !HasTag(DYNTAGS.RUNTIME) && !HasTag(DYNTAGS.COMPUTED))
                entity.LastChanged_PROP = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns whatever the entity stores under InternalName, without conversion.
        /// </summary>
        public virtual object GetData(BaseEntity entity)
        {
            var runningAsSchema = entity.VirtualSchema;
            Log.FrmWrk.DbgAssertFormat(this.Owner.IsDerivedSchema(runningAsSchema), "Framework reflection schema mismatch! Entity type {0} is not a {1} schema (for property '{2}').", runningAsSchema, (this.Owner), Name);
            
            if (HasTag(DYNTAGS.VIRTUAL))
            {
                Log.FrmWrk.DbgAssertFormat("Can't low-level read VIRTUAL property {0}.{1}", entity.ToStringD(), Name);
            }

            return entity._GetOwnProp(this, this.InternalName);
        }

        /// <summary>
        /// These casts unbox exactly, so a stored null throws in the bool, long, int and DateTime
        /// overloads, while the string overload returns null; each returns the same value it writes
        /// to the out parameter.
        /// </summary>
        public string GetData(BaseEntity entity, out string value)
        {
            value = (string)GetData(entity);
            return value;
        }
        public bool GetData(BaseEntity entity, out bool value)
        {
            value = (bool)GetData(entity);
            return value;
        }
        public long GetData(BaseEntity entity, out long value)
        {
            value = (long)GetData(entity);
            return value;
        }
        public int GetData(BaseEntity entity, out int value)
        {
            value = (int)GetData(entity);
            return value;
        }
        public DateTime GetData(BaseEntity entity, out DateTime value)
        {
            value = (DateTime)GetData(entity);
            return value;
        }

        public int Compare(BaseEntity entity, object value)
        {
            return Compare(entity, value, true);
        }

        /// <summary>
        /// If value is an entity, this property is read from that entity and compared instead.
        /// Otherwise the comparison follows ClrType; an unsupported type such as double logs a
        /// debug assertion and returns -1.
        /// </summary>
        public int Compare(BaseEntity entity, object value, bool ignoreCase)
        {
            var entitytype = value as BaseEntity;
            if (entitytype != null)
            {
                return Compare(entity, GetData(entitytype), ignoreCase);
            }


            if (ClrType == typeof(string))
            {
                string s;
                GetData(entity, out s);
                return string.Compare(s, (string) value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            }

            if (ClrType == typeof(bool))
            {
                bool b;
                GetData(entity, out b);
                return b.CompareTo((bool)value);
            }

            // For an int property CorrectIntType only turns enums into int, so value must already
            // box an int.
            if (ClrType == typeof(int))
            {
                int i;
                GetData(entity, out i);
                return i.CompareTo((int)CorrectIntType(value));
            }

            // A short, int or enum value is widened to long before comparing.
            if (ClrType == typeof(long))
            {
                long l;
                GetData(entity, out l);
                return l.CompareTo((long)CorrectIntType(value));
            }

            if (ClrType == typeof(DateTime))
            {
                DateTime t;
                GetData(entity, out t);
                return t.CompareTo((DateTime)value);
            }
            
            Log.FrmWrk.DbgAssertFormat(false, "FATAL: SchemaDataProperty.Compare element type unhandled: {0}", GetPropertyTypeName());
            return -1;
        }

	    // Odata uses a bizarre logic to convert client dates into Server dates: V4 uses Local date
	    // at the client location (it's buggy in versions < 4.02.1); V3 uses Local date at the 
	    // server's location.
	    // The effect is that the OK, 1 from the client DateTime gets moved to 365 in JalteRix time 
        // for e.g. entering the Spanish calendar or London calendar... e.g.
        // Server = UTC,      Client = UTC:    SERVER: 2014-04-14 00:00:00 UTC    CLIENT: 2014-04-14 00:00:00 UTC
        // Server = UTC,      Client = Madrid: SERVER: 2014-04-13 23:00:00 UTC    CLIENT: 2014-04-14 00:00:00 UTC+1h
        // Server = Opus,     Client = Madrid: SERVER: 2014-04-14 00:00:00 Opus   CLIENT: 2014-04-14 00:00:00 Madrid
        // Server = Redmond,  Client = Madrid: SERVER: 2014-04-13 23:00:00 Redmond  CLIENT: 2014-04-14 00:00:00 Madrid
        // Server = Madrid,   Client = UTC:    SERVER: 2014-04-13 22:00:00 Madrid  CLIENT: 2014-04-13 23:00:00 UTC
        // Server = Opus,     Client = UTC:    SERVER: 2014-04-14 00:00:00 Opus    CLIENT: 2014-04-13 23:00:00 UTC
        protected DateTime CorrectDateType(BaseEntity entity, DateTime t)
        {
            // Every time V3 sends us a local (not UTC) datetime, it must be changed to UTC

            // This is not neccessary in V4 (see above comment), however we should make sure that the V3 is not sending us a wrong date

            if (t.Year >= 2000)
            {
                // Applies only from year 2000 on; earlier values such as DateTime.MinValue pass
                // through untouched. ToUniversalTime leaves Utc values unchanged and treats Local
                // and Unspecified ones as server local time; the assertion is skipped for zombie
                // entities.
                var u = t.ToUniversalTime();
                if (t.Kind != DateTimeKind.Utc && !entity.IsZombie())
                    Log.FrmWrk.DbgAssertFormat("DateTime is not UTC: DateTime {0}.{1} is {2}! Will convert to UTC. ({3} -> {4})", entity.ToStringD(), Name, t.Kind, t, u);
                return u;
            }
            return t;
        }


        /// <summary>
        /// Returns null unchanged, and enums become int or long according to their underlying type.
        /// For a long property a short or int widens to long, and anything else must already box a
        /// long or unboxing throws InvalidCastException. For other property types the value passes
        /// through.
        /// </summary>
        protected object CorrectIntType(object o)
        {
            if (o == null)
                return o;

            if (o is Enum)
            {
                if (Enum.GetUnderlyingType(o.GetType()) == typeof(int))
                    o = (int)o;
                else
                    o = (long)o;
            }

            if (ClrType == typeof(long))
            {
                long i = 0;
                if (o.GetType() == typeof(short))
                    i = (short)o;
                else if (o.GetType() == typeof(int))
                    i = (int)o;
                else
                    i = (long)o;
                return i;
            }
            
            return o;
        }
    }



    /* ================================================
     * SchemaNavLProperty Class    -- to one
     * ================================================ */
    public class SchemaNavLProperty : SchemaDataProperty
    {
        /// <summary>
        /// Stores the target's ID as Int64 under name + "_ID_PROP" unless internalname is given, so
        /// "Customer" becomes "Customer_ID_PROP".
        /// </summary>
        public SchemaNavLProperty(EntitySchema owner, string name, EntitySchema target, string internalname = "")
            : base(owner, name, Type.GetType("System.Int64"), String.IsNullOrEmpty(internalname) ? (name + "_ID_PROP") : internalname)
        {
            this.TargetSchema = target;
        }

        public EntitySchema TargetSchema { get; private set; }

        /// <summary>
        /// Throws when the entity's schema is neither the target schema nor one derived from it; a
        /// null entity clears the link by storing ID 0.
        /// </summary>
        public void SetNavEntity(BaseEntity fromEntity, BaseEntity toEntity)
        {
            if (toEntity != null && !TargetSchema.IsDerivedSchema(toEntity.VirtualSchema))
            {
                throw new System.ArgumentException(string.Format("Can't set a {0}.{1} navigation property to a '{2}' type entity", this.Owner.ClassName, this.Name, toEntity.ClassName));
            }

            SetNavEntity(fromEntity, (toEntity == null) ? 0 : toEntity.ID);
        }

        /// <summary>
        /// Writes the raw ID through the public SetData, with its READONLY check, LastChanged stamp
        /// and notification.
        /// </summary>
        public void SetNavEntity(BaseEntity fromEntity, long toID)
        {
            SetData(fromEntity, toID);
        }

        /// <summary>
        /// Reports the target class name rather than Int64, as DebuggerDisplay shows.
        /// </summary>
        protected override string GetPropertyTypeName()
        {
            return (TargetSchema != null) ? TargetSchema.ClassName : string.Empty;
        }

        public override EntitySchema GetNavigationTarget()
        {
            return TargetSchema;
        }

        protected override string GetNavigationMultiplicity()
        {
            return "-> 1";
        }
    }




    /* ================================================
     * SchemaNavLM Class    -- to many
     * ================================================ */
    public class SchemaNavLMProperty : SchemaDataProperty
    {
        /// <summary>
        /// Stores a string ID list under name + "_IDLIST_PROP" unless internalname is given.
        /// </summary>
        public SchemaNavLMProperty(EntitySchema owner, string name, EntitySchema target, string internalname = "")
            : base(owner, name, Type.GetType("System.String"), String.IsNullOrEmpty(internalname) ? (name + "_IDLIST_PROP") : internalname)
        {
            this.TargetSchema = target;
        }

        public EntitySchema TargetSchema { get; private set; }

        /// <summary>
        /// Only the first entity is checked against the target schema. Unless the property is
        /// tagged ORDERED or NOVALIDATE, the list is normalized: zeros from null entries and
        /// duplicates are removed, and the IDs are sorted. With either tag, order, duplicates and
        /// zeros are kept.
        /// </summary>
        public void SetNavEntities(BaseEntity fromEntity, IEnumerable<BaseEntity> toEntities)
        {
            var entity = toEntities.FirstOrDefault();
            if (entity != null && !TargetSchema.IsDerivedSchema(entity.VirtualSchema))
            {
                throw new System.ArgumentException(string.Format("Can't set a {0}.{1} navigation property to a '{2}' type entity", this.Owner.ClassName, this.Name, entity.ClassName));
            }

            bool no_normalize =
                GetTag(DYNTAGS.ORDERED, false) || GetTag(DYNTAGS.NOVALIDATE, false);

            var idlist = IDList.ToSerializedIDs(toEntities, !no_normalize);
            SetData(fromEntity, idlist);
        }

        /// <summary>
        /// Unless the property is tagged ORDERED or NOVALIDATE, the incoming list is normalized
        /// before storing, and a debug assertion fires when the input was not already in normalized
        /// form: "3,1" is stored as "1,3" with an assertion, while "1,3" passes silently.
        /// </summary>
        public void SetNavEntities(BaseEntity fromEntity, string toIDList)
        {
            bool no_normalize =
                GetTag(DYNTAGS.ORDERED, false) || GetTag(DYNTAGS.NOVALIDATE, false);

            // No normalization to IDLIST: Both to avoid doing unnecessary work in dependent editors, and in case someone wants to track the order of IDs, etc.
            if (!no_normalize)
            {
                var n = IDList.Normalize(toIDList);
                Log.FrmWrk.DbgAssertFormat(IDList.AreEqual(toIDList, n, false), "NavLM {0}.{1} Unnormalized IDLIST: '{2}'!", this.Owner.ClassName, this.Name, toIDList);
                toIDList = n;
            }
            SetData(fromEntity, toIDList);
        }

        protected override string GetPropertyTypeName()
        {
            return (TargetSchema != null) ? TargetSchema.ClassName : string.Empty;
        }

        public override EntitySchema GetNavigationTarget()
        {
            return TargetSchema;
        }

        /// <summary>
        /// Shown in DebuggerDisplay as the multiplicity of to-many links.
        /// </summary>
        protected override string GetNavigationMultiplicity()
        {
            return "-> *";
        }
    }

}
