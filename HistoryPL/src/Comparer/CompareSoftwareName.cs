/*
 * Orders history entries by Name using string CompareTo, which compares by the current culture;
 * descending swaps the operands. Returns 0 when no direction is set or either item is not
 * SoftwareData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using WelbeLio.APIs;

namespace HistoryPL.Comparer
{
    class CompareSoftwareName : IComparer
    {
        private ListSortDirection? _sortDirection = null;

        public CompareSoftwareName(ListSortDirection? sortDirection)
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
                    // Example: ascending puts "Audio" before "Video", and descending reverses
                    // that.
                    if (_sortDirection.Value == ListSortDirection.Ascending)
                    {
                        return sd_x.Name.CompareTo(sd_y.Name);
                    }
                    else
                    {
                        return sd_y.Name.CompareTo(sd_x.Name);
                    }
                }
            }
            return 0;
        }

    }
}
