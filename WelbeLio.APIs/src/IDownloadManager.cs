/*
 * Empty interface for the download manager; it declares no members.
 */
namespace WelbeLio.APIs
{
    public interface IDownloadManager
    {
    }
}
