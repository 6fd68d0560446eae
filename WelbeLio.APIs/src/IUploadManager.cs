namespace WelbeLio.APIs
{
    /// <summary>
    /// Uploads a file to a server as a compressed form post and reports the connection state.
    /// </summary>
    public interface IUploadManager
    {
    }
}
