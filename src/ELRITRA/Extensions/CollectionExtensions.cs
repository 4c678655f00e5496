using System.Collections.Generic;
using UnityEngine;

namespace ELRITRA.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Any element of an array or list, each equally likely, drawn from UnityEngine.Random.
        /// </summary>
        public static T GetRandom<T>(this IList<T> list)
        {
            return list[Random.Range(0, list.Count)];
        }

        /// <summary>
        /// The elements in brackets, separated by commas, e.g. "[1, 0, 2]".
        /// </summary>
        public static string PrintArray<T>(this T[] array)
        {
            return "[" + string.Join(", ", array) + "]";
        }
    }
}
