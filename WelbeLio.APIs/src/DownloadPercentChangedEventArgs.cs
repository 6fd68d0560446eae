/*
 * Event data without fields, raised on each progress report from the engine.
 */
namespace WelbeLio.APIs
{
    public class DownloadPercentChangedEventArgs : DownloadBaseEventArgs
    {
    }
}
