/*
 * Event data without fields, raised when a patch download returns nonzero.
 */
namespace WelbeLio.APIs
{
    public class DownloadFailEventArgs : DownloadBaseEventArgs
    {
    }
}
