/*
 * Event data without fields, raised after every patch downloads successfully.
 */
using System;

namespace WelbeLio.APIs
{
    public class DownloadCompleteEventArgs : EventArgs
    {
    }
}
