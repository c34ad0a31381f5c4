using System;
using System.Collections.Generic;

namespace Zenrevik
{
    /// <summary>
    /// An int with a list of ints as level data, e.g. an element id and the moves it comes at.
    /// </summary>
    [Serializable]
    public class IntListIntPair
    {
        public int Value1;
        public List<int> Value2 = new List<int>();
    }
}
