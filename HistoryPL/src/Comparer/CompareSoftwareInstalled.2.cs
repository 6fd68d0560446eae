/*
 * Orders SoftwareData items by ascending Category, then by Installed time in the direction given
 * at construction. Ascending puts the oldest first; Descending or null puts the newest first.
 */
using System;
using System.Collections;
using System.ComponentModel;
using WelbeLio.APIs;

namespace HistoryPL.Comparer
{
    public class CompareSoftwareInstalled : IComparer
    {
        private readonly ListSortDirection? _direction;
        public CompareSoftwareInstalled(ListSortDirection? direction)
        {
            _direction = direction;
        }

        public int Compare(Object x, Object y)
        {
            SoftwareData _x = x as SoftwareData;
            SoftwareData _y = y as SoftwareData;
            // Category always decides first, whatever the direction, so the direction only
            // reorders rows within one category.
            if (_x.Category < _y.Category)
                return -1;
            if (_x.Category > _y.Category)
                return 1;
            if(_direction == ListSortDirection.Ascending)
                return DateTime.Compare(_x.Installed, _y.Installed);
            
            // Reached for Descending and for a null direction; swapped arguments put later install
            // times first.
            return DateTime.Compare(_y.Installed, _x.Installed);
        }
    }
}
