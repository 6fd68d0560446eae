using System;

namespace Solution.Types.Time
{
    /// <summary>
    /// Represents a _now_ DateTime that can be overridden for certain 
    /// testing purposes.
    /// </summary>
    public class TestableTime
    {
        /// <summary>
        /// Gets or sets the now value for this run.  Defaults to using DateTime.Now, 
        /// but when set, uses that saved off DateTime instead (for testing).
        /// </summary>
        public static DateTime Now
        {
            get
            {
                // Once set, the value stays fixed and the clock does not advance until the field
                // is changed.
                return _setTime == null ? DateTime.Now : _setTime.Value;
            }

            set
            {
                _setTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the now value for this run in UTC.  Defaults to using DateTime.UtcNow, 
        /// but when set, uses that saved off DateTime instead (for testing).
        /// </summary>
        public static DateTime UtcNow
        {
            get
            {
                // A stored value of Local or Unspecified kind is treated as local time when
                // converted. A UTC value is returned unchanged.
                return _setTime == null ? DateTime.UtcNow : _setTime.Value.ToUniversalTime();
            }

            set
            {
                // Writes the same field as Now. Setting one affects both, and a value of
                // Unspecified kind is read by UtcNow as local.
                _setTime = value;
            }
        }

        private static DateTime? _setTime;
    }
}
