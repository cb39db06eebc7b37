/*
 * Lazily yields consecutive chunks of at most nSize items. For example, 120 items with size 50
 * give chunks of 50, 50 and 20, and an empty list yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FentaZa.Core.Utilities
{
    public class SplitListHelper
    {
        public static IEnumerable<List<T>> SplitList<T>(List<T> items, int nSize = 50)
        {
            for (int i = 0; i < items.Count; i += nSize)
            {
                yield return items.GetRange(i, Math.Min(nSize, items.Count - i));
            }
        }
    }
}
