/*
 * Queues usage-log entries and extra name/value details in memory, then merges them into an
 * encrypted, compressed XML metrics file on disk while holding a named system mutex, so callers
 * that use the same mutex name don't interleave file access. LogItem and AddMoreInfo add
 * pipe-delimited strings to static lists. UpdateMetrics loads the file, or builds a fresh
 * Information header through SetInfo, inserts each queued string into the shared static XML
 * wrapper, saves it, and clears the queues only after the save succeeds. Saving serializes the
 * XML, widens each character to four bytes, gzips the bytes and encrypts the result, and loading
 * reverses those steps. PrepareCallCenterData fills a URL template read from a contacts file,
 * downloads a CustomerCalls tree and grafts it into the same document. The helpers share one XML
 * cursor and move it back to the root when they finish, so each call starts from a known position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Text;

using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Metrics;
using WelbeLio.APIs;
using static WelbeLio.App.AppCore;

using UC = MiteVel.Utilities.VCUtilities.VCCommonFunc;
using UPath = MiteVel.Utilities.VCUtilities.VCPathManager;
using UPassword = MiteVel.Utilities.VCUtilities.Password.PasswordManager;
using Abfall = MiteVel.Utilities.KeyUtilities.Aes;
using XMLW = MiteVel.Utilities.KeyUtilities.XMLWrapper;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.IO.Compression;
using System.Threading;

namespace MetricsMethod
{
    /// <summary>
    /// All state is static, so every instance shares the same queues, the same XML document and the
    /// app identity set by the latest Initialize call.
    /// </summary>
    public class MetricsMethod
    {
        #region variables
        /// <summary>
        /// The encrypted metrics file. Its existence decides whether UpdateMetrics loads it or
        /// builds a new header, and PrepareCallCenterData does nothing without it.
        /// </summary>
        static string _fileName = UPath.MetricsFilePath;
        static string _metricServerPath = "https://upload.example:443/perl/vcupload.pl";
        /// <summary>
        /// Holds the whole metrics document and also acts as a cursor: FirstChild2, FindChild2 and
        /// NextSibling2 move it, and GetRoot2 returns it to the root.
        /// </summary>
        static XMLW _rep = new XMLW();
        /// <summary>
        /// Entries have the form appID|MM/dd/yy|HH:mm:ss|area|action|result and stay queued until a
        /// save succeeds.
        /// </summary>
        static List<string> _log = new List<string>();
        /// <summary>
        /// Entries have the form name|value and are written under Information/MoreInfo.
        /// </summary>
        static List<string> _moreInfo = new List<string>();
        /// <summary>
        /// Second registry location tried by ReadRegistry when the first key gives no value.
        /// </summary>
        const string _keyMetr = @"SOFTWARE\Sony Corporation\Metrics";
        /// <summary>
        /// Written as the root's version attribute whenever SetInfo builds a new document.
        /// </summary>
        const string XMLversion = "1.0";

        // AppName, App Version, Program Location and Program Language
        static string _appName;
        /// <summary>
        /// Either "unknown" or a normalized version string. Together with _appName it selects the
        /// Log branch that receives entries.
        /// </summary>
        static string _appVer;
        static string _progLocation;
        static string _progLang;

        // properties
        public static List<string> LOG { get { return _log; } }
        public static List<string> MoreInfo { get { return _moreInfo; } }
        #endregion

        #region initialize function
        /// <summary>
        /// Must run before UpdateMetrics can insert anything, because UpdateMetrics skips inserting
        /// queued entries while _appName or _appVer is empty.
        /// </summary>
        public void Initialize(string appName, string appVersion, string location, string language)
        {
            _appName = appName;
            // A null version becomes "unknown", and that value skips the normalization below.
            _appVer = appVersion ?? "unknown";

            if (_appVer != "unknown")
            {
                try
                {

                    Version v = new Version(_appVer);
                    _appVer = v.Major.ToString(MetricsUtility.USCulture) + "." + v.Minor.ToString(MetricsUtility.USCulture) + "." + v.Build.ToString(MetricsUtility.USCulture);
                }
                catch
                {

                }
            }

            // SetInfo copies these into the header as Region and Lang.
            _progLocation = location;
            _progLang = language;

        }
        #endregion

        #region call center function
        /// <summary>
        /// Prepare data for Call Center
        /// </summary>
        /// <param name="modelName">Model Number</param>
        /// <param name="serialNumber">Serial Number</param>
        /// <returns>Always false.</returns>
        public bool PrepareCallCenterData(string modelName, string serialNumber)
        {
            bool retVal = false;
            bool mutexInitiated;

            // The constructor asks for initial ownership. If this call created the mutex, the
            // thread already owns it; otherwise WaitOne blocks until the current holder releases
            // it. UpdateMetrics uses the same name, so the two serialize access to the file.
            using (Mutex metricMutex = new Mutex(true, "MetricsMutex", out mutexInitiated))
            {
                if (!mutexInitiated)
                {
                    mutexInitiated = metricMutex.WaitOne();
                }

                if (mutexInitiated)
                {
                    // Call-center data is only added to a file that already exists. A missing file
                    // is not created here.
                    if (File.Exists(_fileName))
                    {
                        try
                        {

                            bool isCOginfoAviailable = true;
                            bool isCCnSaveFile = false;



                            IConfigurationMgr cfgMgr = ApplicationService.GetInstanceOf<IConfigurationMgr>();
                            if (cfgMgr.IsFeatureAvailable("CustomerCalls") == false)
                            {
                                isCOginfoAviailable = false; // Skip this method
                            }

                            // LoadFile runs only when the feature is available, because of the
                            // short-circuit.
                            if (isCOginfoAviailable && !LoadFile())
                            {
                                isCOginfoAviailable = false;
                            }

                            if (isCOginfoAviailable)
                            {
                                // The file is saved once loading succeeds, even when the URL or
                                // download steps fail later. That persists any trimming or rebuild
                                // done by LoadFile and any removal of old CustomerCalls data done
                                // by the download step.
                                isCCnSaveFile = true;
                                string callCenterUrlPath = string.Empty;

                                bool retValue = GetCallCenterServerURL(ref callCenterUrlPath, modelName, serialNumber);

                                if (!retValue)
                                {
                                    isCOginfoAviailable = false;
                                }
                                else
                                {
                                    string callCenterStream = string.Empty;

                                    // The download reports false both on a network failure and on
                                    // a reply that is not a non-empty CustomerCalls tree. By then,
                                    // old CustomerCalls data may already have been removed from
                                    // the document.
                                    isCOginfoAviailable = GetCallCenterDataFromServer(callCenterUrlPath, ref callCenterStream);

                                    if (String.IsNullOrEmpty(callCenterStream))
                                    {
                                        isCOginfoAviailable = false;
                                    }
                                    else
                                    {

                                        if (isCOginfoAviailable)
                                        {
                                            // Runs only when the download succeeded, the reply is
                                            // non-empty, and the reply parsed as a CustomerCalls
                                            // tree with children.
                                            bool blnretVal = AddCallCenterData(callCenterStream);

                                            if (!blnretVal)
                                            {
                                                isCOginfoAviailable = false;
                                            }
                                        }

                                    }
                                }
                            }

                            if (isCCnSaveFile)
                            {
                                SaveFile();
                            }
                        }
                        catch
                        {
                        }
                    }

                    // This sits after the try/catch, so the release still runs when an exception
                    // inside the try is swallowed.
                    metricMutex.ReleaseMutex();
                }
            }

            return (retVal);
        }

        #endregion

        #region append item function
        public void LogItem(string appID, string area, string action, string result)
        {
            // Any non-empty DisableMetrics value suppresses logging, and the entry is then dropped
            // rather than queued.
            string disable = UC.GetRegistryValue("DisableMetrics");
            if (string.IsNullOrEmpty(disable))
            {
                DateTime dt = DateTime.Now;
                // Month 3 and day 7 become "03/07", and the year keeps its last two digits. This
                // MM/dd/yy form is what DeleteOldNodes and GetCallCenterServerURL later parse.
                string date = string.Format(MetricsUtility.USCulture, "{0:D2}/{1:D2}", dt.Month, dt.Day);
                date = date + "/" + dt.Year.ToString(MetricsUtility.USCulture).Substring(2, 2);
                string time = string.Format(MetricsUtility.USCulture, "{0:D2}:{1:D2}:{2:D2}", dt.Hour, dt.Minute, dt.Second);
                // The fields are not escaped. A '|' inside area, action or result creates extra
                // fields, which InsertItem stores as P1, P2 and so on.
                _log.Add(appID + "|" + date + "|" + time + "|" + area + "|" + action + "|" + result);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns true at once when nothing is queued. Otherwise it returns true only after a
        /// successful save, and the queues are kept for a later retry when any step fails.
        /// </summary>
        public bool UpdateMetrics()
        {
            bool retVal = false;
            if (_log.Count > 0 || _moreInfo.Count > 0)
            {
                bool mutexInitiated;
                using (Mutex metricMutex = new Mutex(true, "MetricsMutex", out mutexInitiated))
                {
                    if (!mutexInitiated)
                    {
                        mutexInitiated = metricMutex.WaitOne();
                    }

                    if (mutexInitiated)
                    {
                        try
                        {
                            bool isOk;

                            // Without a file, SetInfo builds a new in-memory document that holds
                            // only the header.
                            if (File.Exists(_fileName))
                            {
                                isOk = LoadFile();
                            }
                            else
                            {
                                isOk = SetInfo();
                            }

                            if (isOk)
                            {
                                // When Initialize has not supplied a name and version, the queued
                                // entries are not inserted. The file is still saved and the queues
                                // are still cleared, so those entries are discarded.
                                if (!string.IsNullOrEmpty(_appName) && !string.IsNullOrEmpty(_appVer))
                                {
                                    foreach (string item in _log)
                                    {
                                        // An entry with fewer than six fields throws here. The
                                        // catch below then skips the save, and the method returns
                                        // false with the queues unchanged.
                                        InsertItem(item);
                                    }
                                    foreach (string item in _moreInfo)
                                    {
                                        InsertMoreInfo(item);
                                    }
                                }

                                if (SaveFile())
                                {
                                    retVal = true;
                                    _log.Clear();
                                    _moreInfo.Clear();
                                }
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            // The finally block releases the mutex whether the load, insert or
                            // save succeeded or threw.
                            metricMutex.ReleaseMutex();
                        }
                    }
                }
            }
            else
            {
                retVal = true;
            }
            return retVal;       
        }

        /// <summary>
        /// Each char becomes its 32-bit value in four bytes, so 'A' (65) becomes 65,0,0,0. The
        /// bytes are gzipped, and each compressed byte is mapped to a char from 0 to 255, giving a
        /// string that the text-based encryption can take.
        /// </summary>
        private static string ZipString(string value)
        {
            // Repeal warning since the MemoryStream object 
            // is passed as work object in the GZipStream.
            byte[] WorkValue = new byte[value.Length * 4];
            byte[] temp;
            int num = 0;
            foreach (char c in value.ToCharArray())
            {
                temp = BitConverter.GetBytes(Convert.ToInt32(c));
                WorkValue[num++] = temp[0];
                WorkValue[num++] = temp[1];
                WorkValue[num++] = temp[2];
                WorkValue[num++] = temp[3];
            }

            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so that ms remains usable after disposal flushes the gzip trailer.
            // ToArray has to come after this block, or the data would be incomplete.
            using (GZipStream zipStream = new GZipStream(ms, CompressionMode.Compress, true))
            {
                zipStream.Write(WorkValue, 0, WorkValue.Length);
            }

            byte[] ZipData = ms.ToArray();
            StringBuilder sb = new StringBuilder(ZipData.Length);
            foreach (byte b in ZipData)
            {
                sb.Append((char)b);
            }

            string retVal = null;

            if (sb != null)
            {
                retVal = sb.ToString();
            }

            return retVal;// method returns a string.
        }

        /// <summary>
        /// Reverses ZipString. Each char is cut to one byte, which is lossless only for chars from
        /// 0 to 255, the range that ZipString produces.
        /// </summary>
        private static string UnzipString(string value)
        {
            // Repeal warning since the MemoryStream object 
            // is passed as work object in the GZipStream.
            byte[] WorkValue = new byte[value.Length];
            int num = 0;
            foreach (char c in value.ToCharArray())
            {
                WorkValue[num++] = (byte)c;
            }

            StringBuilder sb = null;

            using (MemoryStream ms = new MemoryStream(WorkValue))
            {
                using (MemoryStream outputStream = new MemoryStream())
                {
                    byte[] tempByte = new byte[1024];
                    ms.Position = 0;
                    Int32 len = 0;
                    // leaveOpen keeps ms alive for the outer using block, which disposes it.
                    using (GZipStream zipStream = new GZipStream(ms, CompressionMode.Decompress, true))
                    {
                        while ((len = zipStream.Read(tempByte, 0, tempByte.Length)) > 0)
                        {
                            outputStream.Write(tempByte, 0, len);
                        }
                    }

                    byte[] ZipData = outputStream.ToArray();
                    sb = new StringBuilder(ZipData.Length);
                    // Reads four bytes per char, mirroring ZipString. Output whose length is not a
                    // multiple of four makes ToInt32 throw, and LoadFile catches that and returns
                    // false.
                    for (int i = 0; i < ZipData.Length; i+= 4)
                    {
                        int ch = BitConverter.ToInt32(ZipData, i);
                        sb.Append((char)ch);
                    }
                }
            }

            string retVal = null;

            if (sb != null)
            {
                retVal = sb.ToString();
            }

            return retVal;// method returns a string.
        }

        /// <summary>
        /// Returns false when decrypting or unzipping throws. When the text unzips but LoadXml
        /// rejects it, the file is deleted and a fresh header is built in memory instead.
        /// </summary>
        private static bool LoadFile()
        {
            bool deleteOldNodes;
            bool retVal = true;

            // Try to remove old registries
            FileInfo fInf;
            try
            {
                fInf = new FileInfo(_fileName);
                // Trimming needs both conditions: a file created 90 days ago and 2,000,000 bytes
                // long qualifies, while the same age at 500,000 bytes does not.
                deleteOldNodes = (((DateTime.Now - File.GetCreationTime(_fileName)).Days > 60) && (fInf.Length > 1000000)) ? true : false;
            }
            catch
            {
                deleteOldNodes = false;
            }

            // Decrypt and load file
            Abfall aes = Abfall.CreateAESEncryptionObject();
            string buffer;
            try
            {
                buffer = aes.Decrypt(File.ReadAllText(_fileName));
                retVal = _rep.LoadXml(UnzipString(buffer));

                // Crappy file, delete and create again
                if (retVal == false)
                {
                    // The rebuilt document exists only in memory until the next SaveFile. Trimming
                    // is cancelled because the fresh document has no log entries.
                    File.Delete(_fileName);
                    retVal = SetInfo();
                    if (deleteOldNodes)
                        deleteOldNodes = false;
                }
            }
            catch
            {
                retVal = false;
            }

            // Try to recover space
            if (retVal == true)
            {
                if (deleteOldNodes)
                {
                    DeleteOldNodes();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Looks among the root's children for the Log branch matching the current _appName and
        /// _appVer, and trims only that branch.
        /// </summary>
        private static void DeleteOldNodes()
        {
            // Try to find right node
            bool foundNode = false;
            _rep.FirstChild2();
            do
            {
                if (_appName == _rep.GetAttrValue("AppName") && _appVer == _rep.GetAttrValue("version"))
                {
                    foundNode = true;
                }
            } while (!foundNode && _rep.NextSibling2());

            // Try to delete 10 less-needed nodes
            if (foundNode)
            {
                ushort numChildren = (ushort)_rep.NumChildren;
                ushort counter = 0;
                ushort i = 0;
                // Clears LogInfo entries older than 30 days and stops after about a tenth of the
                // branch. With 45 children, counter stops at 5, because 10*5 reaches 45. The loop
                // treats a cleared node as leaving the list: i stays put after a clear, and the
                // bound numChildren - counter shrinks.
                while (10 * counter < numChildren && i < numChildren - counter)
                {
                    // Old-enough nodes are deleted
                    try
                    {
                        // Dates use the MM/dd/yy form written by LogItem. A missing or malformed
                        // Date throws, and the catch then keeps that node and moves on.
                        if ((DateTime.Now - DateTime.ParseExact(_rep.GetChild((int)i).GetAttrValue("Date"), "MM/dd/yy", MetricsUtility.USCulture)).Days > 30)
                        {
                            XMLW child = _rep.GetChild((int)i);
                            child.Clear();
                            counter += 1;
                        }
                        else
                        {
                            i += 1;
                        }
                    }
                    catch
                    {
                        i += 1;
                    }
                }
            }
            // Puts the cursor back at the root for the next caller.
            _rep.GetRoot2();
        }

        /// <summary>
        /// Runs the load steps in reverse: serialize, widen and gzip, encrypt, write. Returns false
        /// without changing the file if any step throws before the write.
        /// </summary>
        private static bool SaveFile()
        {
            bool retVal = false;
            Abfall aes = Abfall.CreateAESEncryptionObject();

            // Set root as starting point
            _rep.GetRoot2();

            try
            {
                string tmpString = ZipString(_rep.SaveXmlToString());
                File.WriteAllText(_fileName, aes.Encrypt(tmpString));
                retVal = true;
            }
            catch
            {
                //do nothing
            }
            return retVal;
        }

        /// <summary>
        /// Tries the first key, then _keyMetr. Returns true only when a non-empty value was found.
        /// </summary>
        private static bool ReadRegistry(string keyName, out string keyValue)
        {
            bool retVal = false;
            keyValue = string.Empty;

            RegistryKey rkProdLoc = null;

            // First attempt probably not needed
            try
            {
                rkProdLoc = Registry.LocalMachine.OpenSubKey(@"Software\Sony\Metrics");
                if (rkProdLoc != null)
                {
                    // The `as string` cast turns a non-string value into null. Null counts as
                    // empty here, so the fallback key is tried, and keyValue can still end as null
                    // when the method returns false.
                    keyValue = rkProdLoc.GetValue(keyName) as string;
                    rkProdLoc.Close();
                }
            }
            catch
            {
                //do nothing
            }

            if (string.IsNullOrEmpty(keyValue))
            {
                try
                {
                    rkProdLoc = Registry.LocalMachine.OpenSubKey(_keyMetr);
                    if (rkProdLoc != null)
                    {
                        keyValue = rkProdLoc.GetValue(keyName) as string;
                        rkProdLoc.Close();
                        retVal = !string.IsNullOrEmpty(keyValue);
                    }
                }
                catch
                {
                    //do nothing
                }
            }
            else
            {
                retVal = true;
            }


            return retVal;
        }

        /// <summary>
        /// Discards the current document and builds a root holding only an Information header. The
        /// OS caption and model stay empty when the high-privilege service is not registered.
        /// </summary>
        private static bool SetInfo()
        {
            string os, osversion, model, region, lang ="", guid;

            os = osversion = model = region = guid = "";
            bool retVal = false;
            lang = _progLang;
            try
            {
                IHighPrivilegeCommonFunc higPriCom = ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                if (higPriCom != null)
                {
                    higPriCom.GetOSCaption(ref os);
                    higPriCom.GetModelName(ref model);
                }

                // With no GUID in the registry, guid is passed by ref to the service, and whatever
                // it leaves there is written to the header.
                if (!ReadRegistry("GUID", out guid))
                {
                    if (higPriCom != null)
                    {
                        higPriCom.SetMetricsRegistryValue("GUID", ref guid);
                    }
                }

                OperatingSystem os2 = Environment.OSVersion;
                // Builds "major.minor.build" from the running OS, so version 5.2.100 becomes
                // "5.2.100".
                osversion = os2.Version.Major.ToString(MetricsUtility.USCulture) + "." + os2.Version.Minor.ToString(MetricsUtility.USCulture) + "." + os2.Version.Build.ToString(MetricsUtility.USCulture);

                region = _progLocation;

                _rep.Clear();
                _rep.Tag = "root";
                _rep.AddAttribute("version", XMLversion);

                // Items appear in the order in which they are inserted
                _rep.NewChild("Information", "");
                // Moves the cursor into Information, so the following fields become its children
                // in this order.
                _rep.FirstChild2();
                _rep.NewChild("GUID", guid);
                _rep.NewChild("Model", model);
                _rep.NewChild("Region", region);
                _rep.NewChild("Lang", lang);
                _rep.NewChild("OS", os);
                _rep.NewChild("OSVersion", osversion);

                retVal = true;
            }
            catch
            {
                // Do nothing
            }
            // Resets the cursor even when building the header failed.
            _rep.GetRoot2();
            return retVal;
        }

        /// <summary>
        /// Neither part is escaped. A '|' in name or value shifts the split, and InsertMoreInfo
        /// keeps only the first two parts.
        /// </summary>
        public void AddMoreInfo(string name, string value)
        {
            _moreInfo.Add(name + "|" + value);
        }

        /// <summary>
        /// Adds an Item under Information/MoreInfo unless an Item with the same Name already
        /// exists, so the first value stored for a name is kept. An empty name, or a document
        /// without Information, adds nothing.
        /// </summary>
        private static void InsertMoreInfo(string s)
        {
            string[] itemSplit = s.Split('|');
            if (!string.IsNullOrEmpty(itemSplit[0]))
            {
                if (_rep.FindChild2("Information"))
                {
                    if (!_rep.FindChild2("MoreInfo"))
                    {
                        // NewChild does not move the cursor, so FindChild2 is called next to enter
                        // the new MoreInfo node before the Item is added.
                        _rep.NewChild("MoreInfo", "");
                        _rep.FindChild2("MoreInfo");
                    }
                    else
                    {
                        // Compares Name against each existing Item. A match returns early and
                        // leaves the stored value unchanged.
                        _rep.FirstChild2();
                        do
                        {
                            if (itemSplit[0] == _rep.GetAttrValue("Name"))
                            {
                                _rep.GetRoot2();
                                return;
                            }
                        } while (_rep.NextSibling2());
                        // Moves from the last Item back to MoreInfo, so the new Item becomes a
                        // sibling of the existing ones.
                        _rep.GetParent();
                    }
                    XMLW newChild = _rep.NewChild("Item", "");
                    newChild.AddAttribute("Name", itemSplit[0]);
                    newChild.AddAttribute("Value", itemSplit[1]);
                }
            }
            _rep.GetRoot2();
        }

        /// <summary>
        /// Overwrites the static _appName with the entry's own appID. Later inserts and
        /// DeleteOldNodes then use that name, and the version used is always the current _appVer.
        /// </summary>
        private static void InsertItem(string item)
        {
            string[] itemSplit = item.Split('|');

            _appName = itemSplit[0];
            // Find right branch
            bool foundApp = false;
            // Searches the root's children for a matching Log branch. When none exists, one is
            // added at the root and the search repeats, and the second pass finds it and leaves
            // the cursor inside it.
            while (!foundApp)
            {
                _rep.FirstChild2();
                do
                {
                    if (_appName == _rep.GetAttrValue("AppName") && _appVer == _rep.GetAttrValue("version"))
                    {
                        foundApp = true;
                        break;
                    }
                } while (_rep.NextSibling2());
                if (!foundApp)
                {
                    _rep.GetRoot2();

                    //There is no application yet, add new one
                    XMLW newChild = _rep.NewChild("Log", "");
                    newChild.AddAttribute("AppName", _appName);
                    newChild.AddAttribute("version", _appVer);
                }
            }

            // Append item in branch
            XMLW newNode = _rep.NewChild("LogInfo", "");
            newNode.AddAttribute("Date", itemSplit[1]);
            newNode.AddAttribute("Time", itemSplit[2]);
            newNode.AddAttribute("Area", itemSplit[3]);
            newNode.AddAttribute("Action", itemSplit[4]);
            newNode.AddAttribute("Result", itemSplit[5]);

            // Fields after the sixth become numbered attributes: "App|d|t|a|b|r|x|y" adds P1="x"
            // and P2="y".
            for (int i = 6; i < itemSplit.Length; i++)
            {
                newNode.AddAttribute("P" + (i - 5).ToString(MetricsUtility.USCulture),
                    itemSplit[i]);
            }
            _rep.GetRoot2();
        }

        #region PrepareCallCenterData local functions
        /// <summary>
        /// Parses the downloaded text into its own wrapper first, so malformed XML leaves _rep
        /// untouched. A successful parse appends the tree under the root.
        /// </summary>
        bool AddCallCenterData(string callData)
        {
            bool retVal = true;
            XMLW callCenterDetails = new XMLW();

            if (callCenterDetails.LoadXml(callData) == false)
            {
                retVal = false;
            }
            else
            {
                _rep.GetRoot2();
                _rep.AddChildTree(callCenterDetails);
                _rep.GetRoot2();
            }
            return retVal;
        }

        /// <summary>
        /// Keeps the tail of the path from its last "langregion" (the match ignores case) and
        /// inserts it between Contact\ and \Contacts.xml under VCProgramDataPath. When the word is
        /// absent, the tail is empty.
        /// </summary>
        string GetContactPath(string path)
        {
            string retVal = string.Empty;
            string filter = string.Empty;
            int substringLocInPath = path.LastIndexOf("langregion", StringComparison.CurrentCultureIgnoreCase);
            if (substringLocInPath != -1)
            {
                filter = path.Substring(substringLocInPath);
            }

            StringBuilder str = new StringBuilder(UPath.VCProgramDataPath);
            str.Append(@"Contact\");
            str.Append(filter);
            str.Append(@"\Contacts.xml");
            retVal = str.ToString();
            return retVal;
        }

        /// <summary>
        /// On success, url holds the decrypted template with the model, serial number and date
        /// range filled in. A missing file or node, an empty template, or an empty model or serial
        /// number yields false.
        /// </summary>
        bool GetCallCenterServerURL(ref string url, string modelName, string serialNumber)
        {
            bool retVal = true;
            XMLW contactXml = new XMLW();
            UC ucCommon = UC.Instance;
            string urlFilePath = GetContactPath(ucCommon.LanguagePath);
            bool isFileLoaded = contactXml.LoadXmlFile(urlFilePath);
           
            if (url == null)
            {
                retVal = false;
            }
            else if (!isFileLoaded)
            {
                retVal = false;
            }
            else
            {
                bool retBool = false;
            
                // The result of this lookup is ignored. CallCenter is searched from wherever the
                // cursor ends up.
                contactXml.FindChild2("SupportSection");
                retBool = contactXml.FindChild2("CallCenter");
                if (!retBool)
                {
                    retVal = false;
                }
                else
                {                    
                    url = contactXml.Content;
                    string decryptedString = string.Empty;
                    // The stored template is encrypted, so its decrypted text is used, with
                    // leading line breaks and whitespace trimmed.
                    Abfall.DecryptString(url, ref decryptedString);
                    url = decryptedString.TrimStart("\r\n".ToCharArray());
                    url = url.TrimStart();
                    if (string.IsNullOrEmpty(url))
                    {
                        retVal = false;
                    }
                    else if (string.IsNullOrEmpty(modelName))
                    {
                        retVal = false;
                    }
                    else if (string.IsNullOrEmpty(serialNumber))
                    {
                        retVal = false;
                    }
                }
            }
            if (retVal)
            {
                try
                {
                    string EntryDate;
                    // Formatting as MM/dd/yy and parsing back removes the time of day, giving
                    // today at midnight as the start of the search and as the end date.
                    string strCurrentDate = DateTime.Now.ToString("MM/dd/yy", MetricsUtility.USCulture);
                    DateTime CurrentDate = Convert.ToDateTime(strCurrentDate, MetricsUtility.USCulture);

                    DateTime StartDate = CurrentDate;
                    DateTime EntryTime = CurrentDate;
                    DateTime EndTime = CurrentDate;
                    
                    _rep.GetRoot2();
                    _rep.FirstChild2();
                    int chek = 0;
                    string strCllEndDate = string.Empty;
                    
                    bool isLogNodeFound = false;
                    
                    // For each Log branch, takes the Date of its first LogInfo that has one.
                    // StartDate becomes the earliest of those dates: first dates from 5 and 20
                    // days ago give a range running from 20 days ago to today. Without any Log
                    // branch the method returns false.
                    do
                    {
                        if ("Log" == _rep.Tag)
                        {
                            isLogNodeFound = true;
                            if (_rep.FirstChild2())
                            {
                                do
                                {
                                    EntryDate = _rep.GetAttrValue("Date");
                                    
                                    if (!String.IsNullOrEmpty(EntryDate))
                                    {
                                        EntryTime = Convert.ToDateTime(EntryDate, MetricsUtility.USCulture);
                                        break;
                                    }
                                } while (_rep.NextSibling2());

                                chek = DateTime.Compare(StartDate, EntryTime);
                                // encontrar el start date
                                if (chek == 1)
                                {
                                    StartDate = EntryTime;
                                }
                                // Moves back to the Log node so that NextSibling2 continues among
                                // the root's children.
                                _rep = _rep.GetParent();
                            }
                        }
                    } while (_rep.NextSibling2());

                    if (!isLogNodeFound)
                    {
                        retVal = false;
                    }
                    else
                    {
                        //Process required date format
                        strCurrentDate = StartDate.ToString("MM-dd-yyyy", MetricsUtility.USCulture);
                        strCllEndDate = EndTime.ToString("MM-dd-yyyy", MetricsUtility.USCulture);
                        
                        StringBuilder ccUrl = new StringBuilder(url);
                        // Placeholders are matched case-sensitively. One that is absent from the
                        // template leaves the URL unchanged.
                        ccUrl.Replace("[ModelNumber]", modelName);
                        ccUrl.Replace("[SerialNumber]", serialNumber);
                        ccUrl.Replace("[startDate]", strCurrentDate);
                        ccUrl.Replace("[endDate]", strCllEndDate);
                        url = ccUrl.ToString();
                    }                   
                }
                catch
                {
                    // A date that won't convert, or any other exception in the scan, rejects the
                    // URL.
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Needs a non-empty url and a non-null callCenterStream. Returns true only when the reply
        /// parses as a CustomerCalls element with at least one child.
        /// </summary>
        bool GetCallCenterDataFromServer(string url, ref string callCenterStream)
        {
            bool retVal = false;
            if (!string.IsNullOrEmpty(url))
            {
                if (callCenterStream != null)
                {
                    RemoteCertificateValidationCallback tmp;
                    
                    // The certificate callback is process-wide, so the previous callback is saved
                    // here and restored in the finally block, even when the request throws.
                    tmp = ServicePointManager.ServerCertificateValidationCallback;
                    
                    Uri uri = new Uri(url);
                    
                    // Only HTTPS requests use ValidateServerCertificate. Other schemes keep the
                    // existing callback.
                    if (uri.Scheme == Uri.UriSchemeHttps)
                        ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;

                    try
                    {
                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                        req.Method = "GET";
                        req.KeepAlive = false;
                        req.UserAgent = MetricsUtility.UserAgent;
                        req.Credentials = new NetworkCredential("METRICS_USER", UPassword.GetNetworkPassword());
                        HttpWebResponse resp = (HttpWebResponse)req.GetResponse();

                        Stream respStream = resp.GetResponseStream();
                        StreamReader sr = new StreamReader(respStream);
                        callCenterStream = sr.ReadToEnd();
                        retVal = true;
                        resp.Close();
                        sr.Dispose();
                    }
                    catch
                    {
                        //do nothing
                    }
                    finally
                    {
                        ServicePointManager.ServerCertificateValidationCallback = tmp;
                    }

                    // The old CustomerCalls node is removed before the new reply is checked. A
                    // reply that fails to parse, has the wrong root or is empty still leaves the
                    // document without call data, and PrepareCallCenterData then saves that state.
                    if (retVal == true)
                    {
                        _rep.GetRoot2();
                        if (_rep.FindChild2("CustomerCalls"))
                        {
                            //To delete the old Customer Calls folder in the input file.
                            _rep.ClearCurrentChild();
                        }
                        _rep.GetRoot2();
                        
                        XMLW serverCallStream = new XMLW();
                        retVal = serverCallStream.LoadXml(callCenterStream);

                        if (retVal == true)
                        {
                            if (serverCallStream.Tag != "CustomerCalls")
                            {
                                retVal = false;
                            }
                            else if (serverCallStream.NumChildren == 0)
                            {
                                //No need to add Customer Calls folder
                                retVal = false;
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Accepts a server certificate only when the SSL policy check reported no errors. A name
        /// mismatch, a chain error or a missing certificate makes the request fail.
        /// </summary>
        bool ValidateServerCertificate
                (object sender,
                X509Certificate certificate,
                X509Chain chain,
                SslPolicyErrors sslPolicyErrors)
        {
            bool retVal = false;
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                retVal = true;
            }
            return retVal;
        }
        #endregion
        #endregion
    }
}
