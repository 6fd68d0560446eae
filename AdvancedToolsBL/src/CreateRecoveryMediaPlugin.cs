/*
 * Exports a shared MEF part that decides whether the recovery-media tool can be offered, and
 * launches it. IsCRMAvail combines an OS version and flag-file check, an upgrade check and two
 * install checks into one yes/no answer. LaunchCRM first checks for a running instance. It then
 * either starts the tool on a worker thread through the admin WCF proxy while holding the Mitevel
 * state lock, or shows an install or contact dialog. Depending on the branch, a run ends by
 * raising CRMFinishEvent on the UI dispatcher or by calling RestoreCurrentPage, and some dialog
 * choices navigate elsewhere instead.
 */
using System;
using System.ComponentModel.Composition;
using AdvancedToolsAPI;
using AdvancedToolsBL.Wcf;
using System.Threading;
using System.Windows.Threading;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using System.IO;
using WelbeLio.App;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.ExternalStatus;
using WelbeLio.Logger;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;

namespace AdvancedToolsBL
{
    [Export(typeof(ICreateRecoveryMedia))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CreateRecoveryMediaPlugin : ICreateRecoveryMedia
    {
        //declare MEF wormhole HighPrivilegedCommonFunctions
        #region High Privilege Object instance
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private IHighPrivilegeCommonFunc _highCommonFunc;
        #endregion

        #region localization instance
        /// <summary>
        /// AllowDefault lets composition leave these imports null when no export exists, and
        /// AllowRecomposition lets them be replaced later.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationService       _localizationService;
        #endregion

        /// <summary>
        /// May be null; RestoreCurrentPage fills it from the application service the first time it
        /// is needed.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private INavigationManager       _navigationManager;

        /// <summary>
        /// Determine whether CRM should display on startpage.
        /// </summary>
        /// <returns></returns>
        public bool IsCRMAvail()
        {            
            // Starts true and each failing check below only turns it false, so every check must
            // pass for a true result.
            bool returnValue = true;

            Version    osVer      = Environment.OSVersion.Version;
            Version    win7Ver    = new Version("6.2");
            // Version compares major then minor, so 10.0 or 6.3 pass and 6.1 fails; the flag file
            // must also exist for isWindows7 to be true.
            bool       isWindows7 = osVer >= win7Ver && File.Exists(VCPathManager.LegacyFlagFile);

            // check VA8U & VA9 migration tool
            if (VCCommonFunc.IsVA8Uupgrade() || isWindows7)
            {
                returnValue = false;
            }

            // At least one of the two installs must be present; if neither is, the result is
            // false.
            if (!(LaunchCommonFunctions.Instance.IsVUSoftwareExist() || LaunchCommonFunctions.Instance.IsEXEExist(VCRExeType.Crm)))
            {
                returnValue = false;
            }

            // Logging is skipped when no ILogger is registered; the returned value does not depend
            // on it.
            var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            if (logger != null)
            {
                logger.Log(String.Format("IsCRMAvail() CheckWin7RecoveryPartition results: {0}", returnValue), WelbeLio.Logger.Category.Debug, WelbeLio.Logger.Priority.High);
            }
            
            return returnValue;
        }

        /// <summary>
        /// Triggered after media creating process is finished.
        /// </summary>
        public event CRMFinishEventHandler CRMFinishEvent;

        /// <summary>
        /// Returns at once, because the tool itself runs on a separate thread, so callers learn
        /// that it has ended only through CRMFinishEvent or a page restore.
        /// </summary>
        public void LaunchCRM()
        {
            var       strCmdLine      = String.Empty;
            var       startuppath     = String.Empty;

            VCRRunningType    VCRType = VCRRunningType.unknown;

            // VCRType is filled by this check and passed on to ShowVCRRunningDialog below.
            if (!LaunchCommonFunctions.Instance.IsVCRecoveryRunning(out VCRType))
            {
                if (LaunchCommonFunctions.Instance.IsEXEExist(VCRExeType.Crm))
                {
                    // Runs on a new thread so the caller is not blocked during the launch;
                    // strCmdLine and startuppath are captured by the delegate and filled inside
                    // it.
                    ThreadStart ts = delegate
                    {
                        // If the Mitevel lock is already held, nothing runs and CRMFinishEvent is
                        // not raised.
                        if (AppCore.StateManager.RequestLock(this, WelbeLio.StateManager.LockType.Mitevel))
                        {
                            try
                            {
                                var fileSecurityManager = new FileSecurityManager();
                                // A decrypted copy of the batch file is made on disk, and its path
                                // is the program handed to the admin service below.
                                var decryptedFilePath = fileSecurityManager.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                                try
                                {
                                LaunchCommonFunctions.Instance.GetProcessParameter(VCRExeType.Crm, ref strCmdLine, ref startuppath);

                                bool isWait         = true;
                                // If the admin service does not open, or WCF never becomes ready,
                                // nothing is launched, but the inner finally and CRMFinishEvent
                                // still run.
                                bool isServiceWork  = VCCommonFunc.Instance.OpenVCAdminServic();
                                if(isServiceWork)
                                {
                                    ToolsProxy toolsProxyInstance = new ToolsProxy();
                                    if (ToolsProxy.WaitForWcf(ref toolsProxyInstance))
                                    {
                                        // The external flag is set only while the privileged
                                        // launch is waiting. It is cleared even if the launch
                                        // throws.
                                        ExternalStatus.SetExternalFlag(true);
                                        try
                                        {
                                            toolsProxyInstance.LaunchProgramByVCAdmin(decryptedFilePath, strCmdLine, startuppath, isWait);
                                        }
                                        finally
                                        {
                                            ExternalStatus.SetExternalFlag(false);
                                            toolsProxyInstance.Close();
                                        }
                                    }
                                    //should not close wcf service - VCAdminService
                                }
                                }
                                finally
                                {
                                // Runs even when an exception occurs earlier, so the
                                // decrypted file is removed from disk.
                                fileSecurityManager.DeleteDecryptFile(decryptedFilePath);
                                }

                                if (CRMFinishEvent != null)                                
                                {
                                    // Invoke blocks this worker until the handlers have run on the
                                    // UI thread, so the lock below is released only after they
                                    // finish.
                                    AppCore.UIDispatcher.Invoke((Action)delegate
                                    {
                                        CRMFinishEvent();                                        
                                    }, DispatcherPriority.DataBind);
                                }
                            }
                            catch
                            {
                                // A failed launch still ends the run, so the page gets its layout
                                // back.
                                if (CRMFinishEvent != null)
                                {
                                    // BeginInvoke queues the handlers without waiting, unlike the
                                    // success path above.
                                    AppCore.UIDispatcher.BeginInvoke((Action)delegate { CRMFinishEvent(); }, DispatcherPriority.DataBind);
                                }
                            }

                            // Released outside the try, so the lock is freed even after a
                            // failure.
                            if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.Mitevel))
                                AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.Mitevel);
                        }
                    };

                    // IsBackground is left false, so this thread keeps the process alive until the
                    // launch returns.
                    Thread backgroundThread = new Thread(ts);
                    backgroundThread.Start();
                }
                else
                {
                    // When the tool is not installed, this dialog runs on the calling thread,
                    // while the other branch moves its dialog to a worker thread.
                    if (LaunchCommonFunctions.Instance.IsVUSoftwareExist())
                    {
                        // A true answer navigates to the software hub instead of restoring the
                        // page.
                        if (LaunchCommonFunctions.Instance.ShowNotInstallDialog(false, VCRExeType.Crm))
                        {
                            // launch software hub
                            LaunchCommonFunctions.Instance.NavigateToSoftwareHub();
                        }
                        else
                        {
                            RestoreCurrentPage();
                        }
                    }
                    else
                    {
                        // This dialog runs off the calling thread; only the page restore is
                        // marshalled back to the UI dispatcher.
                        ThreadStart ts = delegate
                        {
                            if (LaunchCommonFunctions.Instance.ShowVUNotExistDialog())
                            {
                                LaunchCommonFunctions.Instance.LaunchContactAndSupport();
                            }
                            else
                            {
                                
                                    AppCore.UIDispatcher.Invoke((Action)delegate
                                    {
                                        RestoreCurrentPage();
                                    }, DispatcherPriority.DataBind);                                
                            }
                        };

                        Thread backgroundThread = new Thread(ts);
                        // As a background thread it does not keep the process alive if the
                        // application exits while the dialog is open.
                        backgroundThread.IsBackground = true;
                        backgroundThread.Start();
                    }
                }
            }
            else
            {
                // The page is restored only when the dialog returns true; otherwise nothing else
                // happens here.
                if (LaunchCommonFunctions.Instance.ShowVCRRunningDialog(VCRExeType.Crm, VCRType))
                {
                    RestoreCurrentPage();
                }
            }
        }

        /// <summary>
        /// Asks the navigation manager to restore plugin state; any exception, including one from
        /// resolving the manager, is swallowed.
        /// </summary>
        private void RestoreCurrentPage()
        {
            try
            {
                if (null == _navigationManager)
                {
                    // Resolved once and kept in the field, so later calls reuse it.
                    _navigationManager = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
                }

                if (null != _navigationManager)
                {
                    _navigationManager.RestorePluginState();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
