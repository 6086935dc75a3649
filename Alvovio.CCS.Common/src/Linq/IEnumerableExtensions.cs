/*
 * Null-tolerant helpers: OrEmpty turns a null sequence into an empty one, and ValueOrDefault
 * returns the stored value for a key, or the given default when the key is absent.
 */
using System.Linq;
using System.Collections.Generic;


namespace Alvovio.CCS.Common.Linq
{
    public static class IEnumerableExtensions
    {
        public static IEnumerable<T>
        OrEmpty<T> (this IEnumerable<T> collection)
        {
            return (collection == null) ? Enumerable.Empty<T>() : collection;
        }

        public static V
        ValueOrDefault<K, V> (this IDictionary<K, V> dictionary, K key, V defaultValue)
        {
            V value;
            if(!dictionary.TryGetValue(key, out value))
            {
                value = defaultValue;
            }

            return value;
        }
    }
}
