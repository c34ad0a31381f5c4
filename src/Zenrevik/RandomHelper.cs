using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrevik
{
    /// <summary>
    /// Random picks over UnityEngine.Random, so Random.InitState makes them repeatable.
    /// </summary>
    public static class RandomHelper
    {
        public static bool Bool
        {
            get { return Random.value < 0.5f; }
        }

        /// <summary>
        /// 0 to max, both included, as Int(0, max).
        /// </summary>
        public static int Int(int max)
        {
            return Int(0, max);
        }

        /// <summary>
        /// min to max, both included: Int(0, list.Count - 1) is any index of the list.
        /// </summary>
        public static int Int(int min, int max)
        {
            return Random.Range(min, max + 1);
        }

        public static float Float(float min, float max)
        {
            return Random.Range(min, max);
        }

        /// <summary>
        /// One item picked with equal chance, or default (null) when there is none.
        /// </summary>
        public static T Any<T>(IEnumerable<T> items)
        {
            var list = items as IList<T> ?? items.ToList();
            if (list.Count == 0) return default(T);
            return list[Random.Range(0, list.Count)];
        }

        /// <summary>
        /// A direction picked with equal chance: a point on the unit sphere.
        /// </summary>
        public static Vector3 UnitVector3()
        {
            return Random.onUnitSphere;
        }
    }
}
