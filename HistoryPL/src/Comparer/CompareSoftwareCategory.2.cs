/*
 * Orders SoftwareData items by ascending Category, then by Installed time with the newest first,
 * for sorts that take a non-generic IComparer.
 */
using System;
using System.Collections;
using WelbeLio.APIs;

namespace HistoryPL.Comparer
{
    public class CompareSoftwareCategory : IComparer
    {
        public int Compare(Object x, Object y)
        {
            SoftwareData _x = x as SoftwareData;
            SoftwareData _y = y as SoftwareData;
            if (_x.Category < _y.Category)
                return -1;
            if (_x.Category > _y.Category)
                return 1;
            // The arguments are swapped so that, within one category, later install times sort
            // ahead of earlier ones.
            return DateTime.Compare(_y.Installed, _x.Installed);
        }
    }
}
