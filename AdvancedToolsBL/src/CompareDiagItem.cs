/*
 * Compares two items by DisplayOrder after casting each with `as` to Diagnostics, returning 1, 0
 * or -1 so a sort puts lower orders first; equal orders compare as 0.
 */
using System.Collections.Generic;
using AdvancedToolsAPI;

namespace AdvancedToolsBL
{
    public class CompareDiagItem<T> : IComparer<T>
    {
        int IComparer<T>.Compare(T t1, T t2)
        {
            Diagnostics item1 = t1 as Diagnostics;
            Diagnostics item2 = t2 as Diagnostics;

            if (item1.DisplayOrder > item2.DisplayOrder)
            {
                return 1;
            }
            if (item1.DisplayOrder == item2.DisplayOrder)
            {
                return 0;
            }

            return -1;
        }
    }
}
