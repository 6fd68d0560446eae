/*
 * Reads and writes string values under two HKLM registry keys, interprets the SEULA flag bits and
 * the first-boot and upgrade markers, builds language folder paths from a region and culture,
 * reads encrypted feature and contact XML, and starts processes and Windows services. Static
 * members need no instance. Instance members use the region, culture and language folder fixed at
 * construction, either by the lazily built shared Instance from the localization settings or by
 * the public constructor from a given path. IsFeatureAvailable reads the shared Instance's
 * language folder even when called through another object. Most methods catch their own failures
 * and return a neutral result instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities.KnownPath;
using WelbeLio.Localization;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Common functions of PELVOVAN Care: registry values, EULA state, host services, processes,
    /// region and language folders, features and signatures.
    /// </summary>
    public class VCCommonFunc
    {
        /// <summary>
        /// GetRegionEnumValue reaches these members by name, prefixing the region folder with
        /// "Region_", so only the names matter there.
        /// </summary>
        public enum RegionEnum
        {
            Region_US,
            Region_EU,
            Region_AP,
            Region_JP,
            Region_CN = 5388
        }

        private const string REGISTRY_SUB_KEY_MITEVEL = @"SOFTWARE\Sony Corporation\PELVOVAN Care";
        private const string REGISTRY_SUB_KEY_VCR = @"SOFTWARE\Sony Corporation\PELVOVAN Care Recovery";
        private const string REGISTRY_VALUE_SEULA = "SEULA";
        /// <summary>
        /// SEULA is held as a decimal unsigned integer string; this bit alone decides
        /// IsEUALAccepted, and DeleteSEULAFlag clears other bits one at a time.
        /// </summary>
        private const uint SEULA_ACCEPTED_BIT = 0x1;
        private const string REGISTRY_KEY_NAME_VERSION = "Version";
        private const string VERSION_FILE_NAME = "Version.txt";
        private const string FEATURES_FILE_NAME = "features.xml";
        /// <summary>
        /// Relative to the ProgramData folder or the language folder; the Config subfolder is why
        /// CopyDefaultSetting may have to create a directory.
        /// </summary>
        private const string ONECLICKCARE_SETTING = @"Config\OneClickCareSetting.config";
        private const string VCADMIN_SERVICE = "VCAdmin";
        private const string VCAGENT_SERVICE = "VCAgent";
        private const string DEFAULT_REGION = "US";
        private const string DEFAULT_CULTURE = "en-US";
        /// <summary>
        /// Upper bound OpenService waits for a service to reach Running before it reports false.
        /// </summary>
        private const int SERVICE_START_TIMEOUT_SECONDS = 30;
        /// <summary>
        /// The trailing backslash keeps the folder a directory when Path.Combine appends the
        /// checker's file name.
        /// </summary>
        private const string CARE_RECOVERY_FOLDER = @"Sony\PELVOVAN Care Recovery\";
        private const string CHECKP1_NAME = "CheckRecoveryPartition.exe";
        private const string CONTACTS_FILE_NAME = "Contacts.xml";

        /// <summary>
        /// Built on first use of Instance and then shared by every caller, including the static
        /// IsFeatureAvailable.
        /// </summary>
        private static VCCommonFunc _instance = null;
        private static readonly object _padlock = new object();

        private string _languagePath = string.Empty;
        /// <summary>
        /// Default region and culture stay in place when the localization calls fail or a given
        /// path has fewer than two parts.
        /// </summary>
        private string _region = DEFAULT_REGION;
        private string _cultureFolder = DEFAULT_CULTURE;
        private bool _firstBootFlag = false;

        /// <summary>
        /// Session id of the physical console, compared with Process.SessionId to count processes
        /// of the logged-on console user.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        public static VCCommonFunc Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops a
                // second thread that waited on the lock from building another one.
                if (_instance == null)
                {
                    lock (_padlock)
                    {
                        if (_instance == null)
                        {
                            _instance = new VCCommonFunc();
                        }
                    }
                }
                return _instance;
            }
        }

        private VCCommonFunc()
        {
            try
            {
                ILocalizationSupport localizationSupport = new LocalizationSupport();
                _region = localizationSupport.GetCurrentRegion();
                _cultureFolder = localizationSupport.GetCurrentCultureName();
                _languagePath = localizationSupport.GetLangPath();
            }
            catch
            {
                // Only the folder falls back here; _region and _cultureFolder keep their US and
                // en-US defaults unless an earlier call in the try already replaced them.
                _languagePath = VCPathManager.LangRegionFolderPath + DEFAULT_REGION + "\\" + DEFAULT_CULTURE;
            }
        }

        /// <summary>
        /// Works on the given language folder (langregion\region\culture). With readLocalization
        /// the region and culture come from the localization settings instead of the path.
        /// </summary>
        public VCCommonFunc(string languagePath, bool readLocalization)
        {
            // Null becomes empty so the split below always has a string to work on.
            _languagePath = languagePath ?? string.Empty;
            if (readLocalization)
            {
                // LanguagePath stays as given in this branch, so LanguagePath and RegionFolder can
                // name different folders.
                ILocalizationSupport localizationSupport = new LocalizationSupport();
                _region = localizationSupport.GetCurrentRegion();
                _cultureFolder = localizationSupport.GetCurrentCultureName();
            }
            else
            {
                // The folder's last two parts are taken as region and culture:
                // "...\langregion\JP\ja-JP\" loses its trailing backslash and yields JP and ja-JP;
                // an empty path splits into one part and keeps the defaults.
                string[] parts = _languagePath.TrimEnd('\\').Split('\\');
                if (parts.Length >= 2)
                {
                    _region = parts[parts.Length - 2];
                    _cultureFolder = parts[parts.Length - 1];
                }
            }
        }

        #region Region and language

        public string LanguagePath
        {
            get { return _languagePath; }
        }

        /// <summary>
        /// Setting this changes RegionFolder and CurrentCulture, which share the field, but not
        /// LanguagePath.
        /// </summary>
        public string CultureFolder
        {
            get { return _cultureFolder; }
            set { _cultureFolder = value; }
        }

        public string CurrentCulture
        {
            get { return _cultureFolder; }
        }

        /// <summary>
        /// Region and culture folder below langregion, e.g. US\en-US.
        /// </summary>
        public string RegionFolder
        {
            get { return _region + "\\" + _cultureFolder; }
        }

        /// <summary>
        /// Culture is chosen from the region, not from the current culture: region "cn" is
        /// upper-cased to CN and gives zh-CN, while EU gives en-US; the region itself is inserted
        /// as stored.
        /// </summary>
        public string CurRegionDefLangPath
        {
            get { return VCPathManager.LangRegionFolderPath + _region + "\\" + GetRegionDefaultCulture(_region); }
        }

        public string DefaultLangPath
        {
            get { return VCPathManager.LangRegionFolderPath + DEFAULT_REGION + "\\" + DEFAULT_CULTURE; }
        }

        private static string GetRegionDefaultCulture(string region)
        {
            // Null becomes empty and falls to the en-US default, as does any region other than CN
            // and JP.
            switch ((region ?? string.Empty).ToUpperInvariant())
            {
                case "CN":
                    return "zh-CN";
                case "JP":
                    return "ja-JP";
                default:
                    return DEFAULT_CULTURE;
            }
        }

        public RegionEnum GetRegionEnumValue()
        {
            RegionEnum region = RegionEnum.Region_US;
            try
            {
                // Parsing ignores case, so region "jp" gives Region_JP; a region with no member,
                // such as "FR", throws and is caught, leaving Region_US.
                region = (RegionEnum)Enum.Parse(typeof(RegionEnum), "Region_" + _region, true);
            }
            catch
            {
                region = RegionEnum.Region_US;
            }
            return region;
        }

        #endregion

        #region Registry

        /// <summary>
        /// Value under the PELVOVAN Care key; null when the key or value is missing.
        /// </summary>
        public static string GetRegistryValue(string strItem)
        {
            return ReadRegistryValue(REGISTRY_SUB_KEY_MITEVEL, strItem);
        }

        public static string GetVCRRegistryValue(string strItem)
        {
            return ReadRegistryValue(REGISTRY_SUB_KEY_VCR, strItem);
        }

        /// <summary>
        /// Opens the key read-only. A missing key, a missing value, a null or empty name and any
        /// exception all give null. Non-string values come back through ToString, so a DWORD of 1
        /// is returned as "1".
        /// </summary>
        private static string ReadRegistryValue(string subKey, string strItem)
        {
            string strValue = null;

            if (!String.IsNullOrEmpty(strItem))
            {
                try
                {
                    using (RegistryKey regKeyCurrent = Registry.LocalMachine.OpenSubKey(subKey, false))
                    {
                        if (regKeyCurrent != null)
                        {
                            object value = regKeyCurrent.GetValue(strItem);
                            if (value != null)
                            {
                                strValue = value.ToString();
                            }
                        }
                    }
                }
                catch
                {
                    strValue = null;
                }
            }

            return strValue;
        }

        public static Boolean SetRegistryValue(string strItem, string strValue)
        {
            Boolean bSetResult = false;

            // A null value is refused, but an empty string is written as an empty value.
            if (!String.IsNullOrEmpty(strItem) && strValue != null)
            {
                try
                {
                    // CreateSubKey opens the key for writing and creates it when missing; without
                    // write rights to HKLM the exception is caught and false returned.
                    using (RegistryKey regKeyCurrent = Registry.LocalMachine.CreateSubKey(REGISTRY_SUB_KEY_MITEVEL))
                    {
                        if (regKeyCurrent != null)
                        {
                            // A string argument is stored as a string value, so numbers such as
                            // the SEULA flags are kept as decimal text.
                            regKeyCurrent.SetValue(strItem, strValue);
                            bSetResult = true;
                        }
                    }
                }
                catch
                {
                    bSetResult = false;
                }
            }

            return bSetResult;
        }

        public static Boolean DeleteRegistryValue(string strItem)
        {
            Boolean bResult = false;
            try
            {
                // Opens for writing without creating the key, so a missing key gives false.
                using (RegistryKey regKeyCurrent = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY_MITEVEL, true))
                {
                    // True therefore means an existing value was removed; an absent value gives
                    // false rather than success.
                    if (regKeyCurrent != null && regKeyCurrent.GetValue(strItem) != null)
                    {
                        regKeyCurrent.DeleteValue(strItem, false);
                        bResult = true;
                    }
                }
            }
            catch
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// True only when the SEULA flags under the PELVOVAN Care key carry the accepted bit.
        /// </summary>
        public static bool IsEUALAccepted()
        {
            uint flags = 0;
            string value = GetRegistryValue(REGISTRY_VALUE_SEULA);
            // Example: "3" gives 3 & 1 = 1 and true; "2" gives false; a missing, negative or
            // non-numeric value also gives false.
            if (!string.IsNullOrEmpty(value) && UInt32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out flags))
            {
                return (flags & SEULA_ACCEPTED_BIT) == SEULA_ACCEPTED_BIT;
            }
            return false;
        }

        /// <summary>
        /// Clears one flag bit of the SEULA value; the accepted bit stays as it is.
        /// </summary>
        public static bool DeleteSEULAFlag(WelbeLio.Eula.EULAStateFlag flag)
        {
            uint flags = 0;
            string value = GetRegistryValue(REGISTRY_VALUE_SEULA);
            // Nothing is written when the current value is missing or does not parse as an
            // unsigned integer.
            if (string.IsNullOrEmpty(value) || !UInt32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out flags))
            {
                return false;
            }
            // Example: flags "7" and a flag whose value is 2 give 7 & ~2 = 5, written back as "5";
            // other bits keep their state.
            return SetRegistryValue(REGISTRY_VALUE_SEULA, (flags & ~(uint)flag).ToString(CultureInfo.InvariantCulture));
        }

        public bool FirstBootFlag
        {
            get { return _firstBootFlag; }
            set { _firstBootFlag = value; }
        }

        /// <summary>
        /// True while the FirstBoot time written at first start lies less than thirty days back.
        /// </summary>
        public bool IsRunInThirtyDays()
        {
            string firstBoot = GetRegistryValue("FirstBoot");
            DateTime firstBootTime;
            // The exact format and invariant culture treat the slashes as literal, so only text
            // like "2000/01/31 08:05:09" parses; any other layout gives false.
            if (!string.IsNullOrEmpty(firstBoot)
                && DateTime.TryParseExact(firstBoot, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out firstBootTime))
            {
                // Local time is compared, and the limit is strict: a value 20 days back gives
                // true, exactly 30 days gives false, and a time in the future gives a negative
                // span and true.
                return (DateTime.Now - firstBootTime).TotalDays < 30;
            }
            return false;
        }

        /// <summary>
        /// True when the UpgradeFlag value is the integer 1 (installed as an upgrade of the
        /// earlier OS release).
        /// </summary>
        public static bool IsVA8Uupgrade()
        {
            int flag = 0;
            string value = GetRegistryValue("UpgradeFlag");
            // Parsing uses the current culture and allows surrounding whitespace, so "1" and " 1"
            // give true while a missing value or "true" gives false.
            return value != null && int.TryParse(value, out flag) && flag == 1;
        }

        /// <summary>
        /// The update program's start file as the configuration lists it; empty when not listed.
        /// </summary>
        public static string GetPELVOVANUpdateStartPath()
        {
            return ExternalAPPpathManager.Instance.GetPathOfAPP("PELVOVANUpdate");
        }

        #endregion

        #region Version and system

        /// <summary>
        /// Version.txt beside the executable, then the Version registry value, then the assembly
        /// version.
        /// </summary>
        public string GetVersion()
        {
            string strVersion = string.Empty;
            // The path is joined by plain concatenation, so VCProgramFilesPath must already end
            // with a separator.
            string versionFilePath = VCPathManager.VCProgramFilesPath + VERSION_FILE_NAME;

            if (File.Exists(versionFilePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(versionFilePath))
                    {
                        // Only the first line counts; a read failure is swallowed so the registry
                        // and assembly fallbacks still run.
                        strVersion = sr.ReadLine();
                    }
                }
                catch (Exception)
                {
                }
            }

            // A whitespace-only line is not empty, so it is returned as is and stops the
            // fallbacks.
            if (string.IsNullOrEmpty(strVersion))
            {
                strVersion = GetRegistryValue(REGISTRY_KEY_NAME_VERSION);
            }

            if (string.IsNullOrEmpty(strVersion))
            {
                strVersion = GetBuildVersion();
            }

            return strVersion;
        }

        public string GetBuildVersion()
        {
            string strVersion = string.Empty;
            try
            {
                // Version of the assembly containing this class, not necessarily of the host
                // executable.
                strVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
            }
            return strVersion;
        }

        public bool IsWin10orLaterSystem()
        {
            // Environment.OSVersion reports the real major version only when the running
            // application declares compatibility with Windows 10; without that it can report a
            // lower one and this gives false.
            return Environment.OSVersion.Version.Major >= 10;
        }

        public bool IsUserInAdminGroup()
        {
            bool isAdmin = false;
            try
            {
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // Checks the current token, so under UAC a member of Administrators running
                // unelevated gets false.
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                isAdmin = false;
            }
            return isAdmin;
        }

        public bool VerifyDigitalSignature(string fileName)
        {
            return ExtractHelper.VerifyDigitalSignature(fileName);
        }

        /// <summary>
        /// Whether the recovery partition checker is installed.
        /// </summary>
        public static bool IsCheckP1Exist()
        {
            bool exists = false;
            try
            {
                KnownPathManager knowManager = new KnownPathManager();
                string programFilesX86 = knowManager.GetKnownPath(KnownPathManager.PathEnum.ProgramFilesX86);
                // An empty known path gives false without touching the file system; exceptions
                // from the path lookup are caught the same way.
                exists = !string.IsNullOrEmpty(programFilesX86)
                    && File.Exists(Path.Combine(Path.Combine(programFilesX86, CARE_RECOVERY_FOLDER), CHECKP1_NAME));
            }
            catch
            {
                exists = false;
            }
            return exists;
        }

        /// <summary>
        /// Chooses the control center path and the GUID argument from the installed versions.
        /// Returns false, with both outputs empty, when the app is missing or no version file
        /// decides the GUID.
        /// </summary>
        public bool GetVCCInfor(ref string VCCPath, ref string VCCGuid)
        {
            // Both outputs are reset first, so a false result always leaves them empty.
            VCCGuid = string.Empty;
            VCCPath = string.Empty;
            bool result = false;
            uint firstNum = 0;
            uint secondNum = 0;
            ExternalAPPpathManager paths = ExternalAPPpathManager.Instance;

            if (File.Exists(paths.PELVOVANControlCenterPath))
            {
                // The control center's own Version.txt must parse; when it does not, the method
                // returns false even if the program exists.
                if (GetVersionFromTXT(Path.GetDirectoryName(paths.PELVOVANControlCenterPath) + @"\" + VERSION_FILE_NAME, ref firstNum, ref secondNum))
                {
                    // Decision order: control center major 5 or higher gives the new GUID; else
                    // VES of 5.5 or higher gives it; else the SUS version decides. Example:
                    // control center 4.2, VES 5.3, SUS 5.1 falls through to the machine-type
                    // check.
                    if (5 <= firstNum)
                    {
                        result = true;
                        VCCGuid = paths.SUSGUIDNew;
                    }
                    else
                    {
                        // The version numbers are reused, so this comparison reads the VES values
                        // just parsed, replacing the control center's.
                        if (File.Exists(paths.VESPath)
                            && GetVersionFromTXT(paths.VESPath, ref firstNum, ref secondNum)
                            && (5 < firstNum || (5 == firstNum && 5 <= secondNum)))
                        {
                            result = true;
                            VCCGuid = paths.SUSGUIDNew;
                        }

                        // Reached when VES is missing, unreadable or older than 5.5; if SUS is
                        // also missing or unreadable the result stays false.
                        if (!result && File.Exists(paths.SUSPath)
                            && GetVersionFromTXT(paths.SUSPath, ref firstNum, ref secondNum))
                        {
                            // SUS below 5.1, such as 4.9 or 5.0, selects the old GUID; 5.2 or 6.0
                            // fall to the new one.
                            if (5 > firstNum || (5 == firstNum && 1 > secondNum))
                            {
                                VCCGuid = paths.SUSGUIDOld;
                            }
                            else if (5 == firstNum && 1 == secondNum)
                            {
                                // Starts as Unknown, so any machine type other than OldMachine,
                                // including Unknown if the call leaves it unchanged, selects the
                                // new GUID.
                                BravafenUtilsWrapper.MachineType machineType = BravafenUtilsWrapper.MachineType.Unknown;
                                BravafenUtilsWrapper.Instance.SuIsSupportedFunction(ref machineType);
                                VCCGuid = (machineType == BravafenUtilsWrapper.MachineType.OldMachine) ? paths.SUSGUIDOld : paths.SUSGUIDNew;
                            }
                            else
                            {
                                VCCGuid = paths.SUSGUIDNew;
                            }
                            result = true;
                        }
                    }
                }
            }

            if (result)
            {
                VCCPath = paths.PELVOVANControlCenterPath;
            }

            return result;
        }

        /// <summary>
        /// Reads the first two dot-separated numbers of the file's first line.
        /// </summary>
        private static bool GetVersionFromTXT(string versionPath, ref uint iFirstNum, ref uint iSecondNum)
        {
            bool iHaveVersion = false;
            try
            {
                using (StreamReader sr = new StreamReader(versionPath))
                {
                    string strVersion = sr.ReadLine();

                    if (!string.IsNullOrEmpty(strVersion))
                    {
                        string[] strNum = strVersion.Trim().Split('.');
                        if (strNum.Length > 1)
                        {
                            iFirstNum = Convert.ToUInt32(strNum[0]);
                            iSecondNum = Convert.ToUInt32(strNum[1]);
                            iHaveVersion = true;
                        }
                    }
                }
            }
            catch
            {
                iHaveVersion = false;
            }
            return iHaveVersion;
        }

        /// <summary>
        /// Decrypted UpdateServer of the VCSolutionSection in the Contacts.xml of the current
        /// language; empty when it is missing.
        /// </summary>
        public string GetUpdateServerUrl()
        {
            string strUrlServer = string.Empty;
            try
            {
                // Example: RegionFolder "US\en-US" gives ContactXmlFilePath +
                // Contact\langregion\US\en-US\Contacts.xml; ContactXmlFilePath must end with a
                // separator.
                string contactsFile = VCPathManager.ContactXmlFilePath + @"Contact\langregion\" + RegionFolder + "\\" + CONTACTS_FILE_NAME;
                XMLWrapper contacts = new XMLWrapper();
                if (File.Exists(contactsFile) && contacts.LoadXmlFile(contactsFile))
                {
                    XMLWrapper section = contacts.FindChild("VCSolutionSection");
                    XMLWrapper server = (section == null) ? null : section.FindChild("UpdateServer");
                    // A missing section or node, or a failed decryption, gives empty; a decrypted
                    // value of only whitespace also becomes empty.
                    if (server != null && Aes.DecryptString(server.Content, ref strUrlServer))
                    {
                        strUrlServer = string.IsNullOrWhiteSpace(strUrlServer) ? string.Empty : strUrlServer.Trim();
                    }
                    else
                    {
                        strUrlServer = string.Empty;
                    }
                }
            }
            catch
            {
                strUrlServer = string.Empty;
            }
            return strUrlServer;
        }

        #endregion

        #region Features and settings

        /// <summary>
        /// Reads the encrypted features.xml of ProgramData (else of the language folder); a
        /// feature is available when its node has Enabled="true".
        /// </summary>
        public static bool IsFeatureAvailable(string featureName)
        {
            bool isAvailable = false;
            try
            {
                // The ProgramData copy wins when present; the fallback uses the shared Instance's
                // language folder, not that of any other object.
                string featuresFile = VCPathManager.VCProgramDataPath + FEATURES_FILE_NAME;
                if (!File.Exists(featuresFile))
                {
                    featuresFile = Instance.LanguagePath + "\\" + FEATURES_FILE_NAME;
                }

                string content = string.Empty;
                XMLWrapper features = new XMLWrapper();
                // A missing file, a decryption failure or unparsable XML leaves every feature
                // unavailable.
                if (File.Exists(featuresFile)
                    && Aes.DecryptFileToString(featuresFile, ref content, System.Text.Encoding.UTF8)
                    && features.LoadXml(content))
                {
                    // Only direct children of the root are searched, and the first one whose Name
                    // matches decides, even when later ones repeat it.
                    for (int i = 0; i < features.NumChildren; i++)
                    {
                        XMLWrapper feature = features.GetChild(i);
                        // Name is compared ordinally and with case, while Enabled accepts "true"
                        // in any case.
                        if (feature.GetAttrValue("Name") == featureName)
                        {
                            isAvailable = string.Equals(feature.GetAttrValue("Enabled"), "true", StringComparison.OrdinalIgnoreCase);
                            break;
                        }
                    }
                }
            }
            catch
            {
                isAvailable = false;
            }
            return isAvailable;
        }

        /// <summary>
        /// Goes through the static lookup, so the shared Instance's language folder is used even
        /// when called on another object.
        /// </summary>
        public bool SupportHotTopics()
        {
            return IsFeatureAvailable("HotTopics");
        }

        /// <summary>
        /// RunPerfMonitor (or the older RunIntelMonitor) value of OneClickCareSetting.config;
        /// true when the file or node is absent.
        /// </summary>
        public bool GetPerformanceMnitorSettings()
        {
            bool enableCollect = true;
            try
            {
                // VCProgramDataPath is joined by concatenation and must end with a separator; the
                // language folder gets one added below.
                string configFile = VCPathManager.VCProgramDataPath + ONECLICKCARE_SETTING;
                if (!File.Exists(configFile))
                {
                    configFile = LanguagePath + "\\" + ONECLICKCARE_SETTING;
                }

                XMLWrapper config = new XMLWrapper();
                if (File.Exists(configFile) && config.LoadXmlFile(configFile))
                {
                    // The first node found decides: when RunPerfMonitor exists the older node is
                    // never read.
                    XMLWrapper node = config.FindChild("RunPerfMonitor") ?? config.FindChild("RunIntelMonitor");
                    if (node != null)
                    {
                        string value = node.GetAttrValue("value");
                        // An empty or missing attribute becomes "False" and gives false; a value
                        // such as "yes" makes Boolean.Parse throw, and the catch below keeps the
                        // default true.
                        enableCollect = Boolean.Parse(string.IsNullOrEmpty(value) ? false.ToString() : value);
                    }
                }
            }
            catch
            {
            }
            return enableCollect;
        }

        /// <summary>
        /// Copies the language folder's default of a setting file to ProgramData when it is missing
        /// there.
        /// </summary>
        public bool CopyDefaultSetting(string fileName, string langPath)
        {
            bool result = false;
            try
            {
                string target = VCPathManager.VCProgramDataPath + fileName;
                string source = langPath + "\\" + fileName;
                // An existing target counts as success and is never overwritten, so edits to it in
                // ProgramData survive.
                if (File.Exists(target))
                {
                    result = true;
                }
                else if (File.Exists(source))
                {
                    // GetFullPath resolves relative parts of the name, so a subfolder such as
                    // Config is created before the copy.
                    string targetFolder = Path.GetDirectoryName(Path.GetFullPath(target));
                    if (!Directory.Exists(targetFolder))
                    {
                        Directory.CreateDirectory(targetFolder);
                    }
                    File.Copy(source, target);
                    result = true;
                }
            }
            catch
            {
                // Neither file present also gives false, as does any copy or directory error.
                result = false;
            }
            return result;
        }

        #endregion

        #region Processes and services

        /// <summary>
        /// Starts a process; with waitForWindow it waits for the process to exit. False when the
        /// start fails.
        /// </summary>
        public bool LaunchProgram(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            bool result = false;

            try
            {
                using (Process myProcess = new Process())
                {
                    ProcessStartInfo myProcessStartInfo = new ProcessStartInfo(command);

                    if (string.IsNullOrEmpty(startupPath))
                    {
                        // Without a startup path the process runs in this application's base
                        // directory rather than the caller's current directory.
                        myProcessStartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory.ToString();
                    }
                    else
                    {
                        myProcessStartInfo.WorkingDirectory = startupPath;
                    }

                    myProcessStartInfo.Arguments = cmdLine;
                    myProcessStartInfo.UseShellExecute = command.StartsWith("http://") || command.StartsWith("https://");
                    myProcessStartInfo.CreateNoWindow = true;
                    myProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    myProcess.StartInfo = myProcessStartInfo;
                    result = myProcess.Start();

                    if (result && waitForWindow)
                    {
                        // Blocks with no timeout until the process exits.
                        myProcess.WaitForExit();
                    }
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Runs the program from workingDir; with wait it returns the exit code, otherwise 0. -1
        /// when it cannot start.
        /// </summary>
        public static int GetProcessExitCode(string processName, string parameter, string workingDir, bool wait)
        {
            // -1 covers a failed start and also a null name or folder, since Path.Combine and
            // Start throw into the catch.
            int exitCode = -1;
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo(Path.Combine(workingDir, processName), parameter);
                    process.StartInfo.WorkingDirectory = workingDir;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    // Without waiting, 0 only means the start succeeded; it cannot be told from a
                    // real exit code of 0, and a program exiting with -1 looks like a failed
                    // start.
                    exitCode = 0;
                    if (wait)
                    {
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                    }
                }
            }
            catch
            {
                exitCode = -1;
            }
            return exitCode;
        }

        public bool IsProcessRunning(string processName)
        {
            bool isRunning = false;
            try
            {
                // The name is given without the ".exe" extension, and processes of every session
                // count.
                isRunning = Process.GetProcessesByName(processName).Length > 0;
            }
            catch
            {
                isRunning = false;
            }
            return isRunning;
        }

        /// <summary>
        /// Number of processes of the name in the active console session.
        /// </summary>
        public int IsProcessExistsInActiveSession(string processName)
        {
            int count = 0;
            try
            {
                // With no console session attached this returns 0xFFFFFFFF, which matches no
                // process, so the count is 0.
                uint activeSession = WTSGetActiveConsoleSessionId();
                foreach (Process process in Process.GetProcessesByName(processName))
                {
                    if ((uint)process.SessionId == activeSession)
                    {
                        count++;
                    }
                    // Each Process object is released as soon as its session is read; an exception
                    // part way through resets the count to 0.
                    process.Dispose();
                }
            }
            catch
            {
                count = 0;
            }
            return count;
        }

        public bool OpenVCAdminServic()
        {
            return OpenService(VCADMIN_SERVICE);
        }

        public bool OpenVCAgentServic()
        {
            return OpenService(VCAGENT_SERVICE);
        }

        /// <summary>
        /// Starts the service if it is not running and waits until it runs.
        /// </summary>
        private static bool OpenService(string serviceName)
        {
            // A missing service, missing rights or a timeout all throw and end in false.
            bool isRunning = false;
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        // A service already starting is only waited for, not started a second
                        // time, which would throw.
                        if (service.Status != ServiceControllerStatus.StartPending)
                        {
                            service.Start();
                        }
                        // WaitForStatus refreshes the status and throws on timeout, so reaching
                        // the next line means the service is running or the wait was not needed.
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_START_TIMEOUT_SECONDS));
                    }
                    isRunning = service.Status == ServiceControllerStatus.Running;
                }
            }
            catch
            {
                isRunning = false;
            }
            return isRunning;
        }

        #endregion
    }
}
