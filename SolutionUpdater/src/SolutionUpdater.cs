/*
 * Refreshes the local knowledge store and its scripts from an update server, staging everything in
 * temporary copies before the live data is replaced. Update is the single entry point: it fills
 * two KnowledgeAndScripts path holders, resolves the service URL, asks the service for a knowledge
 * cab URL, downloads and signature-checks the cab, expands it, then downloads each script listed
 * by the temporary holder into a sibling TMP folder. The live files are deleted and the staged
 * scripts folder and cab moved in only when script decryption and signature checks pass. Each
 * branch of Update schedules the next check through UpdateConfigMgr and then clears the staging
 * folders. ScriptsURL is derived from KnowledgeURL, so the knowledge download has to run before
 * the script downloads.
 */
using System;
using System.Collections.Generic;
using VDS.RDF;
using VDS.RDF.Parsing;
using VDS.RDF.Storage;
using VDS.RDF.Query;
using Solution.ServiceCore.LogEntries;
using Solution.ServiceCore;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Verify;

using System.Net;

namespace Solution.Updater
{
    /// <summary>
    /// KnowledgeURL, ScriptsURL and the script list are kept in fields between the steps of Update,
    /// so those steps share state through the instance rather than through parameters.
    /// </summary>
    public class SolutionUpdater
    {
        #region public data members
        /// <summary>
        /// Must be set before Update runs, because every log call in this class uses it directly
        /// with no null check.
        /// </summary>
        public Solution.Types.Logger.LoggerEx Logger { get; set; }
        /// <summary>
        /// When empty, GetUpdateURL fills it from the contacts reader. GetKnowledgeUrl then uses it
        /// as the base of its query string.
        /// </summary>
        public String ServiceURL { get; set; }
        /// <summary>
        /// Holds the whole response body of the knowledge service. An empty value means nothing is
        /// downloaded on this run.
        /// </summary>
        private String KnowledgeURL { get; set; }
        /// <summary>
        /// Always the folder part of a knowledge URL followed by "Scripts/". For example,
        /// a/b/ks.cab gives a/b/Scripts/.
        /// </summary>
        private String ScriptsURL { get; set; }
        #endregion

        #region protected data members

        // We must turtle the knowledgestore file
        protected VDS.RDF.Parsing.TurtleParser TurtleParser = new TurtleParser();
        #endregion

        #region private data members
        // We must have 2 seperate copies of the knowledge, a) current and, b) temporary
        private readonly Solution.Updater.KnowledgeAndScripts _current = new Solution.Updater.KnowledgeAndScripts();
        /// <summary>
        /// Staging paths: each folder is the live folder's path with "TMP" appended as text. Its
        /// Version is checked after the cab has been expanded.
        /// </summary>
        private readonly Solution.Updater.KnowledgeAndScripts _temp = new Solution.Updater.KnowledgeAndScripts();
        /// <summary>
        /// Filled by UpdateTempScripts and read again by ExtractScriptFile. If the script step
        /// never runs, the list stays empty and ExtractScriptFile refuses the swap.
        /// </summary>
        List<ScriptDownloadData> _scriptList = new List<ScriptDownloadData>();
        #endregion

