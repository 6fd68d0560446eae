/*
 * Event data that carries the switch state a change reports.
 */
using System;

namespace NetworkDiagnosticsAPI.Entities
{
    public class WHSwitchStateArgs : EventArgs
    {
        public WHSwitchState State { get; set; }
    }
}
