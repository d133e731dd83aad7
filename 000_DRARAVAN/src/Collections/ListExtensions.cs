/*
 * Gives any IList an in-place shuffle drawing from one shared Random.
 */
using System;
using System.Collections.Generic;

namespace DRARAVAN.Collections
{
    public static class ListExtensions
    {
        private static Random _random = new Random();

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Randomize<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // j is in 0..i, so an item may stay put; with i = 2, j is 0, 1 or 2.
                int j = _random.Next(i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }
    }
}
