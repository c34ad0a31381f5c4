/*
 * Declares a nested enum of combination kinds inside the partial MatchLevel component, each member
 * given an explicit integer value.
 */
using System;
using UnityEngine;

namespace Match3
{
    public partial class MatchLevel : MonoBehaviour
    {
        public enum CombinationTypes
        {
            /// <summary>
            /// Any is zero, so it is the enum's default value.
            /// </summary>
            Any = 0,
            Match3 = 1,
            MatchMore3 = 2,
            Quad = 3,
            Horizontal = 4,
            Vertical = 5,
            Around = 6,
            Around5 = 7,
            CrisCross = 8,
            CrisCross3 = 9,
            MultiMatch = 10
        }
    }
}
