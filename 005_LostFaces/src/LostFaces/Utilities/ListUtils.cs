using System.Collections.Generic;
using System.Linq;

namespace LostFaces.Utilities
{
    /// <summary>
    /// Random picks and in-place shuffles; without an rng they draw from UnityEngine.Random.
    /// </summary>
    public static class ListUtils
    {
        /// <summary>
        /// Default of T when the source is empty.
        /// </summary>
        public static T RandomItem<T>(this IEnumerable<T> source, System.Random rng = null)
        {
            var list = source as IList<T> ?? source.ToList();
            return list.Count == 0 ? default : list[Next(rng, list.Count)];
        }

        /// <summary>
        /// Fisher-Yates in place; declared on IList so it wins over Enumerable.Shuffle, which
        /// returns a new sequence.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, System.Random rng = null)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = Next(rng, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        private static int Next(System.Random rng, int max) =>
            rng?.Next(max) ?? UnityEngine.Random.Range(0, max);
    }
}
