/*
 * Checks for and starts the recovery-partition tool that boots into PE, as a shared MEF export of
 * IRestore. RestoreToRecoveryConfig first calls CollectContentPanel to save the current page and
 * shrink the content panel. It then shows a dialog chosen by whether a recovery run is active,
 * whether the CheckRecoveryPartition executable exists and whether the VU software is installed;
 * declining calls RestoreCurrentPage. On acceptance, the executable runs with /bootpe directly
 * when the process is vcagent or has administrator rights, and otherwise through the VCAgent
 * service's RebootToPE call. IsRecoveryAvail needs the high-privilege partition check to return 1
 * and the tool or VU software to be present.
 */
using System;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.KnownPath;
using WelbeLio.Logger;
using System.Security.Principal;
using System.Threading;
using AdvancedToolsBL.Wcf;
using System.ComponentModel.Composition;
using AdvancedToolsAPI;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio;
using WelbeLio.Localization;
using System.Diagnostics;
using System.IO;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio.BaseClasses;
using Microsoft.WindowsAPICodePack.Dialogs;
using AdvancedToolsBL.WcfAgent;

namespace AdvancedToolsBL
{
    #region Plugin Port

    /// <summary>
    /// The RestorePlugin provide the API for modules to invoke recover function
    /// It implements IRestore to make itself pluginable
    /// </summary>

