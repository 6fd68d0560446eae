/*
 * Event data that reports a connectivity change as a single connected flag.
 */
using System;

namespace NetworkDiagnosticsAPI.Entities
{
    public class ConnectivityChangedArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
