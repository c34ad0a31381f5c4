/*
 * Two serializable values of any types, given to the constructor or set directly.
 */
using System;

namespace Zenrevik
{
    [Serializable]
    public class Pair<T1, T2>
    {
        public T1 Value1;
        public T2 Value2;

        public Pair()
        {
        }

        public Pair(T1 value1, T2 value2)
        {
            Value1 = value1;
            Value2 = value2;
        }
    }
}
