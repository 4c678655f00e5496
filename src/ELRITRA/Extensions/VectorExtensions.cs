using UnityEngine;

namespace ELRITRA.Extensions
{
    public static class VectorExtensions
    {
        /// <summary>
        /// A copy of the vector with its y replaced.
        /// </summary>
        public static Vector3 WithY(this Vector3 vector, float y)
        {
            vector.y = y;
            return vector;
        }

        public static Vector2 WithY(this Vector2 vector, float y)
        {
            vector.y = y;
            return vector;
        }
    }
}
