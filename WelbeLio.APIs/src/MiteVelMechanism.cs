/*
 * Downloads a list of patches one after another through a DownloadEngine, raising start, next,
 * percent, fail and completion events along the way. Cancellation is cooperative:
 * CancelDownloading sets a volatile flag. The engine reads that flag through its abort-check
 * event, and the loop checks it before each patch. Download and DownLoadXmlFile both clear the
 * flag on entry, so a cancel made before a run starts has no effect on it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WelbeLio.APIs
{
    public class MiteVelMechanism
    {
        /// <summary>
        /// These nested delegates are distinct types from the namespace-level ones with the same
        /// names, so handlers typed with those will not match these events.
        /// </summary>
        public delegate void DownloadCompleteEventHandler(object sender, DownloadCompleteEventArgs args);
        public delegate void DownloadPercentChangedEventHandler(object sender, DownloadPercentChangedEventArgs args);
        public delegate void DownloadStartEventHandler(object sender, DownloadBaseEventArgs args);
        public delegate void DownloadNextEventHandler(object sender, DownloadBaseEventArgs args);
        public delegate void DownloadFailEventHandler(object sender, DownloadFailEventArgs args);

        public event DownloadCompleteEventHandler DownLoadCompleted;
        public event DownloadPercentChangedEventHandler DownloadPercentChanged;
        public event DownloadStartEventHandler DownloadStart;
        public event DownloadNextEventHandler DownloadNext;
        public event DownloadFailEventHandler DownloadFail;

        private DownloadEngine _downloadEngine;
        /// <summary>
        /// Volatile, so a cancel set on another thread is seen by the engine's abort check and by
        /// the loop.
        /// </summary>
        private volatile bool _bCancel = false;

        public MiteVelMechanism()
        {
            _downloadEngine = new DownloadEngine();
            // Routes the engine's abort checks and progress reports to the two handlers below.
            _downloadEngine.OnAbortCheck += new DownloadEngine.AbortCheckEventHandler(OnAbortCheck);
            _downloadEngine.OnPercentDone += new DownloadEngine.PercentDoneEventHandler(OnPercentDone);
        }

        private void OnAbortCheck(object sender, AbortCheckEventArgs args)
        {
            // Answers each engine check with the current cancel flag.
            args.Abort = _bCancel;
        }

        private void OnPercentDone(object sender, PercentDoneEventArgs args)
        {
            if (DownloadPercentChanged != null)
            {
                // Progress is forwarded without the engine's figures, because these event args
                // carry no data.
                DownloadPercentChanged(this, new DownloadPercentChangedEventArgs());
            }
        }

        public int Download(List<Patch> listItem)
        {
            // Return codes: 2 means a null list, 1 means a cancel between patches, and 0 means
            // success. Any other nonzero value comes from the engine.
            int ret = 2;
            if (listItem == null)
            {
                return ret;
            }

            _bCancel = false;
            ret = 0;
            // An empty list skips the loop and still raises completion with 0.
            for (int i = 0; i < listItem.Count; i++)
            {
                Patch pt = listItem[i];
                // A cancel noticed before a patch becomes code 1, which then takes the failure
                // path below.
                if (_bCancel)
                {
                    ret = 1;
                }
                else
                {
                    // The first patch raises DownloadStart and later ones raise DownloadNext, so
                    // three patches give one start and two next events.
                    if (i == 0)
                    {
                        if (DownloadStart != null)
                        {
                            DownloadStart(this, new DownloadBaseEventArgs());
                        }
                    }
                    else if (DownloadNext != null)
                    {
                        DownloadNext(this, new DownloadBaseEventArgs());
                    }

                    ret = _downloadEngine.DownloadPatch(pt);
                }

                // The first nonzero result raises DownloadFail and returns immediately, and later
                // patches are not attempted. If the engine returns 3 on the second of three
                // patches, Download returns 3.
                if (ret != 0)
                {
                    if (DownloadFail != null)
                    {
                        DownloadFail(this, new DownloadFailEventArgs());
                    }
                    return ret;
                }
            }

            // Reached only when every patch returned 0.
            if (DownLoadCompleted != null)
            {
                DownLoadCompleted(this, new DownloadCompleteEventArgs());
            }
            return ret;
        }

        public int DownLoadXmlFile(string xmlUpdateUrl, string updateFileName)
        {
            _bCancel = false;
            // Any existing file at the target path is deleted before the engine writes it, and the
            // engine's result code is returned unchanged.
            if (File.Exists(updateFileName))
            {
                File.Delete(updateFileName);
            }
            return _downloadEngine.Download(xmlUpdateUrl, updateFileName);
        }

        public void CancelDownloading()
        {
            // Only sets the flag. The transfer stops when the engine next checks it, or before the
            // next patch.
            _bCancel = true;
        }

        public long GetTotalSize(Uri uri)
        {
            return _downloadEngine.GetTotalSize(uri);
        }
    }
}
