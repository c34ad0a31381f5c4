using System;

namespace Zenrevik
{
    /// <summary>
    /// A key and a value as data, e.g. an element id and the damage it deals.
    /// </summary>
    [Serializable]
    public class IntPairS
    {
        public int Key;
        public int Value;

        public IntPairS()
        {
        }

        public IntPairS(int key, int value)
        {
            Key = key;
            Value = value;
        }
    }
}
