namespace MetricsImprovementBL
{
    using System;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.IO;
    using System.IO.Compression;
    using MetricsImprovementAPI;
    using MetricsImprovementBL.MetricsWCF;
    using MiteVel.Utilities.KeyUtilities;
    using MiteVel.Utilities.VCUtilities;
    using MiteVel.Utilities.VCUtilities.Password;
    using WelbeLio.APIs;
    using WelbeLio.App;
    using WelbeLio.Metrics;

    /// <summary>
    /// Metrics Improvement switchboard for saving or uploading the PELVOVAN Care Metrics file.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMetricsSaveUpload))]
    public class MetricsUpload : MetricsBase, IMetricsSaveUpload
    {
        /// <summary>
        /// The current date time.
        /// </summary>
        private DateTime _currentDateTime = new DateTime();

        /// <summary>
        /// The formatted date time.
        /// </summary>
        private string _formattedDateTime;

        /// <summary>
        /// The metrics server status.
        /// </summary>
        private string _metricsServerStatus;

        /// <summary>
        /// Upload the Metrics.
        /// </summary>
        /// <param name="currentDateTime">The Current Date/Time.</param>
        public void UploadMetrics(DateTime currentDateTime)
        {
            try
            {
                // Only the agent service does the upload itself. Every other host starts that
                // service and forwards the call to it over the named pipe.
                if (AppCore.HostProcess == VCHostProcess.VCAgentService)
                {
                    _currentDateTime = currentDateTime;
                    // _formattedDateTime is set only on this path. TimeToUpload called directly,
                    // or through the service, leaves it null when the server-disabled cache is
                    // written.
                    _formattedDateTime = MetricsUtility.FormatDate(_currentDateTime);

                    this.DoUploadMetrics();
                }
                else
                {
                    // The proxy built on the next line is replaced inside WaitForEvent before it
                    // is ever opened.
                    VCCommonFunc.Instance.OpenVCAgentServic();
                    MetricsProxy instance = new MetricsProxy();
                    // This can block for up to about 50 seconds while the service starts. Any
                    // failure, including a timeout, is swallowed.
                    if (MetricsProxy.WaitForEvent(ref instance))
                    {
                        instance.UploadMetrics(currentDateTime);
                        instance.Close();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tests if its time to do an upload
        /// </summary>
        /// <param name="currentDateTime">The current date time.</param>
        /// <returns>true, if upload would be next, false otherwise.</returns>
        public bool TimeToUpload(DateTime currentDateTime)
        {
            // Besides checking, this call has side effects: it can delete reports, query the
            // server, and write the disabled cache.
            _currentDateTime = currentDateTime;
            return (this.UploadTimeExpired() && this.MetricsCollectionAllowed());
        }

        /// <summary>
        /// Check if upload is needed.
        /// </summary>
        /// <returns>true, if upload time expired, false otherwise.</returns>
        private bool UploadTimeExpired()
        {
            string forceUploadNow = VCCommonFunc.GetRegistryValue("UploadNow");
            string lastUploadDate = VCCommonFunc.GetRegistryValue("LastUploadDate");
            DateTime lastDateTime = DateTime.Now;

            try
            {
                DateTime dt;
                // The stored date must be in "yyyy/MM/dd" format, for example "2024/01/31". An
                // unparsable value leaves lastDateTime at now, which blocks the weekly trigger,
                // although the UploadNow flag still works.
                if (!string.IsNullOrEmpty(lastUploadDate) && DateTime.TryParseExact(lastUploadDate, "yyyy/MM/dd", MetricsUtility.USCulture, DateTimeStyles.None, out dt))
                {
                    lastDateTime = dt;
                }
            }
            catch (Exception)
            {
            }

            // An upload is due when UploadNow is "1", when there has been no upload yet, or when
            // more than 7 days have passed. For example, last 01/01 versus now 01/09 gives due.
            return forceUploadNow == "1" || string.IsNullOrEmpty(lastUploadDate) || lastDateTime.AddDays(7) < _currentDateTime;
        }

        /// <summary>
        /// Uploads any preexisting metrics file.
        /// </summary>
        private void UploadPreExistingMetricsFile()
        {
            try
            {
                if (Upload("VM", VCPathManager.MetricsFilePath))
                {
                    // The source file is deleted only after a successful upload, so the metrics
                    // survive a failure.
                    DeleteFile(VCPathManager.MetricsFilePath);

                    SetRegistryDate("LastUploadDate", _currentDateTime);

                    // The force flag is cleared only on success, so a forced upload keeps being
                    // requested until one succeeds.
                    VCCommonFunc.DeleteRegistryValue("UploadNow");
                }
                else
                {
                    // The retry date is used later by RetryTimeLimitPassed to delay the next
                    // attempt.
                    SetRetryDate(_currentDateTime);

                    // PELVOVAN Care retry upload on next startup.
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does the upload metrics.
        /// </summary>
        private void DoUploadMetrics()
        {
            // This repeats the full check here, even if the caller has already run TimeToUpload.
            if (TimeToUpload(_currentDateTime))
            {
                UploadPreExistingMetricsFile();
            }
        }

        /// <summary>
        /// Logs the call center data.
        /// </summary>
        private void LogCallCenterData()
        {
            var configMgr = AppCore.ApplicationService.GetInstanceOf<IConfigurationMgr>();
            // The parsed result is discarded, so this method only performs the network fetch.
            if (!configMgr.IsFeatureAvailable("CustomerCalls"))
            {
                return;
            }

            string serverURL = GetCallCenterServerURL();

            if (string.IsNullOrWhiteSpace(serverURL))
            {
                return;
            }

            string serverData = GetCallCenterDataFromServer(serverURL);

            if (string.IsNullOrWhiteSpace(serverData))
            {
                return;
            }
        }

        /// <summary>
        /// Gets the last upload date.
        /// </summary>
        /// <returns>Date of the last upload</returns>
        private DateTime GetLastUploadDate()
        {
            DateTime? lastUploadDate = GetRegistryDate("LastUploadDate");
            if (!lastUploadDate.HasValue)
            {
                // With no stored date, "now" stands in. As a result the six-month age check can
                // never trigger on a first run.
                lastUploadDate = this._currentDateTime;
            }
            return lastUploadDate ?? this._currentDateTime;
        }

        /// <summary>
        /// Gets the contact path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The Contact Xml path</returns>
        private string GetContactPath(string path)
        {
            string contactPath = string.Empty;

            // path is like C:\ProgramData\Sony\PELVOVAN Care\LangRegion\en-US_us\
            string region = string.Empty;
            // This is a case-insensitive search for the last "langregion". The suffix keeps its
            // trailing separator, which can produce a doubled backslash before Contacts.xml.
            int indexOfNlsFolder = path.LastIndexOf("langregion", StringComparison.CurrentCultureIgnoreCase);
            if (indexOfNlsFolder != -1)
            {
                // langregion\en-US_us\
                region = path.Substring(indexOfNlsFolder);
            }

            // C:\ProgramData\Sony\PELVOVAN Care\Contact\langregion\en-US_jp\Contacts.xml
            StringBuilder sb = new StringBuilder(VCPathManager.VCProgramDataPath);
            sb.Append("Contact\\");
            sb.Append(region);
            sb.Append("\\Contacts.xml");

            contactPath = sb.ToString();
            return contactPath;
        }

        /// <summary>
        /// Gets the call center server URL.
        /// </summary>
        /// <returns>The URL to call for data from the Call Center Server</returns>
        private string GetCallCenterServerURL()
        {
            // Get last upload date
            DateTime lastCall = GetLastUploadDate();

            // get model, serial, and date
            var uploadDateTime = _currentDateTime;

            string modelName = string.Empty;
            string serialNum = string.Empty;
            SystemInformationWrapper.Instance.GetModelName(ref modelName);
            SystemInformationWrapper.GetSerialNumber(ref serialNum);

            // Both the model and the serial number are needed to fill the URL template, so a
            // missing one aborts the lookup.
            if (string.IsNullOrEmpty(modelName) || string.IsNullOrEmpty(serialNum))
            {
                return null;
            }

            // Load Pack Contact File
            XMLWrapper xmlWrapper = new XMLWrapper();

            VCCommonFunc commonFn = VCCommonFunc.Instance;

            string path = GetContactPath(commonFn.LanguagePath);

            if (!xmlWrapper.LoadXmlFile(path))
            {
                return null;
            }

            // Get the Call Center server URL
            // pull the URL from the Alternate file based on the language (Support, Call Center, CM)
            xmlWrapper.FindChild2("SupportSection");

            if (!xmlWrapper.FindChild2("CallCenter"))
            {
                return null;
            }

            string url = xmlWrapper.Content;
            string decryptedStr = string.Empty;

            // The stored URL is encrypted. If decryption fails, the string stays empty and the
            // method returns null below.
            Aes.DecryptString(url, ref decryptedStr);
            url = decryptedStr.TrimStart("\r\n".ToCharArray()); // strip the leading CR LF characters from the file
            // TrimStart(null) removes all leading Unicode whitespace.
            url = url.TrimStart(null); // strip Unicode formatted Space

            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // The range runs from the last upload to now, both formatted as MM-dd-yyyy in the US
            // culture.
            string url_date = lastCall.ToString("MM-dd-yyyy", MetricsUtility.USCulture);
            string url_date2 = uploadDateTime.ToString("MM-dd-yyyy", MetricsUtility.USCulture);

            // Substitute the model, serial, and dates into the URL string
            StringBuilder sb = new StringBuilder(url);
            sb.Replace("[ModelNumber]", modelName);
            sb.Replace("[SerialNumber]", serialNum);
            sb.Replace("[startDate]", url_date);
            sb.Replace("[endDate]", url_date2);
            url = sb.ToString();

            return url;
        }

        /// <summary>
        /// Gets the call center data from server.
        /// </summary>
        /// <param name="url">The URL for the XML file to download data from</param>
        /// <returns>The XML data in string format from the Server call</returns>
        private string GetCallCenterDataFromServer(string url)
        {
            string serverData = string.Empty;
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // The callback is process-wide. The previous one is saved and restored in the finally
            // block, but other requests running meanwhile see the replacement.
            RemoteCertificateValidationCallback tempCertCallBack = ServicePointManager.ServerCertificateValidationCallback;
            Uri uri = new Uri(url);

            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            }

            try
            {
                HttpWebRequest request;
                HttpWebResponse response;
                Stream dataStream;
                StreamReader readr;

                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.KeepAlive = false;
                request.UserAgent = MetricsUtility.UserAgent;

                request.Credentials = new NetworkCredential("<METRICS_USERNAME>", PasswordManager.GetNetworkPassword());
                response = (HttpWebResponse)request.GetResponse();
                dataStream = response.GetResponseStream();

                readr = new StreamReader(dataStream);
                serverData = readr.ReadToEnd();
                response.Close();
                readr.Dispose();
            }
            catch
            {
                return null;
            }
            finally
            {
                // restore to original
                ServicePointManager.ServerCertificateValidationCallback = tempCertCallBack;
            }

            // Validate XML server data
            XMLWrapper xmlUtil = new XMLWrapper();
            // Only a CustomerCalls root with at least one child counts as valid data; anything
            // else yields null.
            if (!xmlUtil.LoadXml(serverData))
            {
                return null;
            }

            if (xmlUtil.Tag != "CustomerCalls")
            {
                return null;
            }

            if (xmlUtil.NumChildren == 0)
            {
                return null;
            }

            return serverData;
        }

        /// <summary>
        /// Validates the server certificate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The X-509 Chain.</param>
        /// <param name="sslPolicyErrors">The SSL Policy errors.</param>
        /// <returns>True if no SSL Policy errors were detected (validates configuration)</returns>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None);
        }

        /// <summary>
        /// Uploads the specified filename.
        /// </summary>
        /// <param name="prependName">Name that must be prepended to filename.</param>
        /// <param name="fileName">The metrics file to upload.</param>
        /// <returns>true if uploaded, false otherwise.</returns>
        private bool Upload(string prependName, string fileName)
        {
            string zipFile = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(MetricsGUID))
                {
                    return false; // nothing to upload with
                }

                // For example: VM_240131_1405_6583..._4B43.zip, with the GUID's hyphens replaced
                // by underscores.
                string uploadFileName = _currentDateTime.ToString("yyMMdd_HHmm_", MetricsUtility.USCulture) +
                    MetricsGUID.Replace("-", "_") + ".zip";

                if (!string.IsNullOrEmpty(prependName))
                {
                    uploadFileName = prependName + "_" + uploadFileName;
                }

                // Get the temp path for the compressed file ...
                //
                string dirPath = Path.GetDirectoryName(fileName);
                // The zip is written next to the source file and removed in the finally block
                // whatever the outcome.
                zipFile = Path.Combine(dirPath, uploadFileName);

                // Compress the data to a temp zip file ...
                if (!CompressData(fileName, zipFile))
                {
                    return false;
                }

                // Now, upload the compressed data ...
                //
                MetricsImprovementWrapper.Initialize("PELVOVAN Care");
                // The status code 0 alone means success.
                int statusCode = MetricsImprovementWrapper.MiteVelIntelUpload("PELVOVAN Care", zipFile, "https://metrics.example:443/upload", "PELVOVAN Care 6.0", "<METRICS_USERNAME>", PasswordManager.GetNetworkPassword());

                if (statusCode != 0)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // delete temp zip file ...
                //
                DeleteFile(zipFile);
            }

            return true;
        }

        /// <summary>
        /// Zips the specified file and store it to a temporary zip file.
        /// </summary>
        /// <param name="file">Source file to zip.</param>
        /// <param name="outputFile">Zip file name and full path.</param>
        /// <returns>true if compressed, false otherwise.</returns>
        private static bool CompressData(string file, string outputFile)
        {
            bool bReturn = false;

            // ensure outputFile is not simply a name - has to be an absolute path:
            //
            string dir = Path.GetDirectoryName(outputFile);
            // GetDirectoryName returns empty for a bare file name, so this check does not reject
            // it.
            if ((dir.CompareTo(".") != 0) && (dir.CompareTo("..") != 0))
            {
                // Delete any existing zip file ...
                //
                DeleteFile(outputFile);

                // Compress the file ...
                //
                byte[] dataZip = ZipStringToArray(File.ReadAllText(file));
                NativeMethods.CreateAndWriteFile(dataZip, outputFile);

                bReturn = true;
            }

            return bReturn;
        }

        /// <summary>
        /// Zips the string for upload.
        /// </summary>
        /// <param name="value">The string to zip.</param>
        /// <returns>The gzip array data ready for disk</returns>
        private static byte[] ZipStringToArray(string value)
        {
            // Each char becomes 4 little-endian bytes of its code value, not UTF-8. A 10-char text
            // gives 40 bytes before gzip. The server has to decode the same way.
            byte[] buffer = new byte[value.Length * 4];
            int index = 0;
            foreach (char c in value.ToCharArray())
            {
                byte[] tempByt = BitConverter.GetBytes(Convert.ToInt32(c));
                buffer[index++] = tempByt[0];
                buffer[index++] = tempByt[1];
                buffer[index++] = tempByt[2];
                buffer[index++] = tempByt[3];
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // leaveOpen is true, so the stream is still readable after the gzip footer is
                // flushed when zipStream is disposed.
                using (var zipStream = new GZipStream(stream, CompressionMode.Compress, true))
                {
                    zipStream.Write(buffer, 0, buffer.Length);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Determines whether [is metrics collection allowed].
        /// </summary>
        /// <returns>
        /// true if [is metrics collection allowed]; otherwise, false.
        /// </returns>
        private bool MetricsCollectionAllowed()
        {
            // The order matters. Short-circuiting means the region query and the report deletions
            // run only when the earlier checks pass, and the checks that can delete run after the
            // cheap flag checks.
            return MetricsEnabled()
                && RetryTimeLimitPassed(_currentDateTime)
                && !CachedServerDisabledUpload(_currentDateTime)
                && UploadEnabledForRegion()
                && !ExceededMaxUploadPeriod()
                && !IsOldMetricsFile();
        }

        /// <summary>
        /// Determines whether [is metrics enabled].
        /// </summary>
        /// <returns>
        /// true if [is metrics enabled]; otherwise, false.
        /// </returns>
        private bool MetricsEnabled()
        {
            return MetricsImprovementWrapper.IsEnabled();
        }

        /// <summary>
        /// Determines whether [is old metrics file].
        /// </summary>
        /// <returns>
        /// true if [is old metrics file]; otherwise, false.
        /// </returns>
        private bool IsOldMetricsFile()
        {
            bool isOld = false;

            // Data older than six months since the last upload is discarded and no upload happens.
            DateTime lastUploadDate = GetLastUploadDate().AddMonths(6);
            if (lastUploadDate < _currentDateTime)
            {
                DeleteIntelReports();
                isOld = true;
            }

            return isOld;
        }

        /// <summary>
        /// Determines whether [is exceeded max upload period]
        /// </summary>
        /// <returns>
        /// true if [is exceeded max upload period]; otherwise, false.
        /// </returns>
        private bool ExceededMaxUploadPeriod()
        {
            if (ExceededMaxUploadPeriod(_currentDateTime))
            {
                DeleteIntelReports();
                return true;
            }

            return false;
        }

        /// <summary>
        /// This can be down upstream from the main caller
        /// </summary>
        /// <returns>true if upload enabled in the current region, false otherwise.</returns>
        private bool UploadEnabledForRegion()
        {
            try
            {
                _metricsServerStatus = GetMetricsServerStatus();

                // A null status throws, and the catch then allows the upload. Only "disable",
                // matched case-insensitively, blocks it.
                if (_metricsServerStatus.Equals("disable", StringComparison.OrdinalIgnoreCase))
                {
                    DeleteIntelReports(); // delete all reports
                    SetServerDisabledUploadCache(_formattedDateTime);
                    return false;
                }
            }
            catch
            {
            }

            return true;
        }
    }
}
