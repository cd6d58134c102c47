using System;
using System.Collections.Generic;

namespace BraviNo.CS.CyvaTor.Common
{
    public static class Extensions
    {
        /// <summary>The first element of each key, in order.</summary>
        public static IEnumerable<T> DistinctBy<T, K>(this IEnumerable<T> s, Func<T, K> k)
        {
            var seen = new HashSet<K>();
            foreach (var x in s)
                if (seen.Add(k(x))) yield return x;
        }
    }
}