    [Export(typeof(IRestore))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RestorePlugin : IRestore
    {

        /// <summary>
        /// Working subfolder under the 32-bit Program Files folder, plus the executable name and
        /// argument that both launch paths use.
        /// </summary>
        private const string VAIO_CARE_RECOVERY = "Sony\\VAIO Care Recovery\\";
        private const string CHECKP1_NAME = "CheckRecoveryPartition.exe";
        private const string BOOTPE_PARA = "/bootpe";

        [Import(AllowRecomposition = true, AllowDefault = true)]
        public IHighPrivilegeCommonFunc _highCommonFunc;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private INavigationManager _navigationManager;


        #region IRestore Members

        /// <summary>
        /// Gets whether the user is an admin.
        /// </summary>
        /// <returns>Whether the user is an admin</returns>
        private bool IsHasAdminPriviledge()
        {
            // Defaults to true, so if the principal check throws, the caller treats the user as an
            // administrator.
            bool blnRet = true;

            try
            {
                //to determine if the user has admin priviledge
                AppDomain thisDomain = Thread.GetDomain();
                // The WindowsPrincipal policy makes Thread.CurrentPrincipal a Windows identity for
                // the cast below. A failing cast lands in the catch and leaves the result true.
                thisDomain.SetPrincipalPolicy(
                    PrincipalPolicy.WindowsPrincipal);
                WindowsPrincipal principal =
                    (WindowsPrincipal)Thread.CurrentPrincipal;
                blnRet = principal.IsInRole(
                    WindowsBuiltInRole.Administrator);
            }
            catch 
            { }

            return blnRet;
        }

        /// <summary>
        /// Launch Boot PE directly
        /// </summary>
        public void LaunchBootPEDirectly()
        {
            try
            {
                KnownPathManager knowManager = new KnownPathManager();
                string WindowsProgramAppPath = knowManager.GetKnownPath(KnownPathManager.PathEnum.WindowsProgramFilesX86);
                string workingDir =Path.Combine( WindowsProgramAppPath, VAIO_CARE_RECOVERY);

                // Passes false as the last argument, where RestoreToRecoveryConfig passes true.
                // Any exception, such as a failed path lookup, is ignored.
                VCCommonFunc.GetProcessExitCode(CHECKP1_NAME, BOOTPE_PARA, workingDir, false);
            }
            catch(Exception)
            {
                //do nothing
            }
        }

        /// <summary>
        /// Restore to recovery config.
        /// </summary>
        public void RestoreToRecoveryConfig()
        {
            VCRRunningType type = VCRRunningType.unknown;
            if (!LaunchCommonFunctions.Instance.IsVCRecoveryRunning(out type))
            {
                if (LaunchCommonFunctions.Instance.IsEXEExist(VCRExeType.CheckRecoveryPartition))
                {

                    // The page is saved before any dialog, so a declined dialog can restore it.
                    CollectContentPanel();

                  // If the user declines the boot dialog, the saved page is restored.
                  if(LaunchCommonFunctions.Instance.ShowBootPEDialog())
                  {
                    //call agenttool to launch checkp1
                    string procName = Process.GetCurrentProcess().ProcessName.ToString();
                    //if the code is started under vcagent, or HasAdminPriviledge, invok agent directly.
                    if (procName.ToLowerInvariant() == "vcagent" || IsHasAdminPriviledge())
                    {
                        // Runs in-process only with elevation or inside vcagent. Failures are
                        // swallowed and the saved page is not restored.
                        try
                        {
                            KnownPathManager knowManager = new KnownPathManager();
                            string WindowsProgramAppPath = knowManager.GetKnownPath(KnownPathManager.PathEnum.WindowsProgramFilesX86);
                            string workingDir =Path.Combine( WindowsProgramAppPath, VAIO_CARE_RECOVERY);
                            VCCommonFunc.GetProcessExitCode(CHECKP1_NAME, BOOTPE_PARA, workingDir, true);
                        }
                        catch
                        {
                            //do nothing
                        }
                    }
                    else
                    {
                        // A caller without admin rights hands the reboot to PE to the VCAgent
                        // service. If the service cannot be opened, nothing further happens.
                        bool isOpenedVCAgent = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.OpenVCAgentServic();
                        if (isOpenedVCAgent)
                        {
                            AgentToolsProxy proxy = new AgentToolsProxy();
                            AgentToolsProxy.WaitForWcf(ref proxy);
                            proxy.RebootToPE();
                        }
                    }

                  }
                  else
                  {
                    RestoreCurrentPage();
                  }
                }
                else
                {
                    if (LaunchCommonFunctions.Instance.IsVUSoftwareExist())
                    {
                        CollectContentPanel(); 

                        // With the VU software installed, accepting opens the software hub and
                        // declining restores the saved page.
                        if (LaunchCommonFunctions.Instance.ShowNotInstallDialog(false, VCRExeType.CheckRecoveryPartition))
                        {
                            LaunchCommonFunctions.Instance.NavigateToSoftwareHub();
                        }
                        else
                        {
                            RestoreCurrentPage();
                        }
                    }
                    else
                    {
                        CollectContentPanel(); 
                        
                        // The VU-missing dialog runs on a background thread. Declining marshals
                        // RestoreCurrentPage back to the UI dispatcher.
                        ThreadStart ts = delegate()
                        {
                            if (LaunchCommonFunctions.Instance.ShowVUNotExistDialog())
                            {
                                LaunchCommonFunctions.Instance.LaunchContactAndSupport();
                            }
                            else
                            {
                                AppCore.UIDispatcher.Invoke(new Action(delegate() { RestoreCurrentPage(); }), System.Windows.Threading.DispatcherPriority.DataBind);
                            }
                        };
                        var intWinget = new Thread(ts) { IsBackground = true };
                        intWinget.Start();
                    }
                }
            }
            else
            {
                CollectContentPanel();  
                
                // The page is restored only when the running dialog returns true; otherwise the
                // panel keeps its reduced size.
                if (LaunchCommonFunctions.Instance.ShowVCRRunningDialog(VCRExeType.CheckRecoveryPartition, type))
                {
                    RestoreCurrentPage();
                }
            }

        }

        /// <summary>
        /// Determines whether the Recover function is presented.
        /// </summary>
        /// <returns>True for present, false for not</returns>
        public bool IsRecoveryAvail()
        {
            bool bRet = true;
            // The partition check runs before the presence checks, so its result is logged even
            // when the tool is absent. For example, retvalue 1 with the executable present gives
            // true, while retvalue 0 gives false whatever else is true.
            int retvalue = _highCommonFunc.CheckWin7RecoveryPartition();

            if (!LaunchCommonFunctions.Instance.IsVUSoftwareExist() &&
                !LaunchCommonFunctions.Instance.IsEXEExist(VCRExeType.CheckRecoveryPartition))
            {
                bRet = false;
            }

            //Log the result for debug purpose.
            var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            // Logging is skipped when no logger is registered.
            if (logger != null)
            {
                logger.Log(string.Format("IsRecoveryAvail() CheckWin7RecoveryPartition results: {0}", retvalue), Category.Debug, Priority.High);
            }

            

            return retvalue == 1 && bRet;
        }


        /// <summary>
        /// Resotre current disaply page
        /// </summary>
        private void RestoreCurrentPage()
        {

            try
            {
                // The manager is resolved on demand when composition left it null. Both page
                // helpers share this field, so the first resolution is reused.
                if (null == _navigationManager)
                {
                    _navigationManager = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
                }
                
                // A manager that is still null is skipped instead of being called.
                if (!(null == _navigationManager))
                {                   
                    _navigationManager.RestorePluginState();    
                }                
            }
            catch
            {

            }
        }

        /// <summary>
        /// Collect contend panel state and change content panel size
        /// </summary>
        private void CollectContentPanel()
        {
            try
            {
                if (null == _navigationManager)
                {
                    _navigationManager = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
                }                
                
                if (!(null == _navigationManager))
                {
                    // The state is saved before the panel is resized to MinSize, so
                    // RestorePluginState returns to the page as the user left it.
                    _navigationManager.SaveCurrentPluginState();
                    //change content panel size for restore window.
                    _navigationManager.SetContentPanelSize(ShellState.MinSize);    
                }
            }
            catch 
            {
                //do nothing
            }
        }
        #endregion
    }
    #endregion
}
