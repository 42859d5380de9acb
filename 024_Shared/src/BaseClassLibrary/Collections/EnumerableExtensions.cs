/*
 * Adds two LINQ-style helpers for sequences: joining strings with a separator, and filtering out
 * the items that match a predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.BaseClassLibrary.Collections.Generic
{
    public static class EnumerableExtensions
    {
        public static string StringJoin(this IEnumerable<string> values, string separator)
        {
            // A null sequence makes string.Join throw ArgumentNullException.
            return string.Join(separator, values);
        }

        /// <summary>
        /// The items for which the predicate is false.
        /// </summary>
        public static IEnumerable<T> ExceptWhere<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            // Deferred: the predicate runs only when the result is enumerated, and it runs again
            // on each enumeration.
            return items.Where(item => !predicate(item));
        }
    }
}
