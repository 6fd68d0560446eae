namespace OneClickCareAPI
{
    /// <summary>
    /// Disk settings
    /// </summary>
    public class DiskConfigSettings
    {
        /// <summary>
        /// IE Cache Directory
        /// </summary>
        private bool iECache;

        /// <summary>
        /// IE Cache Directory
        /// </summary>
        public bool IECache
        {
            // Every flag defaults to false. A new instance therefore selects no location until
            // each flag is set.
            get { return this.iECache; }
            // Setters store the value only and raise no change notification. A view bound to these
            // properties will not refresh when code changes them.
            set { this.iECache = value; }
        }

        /// <summary>
        /// FF Cache Directory
        /// </summary>
        private bool fFCache;

        /// <summary>
        /// FF Cache Directory
        /// </summary>
        public bool FFCache
        {
            get { return this.fFCache; }
            set { this.fFCache = value; }
        }

        /// <summary>
        /// Safari Cache Directory
        /// </summary>
        private bool safariCache;

        /// <summary>
        /// Safari Cache Directory
        /// </summary>
        public bool SafariCache
        {
            get { return this.safariCache; }
            set { this.safariCache = value; }
        }

        /// <summary>
        /// User Temp Directory
        /// </summary>
        private bool tempWinFiles;

        /// <summary>
        /// User Temp Directory
        /// </summary>
        public bool TempWinFiles
        {
            get { return this.tempWinFiles; }
            set { this.tempWinFiles = value; }
        }

        /// <summary>
        /// Download Directory
        /// </summary>
        private bool unusedDownloadFiles;

        /// <summary>
        /// Download Directory
        /// </summary>
        public bool UnusedDownloadFiles
        {
            get { return this.unusedDownloadFiles; }
            set { this.unusedDownloadFiles = value; }
        }

        /// <summary>
        /// Recycle Bin
        /// </summary>
        private bool recycleBin;

        /// <summary>
        /// Recycle Bin
        /// </summary>
        public bool RecycleBin
        {
            // This getter reads the field without this., which behaves the same as the other
            // getters.
            get { return recycleBin; }
            set { this.recycleBin = value; }
        }

        /// <summary>
        /// Temp Offline Directory
        /// </summary>
        private bool tempOfflineFiles;

        /// <summary>
        /// Temp Offline Directory
        /// </summary>
        public bool TempOfflineFiles
        {
            // TempOfflineFiles and OfflineFiles are independent flags. Setting one leaves the
            // other untouched.
            get { return this.tempOfflineFiles; }
            set { this.tempOfflineFiles = value; }
        }

        /// <summary>
        /// Offline Directory
        /// </summary>
        private bool offlineFiles;

        /// <summary>
        /// Offline Directory
        /// </summary>
        public bool OfflineFiles
        {
            get { return this.offlineFiles; }
            set { this.offlineFiles = value; }
        }

        /// <summary>
        /// Chrome Cache Directory
        /// </summary>
        private bool chromeCache;

        /// <summary>
        /// Chrome Cache Directory
        /// </summary>
        public bool ChromeCache
        {
            // ChromeCache is independent of IECache, FFCache and SafariCache. Each browser cache
            // is selected on its own.
            get { return this.chromeCache; }
            set { this.chromeCache = value; }
        }
    }
}
