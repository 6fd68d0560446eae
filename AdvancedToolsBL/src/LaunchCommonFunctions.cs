/*
 * Shared helpers for launching the executables named by VCRExeType. They build paths under Program
 * Files and VCR_PATH, detect an install or uninstall in progress from registry values and
 * ProgramData flag files, show task dialogs with localized text, and publish command lines to
 * other modules through CrossModuleCommunication. Callers reach them through the lazily created
 * Instance singleton. Most methods catch all exceptions and return a default, false or an empty
 * string, so a failure reaches callers only as that default.
 */
using System;
using WelbeLio.App;
using static WelbeLio.App.AppCore;
using WelbeLio.Localization;
using System.ComponentModel.Composition;
using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;
using AdvancedToolsAPI;
using Microsoft.WindowsAPICodePack.Dialogs;
using WelbeLio.PubSub;
using MiteVel.Utilities.VCUtilities.KnownPath;
using System.IO;

namespace AdvancedToolsBL
{
    public class LaunchCommonFunctions
    {
        #region private attribute
        /// <summary>
        /// CONTACTSONY
        /// </summary>
        private const string CONTACTSONY = "-CONTACTSONY";
        /// <summary>
        /// Registry value names read through VCCommonFunc.GetVCRRegistryValue in
        /// IsVCRecoveryRunning; only the value "1" marks an install or uninstall as in progress.
        /// </summary>
        private const string INSTALLING_FLAG = "InstallFlg";
        private const string UNINSTALLING_FLAG = "UninstallFlg";
        private const string VCR_PATH = @"Sony\VAIO Care Recovery\";
        private const string VCREAD_NAME = "VCREAD.exe";
        private const string VCCRM_NAME = "VCCreatRecoveryMedia.exe";
        private const string CHECKP1_NAME = "CheckRecoveryPartition.exe";
        /// <summary>
        /// Flag file names joined to the ProgramData folder by GetRunningFilePath; they are checked
        /// only when the registry does not already report the operation.
        /// </summary>
        private const string INSTALL_FILE_PATH = "install.txt";
        private const string UNINSTALL_FILE_PATH = "uninstall.txt";
        /// <summary>
        /// A flag file counts only when its whole text equals this value, with no trimming, so "0"
        /// followed by a line break does not match.
        /// </summary>
        private const string FLAG_FILE_CONTENT = "0";
#endregion

        #region Singleton
        /// <summary>
        /// volatile keeps the unlocked read in the getter from seeing a reference published before
        /// construction finished.
        /// </summary>
        private static volatile LaunchCommonFunctions _Instance;
        private static object _syncRoot = new Object();
        /// <summary>
        /// This may stay null if no composition fills it; GetLocalizedResource then resolves the
        /// service on first use.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService = null;

        public static LaunchCommonFunctions Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once an instance exists,
                // and the inner test stops two threads that both saw null from each creating one.
                if(_Instance == null) 
                {
                    lock (_syncRoot) 
                    {
                        if(_Instance == null) 
                        {
                            _Instance = new LaunchCommonFunctions(); 
                        }
                    }
                }

                return _Instance;
            }

