/*
 * Event data naming which history entry changed: its category and its identifier.
 */
using System;
using WelbeLio.APIs;

namespace HistoryAPI
{
    public class HistoryChangedEventArgs : EventArgs
    {
        public HistoryCategory Type { get; set; }

        public string Id { get; set; }
    }
}
