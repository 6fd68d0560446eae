using System;

namespace OneClickCareAPI
{
    /// <summary>
    /// UndoEventArgs class
    /// </summary>
    public class UndoEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates if the operation succeeded.
        /// </summary>
        private bool succeeded;

        /// <summary>
        /// Indicates if the operation succeeded.
        /// </summary>
        public bool Succeeded
        {
            // Defaults to false, so an event raised without setting this reports failure.
            get { return this.succeeded; }
            set { this.succeeded = value; }
        }
    }
}
