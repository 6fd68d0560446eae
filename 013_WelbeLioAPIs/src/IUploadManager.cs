namespace WelbeLio.APIs
{
    /// <summary>
    /// Uploads a file to a server as a compressed form post and reports the connection state.
    /// </summary>
    public interface IUploadManager
    {
        bool UploadToServer(string userAgent, string prePendName, string localFilePath, string urlServerPath);

        bool IsInternetConnected();

        bool IsOnAPayConnection();
    }
}
