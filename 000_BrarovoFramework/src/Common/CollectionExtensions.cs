using System.Collections.Generic;

namespace Brarovo.Framework.Common
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Returns the value stored under the key, or defaultValue when the key is absent.
        /// </summary>
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void AddRange<T>(this ISet<T> set, IEnumerable<T> items)
        {
            set.UnionWith(items);
        }

        /// <summary>
        /// Removes the first occurrence of each item; items not in the list are skipped.
        /// </summary>
        public static void Remove<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Remove(item);
            }
        }

        /// <summary>
        /// Replaces the list's content with the other sequence.
        /// </summary>
        public static void Set<T>(this List<T> list, IEnumerable<T> other)
        {
            list.Clear();
            list.AddRange(other);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
