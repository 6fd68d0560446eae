/*
 * A shared MEF part for the startup-setting tool. IsVSSDAvailable returns true only when the
 * tool's executable exists and the HDD config setting ShowAdvancedDiagnostics is on. LaunchVSSD
 * runs that executable in the console session through a decrypted launch batch file, passing the
 * quoted executable path as the command line.
 */
using System.ComponentModel.Composition;
using AdvancedToolsAPI;
using WelbeLio.APIs;
using System.IO;
using MiteVel.Utilities.VCUtilities.FileSecurity;

namespace AdvancedToolsBL
{
    [Export(typeof(IVaioStartupSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VaioStartupSettings : IVaioStartupSettings
    {
        /// <summary>
        /// Set by MEF composition; IsVSSDAvailable reads it only after the file check passes.
        /// </summary>
        [Import(typeof(IHDDConfigSettingManager))]
        private IHDDConfigSettingManager _configMgr;

        #region IVaioStartupSettings member functions
        /// <summary>
        /// Check whether VSSD is available or not.
        /// </summary>
        /// <returns>true - VSSD is available.</returns>
        public bool IsVSSDAvailable()
        {
            bool blnIsVSSDAvailable = false;
            if (File.Exists(MiteVel.Utilities.VCUtilities.ExternalAPPpathManager.Instance.PELVOVANStartupSettingPath))
            {
                if (_configMgr.GetConfigSetting().ShowAdvancedDiagnostics)
                {
                    blnIsVSSDAvailable = true;
                }
            }
            return blnIsVSSDAvailable;
        }

        /// <summary>
        /// Launch VAIO Startup Setting Window.
        /// </summary>
        public void LaunchVSSD()
        {
            // Any exception from the path lookup, the decryption or the launch is swallowed, so
            // the method returns silently when it fails.
            try
            {
                string strFilePath = MiteVel.Utilities.VCUtilities.ExternalAPPpathManager.Instance.PELVOVANStartupSettingPath;
                // A fallback working directory. It is replaced by the executable's folder whenever
                // the file exists, and nothing is launched otherwise, so the fallback never
                // reaches a launch.
                string strStartupPath = Directory.GetCurrentDirectory().ToString();

                if (File.Exists(strFilePath))
                {
                    strStartupPath = Directory.GetParent(strFilePath).ToString();
                    // Quoted so that a path containing spaces stays a single command-line token.
                    string strCmdLine = "\"" + strFilePath + "\"";

                    WelbeLio.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc fun = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc>();
                    if (fun != null)
                    {
                        FileSecurityManager securityMgr = new FileSecurityManager();
                        string decryptFilePath = securityMgr.GetDecryptFilePath(MiteVel.Utilities.VCUtilities.VCPathManager.LaunchProcessBatPath);

                        try
                        {
                            fun.CreateProcessInConsoleSession(decryptFilePath, strCmdLine, strStartupPath, false);
                        }
                        finally
                        {
                            securityMgr.DeleteDecryptFile(decryptFilePath);
                        }
                    }
                }
            }
            catch { }
        }
        #endregion
    }
}
