using System;

namespace OneClickCareAPI
{
    /// <summary>
    /// CheckChanged class
    /// </summary>
    public class CheckChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Stored without clamping, so values outside 0 to 100 pass through unchanged.
        /// </summary>
        private int percentage;

        /// <summary>
        /// Check percentage
        /// </summary>
        public int Percent
        {
            get { return this.percentage; }
            set { this.percentage = value; }
        }

        /// <summary>
        /// Null until set.
        /// </summary>
        private string checkItem;

        /// <summary>
        /// Check item
        /// </summary>
        public string CheckItem
        {
            get { return this.checkItem; }
            set { this.checkItem = value; }
        }
    }
}
