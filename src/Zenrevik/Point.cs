using System;

namespace Zenrevik
{
    /// <summary>
    /// A cell's place on the board as data: column X, row Y.
    /// </summary>
    [Serializable]
    public class Point
    {
        public int X;
        public int Y;
    }
}
