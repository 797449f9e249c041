/*
 * Stand-in for the storefront connector framework (see README.md): splitting a sequence into
 * chunks, and a dictionary lookup that gives the default value for a missing key.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Lazy: a chunk is filled only when the caller enumerates that far; the last one may be
        /// shorter.
        /// </summary>
        public static IEnumerable<IReadOnlyCollection<T>> ToChunks<T>(this IEnumerable<T> source, int pagingSize)
        {
            var chunk = new List<T>();
            foreach (var item in source)
            {
                chunk.Add(item);
                if (chunk.Count == pagingSize)
                {
                    yield return chunk;
                    chunk = new List<T>();
                }
            }

            if (chunk.Count > 0)
            {
                yield return chunk;
            }
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }
    }
}
