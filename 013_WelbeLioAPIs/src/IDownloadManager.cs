using System;
using System.Collections.Generic;

namespace WelbeLio.APIs
{
    public interface IDownloadManager
    {
        event DownloadCompleteEventHandler DownLoadCompleted;
        event DownloadPercentChangedEventHandler DownloadPercentChanged;
        event DownloadStartEventHandler DownloadStart;
        event DownloadNextEventHandler DownloadNext;
        event DownloadFailEventHandler DownloadFail;

        int Download(List<Patch> listItem);
        int DownLoadXmlFile(string xmlUpdateUrl, string updateFileName);
        void CancelDownloading();
        long GetTotalSize(Uri uri);
    }
}
