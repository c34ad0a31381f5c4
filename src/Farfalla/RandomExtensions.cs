using System.Collections.Generic;

namespace Farfalla
{
    /// <summary>
    /// Farfalla's random pick as an extension: items.Any() is RandomHelper.Any(items), one item
    /// picked with equal chance, or default (null) when there is none. Only files importing
    /// Farfalla see it, so it does not meet LINQ's Any() of the files importing Zenrevik.
    /// </summary>
    public static class RandomExtensions
    {
        public static T Any<T>(this IEnumerable<T> items)
        {
            return Zenrevik.RandomHelper.Any(items);
        }
    }
}
