using UnityEngine;

namespace Zenrevik
{
    public static class Vector3Helper
    {
        /// <summary>
        /// The x and y of the vector, z dropped.
        /// </summary>
        public static Vector2 XY(Vector3 vector)
        {
            return new Vector2(vector.x, vector.y);
        }
    }
}
