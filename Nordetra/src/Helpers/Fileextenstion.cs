/*
 * Extension helpers: byte counts formatted as a size with a unit suffix, and a single pass over a
 * sequence that picks the element with the largest key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nordetra.Helpers
{
    public static class Fileextenstion
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>A byte count as text in the largest unit that keeps it at 1 or more: 1536 gives "1.5 KB".</summary>
        public static string ToPrettySize(this long value, int decimalPlaces = 0)
        {
            double size = value;
            var unit = 0;
            // Divides by 1024 until the magnitude drops below 1024 or the unit reaches PB. For
            // 3,000,000 that gives 2929.6875 KB, then about 2.86 MB, which rounds to "3 MB" with
            // no decimal places; 1536 with one decimal place gives "1.5 KB". Negative counts are
            // scaled by their magnitude.
            while (Math.Abs(size) >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return Math.Round(size, decimalPlaces) + " " + Units[unit];
        }

        public static string ToPrettySize(this int value, int decimalPlaces = 0)
        {
            return ((long)value).ToPrettySize(decimalPlaces);
        }

        public static string ToPrettySize(this long? value, int decimalPlaces = 0)
        {
            // A null count is shown as zero, "0 B".
            return (value ?? 0).ToPrettySize(decimalPlaces);
        }

        /// <summary>The element with the largest key; the first of equals.</summary>
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            var comparer = Comparer<TKey>.Default;
            var found = false;
            var best = default(TSource);
            var bestKey = default(TKey);
            foreach (var item in source)
            {
                var key = selector(item);
                // The found flag lets the first element win even when its key equals
                // default(TKey); later elements replace it only on a strictly greater key, so keys
                // 2, 5, 5 pick the first 5.
                if (!found || comparer.Compare(key, bestKey) > 0)
                {
                    best = item;
                    bestKey = key;
                    found = true;
                }
            }
            // An empty source throws, the same way the LINQ Max does.
            if (!found)
                throw new InvalidOperationException("Sequence contains no elements");
            return best;
        }
    }
}