        // Solution Exchange calls this function
        #region public functions
        public void Update()
        {
            // 1. Update the wrappers objects with temporary data 
            if (InitializeCurrentAndTempWrappers())
            {
                // 2. Service URL
                if (GetUpdateURL())   // Lets not worry about what type of version to check.
                {
                   // 1. Check to see if there is newer knowledge
                    KnowledgeURL = string.Empty;
                    // Sends the live store's version and the user language. The result is empty
                    // after any exception, a non-OK status or a null response stream.
                    KnowledgeURL = GetKnowledgeUrl(_current.Version, UserContextHelper.Language);

                    // 2. Get Knowledge, fail if we can not determine the knowledge url
                    if (String.IsNullOrWhiteSpace(KnowledgeURL))
                    {
                        // We will try updating again the next the scheduled
                        // 1) could not determine the file url,
                        // 2) could not connect with the server to get URL
                        // 3) no new version on the server.
                        (new UpdateConfigMgr()).SaveNextUpdateTimeAfterDownloaded();
                    }
                    else 
                    {
                        // The && short-circuits, so scripts are fetched only after the knowledge
                        // download succeeds. That download sets ScriptsURL and produces the
                        // temporary data that lists the scripts. A failure takes the shorter
                        // failed-update interval.
                        if ( this.UpdateTempKnowledge() && this.UpdateTempScripts())
                        {
                            // check script integrity before replacing the current data
                            if (this.ExtractScriptFile())
                                this.ReplaceCurrentDataWithTempData();

                            // update succeeded, save the next update time
                            (new UpdateConfigMgr()).SaveNextUpdateTimeAfterDownloaded();
                        }
                        else
                        {
                            (new UpdateConfigMgr()).SaveNextUpdateTimeAfterDownloaded(false);
                        }
                    }
                }
                else
                {
                    (new UpdateConfigMgr()).SaveNextUpdateTimeAfterDownloaded();
                }
            }
            else
            {
                (new UpdateConfigMgr()).SaveNextUpdateTimeAfterDownloaded();
            }

            // Runs after every branch. After a successful swap the moved scripts folder is already
            // gone, so this clears whatever staging remains.
            DeleteAllDownloadedFiles();
        }
        #endregion

        #region private functions

        /// <summary>
        /// Returns false only if one of the helper lookups throws. The temp folders are
        /// text-appended siblings: C:\KS becomes C:\KSTMP. If the configured folder ends with a
        /// separator, C:\KS\ becomes C:\KS\TMP, a child folder instead.
        /// </summary>
        private bool InitializeCurrentAndTempWrappers()
        {
            bool output = false;

            try
            {
                _current.KnowledgeFile = KnowledgeStoreFileHelper.FullFilePath(UserContextHelper.Language);
                _current.KnowledgeFolder = ConfigHelper.KnowledgeStoreFolder;
                _current.CabFile = KnowledgeStoreFileHelper.FullCabFilePath(UserContextHelper.Language);
                _current.CabDirectory = ConfigHelper.KnowledgeStoreFolder;

                // The temp cab and the expanded .ttl share this one directory. Expanding the cab
                // here therefore puts the knowledge file exactly where
                // DownloadKnowledgeToTempKnowledge looks for it.
                _temp.CabDirectory = String.Format("{0}TMP", ConfigHelper.KnowledgeStoreFolder);
                _temp.CabFile = System.IO.Path.Combine(_temp.CabDirectory, String.Format("KnowledgeStore.{0}.cab", UserContextHelper.Language));
                _temp.KnowledgeFile = System.IO.Path.Combine(_temp.CabDirectory, String.Format("KnowledgeStore.{0}.ttl", UserContextHelper.Language));

                _current.ScriptsDirectory = ConfigHelper.ScriptsFolder;
                _temp.ScriptsDirectory = String.Format("{0}TMP", ConfigHelper.ScriptsFolder);

                output = true;
            }
            catch
            {
            }

            return output;
        }

        /// <summary>
        /// A preset ServiceURL is kept as it is. Otherwise the update server address is read from
        /// ContactsReader and cached in ServiceURL for the later query strings.
        /// </summary>
        private bool GetUpdateURL()
        {
            bool result = !String.IsNullOrEmpty(ServiceURL);

            if (!result)
            {
                ContactsReader contactReader = new ContactsReader
                          {
                              Logger = Logger
                          };
                ServiceURL = contactReader.GetUpdateServerUrl();
                result = !String.IsNullOrEmpty(ServiceURL);
            }

            if (!result)
            {
                Logger.Error("Solution Updater unable to find Servce URL. Unable to perform update.");
            }

            return result;
        }

