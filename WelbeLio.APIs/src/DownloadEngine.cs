/*
 * Downloads one URL to a local file by running WebClient's asynchronous download on a worker
 * thread while the caller blocks on an AutoResetEvent until a completion handler or an exception
 * releases it. When the target file already exists the download resumes: the existing length
 * becomes a byte range on the request and the remaining bytes go to a side file. Afterwards the
 * side file is either appended to the original or copied over it, depending on whether the server
 * answered with partial content. A one-second timer cancels the transfer after 60 seconds without
 * progress, and an optional polling loop lets subscribers abort; flags shared across threads
 * become the integer result.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Timers;
using WelbeLio.APIs;

namespace WelbeLio.APIs
{
    public class DownloadEngine
    {
        /// <summary>
        /// Seconds without a progress event before download_Timeout cancels the transfer, compared
        /// against the difference of two TotalSeconds values.
        /// </summary>
        private const int TIMEOUT = 60;
        /// <summary>
        /// Suffix added to the target path to form the side file that receives the remaining bytes
        /// of a resumed download until they are merged or copied back.
        /// </summary>
        private const string RESUMETEMPFILEEXTENSION = ".shtmp";
        
        /// <summary>
        /// WebClient that adds a one-shot byte range to the next request and records whether the
        /// matching response was 206 Partial Content.
        /// </summary>
        internal class ActiveWebClient : System.Net.WebClient
        {
            private long _lStartPos = 0;
            public long StartPos 
            {
                set { _lStartPos = value; }
            }

            /// <summary>
            /// For HTTP and HTTPS the base request gets a Range starting at StartPos when that is
            /// positive, then StartPos is cleared so only the next request carries it. The
            /// certificate callback is set on the static ServicePointManager, so it applies to
            /// every HTTPS request in the process, not just this client.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                HttpWebRequest result = null;
                if (address.Scheme != Uri.UriSchemeFtp)
                {
                    if (address.Scheme == Uri.UriSchemeHttps)
                    {
                        ServicePointManager.ServerCertificateValidationCallback =
                       new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
                        result = (HttpWebRequest)base.GetWebRequest(address);
                        // Example: an existing 4000-byte file gives a request for bytes 4000
                        // onward.
                        if (_lStartPos > 0)
                            result.AddRange((int)_lStartPos);
                        _lStartPos = 0;
                    }
                    else
                    {
                        result = (HttpWebRequest)base.GetWebRequest(address);
                        if (_lStartPos > 0)
                            result.AddRange((int)_lStartPos);
                        _lStartPos = 0;
                    }
                }
                return result;
            }

            private bool _bPartialContent = true;
            public bool PartialContent
            {
                get { return _bPartialContent; }
            }

            /// <summary>
            /// PartialContent is reset before each response and ends true for a 206 status or a
            /// non-HTTP response; a 200 means the server ignored the range and sent the whole file.
            /// </summary>
            protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
            {
                _bPartialContent = true;
                WebResponse response = base.GetWebResponse(request, result);
                HttpWebResponse httpResponse = response as HttpWebResponse;
                _bPartialContent = httpResponse == null || httpResponse.StatusCode == HttpStatusCode.PartialContent;
                return response;
            }
        }

        /// <summary>
        /// _finishDownload ends the worker's polling loop; _downloadSuccess, _timeOut and
        /// _bHasCanceled are written by handlers on other threads and read by Download after the
        /// wait to choose its return code.
        /// </summary>
        private bool _finishDownload;
        private bool _downloadSuccess;
        private bool _timeOut;
        
        private ActiveWebClient _webClient;
        /// <summary>
        /// Set by the completion handler, by the already-complete shortcut or by the worker's catch
        /// block; Download blocks on it, and being auto-reset it lets one wait through per Set.
        /// </summary>
        private AutoResetEvent _finishEvent;

        private Uri uri;

        public event AbortCheckEventHandler OnAbortCheck;
        public event PercentDoneEventHandler OnPercentDone;
        
        /// <summary>
        /// Polling interval of the worker loop in milliseconds; zero or less skips the loop, so
        /// abort requests are then never asked for, though download_Timeout still cancels.
        /// </summary>
        public int heartbeatMs
        {
            get { return _heartbeatMs; }
            set { _heartbeatMs = value; }
        }
        private int _heartbeatMs = 100;

        /// <summary>
        /// Fires every second once enabled; download_Timeout compares the tick time with _lastTime,
        /// which each progress event refreshes.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer(1000.0);
        private DateTime _nowTime = DateTime.Now;
        private DateTime _lastTime = DateTime.Now;
        private DateTime _downloadBeginTime = DateTime.Now;
        /// <summary>
        /// Set to the target path only when a resume is attempted; the progress handler uses it to
        /// add the bytes already on disk.
        /// </summary>
        private string _lastDownloadedFilePath = string.Empty;

        private bool _bHasCanceled = false;

        /// <summary>
        /// Id of the patch passed to DownloadPatch, copied into each PercentDoneEventArgs.
        /// </summary>
        private string currentId = string.Empty;

        public DownloadEngine()
        {
            _webClient = new ActiveWebClient();
            this._finishEvent = new AutoResetEvent(false);

        }

        /// <summary>
        /// Download calls this with true at its start and false after the wait, so the handlers
        /// stay attached for a single transfer and later calls do not stack duplicates; removing
        /// through fresh delegate instances works because delegates compare by target and method.
        /// </summary>
        private void RegisterEvent(bool bRegister)
        {
            if (_webClient != null && _timer != null)
            {
                if (bRegister)
                {
                    _webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(downloadEngin_DownloadFileCompleted);
                    _webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(downloadEngin_DownloadProgressChanged);
                    _timer.Elapsed += new ElapsedEventHandler(download_Timeout);
                    _timer.AutoReset = true;
                }
                else
                {
                    _webClient.DownloadFileCompleted -= new System.ComponentModel.AsyncCompletedEventHandler(downloadEngin_DownloadFileCompleted);
                    _webClient.DownloadProgressChanged -= new System.Net.DownloadProgressChangedEventHandler(downloadEngin_DownloadProgressChanged);
                    _timer.Elapsed -= new ElapsedEventHandler(download_Timeout);
                    _timer.AutoReset = false;
                }
            }
        }

        /// <summary>
        /// Returns 2 without downloading when pt is null or DownLoadPath has no backslash;
        /// otherwise creates the parent folder and returns Download's code. Example: dir\a.bin
        /// creates dir first.
        /// </summary>
        public int DownloadPatch(Patch pt)
        {
            int ret = 2;
            if (pt != null)
            {
                currentId = pt.Id;

                int posBegin = pt.DownLoadPath.LastIndexOf("\\");
                if (-1 != posBegin)
                {
                    string folder = pt.DownLoadPath.Substring(0, posBegin);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    ret = Download(pt.UrlPath, pt.DownLoadPath);
                }
            }
            return ret;
        }

        //added support for reget, consider the following situation, broken in the middle
        //So we download the rest of the file and make a check for the file
        public long GetTotalSize(Uri uri)
        {
            // Returns 0 for FTP or on any failure, otherwise the response's ContentLength, which
            // is -1 when no length is given; Download treats both 0 and -1 as an unknown size.
            long total = 0;

            try
            {
                if (uri.Scheme != Uri.UriSchemeFtp)
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                    WebResponse res = req.GetResponse();
                    total = res.ContentLength;
                    res.Close();
                }
            }
            catch 
            {
            }

            return total;
        }

        public int Download(string url, string filename)
        {
            // Result codes: 0 success, 1 cancelled, 3 timed out, 2 any other failure including
            // empty arguments.
            int ret = 2;
            bool finalRet = false;

            _timeOut = false;
            _downloadSuccess = false;
            _bHasCanceled = false;
            _lastTime = DateTime.Now;
            string resumeTempFile = string.Empty;
            this.RegisterEvent(true);
            this._lastDownloadedFilePath = string.Empty;

            if (url != null && url != string.Empty &&
                filename != null && filename != string.Empty)
            {
                // Worker body: starts the async transfer, then polls for abort and timeout; it
                // shares uri, resumeTempFile and the flags with the waiting caller through the
                // closure and fields.
                ThreadStart ts = delegate()
                {
                    this._finishDownload = false;

                    try
                    {
                        uri = new Uri(url);
                        if (File.Exists(filename))
                        {
                            _lastDownloadedFilePath = filename;
                            long lastStartPosition = GetLastDownloadedFileStartPosition();
                            long totalSize = GetTotalSize(uri);
                            // Resume unless the server reports a known size no larger than the
                            // local file. Example: 4000 bytes local and 10000 on the server
                            // resumes from 4000; 4000 on the server counts as already complete; an
                            // unknown size also resumes.
                            if (totalSize <= 0 || totalSize > lastStartPosition)
                            {
                                // Reads the existing length again; GetWebRequest consumes it on
                                // the next request.
                                _webClient.StartPos = GetLastDownloadedFileStartPosition();
                                resumeTempFile = filename + RESUMETEMPFILEEXTENSION;
                                _webClient.DownloadFileAsync(uri, resumeTempFile);
                            }
                            else
                            {
                                //Unexpected result, but maybe we do not need to download any more since the file is exist. 
                                //no idea, but go ahead anyway
                                _downloadSuccess = true;
                                _finishDownload = true;
                                _finishEvent.Set();
                            }
                        }
                        else
                        {
                            // A fresh download goes straight to the target path, so no side file
                            // is produced and the merge step has nothing to do.
                            _webClient.DownloadFileAsync(uri, filename);
                        }

                        // Start times are reset after the async call so the 60-second timeout and
                        // the reported elapsed time count from here.
                        _downloadBeginTime = DateTime.Now;
                        _lastTime = DateTime.Now;
                        _timer.Enabled = true;

                        if (_heartbeatMs > 0)
                        {
                            while (!_finishDownload)
                            {
                                Thread.Sleep(_heartbeatMs);

                                AbortCheckEventArgs abortCheckEventArgs = new AbortCheckEventArgs();
                                if (OnAbortCheck != null)
                                {
                                    OnAbortCheck(this, abortCheckEventArgs);
                                }

                                // CancelAsync only requests cancellation; the loop keeps polling
                                // until the completion handler sets _finishDownload.
                                if (abortCheckEventArgs.Abort)
                                {
                                    _webClient.CancelAsync();
                                }

                                // download_Timeout has already cancelled the client; this branch
                                // only stops the timer and leaves the loop, while releasing the
                                // caller is left to the completion handler.
                                if (_timeOut == true)
                                {
                                    _downloadSuccess = false;
                                    _timer.Enabled = false;
                                    _finishDownload = true;
                                }
                            }
                        }
                    }
                    catch 
                    {
                        // Releases the caller so Download does not wait forever when starting the
                        // transfer throws, for example when the Uri constructor rejects a
                        // malformed URL.
                        _downloadSuccess = false;
                        _finishDownload = false;
                        _finishEvent.Set();
                    }
                };

                Thread thd = new Thread(ts);
                thd.Start();

                // Blocks until the completion handler or one of the worker paths sets the event.
                _finishEvent.WaitOne();
                //merge execute result with resume file.
                bool mergeSuccess = true;
                // A side file exists only after a resume; with a 206 response its bytes are
                // appended to the original, otherwise the server sent the whole file and it
                // replaces the original.
                if (File.Exists(resumeTempFile))
                {
                    if (_webClient.PartialContent)
                        mergeSuccess = FileMerge(filename, resumeTempFile);
                    else
                    {
                        try
                        {
                            File.Copy(resumeTempFile, filename, true);
                            File.Delete(resumeTempFile);
                        }
                        catch (Exception)
                        {
                            mergeSuccess = false;
                        }
                    }
                }
                
                this.RegisterEvent(false);

                // Success needs both the transfer and the merge or copy step to succeed.
                finalRet = _downloadSuccess && mergeSuccess;
            }

            if (!finalRet)
            {
                // Timeout is checked first because download_Timeout cancels the client, which can
                // also set _bHasCanceled; in the other order a timeout would be reported as 1.
                if (_timeOut == true)
                    ret = 3;
                else if (_bHasCanceled == true)
                    ret = 1;
            }
            else
                ret = 0;

            return ret;
        }


        /// <summary>
        /// Runs on a timer thread each second. Example: last progress at second 100 and a tick at
        /// second 160.2 gives 60.2, which reaches TIMEOUT, so the flag is set and the transfer is
        /// cancelled.
        /// </summary>
        private void download_Timeout(object sender, ElapsedEventArgs e)
        {
            _nowTime = DateTime.Now;
            TimeSpan t01 = new TimeSpan(_nowTime.Ticks); 
            TimeSpan t02 = new TimeSpan(_lastTime.Ticks);

            if (t01.TotalSeconds - t02.TotalSeconds >= TIMEOUT)
            {
                _timeOut = true;
                _webClient.CancelAsync();
            }
        }

        /// <summary>
        /// Runs when the transfer ends: an error with Cancelled marks a cancel and any other error
        /// a plain failure; in every case the timer stops, the polling loop is told to end and the
        /// waiting caller is released.
        /// </summary>
        public void downloadEngin_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                _downloadSuccess = true;
            }
            else
            {
                _bHasCanceled = false;

                if (e.Cancelled == true)
                {
                    _downloadSuccess = false;
                    _bHasCanceled = true;
                }
                else
                {
                    _downloadSuccess = false;
                }
            }

            _timer.Enabled = false;
            _finishDownload = true;
            _finishEvent.Set();
        }

        public void downloadEngin_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Each progress event counts as activity and pushes the timeout back.
            _lastTime = DateTime.Now;

            TimeSpan t01 = new TimeSpan(_downloadBeginTime.Ticks);
            TimeSpan t02 = new TimeSpan(_lastTime.Ticks);

            double usedTime = t02.TotalSeconds - t01.TotalSeconds;
            PercentDoneEventArgs pdea = null;
            // During a resume the bytes already on disk are added to both counts. Example: 4000
            // bytes on disk and 3000 of 6000 received reports 7000 of 10000. The transfer writes
            // to the side file, so the original's length stays the same on every event.
            if (!string.IsNullOrEmpty(this._lastDownloadedFilePath))
            {
                long lastStartPosition = GetLastDownloadedFileStartPosition();
                pdea = new PercentDoneEventArgs(currentId, e.BytesReceived + lastStartPosition, e.TotalBytesToReceive + lastStartPosition, usedTime);
            }
            else
            {
                pdea = new PercentDoneEventArgs(currentId, e.BytesReceived, e.TotalBytesToReceive, usedTime);
            }

            if (OnPercentDone != null)
            {
                // Subscribers get the WebClient as sender, not this engine.
                OnPercentDone(sender, pdea);
            }
        }

        /// <summary>
        /// Replaces the process-wide default proxy, so every request that uses the default proxy is
        /// affected, including the size query in GetTotalSize.
        /// </summary>
        public void SetProxy(string strProxy, string strName, string strPW)
        {
            WebProxy webProxy = new WebProxy(strProxy);
            webProxy.Credentials = new NetworkCredential(strName, strPW);
            WebRequest.DefaultWebProxy = (IWebProxy)webProxy;
        }

        /// <summary>
        /// Credentials go only to this engine's WebClient; the request built in GetTotalSize does
        /// not receive them.
        /// </summary>
        public void SetCredential(string strName, string strPW)
        {
            _webClient.Credentials = new NetworkCredential(strName, strPW);
        }

        /// <summary>
        /// Accepts a server certificate only when no SSL policy error was reported.
        /// </summary>
        private static bool ValidateServerCertificate(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns the current length of _lastDownloadedFilePath, or 0 when it is missing or
        /// unreadable. A zero-length file also gives 0: no range is sent, and a full response then
        /// replaces the original through the copy path.
        /// </summary>
        private long GetLastDownloadedFileStartPosition()
        {
            long lLastPatchDownloadSize = 0;
            try
            {
                if (System.IO.File.Exists(this._lastDownloadedFilePath))
                {
                    FileStream fstream = System.IO.File.OpenRead(this._lastDownloadedFilePath);
                    lLastPatchDownloadSize = fstream.Length;
                    fstream.Close();
                }
            }
            catch (Exception)
            {
            }

            //we have to consider that a patch which downloaded size = 0
            return lLastPatchDownloadSize;
        }

        /// <summary>
        /// Opens the original for writing, seeks to its end and appends the side file in 512-byte
        /// chunks, then deletes the side file. Returns false when either file is missing or any I/O
        /// step throws.
        /// </summary>
        private bool FileMerge(string strLastDownloadedFile, string strResumeTempFile)
        {
            bool ret = false;
            long lLastPatchDownloadSize = 0;
            try
            {
                if (System.IO.File.Exists(strLastDownloadedFile) &&
                    System.IO.File.Exists(strResumeTempFile))
                {
                    FileStream fstream = System.IO.File.OpenWrite(strLastDownloadedFile);
                    lLastPatchDownloadSize = fstream.Length;
                    fstream.Seek(lLastPatchDownloadSize, SeekOrigin.Begin);
                    FileStream tempstream = System.IO.File.OpenRead(strResumeTempFile);
                    byte[] buffer = new byte[512];
                    int readCnt = 0;
                    readCnt = tempstream.Read(buffer, 0, 512);
                    while (readCnt > 0)
                    {
                        fstream.Write(buffer, 0, readCnt);
                        readCnt = tempstream.Read(buffer, 0, 512);
                    }

                    fstream.Close();
                    tempstream.Close();
                    System.IO.File.Delete(strResumeTempFile);


                    ret = true;
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        public delegate void AbortCheckEventHandler(object sender, AbortCheckEventArgs args);
        public delegate void PercentDoneEventHandler(object sender, PercentDoneEventArgs args);
    }
}
