/*
 * Splits history entries into successes (Status exactly "0") and everything else, including a null
 * or empty status. Ascending lists the others first, and descending lists successes first. Entries
 * on the same side compare as equal, as do all pairs when no direction is set or either item is
 * not SoftwareData.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using WelbeLio.APIs;

namespace HistoryPL.Comparer
{
    class CompareSoftwareStatus : IComparer
    {
        private ListSortDirection? _sortDirection = null;

        public CompareSoftwareStatus(ListSortDirection? sortDirection)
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
                    int success_result, fail_result;
                    // With ascending, x a success and y with status "2" returns 1, so x sorts
                    // after y; descending returns -1 and puts x first.
                    if (_sortDirection.Value == ListSortDirection.Ascending)
                    {
                        success_result = 1;
                        fail_result = -1;
                    }
                    else
                    {
                        success_result = -1;
                        fail_result = 1;
                    }

                    if (sd_x.Status == "0" && sd_y.Status != "0")
                    {
                        return success_result;
                    }
                    else if (sd_y.Status == "0" && sd_x.Status != "0")
                    {
                        return fail_result;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            return 0;
        }

    }
}
