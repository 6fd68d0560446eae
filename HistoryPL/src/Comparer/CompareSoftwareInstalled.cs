using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using WelbeLio.APIs;

namespace HistoryPL.Comparer
{
    /// <summary>
    /// Category order is always ascending; within a category entries sort by their Installed value,
    /// newest first unless the direction is ascending. Returns 0 when either item is not
    /// SoftwareData.
    /// </summary>
    public class CompareSoftwareInstalled : IComparer
    {
        private ListSortDirection? _sortDirection = null;

        public CompareSoftwareInstalled(ListSortDirection? sortDirection)
        {
            _sortDirection = sortDirection;
        }

        public int Compare(object x, object y)
        {
            SoftwareData sd_x = x as SoftwareData;
            SoftwareData sd_y = y as SoftwareData;

            if (sd_x != null && sd_y != null)
            {
                if (sd_x.Category < sd_y.Category)
                    return -1;
                if (sd_x.Category > sd_y.Category)
                    return 1;
                if (_sortDirection == ListSortDirection.Ascending)
                {
                    return sd_x.Installed.CompareTo(sd_y.Installed);
                }
                else
                {
                    return sd_y.Installed.CompareTo(sd_x.Installed);
                }
            }
            return 0;
        }

    }
}