            // The setter swaps the instance without taking the lock; assigning null makes the next
            // get build a new one.
            set
            {
                _Instance = value;
            }
        }
        #endregion
    
        #region Exported function

        /// <summary>
        /// Show dialog if VCR is running.
        /// </summary>
        /// <param name="exeType">Exe type</param>
        /// <param name="runningType">Running type</param>
        /// <returns>TRUE: open the exe.</returns>
        public bool ShowVCRRunningDialog(VCRExeType exeType, VCRRunningType runningType)
        {
            bool result = false;
            string title = GetVCTitle();
            string desc = string.Empty;
            try
            {
                // For an unknown runningType, desc stays empty and the warning is still shown with
                // no text.
                if (runningType == VCRRunningType.install)
                {
                    switch (exeType)
                    {
                        case VCRExeType.Crm:
                            desc = GetLocalizedResource("18.00_CRM_Desc_02");
                            break;
                        case VCRExeType.Read:
                            desc = GetLocalizedResource("18.00_CRM_Desc_03");
                            break;
                        case VCRExeType.CheckRecoveryPartition:
                            desc = GetLocalizedResource("18.00_CRM_Desc_09");
                            break;
                        default:
                            desc = string.Empty;
                            break;
                    }
                }
                else if (runningType == VCRRunningType.uninstall)
                {
                    desc = GetLocalizedResource("18.00_CRM_Desc_04");
                }

                TaskDialogResult dialogResult = Utility.ShowDialog(title, desc, string.Empty, (int)TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning);

                // Close is treated like Ok, so dismissing the one-button warning also returns
                // true; false comes only from another result or an exception.
                if (dialogResult == TaskDialogResult.Ok || dialogResult == TaskDialogResult.Close)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Show dialog if VCR is not exist.
        /// </summary>
        /// <param name="guruUpgrade">TRUE: upgrade</param>
        /// <param name="exeType">Excuting exe type.</param>
        /// <returns>FALSE: cancel launch</returns>
        public bool ShowNotInstallDialog(bool guruUpgrade, VCRExeType exeType)
        {
            bool result = false;
            string title = GetVCTitle();
            string desc = string.Empty;
            try
            {
                switch (exeType)
                {
                    case VCRExeType.Crm:
                        desc = GetLocalizedResource("18.00_CRM_Desc_07");
                        break;
                    case VCRExeType.Read:
                        desc = GetLocalizedResource("18.00_CRM_Desc_12");
                        break;
                    case VCRExeType.CheckRecoveryPartition:
                        desc = GetLocalizedResource("18.00_CRM_Desc_13");
                        break;
                    default:
                        desc = string.Empty;
                        break;
                }

                // Only Ok returns true; Cancel or closing the dialog returns false, which tells
                // the caller to cancel the launch.
                TaskDialogResult dialogResult = Utility.ShowDialog(title, desc, string.Empty, (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel), TaskDialogStandardIcon.Information);

                if (dialogResult == TaskDialogResult.Ok)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Get exe path of VCR
        /// </summary>
        /// <param name="exeType">Exe type.</param>
        /// <returns>Exe path.</returns>
        public string GetExePath(VCRExeType exeType)
        {
            // Starts empty, so any failure returns an empty string rather than a partial path.
            string path = string.Empty;
            
            try
            {
                KnownPathManager knownPath = new KnownPathManager();
                // For VCRExeType.Read the result is the Program Files folder, then VCR_PATH, then
                // VCREAD.exe; the trailing backslash in VCR_PATH is not doubled by Path.Combine.
                string programFolderPath = knownPath.GetKnownPath(KnownPathManager.PathEnum.ProgramFiles);
                string exeName = string.Empty;           

                exeName = GetNameFromType(exeType);

                // An unlisted type gives an empty name and so an empty path, which IsEXEExist
                // reports as missing.
                if (!string.IsNullOrEmpty(exeName))
                {
                    path = System.IO.Path.Combine(programFolderPath, VCR_PATH, exeName);
                }
            }
            catch (Exception)
            {
            }

            return path;
        }

        /// <summary>
        /// Get process parameter.
        /// </summary>
        /// <param name="exeType">Exe type.</param>
        /// <param name="cmdLine">Command line.</param>
        /// <param name="startupPath">Startup path.</param>
        public void GetProcessParameter(VCRExeType exeType, ref string cmdLine, ref string startupPath)
        {
            // Default region folder, kept when ILocalizationSupport is not registered.
            string region = "US\\en-US";
            string exeName = string.Empty;

            try
            {
                KnownPathManager knownPath = new KnownPathManager();
                string programFolderPath = knownPath.GetKnownPath(KnownPathManager.PathEnum.ProgramFiles);
                // startupPath is set before the exe lookup, so for an unlisted type it is filled
                // while cmdLine keeps the caller's value.
                startupPath = System.IO.Path.Combine(programFolderPath, VCR_PATH);
                var __localizationSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
                if (__localizationSupport != null)
                {
                    region = __localizationSupport.GetRegionFolder();
                }
                exeName = GetNameFromType(exeType);

                if (!string.IsNullOrEmpty(exeName))
                {
                    // cmdLine starts with the exe name; for example, Read with the default region
                    // gives "VCREAD.exe US\en-US".
                    cmdLine = exeName + " " + region;
                }  

            }
            catch (Exception)
            {
                // Any exception clears both outputs, including a startupPath already assigned
                // above.
                cmdLine = string.Empty;
                startupPath = string.Empty;
            }
        }

        /// <summary>
        /// Check whether VCR is exist.
        /// </summary>
        /// <returns>TRUE: exist</returns>
        public bool IsEXEExist(VCRExeType exeType)
        {
            string path = string.Empty;
            bool result = false;

            try
            {
                path = GetExePath(exeType);
                // An empty path, from an unlisted type or a failed lookup, counts as not existing.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    result = true;
                }
            }
            catch (Exception)
            {
            }

            return result;            
        }

        /// <summary>
        /// Check if VCR is running.
        /// </summary>
        /// <param name="runningType">Running type</param>
        /// <returns>TRUE: VCR is running.</returns>
        public bool IsVCRecoveryRunning(out VCRRunningType runningType)
        {
            bool result = false;
            string flagFile = string.Empty;
            runningType = VCRRunningType.unknown;

            try
            {
                // A null or empty value skips the comparison and leaves the decision to the flag
                // file.
                string registryValue = VCCommonFunc.GetVCRRegistryValue(INSTALLING_FLAG);
                if (!string.IsNullOrEmpty(registryValue))
                {
                    // Only the exact text "1" gives true; values such as "0" or "true" do not.
                    result = string.Equals("1", registryValue.ToLowerInvariant());    
                }

                flagFile = GetRunningFilePath(VCRRunningType.install);
                // The install flag file is read only when the registry did not already report
                // installing.
                if (!result && File.Exists(flagFile))
                {
                    result = File.ReadAllText(flagFile).Equals(FLAG_FILE_CONTENT);  
                }

                if (result)
                {
                    runningType = VCRRunningType.install;
                }   
            }
            catch(Exception)
            {
                // A failure in the install check is treated as not installing, and control falls
                // through to the uninstall check.
                result = false;
            }

            // Uninstall is checked only when install was not detected, so if both are flagged,
            // runningType is install.
            if (!result)
            {
                //if is installing, don't do uninstalling detect.
                try
                {
                    string registryUninstallingValue = VCCommonFunc.GetVCRRegistryValue(UNINSTALLING_FLAG);
                    if (!string.IsNullOrEmpty(registryUninstallingValue))
                    {
                        result = string.Equals("1", registryUninstallingValue.ToLowerInvariant());
                    }

                    // Uses the same registry-then-file order as the install check, with the
                    // uninstall names.
                    flagFile = GetRunningFilePath(VCRRunningType.uninstall);
                    if (!result && File.Exists(flagFile))
                    {
                        result = File.ReadAllText(flagFile).Equals(FLAG_FILE_CONTENT);
                    }

                    if (result)
                    {
                        runningType = VCRRunningType.uninstall;
                    }     
                }
                catch(Exception)
                {
                    result = false;
                }
            }

            // When false, runningType is still VCRRunningType.unknown.
            return result;
        }

        /// <summary>
        /// Get name from exe type.
        /// </summary>
        /// <param name="exeType">Exe type.</param>
        /// <returns>Exe name.</returns>
        public string GetNameFromType(VCRExeType exeType)
        {
            string exeName = string.Empty;

            // Values not listed return an empty string, which GetExePath and GetProcessParameter
            // treat as no exe.
            switch (exeType)
            {
                case VCRExeType.Read:
                    exeName = VCREAD_NAME;
                    break;
                case VCRExeType.Crm:
                    exeName = VCCRM_NAME;
                    break;               
                case VCRExeType.CheckRecoveryPartition:
                    exeName = CHECKP1_NAME;
                    break;
            }

            return exeName;
        }

        /// <summary>
        /// Show dialog if VU is not exist.
        /// </summary>
        /// <returns>TRUE: show dialog</returns>
        public bool ShowVUNotExistDialog()
        {
            bool result = false;
            try
            {
                string title = GetVCTitle();
                string desc = GetLocalizedResource("18.00_CRM_Desc_06");

                // Only Ok returns true; any other result or an exception returns false.
                TaskDialogResult dialogResult = Utility.ShowDialogInBackground(title, desc, string.Empty, (int)(TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel), TaskDialogStandardIcon.Information);

                if (dialogResult == TaskDialogResult.Ok)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }

            }
            catch (Exception)
            {
                result = false;
            }

            return result;            
        }

        /// <summary>
        /// Navigate to VAIO Software Hub.
        /// </summary>
        public void NavigateToSoftwareHub()
        {
            try
            {
                // The message goes out with no reply, and any exception is swallowed, so the
                // caller cannot tell whether it was delivered.
                CommandLineParametersXME publishedMessage = new CommandLineParametersXME
                {
                    CommandLineParameters = new string[]{"-software"}
                };

                CrossModuleCommunication<CommandLineParametersXME>.Publish(publishedMessage);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Show dialog if VCR is not installed in bootable media.
        /// </summary>
        /// <returns>TRUE: launch</returns>
        public bool ShowBootPEDialog()
        {
            bool result = false;
            string desc = string.Empty;
            try
            {
                // The message key depends on the OS version test in IsOSWin8; if that test fails,
                // the non-win8 text is used.
                if (IsOSWin8())
                {
                    desc = GetLocalizedResource("08.30_Message_1_win8");
                }
                else
                {
                    desc = GetLocalizedResource("08.30_Message_1");
                }

                string title = GetVCTitle();

                TaskDialogResult dialogResult = Utility.ShowDialog(title, desc, string.Empty, (int)(TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No), TaskDialogStandardIcon.None);

                // Only Yes launches; No, closing the dialog or an exception returns false.
                if (dialogResult == TaskDialogResult.Yes)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Check if VU is exist.
        /// </summary>
        /// <returns>TRUE: VU is exist.</returns>
        public bool IsVUSoftwareExist()
        {
            bool result = false;

            try
            {
                // True only when VCCommonFunc supplies a non-empty path and a file exists there.
                string path = MiteVel.Utilities.VCUtilities.VCCommonFunc.GetPELVOVANUpdateStartPath();
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Launch contact&amp;Support
        /// </summary>
        public void LaunchContactAndSupport()
        {
            try
            {
                // Sends the contact flag as the sole command-line argument, with failures
                // swallowed as in NavigateToSoftwareHub.
                CommandLineParametersXME publishedMessage = new CommandLineParametersXME
                {
                    CommandLineParameters = new string[] { CONTACTSONY }
                };

                CrossModuleCommunication<CommandLineParametersXME>.Publish(publishedMessage);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Internal function

        /// <summary>
        /// Get VC title.
        /// </summary>
        /// <returns>VC Title.</returns>
        private string GetVCTitle()
        {
            // This is the shared dialog title; it is an empty string if the lookup fails, and the
            // dialogs are still shown.
            return GetLocalizedResource("02.00_Logo_A");
        }

        /// <summary>
        /// If OS is Windows 8.
        /// </summary>
        /// <returns>TRUE: is win8+</returns>
        private bool IsOSWin8()
        {
            bool result = false;

            try
            {
                // Version comparison goes field by field: 6.1.7601 is below 6.2 and returns false,
                // while 6.2.9200 is above it because the undefined build of 6.2 counts as lower
                // than any build.
                Version version = System.Environment.OSVersion.Version;
                Version win8 = new Version("6.2");
                if (version >= win8)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Get running flag file path.
        /// </summary>
        /// <param name="runningType">Running type.</param>
        /// <returns>Running flag file path.</returns>
        private string GetRunningFilePath(VCRRunningType runningType)
        {
            string result = string.Empty;
            string fileName = string.Empty;

            try
            {
                KnownPathManager knownPath = new KnownPathManager();
                string programDataFolderPath = knownPath.GetKnownPath(KnownPathManager.PathEnum.ProgramData);

                switch (runningType)
                {
                    case VCRRunningType.install:
                        fileName = INSTALL_FILE_PATH;
                        break;
                    case VCRRunningType.uninstall:
                        fileName = UNINSTALL_FILE_PATH;
                        break;
                     // Callers here pass only install or uninstall; an empty name would make
                     // Path.Combine return the ProgramData folder itself, which File.Exists
                     // reports as absent.
                     default:
                        fileName = string.Empty;
                        break;
                }

                result = System.IO.Path.Combine(programDataFolderPath, fileName);
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Get Localized resource.
        /// </summary>
        /// <param name="resourceKey">Resource key.</param>
        /// <returns>Localized resource.</returns>
        private string GetLocalizedResource(string resourceKey)
        {
            string localizeString = string.Empty;

            try
            {
                // The lazy lookup covers an unfilled import; if the lookup also returns null, the
                // call below throws and the catch returns an empty string.
                if (null == _localizationService)
                {
                    _localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
                }

                localizeString = _localizationService.GetLocalizedResource<string>(string.Empty, resourceKey);
            }
            catch (Exception)
            {
                localizeString = string.Empty;
            }

            return localizeString;
        }
        #endregion
    }
}
