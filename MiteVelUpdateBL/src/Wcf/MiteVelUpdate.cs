/*
 * A WCF service starts a software self-update on a background STA thread while it holds the state
 * manager's SelfUpdate lock. During the download it shows an indeterminate progress bar and an
 * animated tray icon. When the download returns 5 it closes a named process, writes a registry
 * flag and asks the self-update component to install. Any other result, or an exception, restores
 * the UI and raises the update-complete callback. The same file holds the host type and a
 * named-pipe client proxy that retries opening its channel.
 */
using System;
using System.Diagnostics;
using System.ComponentModel.Composition;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using MiteVel.Utilities.VCUtilities;
using WelbeLio;
using WelbeLio.APIs;
using WelbeLio.StateManager;
using WelbeLio.Localization;
using WelbeLio.ProgressBar;
using WelbeLio.WcfHelper;
using System.Security.Permissions;
using Microsoft.Win32;
using WelbeLio.App;
using MiteVelUpdateBL.VCWcf;

namespace MiteVelUpdateBL.Wcf
{
    /// <summary>
    /// WCF Contract implementation
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)] 
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Reentrant,
        IncludeExceptionDetailInFaults = true)]
    [Export]
    public class MiteVelUpdate : IMiteVelUpdateServiceContract
    {      
        /// <summary>
        /// MEF fills these imports only after the constructor has run, so the constructor resolves
        /// them itself; AllowDefault leaves a field null when no export exists, and
        /// AllowRecomposition lets a later composition replace it.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationService _localizationService;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private INotification _notification;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ISelfUpdate _selfUpdate;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private IUpdateEventContract _updateEvent;

        private AccFunction _accFunc;

        private IProgressData _progress;
        /// <summary>
        /// Tracks whether this instance made the progress bar visible, so EndProgressBar hides it
        /// only once even when several paths call it.
        /// </summary>
        private bool _progressBarShowing = false;

        /// <summary>
        /// Each null check here is true because field imports are not yet set, so every dependency
        /// is first taken from AppCore's application service.
        /// </summary>
        public MiteVelUpdate()
        {
            _accFunc = new AccFunction();

            if (null == _progress)
            {
                _progress = AppCore.ApplicationService.GetInstanceOf<IProgressData>();
            }

            if (null == _updateEvent)
            {
                _updateEvent = AppCore.ApplicationService.GetInstanceOf<IUpdateEventContract>();
            }

            // Initialize componenet from App framework.
            if (null == _localizationService)
            {
                _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }

            if (null == _notification)
            {
                _notification = AppCore.ApplicationService.GetInstanceOf<INotification>();
            }

            if (null == _selfUpdate)
            {
                _selfUpdate = AppCore.ApplicationService.GetInstanceOf<ISelfUpdate>();
            }
        }

        /// <summary>
        /// Starts the download-and-install work and does not wait for it; bRet is returned as it
        /// stands when Start returns, while the thread keeps writing its own copy of the captured
        /// variable.
        /// </summary>
        public int DownloadAndInstallSelfUpdate()
        {
            int bRet = 6;

            Thread thread = new Thread(() =>
            {
                // If another holder already has the SelfUpdate lock, the thread ends at once and
                // nothing is shown or downloaded.
                if (true == AppCore.StateManager.RequestLock(this, LockType.SelfUpdate))
                {
                    try
                    {
                        // The cancel button is disabled here, so OnCancelUpdateProcess is not
                        // subscribed on this path.
                        StartProgressBar(true, GetL10nResource("11.00_UpdateStatusText_14"), false);

                        if (null != _notification)
                        {
                            AnimateSystemTrayIcons("14.01_TaskbarToolTip_3", SystemStateIcon.Updating);
                        }

                        // perform Self Update
                        bRet = _selfUpdate.DownloadSoftwares();

                        // Only the result 5 leads to closing the process and installing; the UI is
                        // restored first so the bar and the animation do not stay up while the
                        // process is shut down.
                        if (5 == bRet)
                        {
                            EndProgressBar();
                            RestoreSystemTrayIcons();

                            // Both values stay empty and are passed to InstallSoftwares as they
                            // are.
                            String vcMutex = string.Empty;
                            String vcCommandLine = String.Empty;

                            // Close VAIO Care and start the self upgrade
                            if (CloseMainWindow("NorlaLia"))
                            {
                                //to create SelfUpdate key
                                CreateRegistrySubKey("SelfUpdate", "SelfUpdate", "1");
                                
                                // Runs only when CloseMainWindow reports the process gone; if it
                                // is still running, nothing is installed and no completion
                                // callback is raised.
                                _selfUpdate.InstallSoftwares(vcMutex, vcCommandLine);
                            }
                        }
                        else
                        {
                            // Every result other than 5 ends here, and the callback tells the
                            // client that the update run is over.
                            EndProgressBar();
                            RestoreSystemTrayIcons();
                            _updateEvent.NotifyUpdateCompleteEvent();
                        }
                    }
                    catch
                    {
                        // Any exception from the try block, including one from a missing
                        // dependency, resets the result to 6 and runs the same cleanup as the else
                        // branch.
                        bRet = 6;

                        // Cleanup errors are dropped; a throw from this catch would end the process.
                        try
                        {
                            EndProgressBar();
                            RestoreSystemTrayIcons();
                            _updateEvent.NotifyUpdateCompleteEvent();
                        }
                        catch
                        {
                        }

                        if (AppCore.StateManager.IsLocked(LockType.SelfUpdate))
                        {
                            AppCore.StateManager.ReleaseLock(LockType.SelfUpdate);
                        }
                    }
                    finally
                    {
                        // Releases the lock on every path that took it, so a later call can
                        // request it again.
                        if (AppCore.StateManager.IsLocked(LockType.SelfUpdate))
                        {
                            AppCore.StateManager.ReleaseLock(LockType.SelfUpdate);
                        }
                    }
                }
            });

            // A background thread does not keep the process alive, and STA apartment state is set
            // before Start as the threading API requires.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            return bRet;
        }

        /// <summary>
        /// Handler for the progress bar's cancel request; it is subscribed only when
        /// StartProgressBar is called with the cancel button enabled.
        /// </summary>
        private void OnCancelUpdateProcess(object sender, EventArgs eventArgs)
        {
            CancelVUAction();
            RestoreSystemTrayIcons();
            EndProgressBar();
        }

        private void CancelVUAction()
        {
            _selfUpdate.CancelVUAction();
        }

        /// <summary>
        /// End progress bar for Update in progress
        /// </summary>
        private void EndProgressBar()
        {
            // The flag is cleared whatever its previous value, so a second call, such as cleanup
            // in catch after the else branch, changes nothing.
            if (_progressBarShowing)
            {
                _progress.IsVisible = false;
            }
            _progressBarShowing = false;
        }
        
        /// <summary>
        /// Start progress bar for Update in progress
        /// </summary>
        /// <param name="description"></param>
        private void StartProgressBar(bool notifyCancel, string description, bool EnableCancelButton)
        {
            // Resolves the progress service again if it is still null, so the bar works even when
            // the constructor found none.
            _progressBarShowing = true;
            if (null == _progress)
            {
                _progress = AppCore.ApplicationService.GetInstanceOf<IProgressData>();
            }

            _progress.EnableCancelButton = EnableCancelButton;

            // Removing and then adding the handler leaves exactly one subscription, however many
            // times the bar has been started.
            if (EnableCancelButton)
            {
                // In case of EnableCancelButton,
                // to unregister and register again and don't care whether user subscribed the CancelRequestedEvent or not
                _progress.CancelRequested -= OnCancelUpdateProcess;
                _progress.CancelRequested += OnCancelUpdateProcess;
            }

            // The value is reset to 0 before the bar is shown in indeterminate mode, so a previous
            // run's value is not displayed.
            _progress.Progress = 0;
            _progress.IsVisible = true;
            _progress.IsIndeterminateProgress = true;
            _progress.Title = GetL10nResource("10.H_HubAreaTitle_4a");
            _progress.Description = description;
        }

        private string GetL10nResource(string key)
        {
            if (null != _localizationService)
            {
                // A missing resource yields the key in brackets, e.g. "abc" gives "[abc]"; with no
                // localization service the result is an empty string.
                object data = this._localizationService.GetLocalizedResource("MiteVelUpdateBL", key) ?? string.Format("[{0}]", key);
                return data.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        private void AnimateSystemTrayIcons(string key, SystemStateIcon stateIcon)
        {
            if (null != _notification)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    string tooltipText;
                    tooltipText = _localizationService.GetLocalizedResource<string>("MiteVelUpdateBL", key);
                    // Text that holds either bracket is not used as a tooltip, and the previous
                    // tooltip stays.
                    if (!tooltipText.Contains("[") && !tooltipText.Contains("]"))
                        _notification.SetSystemTrayTooltipAsync(tooltipText);
                }
                // Ten frames passed in order and repeated with an interval argument of 250 for as
                // long as the animation runs.
                string[] keyCollection = new string[] { "notification_working_1.ico", "notification_working_2.ico",
                                    "notification_working_3.ico", "notification_working_4.ico",
                                    "notification_working_5.ico", "notification_working_6.ico",
                                    "notification_working_7.ico", "notification_working_8.ico",
                                    "notification_working_9.ico", "notification_working_10.ico" };
                _notification.SetSytemTrayIconAnimationAsync(stateIcon, keyCollection, 250, TrayIconAnimationBehavior.Repeat);
            }
        }

        private void RestoreSystemTrayIcons()
        {
            // Resets the tooltip to a localized heading and sets the Normal icon; the tooltip is
            // looked up even when no notification service exists.
            string tooltipText = GetL10nResource("01.3.3_Heading_2");

            if (null != _notification)
            {
                _notification.SetSystemTrayTooltipAsync(tooltipText);
                _notification.SetSystemTrayIconAsync(SystemStateIcon.Normal);
            }
        }

        /// <summary>
        /// This is to Close norlalia
        /// </summary>
        /// <param name="processName"></param>
        /// <returns> True if process is sucessfully exited </returns>
        public bool CloseMainWindow(string processName)
        {
            bool bRetCode = false;
            // Returns true only when the process check returns 0; other results are compared
            // against 1 (kill and poll) and 0.
            int bRet = VCCommonFunc.Instance.IsProcessExistsInActiveSession(processName);

            if (1 == bRet)
            {
                KillProcess(processName);

                // Polls at most five times, one second apart, so the wait after the kill is capped
                // at about five seconds.
                for (int iLoopCnt = 0; iLoopCnt < 5; iLoopCnt++)
                {
                    Thread.Sleep(1000);
                    bRet = VCCommonFunc.Instance.IsProcessExistsInActiveSession(processName);

                    if (0 == bRet)
                    {
                        break;
                    }
                }
            }

            // Checked again after the loop, so a process that was never there (e.g. a first result
            // of 0) also gives true, while any result other than 0 or 1 gives false.
            bRet = VCCommonFunc.Instance.IsProcessExistsInActiveSession(processName);

            if (bRet == 0)
            {
                bRetCode = true;
            }

            return bRetCode;
        }

        /// <summary>
        /// kill the process of given name
        /// </summary>
        /// <param name="Processname"></param>
        private void KillProcess(string Processname)
        {
            try
            {
                // Kills every process with this name in any session; an exception stops the loop,
                // so later processes in the array are left running, and the error is dropped.
                Process[] processes = Process.GetProcessesByName(Processname);

                for (int iCounter = 0; iCounter < processes.Length; iCounter++)
                {
                    Process proc1 = processes[iCounter];
                    proc1.Kill();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///  Create a registry for Self update
        /// </summary>
        /// <returns></returns>
        private bool CreateRegistrySubKey(string subKey, string item, string value)
        {
            RegistryKey u16SonyRegKey;
            RegistryKey vcparentKey;

            bool bRetCode = false;

            try
            {
                // The first step makes sure the product key exists under the vendor key in
                // HKLM\SOFTWARE; a missing vendor key or a registry error is silently skipped.
                u16SonyRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Sony Corporation", true);
                if (u16SonyRegKey != null)
                {
                    vcparentKey = u16SonyRegKey.OpenSubKey("VAIO Care");
                    if (vcparentKey != null)
                    {
                        vcparentKey.Close();
                    }
                    else
                    {
                        u16SonyRegKey.CreateSubKey("VAIO Care");
                    }
                    u16SonyRegKey.Close();
                }
            }
            catch
            {

            }

            // The value is written only when subKey, item and value are all non-empty; otherwise
            // the method returns false.
            if (!string.IsNullOrEmpty(subKey) && !string.IsNullOrEmpty(item) && !string.IsNullOrEmpty(value))
            {
                try
                {
                    vcparentKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Sony Corporation\\VAIO Care", true);
                    if (vcparentKey != null)
                    {
                        RegistryKey selfUpdateKey;
                        selfUpdateKey = vcparentKey.CreateSubKey(subKey);

                        if (selfUpdateKey != null)
                        {
                            selfUpdateKey.SetValue(item, value);
                        }

                        // True once the product key opened writable, even if CreateSubKey returned
                        // null and no value was set.
                        bRetCode = true;
                        vcparentKey.Close();
                    }
                }
                catch
                {

                }
            }
            return bRetCode;
        }

    }

    /// <summary>
    /// MiteVelUpdate host
    /// </summary>
    internal class MiteVelUpdateHost : AbstractWcfHost<MiteVelUpdate, IMiteVelUpdateServiceContract>
    {
    }

    /// <summary>
    /// MiteVelUpdate proxy
    /// </summary>
    internal class MiteVelUpdateProxy : ClientBase<IMiteVelUpdateServiceContract>, IMiteVelUpdateServiceContract
    {
        /// <summary>
        /// Uses a named-pipe binding with maximum timeouts, so calls on this channel do not time
        /// out while waiting for the service.
        /// </summary>
        public MiteVelUpdateProxy()
            : base(new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
            AbstractWcfHost<MiteVelUpdateProxy, IMiteVelUpdateServiceContract>.EndpointAddress())
        {
        }
        
        /// <summary>
        /// Tries up to 100 times, one second apart, to open the channel; e.g. success on the third
        /// try leaves iLoopCnt at 2 and returns true, while 100 failures return false after about
        /// 100 seconds.
        /// </summary>
        public static bool WaitForEvent( ref MiteVelUpdateProxy instance)
        {
            bool bRet = false;
            int iLoopCnt;

            for (iLoopCnt = 0; iLoopCnt < 100; iLoopCnt++)
            {
                try
                {
                    instance.Open();
                    break;
                }
                catch (Exception)
                {
                    // A faulted channel cannot be reopened, so it is aborted and replaced, and the
                    // ref parameter gives the caller the new proxy.
                    instance.Abort();
                    instance = new MiteVelUpdateProxy();
                    Thread.Sleep(1000);
                    continue;
                }
            }

            if (iLoopCnt != 100)
            {
                bRet = true;
            }          
            
            return bRet;
        }
        
        public int DownloadAndInstallSelfUpdate()
        {
            int bRet = 6;

            try
            {
                // Any exception from the channel, such as a closed pipe, is turned into the result
                // 6.
                bRet = Channel.DownloadAndInstallSelfUpdate();
            }

            catch (Exception)
            {
                bRet = 6;
            }

            return bRet;
        }
    }
}
