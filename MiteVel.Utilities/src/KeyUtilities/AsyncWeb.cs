/*
 * Runs FTP/HTTP downloads and uploads on a background thread while the calling thread blocks until
 * the transfer ends, then returns S_OK, E_FAIL or E_TIMEOUT. The worker thread starts the
 * WebClient transfer, then every heartbeatMs raises OnAbortCheck so a subscriber can cancel it.
 * The WebClient completed handlers record the outcome and release the caller through finishEvent.
 * Progress handlers raise OnPercentDone and refresh the last-activity time. A one-second timer
 * cancels the transfer once 60 seconds pass with no progress. Both transfers share one WebClient
 * and one set of flag fields, so each instance runs one transfer at a time; HttpsDownload is a
 * separate blocking path that saves an HTTPS response as XML.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Timers;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// Provides user-defined arguments for the periodic abort check event.
    /// </summary>
    public class AbortCheckEventArgs : EventArgs
    {
        /// <summary>
        /// A fresh instance is created for every poll, so Abort starts false each heartbeat and
        /// must be set again by the subscriber.
        /// </summary>
        private bool abort;

        #region Public Properties

        /// <summary>
        /// Get and Set the value of the abort indicator
        /// </summary>
        /// <value>true if operation is to be aborted</value>
        public bool Abort
        {
            get { return abort; }
            set { abort = value; }
        }
        #endregion

    } 

    /// <summary>
    /// Percent done.
    /// </summary>
    public class PercentDoneEventArgs : EventArgs
    {
        private bool abort;
        private int percentDone;

        #region Public Properties
        /// <summary>
        /// Initializes the arguments with the current percentage of operation complete.
        /// </summary>
        /// <param name="pctDone">percent complete</param>
        public PercentDoneEventArgs(int pctDone)
        {
            percentDone = pctDone;
        }

        /// <summary>
        /// AsyncWeb only raises these arguments and reads nothing back from them.
        /// </summary>
        public bool Abort
        {
            get { return abort; }
            set { abort = value; }
        }

        public int PercentDone
        {
            get { return percentDone; }
        }
        #endregion
    }


    /// <summary>
    /// Provides a simple asynchronous wrapper around the WebClient.
    /// </summary>
    public class AsyncWeb
    {
        #region AsyncWeb PUBLIC DELEGATES ************************************************************

        /// <summary>
        /// Subscribers set args.Abort to true to have the running transfer cancelled on the next
        /// heartbeat.
        /// </summary>
        public delegate void AbortCheckEventHandler(object sender, AbortCheckEventArgs args);

        // event made public... subscribe to get notified
        public event AbortCheckEventHandler OnAbortCheck;

        /// <summary>
        /// Raised from the WebClient progress events, so handlers run on whatever thread WebClient
        /// uses to report progress.
        /// </summary>
        public delegate void PercentDoneEventHandler(object sender, PercentDoneEventArgs args);

        // event made public... subscribe to get notified
        public event PercentDoneEventHandler OnPercentDone;

        #endregion PUBLIC DELEGATES *************************************************************

        // Summary:
        //     The operation successfully.
        public const Int32 S_OK = 0;

        // Summary:
        //     The operation faild.
        public const Int32 E_FAIL = 1;

        // Summary:
        //     The operation was timeouted.
        public const Int32 E_TIMEOUT = 2;

        // Summary:
        //     maximum download time (Unit: sec).
        private const int TIMEOUT = 60;


        #region AsyncWebWrapper PUBLIC PROPERTIES ******************************************************

       /// <summary>
        /// Gets and sets HeartBeatMilliseconds
        /// </summary>
        /// <value>Milliseconds between updates</value>
        public int heartbeatMs
        {
            // Zero or a negative value skips the polling loop, so OnAbortCheck is never raised and
            // only the completed event or the timeout ends the transfer.
            get { return m_iHeartbeatMs; }
            set { m_iHeartbeatMs = value; }
        }

        #endregion PUBLIC PROPERTIES ************************************************************

        #region ActiveWebClient CLASS **********************************************

        /// <summary>
        /// Active web client for Download in FTP/HTTP
        /// </summary>
        internal class ActiveWebClient : WebClient
        {
            // Overridden GetWebRequest method
            // Request the connection type dynamicly.
            protected override WebRequest GetWebRequest(Uri address)
            {
                // FTP requests use active mode and binary transfer, matching the settings
                // GetTotalSize uses for its SIZE request.
                if (address.Scheme == Uri.UriSchemeFtp)
                {
                    FtpWebRequest request = (FtpWebRequest)base.GetWebRequest(address);
                    request.UsePassive = false;
                    request.UseBinary = true;
                    return request;
                }

                // Every non-FTP address must yield an HttpWebRequest, or this cast throws.
                HttpWebRequest httpRequest = (HttpWebRequest)base.GetWebRequest(address);
                return httpRequest;
            }
        }

        #endregion ActiveWebClient CLASS ********************************************

        /// <summary>
        /// Default polling interval: the worker checks for abort and timeout every 100 ms.
        /// </summary>
        private Int32 m_iHeartbeatMs = 100;
        /// <summary>
        /// Fires every second while a transfer runs; the 60-second limit is measured against
        /// tLastTime, so a stall is detected between 60 and 61 seconds after the last progress.
        /// </summary>
        private System.Timers.Timer m_Timer = new System.Timers.Timer(1000);
        private bool m_bFinishDownload;
        private bool m_bDownloadSuccess;
        private bool m_bFinishUpload;
        private bool m_bUpLoadSuccess;
        private bool m_bTimeOut;
        /// <summary>
        /// tLastTime is reset when a transfer starts and on each progress event; the timer compares
        /// the current time against it.
        /// </summary>
        private DateTime tNowTime = DateTime.Now;
        private DateTime tLastTime = DateTime.Now;
        /// <summary>
        /// Expected FTP download size from GetTotalSize, used to compute the percentage; 0 when the
        /// size could not be read.
        /// </summary>
        private Int64 m_lTotalSize;
        /// <summary>
        /// Credentials set with SetCredential stay on this client for later transfers.
        /// </summary>
        private ActiveWebClient webClient;
        /// <summary>
        /// Auto-reset, so each Set releases exactly one waiting Download or Upload call and then
        /// closes again.
        /// </summary>
        private AutoResetEvent finishEvent;
        /// <summary>
        /// Set by Download so the progress handler can tell FTP from HTTP; Upload uses its own
        /// local Uri instead.
        /// </summary>
        private Uri uri;

        /// <summary>
        /// Handlers are wired once here, so every later call reuses the same client, event and
        /// timer.
        /// </summary>
        public AsyncWeb()
	    {
            webClient = new ActiveWebClient();
            finishEvent = new AutoResetEvent(false);

            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            webClient.UploadFileCompleted += new UploadFileCompletedEventHandler(webClient_UploadFileCompleted);
            webClient.UploadProgressChanged += new UploadProgressChangedEventHandler(webClient_UploadProgressChanged);

            m_Timer.Elapsed += new ElapsedEventHandler(webClient_Timeout);
            m_Timer.AutoReset = true;

	    }

        /// <summary>
        /// Event handler by the timeout.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void webClient_Timeout(object sender, ElapsedEventArgs e)
        {
            // Subtracting the tick counts of the two times gives the idle time in seconds; for
            // example, last progress at 10:00:00 and a tick at 10:01:00 gives 60, which reaches
            // TIMEOUT.
            tNowTime = DateTime.Now;
            TimeSpan ts_Now = new TimeSpan(tNowTime.Ticks);
            TimeSpan ts_Last = new TimeSpan(tLastTime.Ticks);
            if ((ts_Now.TotalSeconds - ts_Last.TotalSeconds) >= AsyncWeb.TIMEOUT)
            {
                // The flag is set before cancelling so that, once the cancelled transfer
                // completes, Download or Upload reports E_TIMEOUT instead of E_FAIL.
                m_bTimeOut = true;
                webClient.CancelAsync();
            }
        }

        /// <summary>Event handler called when the download is complete</summary>
        public void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Only a completion with no error counts as success; cancelled and failed completions
            // both leave the flag false.
            if (e.Error == null)
            {
                m_bDownloadSuccess = true;
            }
            else if (e.Cancelled)
            {
                m_bDownloadSuccess = false;
            }
            else
            {
                m_bDownloadSuccess = false;
            }
            // Stops the timeout timer before waking the caller, so a late tick cannot cancel the
            // next transfer.
            m_Timer.Enabled = false;
            m_bFinishDownload = true;
            // Wakes the caller blocked in Download or Upload; it reads m_bDownloadSuccess only
            // after this.
            finishEvent.Set();
        }

        /// <summary>Event handler called while download is progressing</summary>
        public void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Starts at 0 so a failed calculation still reports a percentage.
            PercentDoneEventArgs Args = new PercentDoneEventArgs(0);
            if (uri.Scheme == Uri.UriSchemeFtp)
            {
                try
                {
                    // For FTP, the size from the earlier SIZE request is preferred, because
                    // WebClient may not know the total for an FTP download.
                    if (m_lTotalSize != 0)
                    {
                        // For example, 512 bytes received of 2048 gives 512 * 100 / 2048 = 25
                        // percent.
                        Args = new PercentDoneEventArgs((int)(e.BytesReceived * 100 / m_lTotalSize));
                    }
                    else
                    {
                        // If both totals are 0, this integer division throws
                        // DivideByZeroException, which the catch turns into 0 percent.
                        Args = new PercentDoneEventArgs((int)(e.BytesReceived * 100 / e.TotalBytesToReceive));
                    }
                }
                catch (Exception)
                {
                    Args = new PercentDoneEventArgs(0);
                }
            }
            else
            {
                // HTTP transfers use WebClient's own percentage.
                Args = new PercentDoneEventArgs(e.ProgressPercentage);
            }
            if (OnPercentDone != null)
            {
                OnPercentDone(sender, Args);
            }

            // Any progress, even without a percentage change, counts as activity and holds off the
            // 60-second timeout.
            tLastTime = DateTime.Now;

        }

        /// <summary>
        /// Upload progress uses WebClient's percentage for every scheme and refreshes the timeout
        /// clock the same way as downloads.
        /// </summary>
        public void webClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            PercentDoneEventArgs Args = new PercentDoneEventArgs(e.ProgressPercentage);

            if (OnPercentDone != null)
            {
                OnPercentDone(sender, Args);
            }

            tLastTime = DateTime.Now;

        }


        /// <summary>
        /// Mirrors the download completion handler but writes the upload flags; it is what ends the
        /// upload polling loop.
        /// </summary>
        public void webClient_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                m_bUpLoadSuccess = true;
            }
            else if (e.Cancelled)
            {
                m_bUpLoadSuccess = false;
            }
            else
            {
                m_bUpLoadSuccess = false;
            }
            m_Timer.Enabled = false;
            m_bFinishUpload = true;
            finishEvent.Set();
        }

        /// <summary>
        /// Blocking HTTPS GET whose body is parsed as XML and saved to fileName; returns true only
        /// when every step succeeds, and false on empty arguments or any exception.
        /// </summary>
        public bool HttpsDownload(string url, string fileName)
        {
            bool result = false;

            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(fileName))
                return result;


            try{
                // fileName must contain a backslash; without one, index is -1, Substring throws,
                // and the catch returns false.
                int index = fileName.LastIndexOf("\\");
                string fileLocation = fileName.Substring(0, index);
                if (!Directory.Exists(fileLocation))
                    Directory.CreateDirectory(fileLocation);

                // This sets the process-wide validation callback in ServicePointManager, so it
                // also applies to other HTTPS requests in the application.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);

                // Set request mode
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.KeepAlive = false;

                // Get response
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                // Get response stream
                Stream rs = response.GetResponseStream();
                // The whole body is read into memory as text, because XMLWrapper loads XML from a
                // string.
                StreamReader sr = new StreamReader(rs);
                string responseString = sr.ReadToEnd();

                // The response is closed before parsing, so the connection is released even if the
                // XML turns out to be invalid.
                response.Close();
                sr.Dispose();

                // Load and save XML.
                XMLWrapper objXMLWrapper = new XMLWrapper();
                // A body that is not well-formed XML throws here and the method returns false; no
                // file is written in that case.
                objXMLWrapper.LoadXml(responseString);
                objXMLWrapper.SaveXml(fileName);

                result = true;
            }
            catch (Exception) { }

            return result;
        }

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors reports no chain, name or
        /// availability problem.
        /// </summary>
        private static bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Download
        /// </summary>
        /// <param name="url">
        /// FTP/HTTP URL
        /// </param>
        /// <param name="fileName">
        /// The file name path which you download
        /// </param>
        /// <returns>
        /// MiteVel.Utilities.KeyUtilities.AsyncWeb.S_OK                 Sussceed
        /// MiteVel.Utilities.KeyUtilities.AsyncWeb.E_FAIL               Faild
        /// MiteVel.Utilities.KeyUtilities.AsyncWeb.E_TIMEOUT            Timeout
        /// </returns>
        public int Download(string url, string filename)
        {
            // Any path that does not reach the success branch ends as E_FAIL, or as E_TIMEOUT when
            // the timer fired.
            const int DEF_RESULT = 1;
            int result = DEF_RESULT;
            Boolean bSucceedResult = false;

            // The flags are reset first, so a timeout or success from a previous call cannot leak
            // into this result.
            m_bTimeOut = false;
            m_bDownloadSuccess = false;

            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(filename))
            {
                // The transfer runs on a separate thread so that this thread can block on
                // finishEvent while the worker polls for abort and timeout.
                ThreadStart threadDelegate = new ThreadStart(delegate
                {
                    m_bFinishDownload = false;

                    try
                    {
                        uri = new Uri(url);
                        // The size is fetched before the download starts, so the progress handler
                        // can compute FTP percentages from it.
                        m_lTotalSize = GetTotalSize(uri);

                        // Returns at once; the outcome arrives through
                        // webClient_DownloadFileCompleted.
                        webClient.DownloadFileAsync(uri, filename);
                        tLastTime = DateTime.Now;
                        // The timer is enabled only after tLastTime is reset, so the 60 seconds
                        // count from the start of this transfer.
                        m_Timer.Enabled = true;

                        // Periodically check to see what the state of the transfer is
                        if (m_iHeartbeatMs > 0)
                        {
                            // The loop ends when the completed handler sets m_bFinishDownload, or
                            // when a timeout is seen below.
                            while (!m_bFinishDownload)
                            {
                                Thread.Sleep(m_iHeartbeatMs);
                                AbortCheckEventArgs args = new AbortCheckEventArgs();
                                if (OnAbortCheck != null) { OnAbortCheck(this, args); }
                                // Cancelling does not end the loop directly; the completed handler
                                // that follows sets the finish flag and wakes the caller.
                                if (args.Abort)
                                {
                                    webClient.CancelAsync();
                                }

                                // After a timeout the loop ends here; the caller is woken by
                                // WebClient's completed event once the cancelled transfer finishes.
                                if (m_bTimeOut)
                                {
                                    m_bDownloadSuccess = false;
                                    m_Timer.Enabled = false;
                                    m_bFinishDownload = true;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A failure before the transfer starts, such as a bad URL, never raises
                        // the completed event, so the caller is woken here with a failed result.
                        m_bDownloadSuccess = false;
                        m_bFinishDownload = false;
                        finishEvent.Set();
                    }
                });
                Thread downloadThread = new Thread(threadDelegate);
                downloadThread.Start();


                // Blocks until either the completed handler or the worker's catch block signals.
                finishEvent.WaitOne();
                bSucceedResult = m_bDownloadSuccess;

                // A partial or failed file is removed, so the target path exists only after a
                // successful download.
                if (!bSucceedResult)
                {
                    if (File.Exists(filename) == true)
                    {
                        File.Delete(filename);
                    }
                }

            }

            // With empty arguments the transfer is skipped, and this also reports E_FAIL.
            if (false == bSucceedResult)
            {
                result = E_FAIL;
                if (m_bTimeOut)
                {
                    result = E_TIMEOUT;
                }
            }
            else
            {
                result = S_OK;   //Download Success
            }

            return result;
        }

        /// <summary>
        /// Returns the byte count the server reports for the resource, or 0 on any exception.
        /// </summary>
        public Int64 GetTotalSize(Uri uri)
        {
            Int64 size = 0;

            try
            {
                if (uri.Scheme == Uri.UriSchemeFtp)
                {
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
                    // The size query always logs in anonymously and ignores credentials set with
                    // SetCredential.
                    request.Credentials = new NetworkCredential("anonymous", string.Empty);
                    request.UsePassive = false;
                    request.UseBinary = true;
                    // The raw FTP SIZE command; the server's answer is exposed through
                    // ContentLength.
                    request.Method = "SIZE";
                    WebResponse response = request.GetResponse();
                    size = response.ContentLength;
                    response.Close();
                }
                else
                {
                    // For HTTP, the request is a plain GET whose response is closed unread, so
                    // only the headers are used.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                    WebResponse response = request.GetResponse();
                    size = response.ContentLength;
                    response.Close();
                }
            }
            catch (Exception) { }

            return size;
        }

        /// <summary>
        /// Upload
        /// </summary>
        /// <param name="url">The url which you ready for upload.</param>
        /// <param name="filename">The file name which you like to upload.</param>
        /// <returns>
        /// MiteVel.Utilities.KeyUtilities.AsyncWeb.S_OK                 Sussceed
        /// MiteVel.Utilities.KeyUtilities.AsyncWeb.E_FAIL               Faild
        /// MiteVel.Utilities.KeyUtilities.AsyncWeb.E_TIMEOUT            Timeout
        /// </returns>
        public int Upload(string url, string filename)
        {
            // Same result rules as Download, except that a failed upload leaves no local file to
            // delete.
            const int DEF_RESULT = E_FAIL;
            int result = DEF_RESULT;
            Boolean bSucceedResult = false;

            // Resets the flags left over from any earlier transfer on this instance.
            m_bTimeOut = false;
            m_bUpLoadSuccess = false;

            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(filename))
            {
                ThreadStart threadDelegate = new ThreadStart(delegate
                {
                    m_bFinishUpload = false;

                    try
                    {
                        // A local Uri is used here, so the uri field keeps the value from the last
                        // Download.
                        Uri uri = new Uri(url);
                        webClient.UploadFileAsync(uri, filename);
                        tLastTime = DateTime.Now;
                        m_Timer.Enabled = true;

                        #region Upload
                        // Periodically check to see what the state of the transfer is
                        if (m_iHeartbeatMs > 0)
                        {
                            // There is no timeout check in this loop; after the timer cancels, the
                            // completed handler sets m_bFinishUpload and the loop ends.
                            while (!m_bFinishUpload)
                            {
                                Thread.Sleep(m_iHeartbeatMs);
                                AbortCheckEventArgs args = new AbortCheckEventArgs();
                                if (OnAbortCheck != null) { OnAbortCheck(this, args); }
                                if (args.Abort)
                                {
                                    webClient.CancelAsync();
                                }
                            }
                        }
                        #endregion Upload

                    }
                    catch (Exception)
                    {
                        // As in Download, this wakes the caller when the upload could not be
                        // started.
                        m_bUpLoadSuccess = false;
                        m_bFinishUpload = false;
                        finishEvent.Set();
                    }
                });
                Thread downloadThread = new Thread(threadDelegate);
                downloadThread.Start();

                // Waits for the completed handler or the catch block; m_bTimeOut, set by the
                // timer, then decides between E_TIMEOUT and E_FAIL.
                finishEvent.WaitOne();
                bSucceedResult = m_bUpLoadSuccess;

            }

            if (false == bSucceedResult)
            {
                result = E_FAIL;
                if (m_bTimeOut)
                {
                    result = E_TIMEOUT;
                }
            }
            else
            {
                result = S_OK;   //Upload Success
            }

            return result;
        }

        /// <summary>
        /// Replaces WebRequest.DefaultWebProxy, a static value, so the proxy applies to every
        /// request in the process that uses the default proxy.
        /// </summary>
        public void SetProxy(String strProxy, String strName, String strPW)
        {
            WebRequest.DefaultWebProxy = new WebProxy(strProxy)
            {
                Credentials = new NetworkCredential(strName, strPW)
            };
        }

        /// <summary>
        /// Applies only to transfers through webClient; GetTotalSize and HttpsDownload use their
        /// own requests.
        /// </summary>
        public void SetCredential(String strName, String strPW)
        {
            webClient.Credentials = new NetworkCredential(strName, strPW);
        }
    }
}
