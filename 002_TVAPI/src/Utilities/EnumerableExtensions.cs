using System;
using System.Collections.Generic;

namespace TVAPI.Utilities
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Calls the action on each item with its position, counted from 0.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T, int> action)
        {
            int index = 0;
            foreach (var item in items)
                action(item, index++);
        }
    }
}
