/*
 * Namespace-level delegates for download start, next item, percent change, completion and failure.
 * MiteVelMechanism declares its own nested delegates with the same names.
 */
namespace WelbeLio.APIs
{
    public delegate void DownloadCompleteEventHandler(object sender, DownloadCompleteEventArgs args);
    public delegate void DownloadPercentChangedEventHandler(object sender, DownloadPercentChangedEventArgs args);
    public delegate void DownloadStartEventHandler(object sender, DownloadBaseEventArgs args);
    public delegate void DownloadNextEventHandler(object sender, DownloadBaseEventArgs args);
    public delegate void DownloadFailEventHandler(object sender, DownloadFailEventArgs args);
}
