/*
 * Event data without fields; base of the fail and percent-changed arguments.
 */
using System;

namespace WelbeLio.APIs
{
    public class DownloadBaseEventArgs : EventArgs
    {
    }
}
