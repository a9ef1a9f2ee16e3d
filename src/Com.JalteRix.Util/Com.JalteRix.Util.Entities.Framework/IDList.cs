/*
 * Converts between entity collections, sequences of long IDs and comma-joined ID strings, and
 * resolves ID sets to entities through an EntityContext. The normalized form drops zero IDs and
 * duplicates and sorts ascending, so equal sets produce equal strings. Parsing maps each
 * unparseable token to 0 instead of throwing, and normalization later removes those zeros.
 * Serialization always joins with ',', whatever separator was used for parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Entities.Framework
{
    public static class IDList
    {
        private const char SEPARATOR = ',';
        private const string SEPARATORSTR = ",";

        /// <summary>
        /// Parses, normalizes and re-serializes: " 3,1,x,3" becomes "1,3". Convert accepts
        /// surrounding whitespace, and "x" turns into 0, which is then dropped; the result always
        /// uses ','.
        /// </summary>
        public static string Normalize(string idlist, char sep = ',')
        {
            return ToSerializedIDs(ToIDs(idlist, sep).ToList());
        }

        /// <summary>
        /// Unlike the string form, this keeps zero IDs and only removes duplicates and sorts.
        /// </summary>
        public static List<long> Normalize(IEnumerable<long> IDs)
        {
            return IDs
                .Distinct()
                .OrderBy(i => i)
                .ToList();
        }

        public static string ToSerializedIDs(this IEnumerable<BaseEntity> entities, bool normalize = true)
        {
            return ToSerializedIDs(ToIDs(entities), normalize);
        }

        /// <summary>
        /// With normalize false the sequence is written as given, zeros, duplicates and order
        /// included: {3,0,3} gives "3,0,3" rather than "3".
        /// </summary>
        public static string ToSerializedIDs(this IEnumerable<long> IDs, bool normalize = true)
        {
            var strs = (normalize ? IDs
                .Where(id => id!=0)
                .Distinct()
                .OrderBy(i => i) : IDs)
                .Select(id => Convert.ToString(id));
            return string.Join(SEPARATORSTR, strs);
        }

        public static string ToSerializedIDs(long ID)
        {
            return Convert.ToString(ID);
        }


        /// <summary>
        /// A null entity maps to ID 0, which normalized serialization discards.
        /// </summary>
        public static IEnumerable<long> ToIDs(this IEnumerable<BaseEntity> entities)
        {
            return entities.Select(entity => (entity != null) ? entity.ID : 0);
        }

        /// <summary>
        /// Null or whitespace input yields an empty list. Every token yields one entry, including
        /// empty ones; tokens Convert.ToInt64 rejects become 0 and raise a debug assertion, so
        /// "1,,2" gives {1,0,2}.
        /// </summary>
        public static IEnumerable<long> ToIDs(this string serializedIDs, char sep = ',')
        {
            var IDs = new List<long>();
            if (string.IsNullOrWhiteSpace(serializedIDs))
                return IDs;
            foreach (var s in serializedIDs.Split(sep)) // Allow whitespace in between
            {
                long n = 0;
                try
                {
                    n = System.Convert.ToInt64(s);
                }
                catch (Exception)
                {
                    Log.FrmWrk.DbgAssertFormat(false, "Failed to parse serialized IDs - ignoring '{0}'.", s);
                }
                
                IDs.Add(n);
            }
            return IDs;
        }

        /// <summary>
        /// Same as ToIDs but for Int32; values outside the int range also end up as 0.
        /// </summary>
        public static IEnumerable<int> ToIntIDs(this string serializedIDs, char sep = ',')
        {
            var IDs = new List<int>();
            if (string.IsNullOrWhiteSpace(serializedIDs))
                return IDs;
            foreach (var s in serializedIDs.Split(sep)) // Allow whitespace in between
            {
                int n = 0;
                try
                {
                    n = System.Convert.ToInt32(s);
                }
                catch (Exception)
                {
                    Log.FrmWrk.DbgAssertFormat(false, "Failed to parse serialized IDs to Int32 - ignoring '{0}'.", s);
                }

                IDs.Add(n);
            }
            return IDs;
        }

        /// <summary>
        /// Writes the IDs as given, without dropping zeros or sorting.
        /// </summary>
        public static string ToSerializedIntIDs(this IEnumerable<int> IDs)
        {
            var strs = IDs
                .Select(id => Convert.ToString(id));
            return string.Join(SEPARATORSTR, strs);
        }


        /// <summary>
        /// The substring test only rules out a miss; a hit is confirmed by a full parse. Example:
        /// "11,2" contains "1", but parsing gives {11,2}, so ContainsID("11,2", 1) is false. A null
        /// string throws.
        /// </summary>
        public static bool ContainsID(this string serializedIDs, long ID, char sep = ',')
        {
            if (serializedIDs.Contains(ID.ToString())) // Quick check; may contain term, but maybe as substring, e.g. if(1,11) ID=1 is covered.
                return ContainsID(ToIDs(serializedIDs, sep), ID);
            return false;
        }

        public static bool ContainsID(this IEnumerable<long> IDs, long ID)
        {
            return IDs.Contains(ID);
        }

        /// <summary>
        /// Normalized comparison ignores order and duplicates but still counts zeros, so {2,1,1}
        /// equals {1,2}.
        /// </summary>
        public static bool AreEqual(IEnumerable<long> IDs1, IEnumerable<long> IDs2, bool normalize = true)
        {
            return ((normalize) ? IDs1.Distinct().OrderBy(i => i) : IDs1).SequenceEqual((normalize) ? IDs2.Distinct().OrderBy(i => i) : IDs2);
        }

        /// <summary>
        /// Normalizing here also drops zeros and unparseable tokens, so "2, 1,0" equals "1,2".
        /// Without normalizing the strings must match exactly, and a null first string throws.
        /// </summary>
        public static bool AreEqual(string serializedIDs1, string serializedIDs2, bool normalize, char sep = ',')
        {
            if (normalize)
            {
                serializedIDs1 = IDList.Normalize(serializedIDs1, sep);
                serializedIDs2 = IDList.Normalize(serializedIDs2, sep);
            }
            return serializedIDs1.Equals(serializedIDs2);
        }


        /// <summary>
        /// Deduplicates and sorts the IDs before handing them to the context; what comes back for
        /// unknown IDs or with validOnly set is decided by EntityContext.GetEntities.
        /// </summary>
        public static IEnumerable<EntityType> ToEntities<EntityType> (IEnumerable<long> IDs, EntityContext ctx, bool validOnly, bool normalize = true) where EntityType : BaseEntity
        {
            var ids = ((!normalize) ? IDs : IDs.Distinct().OrderBy(i => i));
            return ctx.GetEntities<EntityType>(ids, validOnly);
        }

        /// <summary>
        /// Parses with the default ',' separator, so unparseable tokens arrive as ID 0.
        /// </summary>
        public static IEnumerable<EntityType> ToEntities<EntityType>(this string serializedIDs, EntityContext ctx, bool validOnly, bool normalize = true) where EntityType : BaseEntity
        {
            var IDs = ToIDs(serializedIDs);
            return ToEntities<EntityType>(IDs, ctx, validOnly, normalize);
        }
        public static IEnumerable<BaseEntity> ToEntities(EntitySchema schema, string serializedIDs, EntityContext ctx, bool validOnly, bool normalize = true)
        {
            var IDs = ToIDs(serializedIDs);
            return ToEntities(schema, IDs, ctx, validOnly, normalize);
        }

        public static IEnumerable<BaseEntity> ToEntities(EntitySchema schema, IEnumerable<long> IDs, EntityContext ctx, bool validOnly, bool normalize = true)
        {
            var ids = (!normalize) ? IDs : IDs.Distinct().OrderBy(i => i);
            return ctx.GetEntities(schema, ids, validOnly);
        }

        public static string DisplayList(this IEnumerable<BaseEntity> entities, string NullString = null)
        {
            return DisplayList(", ", entities, NullString);
        }

        /// <summary>
        /// Null entries are left out unless NullString is given, in which case NullString takes
        /// their place.
        /// </summary>
        public static string DisplayList(string sep, IEnumerable<BaseEntity> entities, string NullString = null)
        {
            var lst = new List<string>();
            foreach (var entity in entities)
            {
                if (entity != null)
                {
                    lst.Add(entity.DisplayName);
                }
                else if (NullString != null)
                {
                    lst.Add(NullString);
                }
            }
            return string.Join(sep, lst);
        }

        /// <summary>
        /// Splits on ',' only and keeps surrounding spaces, so "A, B" gives "A" and " B"; empty
        /// pieces are dropped.
        /// </summary>
        public static string[] FromDisplayList(string displayList)
        {
            return displayList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
