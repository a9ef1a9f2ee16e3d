/*
 * Instance-style extension wrappers that pass straight through to the matching BaseEntity statics.
 */
using System;
using System.Collections.Generic;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// The BaseEntity statics in the instance form that callers use.
    /// </summary>
    public static class EntityExtensions
    {
        public static void SetComputedProps<T>(this IEnumerable<T> entities) where T : BaseEntity
        {
            BaseEntity.SetComputedProps(entities);
        }

        /// <summary>
        /// Extends long, so an ID reads as id.DbgString&lt;T&gt;(). T must be given explicitly
        /// because it can't be inferred from a long.
        /// </summary>
        public static string DbgString<T>(this long id) where T : BaseEntity
        {
            return BaseEntity.DbgString<T>(id);
        }

        /// <summary>
        /// Always passes true as the third argument; callers that need the other setting call
        /// BaseEntity.CloneToContext directly.
        /// </summary>
        public static T CloneToContext<T>(this T entity, EntityContext ctx) where T : BaseEntity
        {
            return BaseEntity.CloneToContext(entity, ctx, true);
        }
    }
}
