/*
 * Orders history entries by InstalledMethod using that value's CompareTo, with the operands
 * swapped for descending so the order reverses. Equal methods, a null direction or either item not
 * being SoftwareData all give 0, which leaves such pairs in whatever order the sort produces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using WelbeLio.APIs;

namespace HistoryPL.Comparer
{
    class CompareSoftwareMethod : IComparer
    {
        private ListSortDirection? _sortDirection = null;

        public CompareSoftwareMethod(ListSortDirection? sortDirection)
        {
            _sortDirection = sortDirection;
        }

        public int Compare(object x, object y)
        {
            SoftwareData sd_x = x as SoftwareData;
            SoftwareData sd_y = y as SoftwareData;

            if (sd_x != null && sd_y != null)
            {
                if (_sortDirection.HasValue)
                {
                    // Each branch calls CompareTo twice and maps a negative result to -1 and a
                    // positive one to 1. A zero result falls through to the final return of 0.
                    if (_sortDirection.Value == ListSortDirection.Ascending)
                    {
                        if (sd_x.InstalledMethod.CompareTo(sd_y.InstalledMethod) < 0)
                        {
                            return -1;
                        }
                        else if (sd_x.InstalledMethod.CompareTo(sd_y.InstalledMethod) > 0)
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        if (sd_y.InstalledMethod.CompareTo(sd_x.InstalledMethod) < 0)
                        {
                            return -1;
                        }
                        else if (sd_y.InstalledMethod.CompareTo(sd_x.InstalledMethod) > 0)
                        {
                            return 1;
                        }
                    }
                }
            }
            return 0;
        }

    }
}
