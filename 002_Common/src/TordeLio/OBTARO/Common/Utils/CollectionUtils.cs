using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TordeLio.OBTARO.Common.Utils
{
    public static class CollectionUtils
    {
        /// <summary>
        /// Converts the given IEnumerable to an obeservable collection
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> thisCollection)
        {
            // Null input gives null, not an empty collection.
            if (thisCollection == null)
            {
                return null;
            }

            var collection = new ObservableCollection<T>();

            foreach (var item in thisCollection)
            {
                collection.Add(item);
            }

            return collection;
        }

        /// <summary>
        /// This is a helper method that returns the distinct items from a list based on the values for the specified property
        /// </summary>
        // Called as CollectionUtils.DistinctBy(...): not an extension, since System.Linq's DistinctBy
        // (the same behaviour) would make every x.DistinctBy(...) ambiguous.
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // The first element for each key wins and source order is kept. keySelector runs
            // lazily, during enumeration.
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Distinct items, two items being equal when their selected keys are equal.
        /// </summary>
        public static IEnumerable<TSource> Distinct<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return System.Linq.Enumerable.Distinct(source, new LambdaEqualityComparer<TSource, TKey>(keySelector));
        }

        /// <summary>
        /// Returns values in the given list form the provided from index to the given to index.
        /// </summary>
        public static IEnumerable<TSource> IndexRange<TSource>(this IList<TSource> source, int fromIndex, int toIndex)
        {
            // Both bounds are inclusive: (2, 4) yields indices 2, 3 and 4. toIndex below fromIndex
            // yields nothing. Out-of-range indices throw only when enumerated.
            for (int currIndex = fromIndex; currIndex <= toIndex; currIndex++)
            {
                yield return source[currIndex];
            }
        }
    }
}
