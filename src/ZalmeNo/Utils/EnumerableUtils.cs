/*
 * Runs an action on each item in order. A List's own ForEach method takes precedence over this
 * one.
 */
using System;
using System.Collections.Generic;

namespace ZalmeNo.Utils
{
    public static class EnumerableUtils
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
