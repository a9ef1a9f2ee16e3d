using System;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>Marks a property that holds a runtime value only.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RuntimePropertyAttribute : Attribute
    {
    }
}
