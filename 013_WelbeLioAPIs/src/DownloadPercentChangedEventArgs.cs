namespace WelbeLio.APIs
{
    public class DownloadPercentChangedEventArgs : DownloadBaseEventArgs
    {
        private long _downloadedBytes;
        private long _totalBytes;

        public DownloadPercentChangedEventArgs(string id, long downloaded, long total)
            : base(id)
        {
            _downloadedBytes = downloaded;
            _totalBytes = total;
        }

        public long DownloadedBytes
        {
            get { return _downloadedBytes; }
        }

        public long TotalBytes
        {
            get { return _totalBytes; }
        }
    }
}
