/*
 * Exposes the READ tool to other modules as a shared MEF export of IREAD: an availability check, a
 * launcher and a completion event. IsREADAvail combines an OS-version and legacy-flag check with
 * whether the READ executable or the VU software is present. LaunchREAD first checks whether a
 * recovery run is already active, which leads to a running dialog. If the executable exists, a
 * worker thread holds the ExternalTool state lock, runs the executable through the VCAdmin
 * service's WCF proxy and then raises READFinishEvent on the UI dispatcher. Otherwise an install
 * or contact dialog is shown, and declining it calls RestoreCurrentPage to return navigation to
 * its saved plugin state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using WelbeLio.Logger;
using System.Security.Principal;
using AdvancedToolsBL.Wcf;
using System.ComponentModel.Composition;
using AdvancedToolsAPI;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;
using WelbeLio;
using WelbeLio.App;
using System.Threading;
using WelbeLio.StateManager;
using WelbeLio.BaseClasses;
using Microsoft.WindowsAPICodePack.Dialogs;
using WelbeLio.ExternalStatus;

namespace AdvancedToolsBL
{
    /// <summary> 
    /// The READPlugin provide the API for modules to invoke READ function
    /// It implements IREAD to make itself pluginable
    /// </summary>

    [Export(typeof(IREAD))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class READPlugin : IREAD
    {
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private IHighPrivilegeCommonFunc _highCommonFunc;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Because of AllowDefault this may stay null when no export exists. RestoreCurrentPage
        /// then resolves it on demand from AppCore.ApplicationService.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private INavigationManager _navigationManager;

        /// <summary>
        /// Backing delegate for READFinishEvent. The accessors below update it without a lock, and
        /// LaunchREAD reads it to notify subscribers.
        /// </summary>
        private READFinishedEventHandler mREADDoneEvent;

        #region IREAD Members

        /// <summary>
        /// Determines whether the Recover function is presented.
        /// </summary>
        /// <returns>True for present, false for not</returns>
        public bool IsREADAvail()
        {
            // Starts true and is cleared only by the legacy condition below. It matters only when
            // the tool is present, because otherwise the method returns false anyway.
            bool bRet = true;

            Version versionCurrent = Environment.OSVersion.Version;
            // Compares the running OS version with 6.2. For example, with 10.0 the legacy flag
            // file decides; with 6.1 the file is ignored and only IsVA8Uupgrade can clear the
            // result.
            Version version8 = new Version("6.2");
            //if the running OS is VA8 when VA9 uprade installed.
            if (VCCommonFunc.IsVA8Uupgrade() ||
                (versionCurrent >= version8 && File.Exists(VCPathManager.LegacyFlagFile))) 
            {
                bRet = false;
            }

            // Outcomes: neither VU software nor executable present gives false; present with no
            // legacy condition gives true; present with a legacy condition gives false.
            if (LaunchCommonFunctions.Instance.IsVUSoftwareExist() ||
                LaunchCommonFunctions.Instance.IsEXEExist(VCRExeType.Read))
            {
                return bRet;
            }
            else
            {
                return false;
            }
        }  

        /// <summary>
        /// READ finished event
        /// </summary>
        public event READFinishedEventHandler READFinishEvent
        {
            // Builds the combined delegate from a snapshot and installs it with CompareExchange
            // only if no other thread changed the field meanwhile. Otherwise it retries with the
            // newer value, so concurrent subscriptions are not lost.
            add
            {
                READFinishedEventHandler tmp = mREADDoneEvent;
                READFinishedEventHandler comparand;
                do
                {
                    comparand = tmp;
                    READFinishedEventHandler value2 = (READFinishedEventHandler)Delegate.Combine(comparand, value);
                    tmp = Interlocked.CompareExchange(ref mREADDoneEvent, value2, comparand);
                }
                while (tmp != comparand);
            }

            // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
            // added leaves the list unchanged.
            remove
            {
                READFinishedEventHandler tmp = mREADDoneEvent;
                READFinishedEventHandler comparand;
                do
                {
                    comparand = tmp;
                    READFinishedEventHandler value2 = (READFinishedEventHandler)Delegate.Remove(comparand, value);
                    tmp = Interlocked.CompareExchange(ref mREADDoneEvent, value2, comparand);
                }
                while (tmp != comparand);
            }
        }

        /// <summary>
        /// Launches the READ. 
        /// </summary>
        public void LaunchREAD()
        {
            // Both are captured by the worker thread's lambda and filled there by
            // GetProcessParameter.
            string strCmdLine = string.Empty;
            string startuppath = string.Empty;

            VCRRunningType type = VCRRunningType.unknown;
            // On a running recovery, type reports which kind is active; the running dialog in the
            // else branch uses it.
            if (!LaunchCommonFunctions.Instance.IsVCRecoveryRunning(out type))
            {
                if (LaunchCommonFunctions.Instance.IsEXEExist(VCRExeType.Read))
                {
                    // The launch runs on a separate, non-background thread because the admin call
                    // blocks until the program ends, while LaunchREAD itself returns at once.
                    Thread thread = new Thread(delegate()
                    {
                        // If the ExternalTool lock cannot be taken, the thread ends without
                        // launching and without raising READFinishEvent.
                        if (AppCore.StateManager.RequestLock(this, LockType.ExternalTool))
                        {
                            try
                            {
                                FileSecurityManager manager = new FileSecurityManager();
                                // A decrypted copy of the launch batch file is produced here and
                                // handed to the admin service. The inner finally deletes it again.
                                string encyptFile = manager.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                                try
                                {
                                LaunchCommonFunctions.Instance.GetProcessParameter(VCRExeType.Read, ref strCmdLine, ref startuppath);
                                bool wait = true;

                                // If the VCAdmin service cannot be opened, or its WCF endpoint
                                // does not come up, nothing is launched, but the finished event is
                                // still raised below.
                                bool isOpenedVCAdmin = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.OpenVCAdminServic();
                                if (isOpenedVCAdmin)
                                {
                                    ToolsProxy proxy = new ToolsProxy();
                                    if (ToolsProxy.WaitForWcf(ref proxy))
                                    {
                                        // The external flag is set only for the duration of the
                                        // blocking call; it is reset to false even if that call
                                        // throws.
                                        ExternalStatus.SetExternalFlag(true);
                                        try
                                        {
                                            proxy.LaunchProgramByVCAdmin(encyptFile, strCmdLine, startuppath, wait);
                                        }
                                        finally
                                        {
                                            ExternalStatus.SetExternalFlag(false);
                                            proxy.Close();
                                        }
                                    }
                                }
                                }
                                finally
                                {
                                // Also runs when the admin service was unavailable or the launch
                                // threw, so the decrypted file does not linger.
                                manager.DeleteDecryptFile(encyptFile);
                                }

                                // Invoke runs the subscribers synchronously on the UI thread, so
                                // this thread waits for them before it releases the lock.
                                if (mREADDoneEvent != null)
                                {
                                     AppCore.UIDispatcher.Invoke(new Action(delegate() { mREADDoneEvent(); }), System.Windows.Threading.DispatcherPriority.DataBind);
                                }                                   
                                                
                            }
                            catch
                            {
                                // A failed launch still ends the run, so the page gets its layout
                                // back.
                                if (mREADDoneEvent != null)
                                {
                                    // BeginInvoke only queues the subscribers, so the lock release
                                    // below does not wait for the UI.
                                    AppCore.UIDispatcher.BeginInvoke(new Action(delegate() { mREADDoneEvent(); }), System.Windows.Threading.DispatcherPriority.DataBind);
                                }
                            }

                            // Both the success and the failure path reach this release. The
                            // IsLocked check skips it when the lock is no longer held.
                            if(AppCore.StateManager.IsLocked(LockType.ExternalTool))
                            {
                                AppCore.StateManager.ReleaseLock(LockType.ExternalTool);
                            }
                        }                               
                    });
                    thread.Start();
                }
                else
                {
                    // The executable is missing here. With the VU software installed, accepting
                    // the dialog opens the software hub and declining restores the page.
                    if (LaunchCommonFunctions.Instance.IsVUSoftwareExist())
                    {
                        if (LaunchCommonFunctions.Instance.ShowNotInstallDialog(false, VCRExeType.Read))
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
                // The page is restored only when the running dialog returns true.
                if (LaunchCommonFunctions.Instance.ShowVCRRunningDialog(VCRExeType.Read, type))
                {                       
                    RestoreCurrentPage();
                }
            }
        }



        /// <summary>
        /// Resotre current disaply page
        /// </summary>
        private void RestoreCurrentPage()
        {

            // Exceptions from resolving or restoring navigation are swallowed, including a null
            // manager being dereferenced.
            try
            {
                if (null == _navigationManager)
                {
                    _navigationManager = AppCore.ApplicationService.GetInstanceOf<INavigationManager>();
                }
                
                _navigationManager.RestorePluginState();
            }
            catch 
            {
    
            }
           
        }
        #endregion


    }

    
}