        /// <summary>
        /// Any exception becomes false, which Update handles as a failed download with the short
        /// retry interval.
        /// </summary>
        private bool UpdateTempKnowledge()
        {
            bool result = false;

            try
            {
                result = GetSolutionKnowledgeFromServer();
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Recreates an empty temp scripts folder, then downloads each script named by the
        /// temporary holder. A script that throws is logged and the loop moves on. Returns false
        /// when the list is empty or the folder setup throws.
        /// </summary>
        private bool UpdateTempScripts()
        {
            bool result = false;

            try
            {
                // delete temporary directory if it exists
                if (System.IO.Directory.Exists(_temp.ScriptsDirectory))
                {
                    // The recursive delete clears files from an earlier run, so they are neither
                    // checked nor moved along with the new set.
                    System.IO.Directory.Delete(_temp.ScriptsDirectory, true);
                }

                // create temporary directory
                System.IO.Directory.CreateDirectory(_temp.ScriptsDirectory);

                // query a list of scripts for the current solution configuration id...
                _scriptList = _temp.GetScriptList();
                var fileName = string.Empty;
                foreach (var script in _scriptList)
                {
                    fileName = string.Empty;

                    try
                    {

                        // start download
                        fileName = script.Filename;
                        result = this.DownloadScript(script);
                    }
                    catch(Exception ex)
                    {
                        // Logs the failing script by name and continues with the next entry.
                        this.Logger.ErrorException(string.Format("Error downloading Script {0}", fileName), ex);                        
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Joins ScriptsURL with the file name and rejects names that resolve outside the temp
        /// scripts folder. It then downloads the file and records a success or failure metric.
        /// Returns true only when DownloadFile completes.
        /// </summary>
        private bool DownloadScript(ScriptDownloadData script)
        {
            bool result = false;

            // ScriptsURL is empty when the knowledge step did not set it. The fallback queries the
            // service again to learn the scripts folder.
            if (String.IsNullOrWhiteSpace(ScriptsURL))
            {
                // Since a knowledge/script URL was not returned from the knowledge web service, we do not know what the script url is.
                ForceSettingScriptsURL();
            }
            if (!String.IsNullOrWhiteSpace(ScriptsURL))
            {
                // Path.Combine adds no separator when the first part already ends in '/', so
                // a/Scripts/ plus x.xml gives a/Scripts/x.xml.
                string scriptFilesOnServerURL = System.IO.Path.Combine(ScriptsURL, script.Filename);
                string destScrptFile = System.IO.Path.Combine(_temp.ScriptsDirectory, script.Filename);
                // A name such as ..\x resolves above the staging folder. Path.Combine returns a
                // rooted second argument unchanged. This check rejects both cases before any file
                // is written.
                if (!IsPathInsideFolder(_temp.ScriptsDirectory, destScrptFile))
                {
                    this.Logger.Error(String.Format("Error downloading Script file {0} because its path is outside the scripts folder", script.Filename));
                    return result;
                }
                try
                {
                    this.Logger.Trace("Downloading script file {0} from {1}", script.Filename, ScriptsURL);
                    using (WebClient webClient = new WebClient())
                    {
                        webClient.DownloadFile(scriptFilesOnServerURL, destScrptFile);
                        LogMetricScriptDownloaded(script);
                    }
                    result = true;
                }
                catch (Exception ex)
                {
                    this.Logger.ErrorException(String.Format("Error downloading Script file {0}", script.Filename), ex);
                    // Records the URL that failed in the failure metric. The method then returns
                    // false.
                    LoadMetricScriptDownloadedFailure(script, scriptFilesOnServerURL);
                }
            }
            else
            {
                // Log ERR !!!! URL is not determined!!!!
                this.Logger.Error(String.Format("Error downloading Script file {0} because ScriptsURL could not be determined", script.Filename));
            }
            return result;
        }

        private bool CopyScript(ScriptDownloadData script)
        {
            bool result = false;

            try
            {
                string srcScriptFile = System.IO.Path.Combine(_current.ScriptsDirectory, script.Filename);
                string destScrptFile = System.IO.Path.Combine(_temp.ScriptsDirectory, script.Filename);

                if (!IsPathInsideFolder(_current.ScriptsDirectory, srcScriptFile) ||
                    !IsPathInsideFolder(_temp.ScriptsDirectory, destScrptFile))
                {
                    return result;
                }

                if (System.IO.File.Exists(srcScriptFile))
                {
                    System.IO.File.Copy(srcScriptFile, destScrptFile);
                    result = true;
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Deletes the live knowledge file, scripts folder and cab, plus all language store files,
        /// then moves the staged scripts folder and cab into place. An exception ends the remaining
        /// steps without being logged.
        /// </summary>
        private void ReplaceCurrentDataWithTempData()
        {
            try
            {
                // 1) Delete the old knowledge Store
                BaseFileHelper.DeleteFile(_current.KnowledgeFile);

                // 2) Delete the existing Scripts directory
                BaseFileHelper.DeleteDorectory(_current.ScriptsDirectory, true);

                // 3) Delete Cab file
                BaseFileHelper.DeleteFile(_current.CabFile);

                // 4) Delet other language knowledge Store.
                this.DeleteOtherlanCurrentData();

                // 2) replace scripts directory
                if (System.IO.Directory.Exists(_temp.ScriptsDirectory))
                {
                    // Directory.Move requires the target to be absent, which is why the live
                    // scripts folder is deleted first.
                    System.IO.Directory.Move(_temp.ScriptsDirectory, _current.ScriptsDirectory);
                }
                if (!System.IO.Directory.Exists(_current.KnowledgeFolder))
                {
                    // File.Move needs the target folder to exist, so the folder is created here
                    // when it is missing.
                    System.IO.Directory.CreateDirectory(_current.KnowledgeFolder);
                }
                // 3) replace cab file
                if (System.IO.File.Exists(_temp.CabFile))
                {
                    // File.Move fails when the target file exists, which is why the live cab and
                    // the other-language cabs are deleted beforehand.
                    System.IO.File.Move(_temp.CabFile, _current.CabFile);
                }   
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes the language-neutral KnowledgeStore.ttl, then hands per-language .ttl and .cab
        /// patterns to the helper. It runs before the staged cab is moved in, so the new cab is not
        /// matched.
        /// </summary>
        private void DeleteOtherlanCurrentData()
        {
            string knowledgeFileName = System.IO.Path.Combine(_current.KnowledgeFolder, "KnowledgeStore.ttl");
            BaseFileHelper.DeleteFile(knowledgeFileName);
            BaseFileHelper.DeleteFileByRegex("KnowledgeStore.*.ttl", _current.KnowledgeFolder);
            BaseFileHelper.DeleteFileByRegex("KnowledgeStore.*.cab", _current.KnowledgeFolder);
        }

        /// <summary>
        /// Diagnostic scripts get a diagnostic-keyed failure record. Every other type, Solution and
        /// Definition alike, falls to the solution record. A record that fails IsValid is not
        /// logged.
        /// </summary>
        private void LoadMetricScriptDownloadedFailure(ScriptDownloadData script, string sourceURL)
        {
            switch (script.ScriptType)
           {
                case ScriptType.Diagnostic:
                    {
                        var msur = new DiagnosticScriptDownloadFailure
                                       {
                                           DiagnosticID = script.Id,
                                           ProblemSetVersion = script.Version,
                                           URL = sourceURL
                                       };
                        if (msur.IsValid())
                        {
                            TerraIMetricEntry.LogItem(msur);
                        }
                        break;
                    }
                default:
                    {
                        var msur = new SolutionScriptDownloadFailure
                                       {
                                           SolutionID = script.Id,
                                           ProblemSetVersion = script.Version,
                                           URL = sourceURL
                                       };
                        if (msur.IsValid())
                        {
                            TerraIMetricEntry.LogItem(msur);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Uses the same type split as the failure metric, but without a URL. It is called only
        /// after DownloadFile has returned.
        /// </summary>
        private void LogMetricScriptDownloaded(ScriptDownloadData script)
        {
            switch (script.ScriptType)
            {
                case ScriptType.Diagnostic:
                    {
                        var msur = new DiagnosticScriptDownloaded
                                       {
                                           DiagnosticID = script.Id,
                                           ProblemSetVersion = script.Version
                                       };
                        if (msur.IsValid())
                        {
                            TerraIMetricEntry.LogItem(msur);
                        }
                        break;
                    }
                default:
                    {
                        var msur = new SolutionScriptDownloaded
                                       {
                                           SolutionID = script.Id,
                                           ProblemSetVersion = script.Version
                                       };
                        if (msur.IsValid())
                        {
                            TerraIMetricEntry.LogItem(msur);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Queries the service with version 0 instead of the live version and derives the scripts
        /// folder from the returned URL. If that query yields nothing, ScriptsURL stays empty.
        /// </summary>
        private void ForceSettingScriptsURL()
        {
            // In some cases the KnowledgeURL could be determined.
            string url = GetKnowledgeUrl(0, UserContextHelper.Language);
            if (!String.IsNullOrEmpty(url))
            {
                // Strips the file name from the URL. For a/b/ks.cab, GetFileName returns ks.cab,
                // which is 6 characters. Removing them from the 10-character string leaves a/b/,
                // and the result is a/b/Scripts/.
                ScriptsURL = url.Substring(0, url.Length - System.IO.Path.GetFileName(url).Length) + "Scripts/";
            }
        }

        /// <summary>
        /// ScriptsURL is set before the cab download, so it holds a value even if that download
        /// later fails.
        /// </summary>
        private bool GetSolutionKnowledgeFromServer()
        {
            bool result = false;

            try
            {
                if (!String.IsNullOrEmpty(KnowledgeURL))
                {
                    ScriptsURL = KnowledgeURL.Substring(0, KnowledgeURL.Length - System.IO.Path.GetFileName(KnowledgeURL).Length) + "Scripts/";
                    Logger.Trace("Knowledge URL was detected. Attempting to download Knowledge file");
                    result = DownloadKnowledgeToTempKnowledge();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Failed to download or use the existing knowledge store", ex);
                // Try and update at a later time.
            }
            
            return result;
        }

        /// <summary>
        /// Recreates the temp cab folder, downloads the cab, verifies its signature, expands it,
        /// then requires the .ttl to exist and the temp version to be positive. An unsigned cab or
        /// a missing .ttl returns false with only a diagnostic log. An exception returns false and
        /// logs a failure metric with the URL.
        /// </summary>
        private bool DownloadKnowledgeToTempKnowledge()
        {
            bool result = false;

            try
            {
                // 1) delete the temporary Cab directory if it exists
                BaseFileHelper.DeleteDorectory(_temp.CabDirectory, true);

                // 2) create the temporary Cab directory
                System.IO.Directory.CreateDirectory(_temp.CabDirectory);

                // 3) download Cab file to temporary Cab directory
                using (WebClient webClient = new WebClient())
                {
                    // The signature is verified on the cab itself before anything is expanded from
                    // it.
                    webClient.DownloadFile(KnowledgeURL, _temp.CabFile);
                    if (new UpdateConfigMgr().VarifySignature(_temp.CabFile))
                    {
                        // 4) delete file in the temporary Cab directory
                        BaseFileHelper.DeleteFile(_temp.KnowledgeFile);

                        // 5) extract Cab file to temporary Cab directory
                        string arguments = string.Format("-r \"{0}\" \"{1}\"", _temp.CabFile, _temp.CabDirectory);
                        // Runs the expand tool on the cab, writing into the temp cab folder. The
                        // quotes keep a path that contains spaces as a single argument.
                        ExtractPackageHelper.ExtractPackage("expand", arguments, _temp.CabDirectory, true);

                        // 6) check the knowledge store file whether it was extracted from the Cab successfully or not
                        if (System.IO.File.Exists(_temp.KnowledgeFile))
                        {
                            // A version of zero or less is thrown so that the catch block logs a
                            // download-failure metric and returns false.
                            if (_temp.Version <= 0)
                            {
                                throw new SystemException("Bad Version");
                            }
                            var msur = new KnowledgeSetDownloaded {KnowledgeSetVersion = _temp.Version};
                            if (msur.IsValid())
                            {
                                TerraIMetricEntry.LogItem(msur);
                            }
                            result = true;
                        }
                        else
                        {
                            var diagnostic = String.Format("SolutionUpdater - failed to expand {0}", _temp.CabFile);
                            Logger.DiagnosticRuntimeLog(diagnostic);
                        }
                    }
                    else
                    {
                        var diagnostic = String.Format("SolutionUpdater - {0} has no signature", _temp.CabFile);
                        Logger.DiagnosticRuntimeLog(diagnostic);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error attempting to download knowledge", ex);
                var msur = new KnowledgeSetDownloadFailure {URL = KnowledgeURL};
                if (msur.IsValid())
                {
                    TerraIMetricEntry.LogItem(msur);
                }
            }

            return result;
        }

        private bool CopyCurrentKnowledgeToTempKnowledge()
        {
            bool result = false;

            try
            {
                if (System.IO.File.Exists(_current.KnowledgeFile))
                {
                    System.IO.File.Copy(_current.KnowledgeFile, _temp.KnowledgeFile, true);
                }
                result = System.IO.File.Exists(_temp.KnowledgeFile);
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Builds the query string from ServiceURL, v set to the version, l set to the language and
        /// x fixed at 1. The entire response body is returned as the URL. For example, version 5
        /// with en-US gives &lt;service&gt;?v=5&amp;l=en-US&amp;x=1.
        /// </summary>
        private string GetKnowledgeUrl(int version, string lang)
        {
            var output = string.Empty;
            try
            {
                // retrieve the remote knowledge URL
                var queryString = string.Format("{0}?v={1}&l={2}&x={3}", ServiceURL, version, lang, 1);
                this.Logger.Info("The query string is: {0}", queryString);
                var request = WebRequest.Create(queryString);
                var response = request.GetResponse();
                // Only status OK yields a body. Any other status returns the empty string, which
                // Update handles as nothing to download.
                if (((HttpWebResponse)response).StatusCode != HttpStatusCode.OK) return output;
                var stream = response.GetResponseStream();

                if (stream == null) return output;
                var reader = new System.IO.StreamReader(stream);
                output = reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error trying to get Knowledge URL", ex);
            }
            return output;
        }

        /// <summary>
        /// Normalises both paths, strips any trailing separators from the folder and appends
        /// exactly one. So C:\S matches C:\S\a.xml but not C:\STMP\a.xml, and the comparison
        /// ignores case. An empty folder means the current directory.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            var baseFull = System.IO.Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            var full = System.IO.Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes both staging folders and the temp knowledge file. It runs after every Update,
        /// including when nothing was downloaded.
        /// </summary>
        private void DeleteAllDownloadedFiles()
        {
            // 1) delete the temporary knowledge store
            BaseFileHelper.DeleteDorectory(_temp.CabDirectory, true);

            // 2) delete the temporary scripts directory
            BaseFileHelper.DeleteDorectory(_temp.ScriptsDirectory, true);

            BaseFileHelper.DeleteFile(_temp.KnowledgeFile);
        }

        /// <summary>
        /// Checks each listed script in the temp folder: every file that is present must decrypt
        /// and carry a valid signature. An empty list returns false. The first bad path, decryption
        /// failure or bad signature stops the loop with false. Listed files that are absent are
        /// skipped, so true needs at least one file checked and none failed.
        /// </summary>
        private bool ExtractScriptFile()
        {
            var result = false;
            if (this._scriptList.Count == 0)
            {
                return result;
            }

            foreach (var sc in this._scriptList)
            {
                var file = System.IO.Path.Combine(_temp.ScriptsDirectory, sc.Filename);
                var diagnostic = string.Format("SolutionUpdater - check file {0}", sc.Filename);
                this.Logger.DiagnosticRuntimeLog(diagnostic);

                if (!IsPathInsideFolder(_temp.ScriptsDirectory, file))
                {
                    result = false;
                    diagnostic = string.Format("SolutionUpdater - The path of {0} is outside the scripts folder", sc.Filename);
                    this.Logger.DiagnosticRuntimeLog(diagnostic);
                    break;
                }

                if (System.IO.File.Exists(file))
                {
                    //decrypt file
                    var xmlStream = ScriptCryptFileHelper.ReadFile(file);
                    if (xmlStream == null)
                    {
                        result = false;
                        diagnostic = string.Format("SolutionUpdater - Failed to decrypt file {0}", sc.Filename);
                        this.Logger.DiagnosticRuntimeLog(diagnostic);
                        break;
                    }

                    //retrieve signature file
                    var signatureFile = ScriptCryptFileHelper.GetSignatureFile(file, xmlStream, true);
                    //verify file
                    var isProperSign = ExtractHelper.VerifyDigitalSignature(signatureFile, true);
                    if (!isProperSign)
                    {
                        result = false;
                        diagnostic = string.Format("SolutionUpdater - The digital signature of {0} is not correct", sc.Filename);
                        this.Logger.DiagnosticRuntimeLog(diagnostic);
                        break;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
