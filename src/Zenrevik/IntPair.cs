using System;

namespace Zenrevik
{
    /// <summary>
    /// Two ints as level data, e.g. an element id and its limit.
    /// </summary>
    [Serializable]
    public class IntPair : Pair<int, int>
    {
        public IntPair()
        {
        }

        public IntPair(int value1, int value2) : base(value1, value2)
        {
        }
    }
}
