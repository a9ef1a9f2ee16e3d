/*
 * Reads property metadata from a lambda such as x => x.Name, so PropertyName returns "Name"
 * without a string literal; the lambda body must be a direct property access.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Com.JalteRix.Util.Util {
    public static class PropertyMapper<T> {
        public static PropertyInfo PropertyInfo<U>(Expression<Func<T, U>> expression) {
            MemberExpression me = expression.Body as MemberExpression;
            if (me != null && me.Member is PropertyInfo)
                return me.Member as PropertyInfo;
            // Fields, method calls and any other expression bodies end up here.
            throw new ArgumentException("Expression is not a Property", "expression");
        }

        public static string PropertyName<U>(Expression<Func<T, U>> expression) {
            return PropertyInfo(expression).Name;
        }

        public static Type PropertyType<U>(Expression<Func<T, U>> expression) {
            return PropertyInfo(expression).PropertyType;
        }
    }
}
