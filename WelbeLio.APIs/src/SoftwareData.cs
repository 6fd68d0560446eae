/*
 * A history record with display fields, a link and an install time. It compares by category, then
 * install time, so sorted lists group by category with the newest entries first.
 */
using System;

namespace WelbeLio.APIs
{
    /// <summary>
    /// One history entry. The natural order is by category, then newest first.
    /// </summary>
    public class SoftwareData : IComparable<SoftwareData>
    {
        public HistoryCategory Category { get; set; }

        public SoftwareDataGroup Group { get; set; }

        public string Name { get; set; }

        public SoftwareDataMethod InstalledMethod { get; set; }

        public string Size { get; set; }

        public string Status { get; set; }

        public string ErrorCode { get; set; }

        public string Description { get; set; }

        public string LinkText { get; set; }

        public Uri LinkUrl { get; set; }

        public DateTime Installed { get; set; }

        public object CustomData { get; set; }

        public int CompareTo(SoftwareData other)
        {
            // Any entry sorts after null.
            if (other == null)
                return 1;
            // Lower category values sort first, so Cleaner (1) comes before Software (2). Aliases
            // share values and compare equal here.
            if (Category != other.Category)
                return Category < other.Category ? -1 : 1;
            // The arguments are swapped to sort descending, so an entry installed later compares
            // as smaller and comes first.
            return DateTime.Compare(other.Installed, Installed);
        }
    }
}
