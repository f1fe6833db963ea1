// Stand-in for UniLinq, the AOT-safe LINQ to Objects: the operators the game calls, each handing
// on to System.Linq.Enumerable, plus FindMin/FindMax (the element with the least/greatest key).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Linq = System.Linq.Enumerable;

namespace UniLinq
{
    public static class Enumerable
    {
        public static bool All<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => Linq.All(source, predicate);

        public static bool Any<TSource>(this IEnumerable<TSource> source) => Linq.Any(source);

        public static bool Any<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => Linq.Any(source, predicate);

        public static IEnumerable<TSource> AsEnumerable<TSource>(this IEnumerable<TSource> source) => source;

        public static IEnumerable<TResult> Cast<TResult>(this IEnumerable source) => Linq.Cast<TResult>(source);

        public static IEnumerable<TSource> Concat<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second) => Linq.Concat(first, second);

        public static bool Contains<TSource>(this IEnumerable<TSource> source, TSource value) => Linq.Contains(source, value);

        public static int Count<TSource>(this IEnumerable<TSource> source) => Linq.Count(source);

        public static int Count<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => Linq.Count(source, predicate);

        public static IEnumerable<TSource> Distinct<TSource>(this IEnumerable<TSource> source) => Linq.Distinct(source);

        public static IEnumerable<TSource> Distinct<TSource>(this IEnumerable<TSource> source, IEqualityComparer<TSource> comparer) => Linq.Distinct(source, comparer);

        public static TSource ElementAtOrDefault<TSource>(this IEnumerable<TSource> source, int index) => Linq.ElementAtOrDefault(source, index);

        public static IEnumerable<TSource> Except<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second) => Linq.Except(first, second);

        public static TSource First<TSource>(this IEnumerable<TSource> source) => Linq.First(source);

        public static TSource First<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => Linq.First(source, predicate);

        public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source) => Linq.FirstOrDefault(source);

        public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => Linq.FirstOrDefault(source, predicate);

        public static IEnumerable<TSource> Intersect<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second) => Linq.Intersect(first, second);

        public static TSource Last<TSource>(this IEnumerable<TSource> source) => Linq.Last(source);

        public static TSource LastOrDefault<TSource>(this IEnumerable<TSource> source) => Linq.LastOrDefault(source);

        public static TResult Max<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector) => Linq.Max(source, selector);

        public static IEnumerable<TResult> OfType<TResult>(this IEnumerable source) => Linq.OfType<TResult>(source);

        public static IOrderedEnumerable<TSource> OrderBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector) => Linq.OrderBy(source, keySelector);

        public static IOrderedEnumerable<TSource> ThenBy<TSource, TKey>(this IOrderedEnumerable<TSource> source, Func<TSource, TKey> keySelector) => Linq.ThenBy(source, keySelector);

        public static IEnumerable<TResult> Repeat<TResult>(TResult element, int count) => Linq.Repeat(element, count);

        public static IEnumerable<TSource> Reverse<TSource>(this IEnumerable<TSource> source) => Linq.Reverse(source);

        public static IEnumerable<IGrouping<TKey, TSource>> GroupBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector) => Linq.GroupBy(source, keySelector);

        public static IEnumerable<TResult> Select<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector) => Linq.Select(source, selector);

        public static IEnumerable<TResult> SelectMany<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, IEnumerable<TResult>> selector) => Linq.SelectMany(source, selector);

        public static TSource Single<TSource>(this IEnumerable<TSource> source) => Linq.Single(source);

        public static TSource Single<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => Linq.Single(source, predicate);

        public static TSource SingleOrDefault<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => Linq.SingleOrDefault(source, predicate);

        public static int Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, int> selector) => Linq.Sum(source, selector);

        public static float Sum<TSource>(this IEnumerable<TSource> source, Func<TSource, float> selector) => Linq.Sum(source, selector);

        public static IEnumerable<TSource> Take<TSource>(this IEnumerable<TSource> source, int count) => Linq.Take(source, count);

        public static TSource[] ToArray<TSource>(this IEnumerable<TSource> source) => Linq.ToArray(source);

        public static List<TSource> ToList<TSource>(this IEnumerable<TSource> source) => Linq.ToList(source);

        public static Dictionary<TKey, TElement> ToDictionary<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector) => Linq.ToDictionary(source, keySelector, elementSelector);


        public static IEnumerable<TSource> Where<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => Linq.Where(source, predicate);

        /// <summary>The first element whose key is the least, or default when there is none.</summary>
        public static TSource FindMin<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return FindBest(source, keySelector, -1);
        }

        /// <summary>The first element whose key is the greatest, or default when there is none.</summary>
        public static TSource FindMax<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return FindBest(source, keySelector, 1);
        }

        private static TSource FindBest<TSource, TKey>(IEnumerable<TSource> source, Func<TSource, TKey> keySelector, int sign)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            TSource best = default(TSource);
            TKey bestKey = default(TKey);
            bool found = false;
            foreach (TSource item in source)
            {
                TKey key = keySelector(item);
                if (!found || comparer.Compare(key, bestKey) * sign > 0)
                {
                    best = item;
                    bestKey = key;
                    found = true;
                }
            }
            return best;
        }
    }
}
