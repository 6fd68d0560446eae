/*
 * Works out the program's data and install paths once per process and exposes them as static
 * properties. It also provides helpers that find a version string, locate a companion application
 * and pick its GUID, and launch processes. The static fields are initialized in declaration order,
 * so the ProgramData folder is resolved and created first and the file paths are built from it.
 * GetVCCInfor reads version text files through GetVersionFromTXT. For one version it falls back to
 * the machine type from the BravafenUtilsWrapper singleton, which loads the native library on
 * first use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.KnownPath;

namespace BatteryCheckBL
{
    public class VCPathManager
    {
        #region member variable

        /// <summary>
        /// Must stay first, because the later initializers concatenate onto it and static field
        /// initializers run in textual order. If GetUserDatapath returns empty, the derived paths
        /// become bare file names such as LocalPage.html, resolved against the current directory.
        /// </summary>
        private static string _VCProgramDataPath
            = VCPathManager.GetUserDatapath();
        /// <summary>
        /// Concatenated with no separator, so these file paths rely on BaseDirectory ending in one.
        /// </summary>
        private static string _VCProgramFilesPath
            = AppDomain.CurrentDomain.BaseDirectory.ToString();
        private static string _rsocLogFilePath
                    = _VCProgramDataPath + @"BattRemainingCharge.xml";
        private static string _LocalPageTemp
                    = _VCProgramDataPath + @"LocalPageTemp.html";
        private static string _LocalPage
                    = _VCProgramDataPath + @"LocalPage.html";
        private static string _configurationXmlFilePath
                    = _VCProgramFilesPath + @"PathConfig.xml";
        private static string _contactsXSDFilePath
                    = _VCProgramFilesPath + @"Contacts.xsd";

        private const string REGISTRY_KEY_NAME_VERSION = @"Version";
        private const string REGISTRY_SUB_KEY_MITEVEL = @"SOFTWARE\Sony Corporation\PELVOVAN Care";
        private static string VersionFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Version.txt";
        private const string VERSION_FILE_NAME = "Version.txt";
        #endregion

        /// <summary>
        /// Builds the ProgramData path plus a fixed subfolder and a trailing backslash, creating
        /// the folder if needed. The trailing backslash is what lets the static fields append file
        /// names directly. If GetKnownPath throws, the empty string comes back; if only the
        /// directory creation throws, the path is still returned even though the folder may not
        /// exist.
        /// </summary>
        public static string GetUserDatapath()
        {
            string sharedLocalFilePath = string.Empty;
            string programDataPath = string.Empty;

            try
            {
                KnownPathManager pathManager = new KnownPathManager();
                programDataPath = pathManager.GetKnownPath(KnownPathManager.PathEnum.ProgramData);
                sharedLocalFilePath = programDataPath + @"\Sony Corporation\PELVOVAN Care" + @"\";

                if (!Directory.Exists(sharedLocalFilePath))
                {
                    Directory.CreateDirectory(sharedLocalFilePath);
                }
            }
            catch
            { // do nothing
            }

            return sharedLocalFilePath;
        }

        public static string VCProgramDataPath
        {
            get
            {
                return _VCProgramDataPath;
            }
        }

        public static string RSOCLogFile
        {
            get
            {
                return _rsocLogFilePath;
            }
        }

        public static string LocalPageTemp
        {
            get
            {
                return _LocalPageTemp;
            }
        }

        public static string LocalPage
        {
            get
            {
                return _LocalPage;
            }
        }

        public static string ConfigurationXmlFilePath
        {
            get
            {
                return _configurationXmlFilePath;
            }
        }

        public static string ContactsXSDFilePath
        {
            get
            {
                return _contactsXSDFilePath;
            }
        }

        /// <summary>
        /// Tries three sources in order and stops at the first non-empty one: the first line of
        /// Version.txt beside the executable, then the Version string value under
        /// REGISTRY_SUB_KEY_MITEVEL, then the executing assembly's four-part version such as
        /// 1.0.0.0. A blank first line counts as missing.
        /// </summary>
        public static string GetVersion()
        {
            string strVersion = string.Empty;

            // Try to get version from txt
            if (File.Exists(VersionFilePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(VersionFilePath))
                    {
                        strVersion = sr.ReadLine();
                    }
                }
                catch (Exception)
                {
                }
            }

            // Try to get version string from registry
            if (string.IsNullOrEmpty(strVersion))
            {
                try
                {
                    strVersion = GetRegistryValue(REGISTRY_KEY_NAME_VERSION);
                }
                catch (Exception)
                {
                }
            }

            // Try to get version string from VersionInformation
            if (string.IsNullOrEmpty(strVersion))
            {
                try
                {
                    strVersion = Assembly.GetExecutingAssembly().
                        GetName().Version.ToString();
                }
                catch (Exception)
                {
                }
            }

            return strVersion;
        }
        private static string GetRegistryValue(string strItem)
        {
            string strValue = null;

            if (!String.IsNullOrEmpty(strItem))
            {
                // Opened read-only. A missing key or an empty name gives null.
                RegistryKey regKeyCurrent = Registry.LocalMachine.OpenSubKey(
                        REGISTRY_SUB_KEY_MITEVEL, false);

                if (regKeyCurrent != null)
                {
                    // The as-string cast turns a non-string value, such as a DWORD, into null, so
                    // GetVersion falls through to the assembly version.
                    strValue = regKeyCurrent.GetValue(strItem) as string;
                }
            }

            return strValue;
        }

       
        /// <summary>
        /// Both refs are cleared first, and VCCPath is filled only on success. The companion's own
        /// Version.txt must parse, and a major version of 5 or above picks SUSGUIDNew directly.
        /// Otherwise, a VESPath version of 5.5 or above also picks SUSGUIDNew; VESPath is read as a
        /// version text file. Failing that, SUSPath decides, and if none of these files parse the
        /// method returns false.
        /// </summary>
        public static Boolean GetVCCInfor(ref string VCCPath, ref string VCCGuid)
        {
            VCCGuid = string.Empty;
            VCCPath = string.Empty;
            Boolean result = false;
            UInt32 FirstNum = 0;
            UInt32 SecondNum = 0;
            if (File.Exists(ExternalAPPpathManager.Instance.PELVOVANControlCenterPath))
            {
                if (GetVersionFromTXT(Path.GetDirectoryName(ExternalAPPpathManager.Instance.PELVOVANControlCenterPath).ToString() + @"\Version.txt", ref FirstNum, ref SecondNum))
                {
                    // if version >= 5.0
                    if (5 <= FirstNum)
                    {
                        result = true;
                        VCCGuid = ExternalAPPpathManager.Instance.SUSGUIDNew;
                    }
                    else //check VES version >= 5.5
                    {
                        if (File.Exists(ExternalAPPpathManager.Instance.VESPath))
                        {
                            if (GetVersionFromTXT(ExternalAPPpathManager.Instance.VESPath, ref FirstNum, ref SecondNum))
                            {
                                // Example: VES 5.4 fails because its minor is below 5, while 5.5
                                // and 6.0 pass.
                                if (5 < FirstNum || (5 == FirstNum && 5 <= SecondNum))
                                {
                                    result = true;
                                    VCCGuid = ExternalAPPpathManager.Instance.SUSGUIDNew;
                                }
                            }
                        }
                        // otherwise check SUS
                        if (result != true)
                        {
                            if (File.Exists(ExternalAPPpathManager.Instance.SUSPath))
                            {
                                if (GetVersionFromTXT(ExternalAPPpathManager.Instance.SUSPath, ref FirstNum, ref SecondNum))
                                {
                                    // Below 5.1 (for example 4.9 or 5.0) picks the old GUID.
                                    // Exactly 5.1 asks the hardware, and anything above (5.2, 6.0)
                                    // picks the new GUID. Only major and minor are compared, so
                                    // 5.1.7 counts as 5.1.
                                    if (5 > FirstNum || (5 == FirstNum && 1 > SecondNum))
                                    {
                                        VCCGuid = ExternalAPPpathManager.Instance.SUSGUIDOld;
                                    }
                                    else if (5 == FirstNum && 1 == SecondNum)
                                    {
                                        // Unknown, which is what a missing native library yields,
                                        // falls to the new GUID; only an OldMachine answer from
                                        // SuIsSupportedFunction keeps the old one.
                                        if (BravafenUtilsWrapper.MachineType.OldMachine == VCPathManager.GetMachineType())
                                        {
                                            VCCGuid = ExternalAPPpathManager.Instance.SUSGUIDOld;
                                        }
                                        else
                                        {
                                            VCCGuid = ExternalAPPpathManager.Instance.SUSGUIDNew;
                                        }
                                    }
                                    else
                                    {
                                        VCCGuid = ExternalAPPpathManager.Instance.SUSGUIDNew;
                                    }
                                    result = true;
                                }
                            }
                        }
                    }
                }
            }

            if (result)
            {
                VCCPath = ExternalAPPpathManager.Instance.PELVOVANControlCenterPath;
            }

            return result;
        }
        /// <summary>
        /// Get machine type
        /// </summary>
        /// <returns></returns>
        public static BravafenUtilsWrapper.MachineType GetMachineType()
        {
            // The first use creates the singleton and loads the native library. The bool result of
            // SuIsSupportedFunction is ignored, and only the classification is returned.
            BravafenUtilsWrapper.MachineType machineType = BravafenUtilsWrapper.MachineType.Unknown;
            BravafenUtilsWrapper bravafenUtilsWrapper = BravafenUtilsWrapper.Instance;
            bravafenUtilsWrapper.SuIsSupportedFunction(ref machineType);

            return machineType;
        }
        private static Boolean GetVersionFromTXT(string VersionPath, ref uint iFirstNum, ref uint iSecondNum)
        {
            // Reads only the first line and needs at least two dot-separated parts: 5.1.2 gives 5
            // and 1, while 5 alone returns false with the refs untouched. Convert.ToUInt32 throws
            // on non-numeric or negative parts, and the catch turns that, or a missing file, into
            // false. The first ref may already be overwritten when only the second part fails.
            Boolean iHaveVersion = false;
            string strVersion = string.Empty;
            try
            {
                using (StreamReader sr = new StreamReader(VersionPath))
                {
                    strVersion = sr.ReadLine();

                    if (!string.IsNullOrEmpty(strVersion))
                    {
                        strVersion.Trim();
                        string[] strNum = strVersion.Split('.');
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
        /// Starts command with cmdLine as its arguments, using startupPath or the executable's
        /// folder as the working directory, with no window. It returns the complete standard output
        /// only when waitForWindow is true, and empty right after the start otherwise. Any failure
        /// also yields empty, which looks the same as a program that printed nothing.
        /// </summary>
        public static string LaunchProgram(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            string result = string.Empty;

            try
            {
                using (Process myProcess = new Process())
                {
                    ProcessStartInfo myProcessStartInfo = new ProcessStartInfo(command);

                    if (string.IsNullOrEmpty(startupPath))
                    {
                        myProcessStartInfo.WorkingDirectory
                            = AppDomain.CurrentDomain.BaseDirectory.ToString();
                    }
                    else
                    {
                        myProcessStartInfo.WorkingDirectory = startupPath;
                    }

                    myProcessStartInfo.Arguments = cmdLine;

                    // URLs need the shell to open them, and shell execution cannot redirect
                    // output, so they run without redirection. With waitForWindow true, the
                    // StandardOutput read then throws and the catch returns empty.
                    if (command.StartsWith("http://")
                        || command.StartsWith("https://"))
                    {
                        myProcessStartInfo.UseShellExecute = true;
                        myProcessStartInfo.RedirectStandardOutput = false;
                    }
                    else
                    {
                        myProcessStartInfo.UseShellExecute = false;
                        myProcessStartInfo.RedirectStandardOutput = true;
                    }

                    myProcessStartInfo.CreateNoWindow = true;
                    myProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    myProcess.StartInfo = myProcessStartInfo;
                    myProcess.Start();

                    if (waitForWindow)
                    {
                        // Output is read to the end before WaitForExit, so a child that fills the
                        // pipe buffer is not left blocked while this thread waits for it to exit.
                        result = myProcess.StandardOutput.ReadToEnd();
                        myProcess.WaitForExit();
                    }
                    else
                    {
                        // Leaving the using block disposes only the Process object and its handle;
                        // the started program keeps running.
                        result = string.Empty;
                    }
                }
            }
            catch
            {
                // Ignored //
            }

            return result;
        }

    }
}
