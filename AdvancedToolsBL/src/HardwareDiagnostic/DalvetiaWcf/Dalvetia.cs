using System;
using System.Linq;
using DrasaRio;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.Localization;
using WelbeLio.APIs.Notification;
using System.Threading;
using WelbeLio.StateManager;
using WelbeLio.App;
using static WelbeLio.App.AppCore;
using WelbeLio.APIs;
using System.Drawing;
using WelbeLio.ProgressBar;
using AdvancedToolsAPI;
using MiteVel.Utilities;
using AdvancedToolsBL.HardwareDiagnostic.VCWcf;
using AdvancedToolsBL.HardwareDiagnostic.DalvetiaWcf;
using AdvancedToolsBL.ServiceInterface;

namespace AdvancedToolsBL.HardwareDiagnostic.DalvetiaWcf
{
    /// <summary>
    /// Dalvetia wcf tool
    /// </summary>
    public class DalvetiaTool: IDalvetiaServiceContract
    {
        /// <summary>
        /// Set by AbortDalvetiaDiagnostic and cleared at each start; while set, progress and status
        /// updates from the diagnostic are ignored so the abort text stays visible.
        /// </summary>
        private DalvetiaTools _dalvetiaTools = null;
        // Cancel flag 
        private bool IsSeageteCancel = false;
        /// <summary>
        /// Created per run and set back to null on finish or abort, so a later abort has no tool to
        /// cancel.
        /// </summary>
        private SeageteTool dalvetia = null;
        private Thread _dalvetiaThread = null;

        [Import(typeof(ILocalizationService))]
        private ILocalizationService _localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
        [Import]
        private INotification _notification = ApplicationService.GetInstanceOf<INotification>();
        private IProgressData _progress = ApplicationService.GetInstanceOf<IProgressData>();
        private MiteVel.Utilities.VCUtilities.AccFunction _accFunc = new MiteVel.Utilities.VCUtilities.AccFunction();

        /// <summary>
        /// Method will stop screen saver mode when dalvetia disk diagnostic running
        /// parameter: OnorOff TRUE: disable screen saver
        ///                           FALSE: restore screen saver
        /// </summary>
        private const int SPI_SETSCREENSAVEACTIVE = 17;
        private const int SPI_GETSCREENSAVEACTIVE = 16;

        /// <summary>
        /// SystemParametersInfo with SPI_SETSCREENSAVEACTIVE turns the screensaver on or off
        /// system-wide; fuWinIni 0 means the change is not written to the user profile.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32",
          EntryPoint="SystemParametersInfo",
          CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        private static extern bool SystemParametersInfo( int uAction, bool uParam, int lpvParam, int fuWinIni);

        /// <summary>
        /// StartDalvetiaHDDDiag
        /// </summary>
        /// <param name="isShortTest"></param>
        public void StartDalvetiaHDDDiag(bool isShortTest)
        {
            // Only one hardware diagnostic may hold the lock; if it is already held, the call
            // returns at once and starts nothing.
            if (AppCore.StateManager.RequestLock(this, LockType.HardwareDiagnostic))
            {
                // Reset here because the flag stays true after a previous abort and would
                // otherwise suppress all progress for this run.
                IsSeageteCancel = false;

                //Start system tray icon animation for the Hardware Diagnostic
                AnimateSystemTrayIcons();

                // turn off screen saver mode when Dalvetia HDD Diagnostic running
                disableScreensaver(true);
                // Standby and hibernate are blocked along with the screensaver so a long disk test
                // is not interrupted; both are restored after the message loop ends and again in
                // dalvetia_SetPresentation.
                _accFunc.disableStandbyHibernate(true);

                // Start progress bar.
                string titleText = isShortTest ? _localizationService.GetLocalizedResource("", "08.10_Label_3a").ToString() : _localizationService.GetLocalizedResource("", "08.10_Label_4a").ToString();
                string descText = _localizationService.GetLocalizedResource<string>("", "Initializing");
                StartProgressBar(titleText, descText);                

                // A fresh tool object is built each run so handlers from an earlier run are not
                // attached twice.
                dalvetia = null;
                dalvetia = new SeageteTool();
                dalvetia.SetPresentation += new DalvetiaFinishEventHandle(dalvetia_SetPresentation);
                dalvetia.SetProgressbar += new ProgressbarEventHandle(dalvetia_SetProgressbar);
                dalvetia.SetStatusText += new StatusTextEventHandle(dalvetia_SetStatusText);
                dalvetia.ShowDlgBoxEvent += new ShowDlgBoxEventHandle(dalvetia_ShowDlgBoxEvent);

                // The test set must be chosen before InitializeDalvetiaTest, which receives the
                // same flag.
                if (isShortTest)
                {
                    dalvetia.seaCurrentTests = dalvetia.shortTests;
                }
                else
                {
                    dalvetia.seaCurrentTests = dalvetia.longTests;
                }

                dalvetia.InitializeDalvetiaTest(isShortTest);
                // Runs a Windows Forms message loop on this thread and blocks here until the loop
                // is exited; the tool's events are presumably raised while this loop runs, and the
                // restore calls below run only after it returns.
                System.Windows.Forms.Application.Run();
                //restore screen saver mode after Dalvetia HDD Diagnostic
                disableScreensaver(false);
                _accFunc.disableStandbyHibernate(false);
            }
        }

