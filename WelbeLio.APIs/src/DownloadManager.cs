/*
 * Exposes one shared download service through MEF by wrapping a MiteVelMechanism instance created
 * in the constructor. Each public method forwards directly to that instance and returns its result
 * unchanged. The constructor subscribes private handlers to the instance's five events, and each
 * handler re-raises the matching public event with the original sender and arguments, doing
 * nothing when no one has subscribed.
 */
using System;
using System.Collections.Generic;
using WelbeLio.APIs;
using System.ComponentModel.Composition;
namespace WelbeLio.APIs
{
    /// <summary>
    /// The shared creation policy gives every importer of IDownloadManager from one container the
    /// same instance, and so the same event subscribers and downloads.
    /// </summary>
    [Export(typeof(IDownloadManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DownloadManager : IDownloadManager
    {
        public event DownloadCompleteEventHandler DownLoadCompleted;
        public event DownloadPercentChangedEventHandler DownloadPercentChanged;
        public event DownloadStartEventHandler DownloadStart;
        public event DownloadNextEventHandler DownloadNext;
        public event DownloadFailEventHandler DownloadFail;

        private MiteVelMechanism _MiteVelMechanism;

        public DownloadManager()
        {
            _MiteVelMechanism = new MiteVelMechanism();
            _MiteVelMechanism.DownLoadCompleted += new MiteVelMechanism.DownloadCompleteEventHandler(OnDownLoadCompleted);
            _MiteVelMechanism.DownloadPercentChanged += new MiteVelMechanism.DownloadPercentChangedEventHandler(OnDownloadPercentChanged);
            _MiteVelMechanism.DownloadStart += new MiteVelMechanism.DownloadStartEventHandler(OnDownloadStart);
            _MiteVelMechanism.DownloadNext += new MiteVelMechanism.DownloadNextEventHandler(OnDownloadNext);
            _MiteVelMechanism.DownloadFail +=new MiteVelMechanism.DownloadFailEventHandler(OnDownloadFail);

        }
        /// <summary>
        /// Subscribers see the inner object's sender, not this manager, because the sender is
        /// passed through unchanged.
        /// </summary>
        private void OnDownLoadCompleted(object sender,DownloadCompleteEventArgs args)
        {
            if (DownLoadCompleted != null)
            {
                DownLoadCompleted(sender, args);
            }
        }
        private void OnDownloadPercentChanged(object sender, DownloadPercentChangedEventArgs args)
        {
            if (DownloadPercentChanged != null)
            {
                DownloadPercentChanged(sender, args);
            }
        }
        private void OnDownloadStart(object sender, DownloadBaseEventArgs args)
        {
            if (DownloadStart != null)
            {
                DownloadStart(sender, args);
            }
        }
        private void OnDownloadNext(object sender, DownloadBaseEventArgs args)
        {
            if (DownloadNext != null)
            {
                DownloadNext(sender, args);
            }
        }
        private void OnDownloadFail(object sender,DownloadFailEventArgs args)
        {
            if (DownloadFail != null)
            {
                DownloadFail(sender, args);
            }
        }
        /// <summary>
        /// Returns whatever integer the wrapped object produces; no mapping is applied here.
        /// </summary>
        public int Download(List<Patch> listItem)
        {
            return _MiteVelMechanism.Download(listItem);
        }
        public int DownLoadXmlFile(string xmlUpdateUrl, string updateFileName)
        {
            return _MiteVelMechanism.DownLoadXmlFile(xmlUpdateUrl,updateFileName);
        }
        public void CancelDownloading()
        {
            _MiteVelMechanism.CancelDownloading();
        }
        public long GetTotalSize(Uri uri)
        {
            return _MiteVelMechanism.GetTotalSize(uri);
        }

       
    }
}
