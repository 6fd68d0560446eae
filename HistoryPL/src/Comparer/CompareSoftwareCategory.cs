using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using WelbeLio.APIs;

namespace HistoryPL.Comparer
{
    /// <summary>
    /// Orders history entries by category, then newest installation first within a category. Any
    /// pair where either item is not SoftwareData compares as equal.
    /// </summary>
    public class CompareSoftwareCategory: IComparer
    {
        public int Compare(object x, object y)
        {
            SoftwareData sd_x = x as SoftwareData;
            SoftwareData sd_y = y as SoftwareData;

            if (sd_x != null && sd_y != null)
            {
                if (sd_x.Category < sd_y.Category)
                {
                    return -1;
                }
                else if (sd_x.Category > sd_y.Category)
                {
                    return 1;
                }
                return System.DateTime.Compare(sd_y.Installed, sd_x.Installed);
            }
            return 0;
        }

    }
}
