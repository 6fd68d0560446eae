using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using WelbeLio.APIs;

namespace HistoryPL.Comparer
{
    /// <summary>
    /// Sorts entries by their Installed value, reversing the operands for descending order. Returns
    /// 0 when no direction is set or either item is not SoftwareData.
    /// </summary>
    class CompareSoftwareInstalled : IComparer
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
                if (_sortDirection.HasValue)
                {
                    if (_sortDirection.Value == ListSortDirection.Ascending)
                    {
                        return sd_x.Installed.CompareTo(sd_y.Installed);
                    }
                    else
                    {
                        return sd_y.Installed.CompareTo(sd_x.Installed);
                    }
                }
            }
            return 0;
        }

    }
}