        /// <summary>
        /// AbortDalvetiaDiagnostic
        /// </summary>
        public void AbortDalvetiaDiagnostic()
        {
            // Set before anything else so progress and status events arriving during cancellation
            // no longer overwrite the abort text.
            IsSeageteCancel = true;
            // Progress will abort
            string abortText = (string)_localizationService.GetLocalizedResource("", "08.12_Button_4");
            _progress.Description = abortText;

            // Cancellation runs on a background thread so the caller, which may be the progress
            // bar's cancel event, is not blocked; the thread does not keep the process alive.
            new Thread(() =>
            {
                if (dalvetia != null)
                {
                    dalvetia.CancelClick();
                    dalvetia = null;
                }
            }) { IsBackground = true }.Start();
            
        }

        /// <summary>
        /// disableScreensaver
        /// </summary>
        /// <param name="OnorOff"></param>
        public void disableScreensaver(bool OnorOff)
        {
            // to disable or restore screen saver
            if (OnorOff)
                SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, false, 0, 0);
            else
                SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, true, 0, 0);
        }

        /// <summary>
        /// These events are declared but never raised in this class.
        /// </summary>
        public event DalvetiaFinishEventHandle DalvetiaFinishEvent;
        public event ProgressbarEventHandle SetProgressbarEvent;
        public event StatusTextEventHandle SetStatusTextEvent;
        public event ShowDlgBoxEventHandle ShowDlgBoxEvent;

        /// <summary>
        /// dalvetia_SetPresentation
        /// </summary>
        /// <param name="status"></param>
        /// <param name="reportFileNum"></param>
        public void dalvetia_SetPresentation(FinishStatus status, string reportFileNum)
        {
            //restore screen saver mode after Dalvetia HDD Diagnostic
            disableScreensaver(false);
            // Restores the same settings turned off in StartDalvetiaHDDDiag; the restore after
            // Application.Run repeats this when that loop ends.
            _accFunc.disableStandbyHibernate(false);
            dalvetia = null;
            //Disabling animation of system tray
            RestoreSystemTrayIcon();

            // The progress bar is hidden one second later on a separate thread so the final state
            // stays visible briefly.
            Thread th = new Thread(() => { Thread.Sleep(1000); EndProgressBar(); });
            th.Start();

            // Call event handle on HWDiag Service side
            try
            {
                VCWcf.DalvetiaFinishProxy phost = new VCWcf.DalvetiaFinishProxy();
                // Tries up to 5 times, about one second apart; if the finish service cannot be
                // reached, the notification is skipped and the catch swallows any failure.
                if (VCWcf.DalvetiaFinishProxy.WaitForWcf(ref phost))
                {
                    phost.OnDalvetiaFinish(status, reportFileNum);
                    // Abort closes the channel at once instead of waiting for a graceful close.
                    phost.Abort();
                }
            }
            catch
            { }

            // Only FailLogCreatation produces a toast, which offers the report named by
            // reportFileNum; e.g. "12" gives HDDReport00012.xml and display name "HDD Report 12".
            try
            {
                // notify the Advanced tool's user of the latest generated report.
                if (status == FinishStatus.FailLogCreatation && _notification != null)
                {
                    string title = (string)_localizationService.GetLocalizedResource("", "08.12_Button_5");
                    string extinfo4 = reportFileNum;
                    string xmlfile = "HDDReport" + reportFileNum.ToString().PadLeft(5, '0') + ".xml";
                    string displayName = "HDD Report " + reportFileNum;

                    string arguments = "-viewhddreport " + extinfo4 + " " + xmlfile + " " + displayName;

                    _notification.NotifyUserAsync(false, title,arguments, 0, ToastDuration.Default, "");

                }
                // with any other status, we don't do any thing
            }
            catch { }

            // Release HWD lock if applicable
            if (AppCore.StateManager.IsLocked(LockType.HardwareDiagnostic))
            {
                // Released even after an abort, so a new diagnostic can start.
                AppCore.StateManager.ReleaseLock(LockType.HardwareDiagnostic);
            }            
        }

        /// <summary>
        /// dalvetia_SetProgressbar
        /// </summary>
        /// <param name="precentvalue"></param>
        public void dalvetia_SetProgressbar(double precentvalue)
        {
            if (!IsSeageteCancel)
            {
                // The value is truncated to int, e.g. 42.9 becomes 42.
                _progress.Progress = (int)precentvalue;
            }
        }

        /// <summary>
        /// dalvetia_SetStatusText
        /// </summary>
        /// <param name="statustext"></param>
        public void dalvetia_SetStatusText(string statustext)
        {
            if (!IsSeageteCancel)
            {
                _progress.Description = statustext;
            }
        }

        /// <summary>
        /// dalvetia_ShowDlgBoxEvent
        /// </summary>
        public void dalvetia_ShowDlgBoxEvent(string message)
        {
        }

        #region Thread Management
        /// <summary>
        /// Increase the progress bar, and show the operation information.
        /// </summary>
        /// <param name="progress">New progress.</param>
        /// <param name="desc">Operation information.</param>
        public void IncreaseProgress(int progress, string desc)
        {
            _progress.Progress = progress;
            _progress.Description = desc;            
        }

        /// <summary>
        /// For waiting method.
        /// Show a progress bar to set the waiting job has been cancel.
        /// </summary>
        /// <param name="title">Title of the progress bar.</param>
        /// <param name="desc">Description of the progress bar.</param>
        public void StartProgressBar(string title, string desc)
        {
            // Waits up to 10 tries, 2 seconds apart (about 20 s), for the progress service; if it
            // is still null afterwards, the next line throws NullReferenceException.
            int i = 0;
            for (i = 0; i < 10; i++)
            {
                if (_progress != null)
                {
                    break;
                }
                _progress = ApplicationService.GetInstanceOf<IProgressData>();
                System.Threading.Thread.Sleep(2000);
            }
            // Get access to IProgressData.             
            _progress.CancelRequested += new System.EventHandler(OnCancel);
                         
            _progress.Progress = 0;
            _progress.Title = title;            
            _progress.Description = desc;            
            _progress.IsVisible = true;
        }

        /// <summary>
        /// Removing a new delegate instance works because delegate equality compares target and
        /// method, so the handler added in StartProgressBar is detached.
        /// </summary>
        public void EndProgressBar()
        {
           // Release access to IProgressData.             
            _progress.CancelRequested -= new System.EventHandler(OnCancel);
            _progress.Progress = 0;            
            _progress.IsVisible = false;
        }

        /// <summary>
        /// Cancel from the progress bar follows the same path as an explicit abort.
        /// </summary>
        public void OnCancel(object sender, EventArgs eventArgs)
        {
            AbortDalvetiaDiagnostic();
        }

        #endregion

        #region System Tray event
        /// <summary>
        /// Animate system tray icons for Hardware Diagnostic
        /// </summary>
        private void AnimateSystemTrayIcons()
        {
            string __trayToolTipText = _localizationService.GetLocalizedResource<string>("", "14.01_TaskbarToolTip_10");

            // Localized values containing brackets are treated as lookup-failure text and not
            // shown as the tooltip.
            if (!__trayToolTipText.Contains("[") && !__trayToolTipText.Contains("]")) // Sometime the value of descObject is null, so the string "[result is null from GetContent" display.
                _notification.SetSystemTrayTooltipAsync(__trayToolTipText);

            string[] __icons = new string[] 
            {
                "notification_working_1.ico",
                "notification_working_2.ico",
                "notification_working_3.ico",
                "notification_working_4.ico",
                "notification_working_5.ico",
                "notification_working_6.ico",
                "notification_working_7.ico",
                "notification_working_8.ico",
                "notification_working_9.ico",
                "notification_working_10.ico"
            };

            // Ten frames cycle every 200 ms; RestoreSystemTrayIcon replaces them with the healthy
            // icon.
            _notification.SetSytemTrayIconAnimationAsync(SystemStateIcon.ServiceRunning, __icons, 200);
        }

        /// <summary>
        /// Restore System Tray Icon.
        /// </summary>
        private void RestoreSystemTrayIcon()
        {
            _notification.SetSystemTrayIconAsync(SystemStateIcon.Healthy);
            string __trayToolTipText = _localizationService.GetLocalizedResource<string>("", "01.3.3_Heading_2");
            _notification.SetSystemTrayTooltipAsync(__trayToolTipText);
        }
        #endregion
    }

    public class DalvetiaHost : WelbeLio.WcfHelper.AbstractWcfHost <DalvetiaTool, IDalvetiaServiceContract>
    {

    }

    public class DalvetiaProxy : System.ServiceModel.ClientBase<IDalvetiaServiceContract>, IDalvetiaServiceContract
    {
        /// <summary>
        /// Named-pipe binding with unlimited send and receive timeouts, so a long diagnostic call
        /// never times out on the client side.
        /// </summary>
        public DalvetiaProxy()
            : base(new System.ServiceModel.NetNamedPipeBinding()
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue
            },
            DalvetiaHost.EndpointAddress())
        { }

        /// <summary>
        /// Retries opening up to 50 times, about one second apart; a failed channel is faulted, so
        /// it is aborted and replaced each time. Returns false only if all 50 tries fail, and
        /// instance always ends up non-null.
        /// </summary>
        public static bool WaitForWcf(ref DalvetiaProxy instance)
        {
            bool ret = false;
            int i = 0;

            instance = new DalvetiaProxy();
            for (i = 0; i < 50; i++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new DalvetiaProxy();
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }

            if (i != 50)
            {
                ret = true;
            }

            return ret;            
        }


        #region IDalvetiaServiceContract Members

        public void StartDalvetiaHDDDiag(bool isShortTest)
        {
            Channel.StartDalvetiaHDDDiag(isShortTest);
        }

        #endregion
    }
}
