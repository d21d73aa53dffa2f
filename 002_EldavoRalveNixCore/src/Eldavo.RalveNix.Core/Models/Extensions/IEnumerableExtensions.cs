/*
 * Extension methods for collections. DistinctBy drops later elements whose key was already seen,
 * and AddRange appends a sequence to an ObservableCollection one item at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Eldavo.RalveNix.Core.Models.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Runs lazily and keeps the first element for each key in source order; later duplicates
        /// are skipped. Keys are compared with the default equality of TKey. Each new enumeration
        /// starts with an empty key set.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                // HashSet.Add returns false for a key already present, so this test both records
                // the key and spots duplicates.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Copies items into a list first, so the sequence is enumerated only once. Items are then
        /// added one at a time, and the collection raises a change notification for each item
        /// added.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            items.ToList().ForEach(collection.Add);
        }

    }
}
