/*
 * Wraps a long bit set of entity property flags, built from the constants here and combined with
 * bitwise OR; Has tests whether any requested bit is set, and Is tests whether all of them are.
 */
using System;
using System.Diagnostics;

namespace Com.JalteRix.Util.Entities.Framework
{
    [DebuggerDisplay("{DebuggerDisplay,nq}", Type = "EntityProps")]
    public class EntityProps
    {
        private string DebuggerDisplay
        {
            get
            {
                return string.Format("{0}", Value);
            }
        }
        public override string ToString()
        {
            return DebuggerDisplay;
        }

        /// <summary>
        /// Lets a long such as IS_RUNTIME | IS_VIRTUAL be passed wherever an EntityProps is
        /// expected, as AddDataProperty does with 0.
        /// </summary>
        public static implicit operator EntityProps(long properties) {
            return new EntityProps(properties);
        }

        public EntityProps(long properties)
        {
            Value = properties;
        }

        public long Value { get; internal set; }

        /// <summary>
        /// Each flag is a separate bit so flags can be combined with |; IS_NONE is the empty set.
        /// </summary>
        public const long IS_NONE = 0;
        public const long IS_AUTOINCREMENT = 1;
        public const long IS_RUNTIME = 2;
        public const long IS_VIRTUAL = 4;

        public bool Has(EntityProps properties)
        {
            return Has(properties.Value);
        }
        /// <summary>
        /// True when any requested bit is set: with Value 5, Has(3) is true, and Has(IS_NONE) is
        /// always false.
        /// </summary>
        public bool Has(long properties)
        {
            return ( (Value & properties) != 0 );
        }

        public bool Is(EntityProps properties)
        {
            return Is(properties.Value);
        }
        
        /// <summary>
        /// True only when every requested bit is set: with Value 5, Is(3) is false and Is(5) is
        /// true; Is(IS_NONE) is always true.
        /// </summary>
        public bool Is(long properties)
        {
            return ( (Value & properties) == properties );
        }
    }
}
