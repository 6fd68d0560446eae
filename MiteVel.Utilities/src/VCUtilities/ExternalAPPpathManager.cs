/*
 * Resolves install and content paths of external applications from two sources: the registry and a
 * configuration XML. The single instance is created under a lock on first access and loads the XML
 * once into a static document, trying plain XML first and then an AES-decrypted copy.
 * Registry-backed and GUID properties cache their first non-empty result in fields. File-backed
 * properties re-read the document on every call through GetPathFromFile, which expands one
 * %VARIABLE% and picks the first existing file among ';'-separated candidates. If the XML could
 * not be loaded, every XML lookup returns an empty string.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Xml;
using MiteVel.Utilities.VCUtilities.KnownPath;

namespace MiteVel.Utilities.VCUtilities
{
    public class ExternalAPPpathManager
    {
        /// <summary>
        /// Tag names of elements in the configuration XML. GetPathOfAPP accepts these as keys.
        /// </summary>
        public const string KEY_VCC_ARGS_NEW = "VccArgsNew";
        public const string KEY_VCC_ARGS_OLD = "VccArgsOld";
        public const string KEY_JC_DIRECTORY = "JcDirectory";
        public const string KEY_VHD_DIRECTORY = "VhdDirectory";
        public const string KEY_VGUIDE_DIRECTORY = "VGuideDirectory";
        public const string KEY_VML_DIRECTORY = "PELVOVANManualLauncher";
        public const string KEY_VEM_DIRECTORY = "PELVOVANManual";
        public const string KEY_VES_DIRECTORY = "VesVersionTXTDirectory";
        public const string KEY_NOBO_DIRECTORY = "NortonOnlineBackup";
        public const string KEY_SUS_DIRECTORY = "SusVersionTXTDirectory";

        /// <summary>
        /// Environment-variable forms, expanded at call time to pick the Program Files folder.
        /// </summary>
        private const string PROGRAMFILE = "%ProgramFiles%";
        private const string PROGRAMFILE_X86 = "%ProgramFiles(x86)%";
        private const string PELVOVAN_DATA_RESTORE = "Sony\\PELVOVAN Data Restore Tool\\Restore.exe";
        /// <summary>
        /// Fixed system path, returned as it is with no expansion or existence check.
        /// </summary>
        private const string _windowsRestorePath = @"C:\windows\system32\rstrui.exe";

        /// <summary>
        /// Caches filled by the first non-empty lookup. An empty result leaves the field empty, so
        /// the lookup is tried again on the next access.
        /// </summary>
        private string _PELVOVANControlCenterPath = string.Empty;
        private string _PELVOVANEasyConnectPath = string.Empty;
        private string _SUSGUIDNew = string.Empty;
        private string _SUSGUIDOld = string.Empty;

        private static ExternalAPPpathManager _instance = null;
        private static object _synObject = new object();
        /// <summary>
        /// Shared by every lookup. It is filled only by LoadConfigurationXml while the instance is
        /// being constructed.
        /// </summary>
        private static XmlDocument _featuresXmlDoc = new XmlDocument();

        private ExternalAPPpathManager()
        {
            LoadConfigurationXml();
        }

        public static ExternalAPPpathManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists.
                // The inner test stops two threads that both saw null from each building an
                // instance and loading the XML again.
                if (_instance == null)
                {
                    lock (_synObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new ExternalAPPpathManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public string WindowsRestorePath
        {
            get { return _windowsRestorePath; }
        }

        public string PELVOVANControlCenterPath
        {
            get
            {
                if (String.IsNullOrEmpty(_PELVOVANControlCenterPath))
                {
                    // Looks under HKLM\SOFTWARE first and then under Wow6432Node, and returns the
                    // value without a leading '@'.
                    _PELVOVANControlCenterPath = GetPathFromRegistry(@"Sony Corporation\PELVOVAN Control Center\", "INSTALLEDPATH", true);
                }
                return _PELVOVANControlCenterPath;
            }
        }

        public string PELVOVANEasyConnectPath
        {
            get
            {
                if (String.IsNullOrEmpty(_PELVOVANEasyConnectPath))
                {
                    _PELVOVANEasyConnectPath = GetPathFromRegistry(@"Sony Corporation\PELVOVAN Easy Connect\", "InstallPath", true);
                }
                return _PELVOVANEasyConnectPath;
            }
        }

        public string SUSGUIDNew
        {
            get
            {
                if (String.IsNullOrEmpty(_SUSGUIDNew))
                {
                    // Text of the first VccArgsNew element. It is not treated as a path, so there
                    // is no variable expansion or file check.
                    _SUSGUIDNew = GetNodeValue(KEY_VCC_ARGS_NEW);
                }
                return _SUSGUIDNew;
            }
        }

        public string SUSGUIDOld
        {
            get
            {
                if (String.IsNullOrEmpty(_SUSGUIDOld))
                {
                    _SUSGUIDOld = GetNodeValue(KEY_VCC_ARGS_OLD);
                }
                return _SUSGUIDOld;
            }
        }

        public string PELVOVANStartupSettingPath
        {
            get
            {
                // Computed again on each access, so a file installed later is found without a
                // restart.
                return GetPathFromFile(KEY_JC_DIRECTORY);
            }
        }

        public string VHDPath
        {
            get
            {
                return GetPathFromFile(KEY_VHD_DIRECTORY);
            }
        }

        public string PELVOVANGuidePath
        {
            get
            {
                return GetPathFromFile(KEY_VGUIDE_DIRECTORY);
            }
        }

        public string VMLPath
        {
            get
            {
                return GetPathFromFile(KEY_VML_DIRECTORY);
            }
        }

        public string VEMPath
        {
            get
            {
                return GetPathFromFile(KEY_VEM_DIRECTORY);
            }
        }

        public string VESPath
        {
            get
            {
                return GetPathFromFile(KEY_VES_DIRECTORY);
            }
        }

        public string NortonOnlineBackupPath
        {
            get
            {
                return GetPathFromFile(KEY_NOBO_DIRECTORY);
            }
        }

        public string SUSPath
        {
            get
            {
                return GetPathFromFile(KEY_SUS_DIRECTORY);
            }
        }

        public string PelvovanDataRestoreToolPath
        {
            get
            {
                // A 64-bit OS uses the 32-bit Program Files folder through %ProgramFiles(x86)%,
                // and a 32-bit OS uses the plain one.
                string programFilePath = (Environment.Is64BitOperatingSystem) ? Environment.ExpandEnvironmentVariables(PROGRAMFILE_X86) : Environment.ExpandEnvironmentVariables(PROGRAMFILE);
                return Path.Combine(programFilePath, PELVOVAN_DATA_RESTORE);
            }
        }

        /// <summary>
        /// Gets the path of the application registered under the given key.
        /// </summary>
        /// <param name="key"> 読み取りたいのがどのappかをKeyで渡してください</param>
        /// <returns>Path of the application</returns>
        public string GetPathOfAPP(string key)
        {
            // Any tag name works. The result follows the same candidate and fallback rules as the
            // named path properties.
            return GetPathFromFile(key);
        }

        /// <summary>
        /// Get value from Registry table.
        /// </summary>
        /// <param name="strKey">Registry key</param>
        /// <param name="strSubKey">Registry sub key</param>
        /// <param name="ExternalAPPIsWow">
        /// External application is Wow
        /// </param>
        /// <returns>Value of registry</returns>
        private string GetPathFromRegistry(string strKey, string strSubKey, bool ExternalAPPIsWow)
        {
            //Define value and name of registry key
            string strRegistryValue = string.Empty;
            // Both the native path and the 32-bit registry path are built up front. The
            // Wow6432Node one is read only when the first yields nothing.
            string nameOfRegSubKey = @"SOFTWARE\" + strKey;
            string nameOfWowRegSubKey = @"SOFTWARE\Wow6432Node\" + strKey;

            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(nameOfRegSubKey, false);
                if (regKey != null)
                {
                    // The as string cast gives null for a non-string value, which then triggers
                    // the fallback lookup.
                    strRegistryValue = regKey.GetValue(strSubKey) as string;
                    regKey.Close();
                }

                if (String.IsNullOrEmpty(strRegistryValue))
                {
                    regKey = Registry.LocalMachine.OpenSubKey(nameOfWowRegSubKey, false);
                    if (regKey != null)
                    {
                        strRegistryValue = regKey.GetValue(strSubKey) as string;
                        regKey.Close();
                    }
                }
            }
            catch { }

            //Remove prefix "@" in value of registry
            if (strRegistryValue != null && strRegistryValue.StartsWith("@"))
            {
                strRegistryValue = strRegistryValue.Substring(1);
            }

            //Get value FilePath
            return strRegistryValue ?? string.Empty;
        }

        private string GetNodeValue(string nodeName)
        {
            string retStr = string.Empty;
            // Searches the whole document by tag name and takes the text of the first match. The
            // result is empty when no such element exists.
            XmlNodeList vhdList = _featuresXmlDoc.GetElementsByTagName(nodeName);
            if (vhdList != null && vhdList.Count > 0)
            {
                retStr = vhdList.Item(0).InnerText;
            }
            return retStr;
        }

        private string GetPathFromFile(string nodeName)
        {
            string nodeValue = string.Empty;
            string retPath = string.Empty;

            XmlNodeList leftpList = _featuresXmlDoc.GetElementsByTagName(nodeName);
            if (leftpList != null && leftpList.Count > 0)
            {
                nodeValue = leftpList.Item(0).InnerText;
            }

            if (!String.IsNullOrEmpty(nodeValue))
            {
                // Example: "%ProgramFiles%\A\a.exe;C:\B\b.exe" yields two candidates, which are
                // tried in order.
                string[] defaultPathsByArray = nodeValue.Split(';');

                int index1 = 0;
                int index2 = 0;
                string variable = string.Empty;
                foreach (string defaultPath in defaultPathsByArray)
                {
                    retPath = defaultPath;
                    // With no '%' both indexes are -1, so the test below reads -1 > 0 and the
                    // candidate is used unchanged.
                    index1 = defaultPath.IndexOf('%');
                    index2 = defaultPath.LastIndexOf('%');

                    // For "%ProgramFiles%\A\a.exe": index1 is 0 and index2 is 13, and 12 > 1, so
                    // Substring(1, 12) gives ProgramFiles, which is replaced by its value.
                    if ((index2 - index1 - 1) > (index1 + 1))
                    {
                        variable = defaultPath.Substring(index1 + 1, index2 - index1 - 1);
                        if (string.Empty != variable)
                        {
                            retPath = defaultPath.Replace("%" + variable + "%", Environment.GetEnvironmentVariable(variable));
                        }
                    }

                    // Stops at the first file that exists. If none exists, the loop ends holding
                    // the last candidate, so the returned path may not exist.
                    if (File.Exists(retPath))
                    {
                        break;
                    }
                }
                
            }
            // The result is empty only when the element is missing or blank.
            return retPath;
        }

        private bool LoadConfigurationXml()
        {
            bool loadXmlOk = false;

            // A null resolver keeps Load from fetching external DTDs or entities that the file
            // refers to.
            _featuresXmlDoc.XmlResolver = null;

            // A missing file leaves the document empty and returns false, and the constructor does
            // not check the result.
            if (File.Exists(VCPathManager.ConfigurationXmlFilePath))
            {
                System.IO.MemoryStream memStrm = null;
                try
                {
                    _featuresXmlDoc.Load(VCPathManager.ConfigurationXmlFilePath);
                    loadXmlOk = true;
                }
                catch { }

                try
                {
                    // The plain load failed, so the file is decrypted into memory and then parsed.
                    if (!loadXmlOk)
                    {
                        memStrm = new System.IO.MemoryStream();
                        if (memStrm != null && KeyUtilities.Aes.DecryptFile(VCPathManager.ConfigurationXmlFilePath, ref memStrm))
                        {
                            _featuresXmlDoc.Load(memStrm);
                            loadXmlOk = true;
                        }
                        memStrm.Dispose();
                        memStrm = null;
                    }
                }
                catch
                {
                    // Any failure while decrypting or parsing makes the method report false.
                    loadXmlOk = false;
                    if (memStrm != null)
                    {
                        memStrm.Dispose();
                    }
                }
            }

            return loadXmlOk;
        }

    }
}
