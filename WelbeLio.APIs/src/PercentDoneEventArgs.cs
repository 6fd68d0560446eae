/*
 * Carries one progress report: an id, bytes done, total bytes and elapsed seconds, all fixed at
 * construction, plus a settable Abort flag. DownloadEngine fills the byte counts with resumed
 * bytes already added, so they describe the whole file rather than only this transfer.
 */
using System;

namespace WelbeLio.APIs
{
    public class PercentDoneEventArgs : EventArgs
    {
        private bool abort;
        private long _downloadedBytes;
        private long _totalBytes;
        private double _usedTime;

        public string ID { get; set; }

        public PercentDoneEventArgs(string id, long downloaded, long total, double usedTime)
        {
            ID = id;
            _downloadedBytes = downloaded;
            _totalBytes = total;
            _usedTime = usedTime;
        }

        public bool Abort
        {
            set { abort = value; }
            get { return abort; }
        }

        public long DownloadedBytes
        {
            get { return _downloadedBytes; }
        }

        public long TotalBytes
        {
            get { return _totalBytes; }
        }
        public double UsedTime
        {
            get { return _usedTime; }
        }
    }
}
