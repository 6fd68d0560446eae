/*
 * Checks for a self-update on a background STA thread, either manually or silently, and then shows
 * an update prompt, a result message or a support-link dialog on the UI dispatcher.
 * CheckSelfUpdate takes the OtherLauncher state lock and sets the static _getAvailableUpdate
 * guard, so a second check returns early while one is pending. UnInitializeVU clears the guard
 * when a check ends or a dialog choice is made. The prompt's buttons release the lock and then
 * either kill NorlaLia and launch the updater, wait for NorlaLia to exit and launch it silently,
 * or just dismiss. IsProcessExistsInActiveSession stores the matching process in _process for the
 * kill and the wait.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Interop;
using System.Windows;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.UserAccountCheck;
using WelbeLio.AuditMode;
using MiteVel.Utilities;
using VCUtilities = MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace MiteVelUpdateBL
{
    #region Class : MiteVelSelfUpdate

    /// <summary>
    /// Plugin implementation of MiteVelUpdate.
    /// </summary>
    public class MiteVelSelfUpdate
    {
        #region Private Variable

        /// <summary>
        /// Static, so it is shared by every instance. It is set when a check passes its early exits
        /// and cleared by UnInitializeVU and the catch blocks; while it is true, any new check
        /// returns without doing anything.
        /// </summary>
        private static bool _getAvailableUpdate = false;
        private ILocalizationSupport _localizationSupport;
        private ILocalizationService _localizationService;
        private IHighPrivilegeCommonFunc _commonFunc;
        private IConfigManager _solveConfigMgr;
        private ISelfUpdate _selfUpdate;
        /// <summary>
        /// Holds the three-button prompt only while ShowTaskDialog() is blocked in Show(), so the
        /// button handlers can close it.
        /// </summary>
        private TaskDialog _taskDialogMain = null;
        /// <summary>
        /// Holds the last NorlaLia process that IsProcessExistsInActiveSession found in this
        /// session. It is not cleared when no match is found, so it can still hold an earlier
        /// match.
        /// </summary>
        private Process _process = null;
        /// <summary>
        /// Used only on the preinstall path, where the user confirms a direct download and install.
        /// </summary>
        private MiteVelUpdateBL _updateBL = new MiteVelUpdateBL();

        #endregion

        #region Construct

        /// <summary>
        /// Initialize a new instance of MiteVelSelfUpdate.
        /// </summary>
        public MiteVelSelfUpdate()
        {
            // At construction these fields are still null, so each service is resolved here from
            // the AppCore service locator.
            if (null == _localizationService)
            {
                _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }

            if (null == _localizationSupport)
            {
                _localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            }

            if (null == _solveConfigMgr)
            {
                _solveConfigMgr = AppCore.ApplicationService.GetInstanceOf<IConfigManager>();
            }

            if (null == _selfUpdate)
            {
                _selfUpdate = AppCore.ApplicationService.GetInstanceOf<ISelfUpdate>();
            }

            if (null == _commonFunc)
            {
                _commonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            }
        }

        #endregion

        #region Public Function

        /// <summary>
        /// Returns at once; all work runs on a new background thread. When silence is true, the
        /// check is skipped in audit mode or for a guest account, and the result messages are
        /// suppressed. Example: silence false, status RETURN_OK and selfPatchUpdate false, so the
        /// guard is cleared and the "NoNewUpdates" message is shown.
        /// </summary>
        public void CheckSelfUpdate(bool silence)
        {
            Thread thread = new Thread(delegate()
            {
                // If the lock cannot be taken, the thread ends with no dialog and the guard
                // untouched.
                if (AppCore.StateManager.RequestLock(this, WelbeLio.StateManager.LockType.OtherLauncher))
                {
                    try
                    {
                        if (silence)
                        {
                            IUserAccountCheck userAccountCheck = AppCore.ApplicationService.GetInstanceOf<IUserAccountCheck>();
                            IAuditMode auditMode = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();

                            // These early returns happen before the guard is set, so there is
                            // nothing to clear; the finally block still releases the lock.
                            if (auditMode.IsInAuditMode())
                            {
                                return;
                            }
                            else if (userAccountCheck.IsGuestAccount())
                            {
                                return; 
                            }
                        }

                        // Returning here also runs the finally block, which releases the
                        // OtherLauncher lock.
                        if (MiteVelSelfUpdate._getAvailableUpdate)
                        {
                            return;
                        }
                        else
                        {
                            MiteVelSelfUpdate._getAvailableUpdate = true;
                        }

                        // When IsVU5Available() is false, the guard is cleared and only a manual
                        // check shows the support-link dialog.
                        if (_selfUpdate.IsVU5Available())
                        {

                            //Check if update is available
                            int ret = Constants.RETURN_FAIL;
                            bool selfPatchUpdate = false;
                           
                            // The status code decides the branch, and selfPatchUpdate is
                            // meaningful only when the code is RETURN_OK.
                            ret = _selfUpdate.GetSoftwareUpdateAvailableStatus(out selfPatchUpdate);

                            if (ret == Constants.RETURN_OK)
                            {
                                // selfPatchUpdate true means a newer version exists; the prompt
                                // appears only if NorlaLia runs in this session, otherwise the
                                // guard is cleared without telling the user.
                                if (selfPatchUpdate)
                                {                              
                                    if (IsProcessExistsInActiveSession("NorlaLia") == 1)
                                    {                                                                                                
                                        // Invoke runs the delegate on the UI thread and waits for
                                        // it, so this worker stays inside the try block until the
                                        // modal dialog closes; the finally release comes after any
                                        // button handler has run.
                                        WelbeLio.App.AppCore.UIDispatcher.Invoke(new Action(delegate
                                        {                                          
                                            // When this returns true, a Yes/No confirmation
                                            // replaces the three-button prompt, and the guard is
                                            // cleared here because that dialog has no Closing
                                            // handler.
                                            if (WelbeLio.VAIOUpdateCheckMgr.LaunchVAIOUpdateAppIsEnbale())
                                            {
                                                ShowTaskDialogForPreinstall();
                                                UnInitializeVU();
                                            }
                                            else
                                            {
                                                ShowTaskDialog(); 
                                            }
                                        }), System.Windows.Threading.DispatcherPriority.DataBind);
                                    }
                                    else
                                    {
                                        // NorlaLia is not running in this session, so no prompt is
                                        // shown and the guard is simply cleared.
                                        UnInitializeVU();
                                    }                                    
                                }
                                else
                                {
                                    UnInitializeVU();
                                    // This overload shows the message only when silence is false.
                                    ShowTaskDialog(silence, "NoNewUpdates");
                                    return;                                   
                                }
                            }
                            else if (ret == Constants.RETURN_INTERNETNOTAVAILABLE ||
                                     ret == Constants.RETURN_ACCESSINTERNETTIMEOUT)
                            {
                                // Both network codes share one message.
                                UnInitializeVU();
                                ShowTaskDialog(silence, "UnableCheckUpdatesNoInternet");
                                return;
                            }
                            else
                            {
                                // Any other code, including RETURN_FAIL, gets the generic failure
                                // message.
                                UnInitializeVU();
                                ShowTaskDialog(silence, "05.21_Report_16d");
                                return;
                            }
                        }
                        else
                        {
                            UnInitializeVU();

                            if (!silence)
                            {
                                ShowLinkTaskDialog();
                            }

                            return;
                        }
                    }
                    catch
                    {
                        // Catches any exception from the services or dialogs in the check, clears
                        // the guard and reports the generic failure unless silent.
                        UnInitializeVU();

                        ShowTaskDialog(silence, "05.21_Report_16d");
                    }
                    finally
                    {
                        // A dialog handler may already have released the lock, so it is checked
                        // first.
                        if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.OtherLauncher))
                        {
                            AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.OtherLauncher);
                        }
                    }
                }
            });
                     
            thread.SetApartmentState(ApartmentState.STA);
            // Background, so a pending check or open prompt does not keep the process alive at
            // exit.
            thread.IsBackground = true;
            thread.Start();
        }

        #endregion

        #region Self-Update

        /// <summary>
        /// UnInitialize VU
        /// </summary>
        private void UnInitializeVU()
        {
            // Clears only the guard; callers release the OtherLauncher lock themselves.
            _getAvailableUpdate = false;
        }

        /// <summary>
        /// Update after shell quits.
        /// </summary>
        private void UpdateAfterNorlaLiaQuit()
        {
            // Waits on a separate background thread for the NorlaLia process found earlier to
            // exit, then launches the updater silently. If the shell is not running, it launches
            // at once.
            try
            {
                ThreadStart updateAfterQuits = () =>
                {
                    // Queries again so _process refers to the current NorlaLia instance; if
                    // NorlaLia has already exited, the updater launches without waiting.
                    if (IsProcessExistsInActiveSession("NorlaLia") == 1)
                    {
                        if (_process != null)
                        {
                            // WaitForExit has no timeout, so this thread waits as long as NorlaLia
                            // runs.
                            _process.WaitForExit();
                        }
                    }

                    // true selects the "/s+" argument.
                    LaunchMiteVelUpdate(true);
                };
                new Thread(updateAfterQuits) { IsBackground = true }.Start();
                }
             catch
             {
                // Only a failure to create or start the thread lands here; LaunchMiteVelUpdate
                // catches its own errors.
                _getAvailableUpdate = false;
             }
        }
        /// <summary>
        /// IsProcessExistsInActiveSession
        /// </summary>
        /// <param name="processName">string</param>
        /// <returns>
        /// 1 if this process exists in the active session, otherwise 0
        /// </returns>
        private int IsProcessExistsInActiveSession(string processName)
        {
            //this process exists?
            int ret = 0;

            //get active session
            int activeSession = Process.GetCurrentProcess().SessionId;

            //check if process exist in active session
            Process[] processes = Process.GetProcessesByName(processName);
            // GetProcessesByName takes the name without ".exe". The loop appends ".exe" to both
            // names and compares them with ordinal, case-sensitive equality. Example: "NorlaLia"
            // matches only a process whose name ends up as "NorlaLia.exe".
            foreach (Process p in processes)
            {
                // A process that exits or denies access throws here; ret is set to 0 and the loop
                // goes on, so a later match can still return 1.
                try
                {
                    string procName = p.ProcessName;
                    procName = procName + ".exe";

                    if (procName.Equals(processName + ".exe"))
                    {
                        if (p.SessionId == activeSession)
                        {
                            // The first match in the current process's session is kept for Kill or
                            // WaitForExit, and the search stops.
                            _process = p;
                            ret = 1;
                            break;
                        }
                    }
                }
                catch
                {
                    ret = 0;
                }
            }

            // Returns 1 or 0 rather than a bool, and callers compare the result with 1.
            return ret;
        }

        /// <summary>
        /// Launch MiteVelUpdate.exe
        /// </summary>
        /// <param name="silence">is silence or not</param>
        private void LaunchMiteVelUpdate(bool silence)
        {
            try
            {
                //Get langregion
                string langregion = _localizationSupport.GetRegionFolder();

                // The application's base directory becomes the working directory of the launched
                // process.
                string CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory.ToString();

                //Launch vaioupdate
                string parameter = string.Empty;
                if (silence)
                {
                    // Example: silence true gives the command line "\"MiteVelUpdate.exe\" /s+"
                    // followed by the region folder; false uses "/manual+" instead.
                    parameter = "/s+" + langregion;
                }
                else
                {
                    parameter = "/manual+" + langregion;
                }

                string targetExe = "\"MiteVelUpdate.exe\" " + parameter;
                // Resolved again here instead of using _commonFunc. If it is null, nothing is
                // launched and no error is raised.
                IHighPrivilegeCommonFunc hpcFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                if (hpcFunc != null)
                {
                    FileSecurityManager fileSecurityManager = new FileSecurityManager();
                    // The launcher path comes from GetDecryptFilePath on LaunchProcessBatPath. The
                    // quoted updater name and its argument are passed to
                    // CreateProcessInConsoleSession as the command to run.
                    string launcherPath = fileSecurityManager.GetDecryptFilePath(VCUtilities.VCPathManager.LaunchProcessBatPath);
                    hpcFunc.CreateProcessInConsoleSession(launcherPath, targetExe, CurrentDirectory, true);
                }
            }
            catch
            {
                // Any launch failure only clears the guard and nothing is reported to the user.
                _getAvailableUpdate = false;
            }
        }

        #endregion

        #region TaskDialogs

        /// <summary>
        /// Runs on the UI thread through the dispatcher and is modal to the main window. Every way
        /// of closing it passes through TaskDialogMain_Closing, which releases the lock and clears
        /// the guard.
        /// </summary>
        private void ShowTaskDialog()
        {
            _taskDialogMain = new TaskDialog();
            _taskDialogMain.Caption = GetResourceString("14.01_Logo_A");
            _taskDialogMain.InstructionText = GetResourceString("11.12_Message_1");
            _taskDialogMain.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            // Allows Esc or the close box, which acts like "remind later" because Closing does the
            // same cleanup.
            _taskDialogMain.Cancelable = true;
            _taskDialogMain.Closing += new EventHandler<TaskDialogClosingEventArgs>(TaskDialogMain_Closing);

            TaskDialogCommandLink buttonUpdateNow = new TaskDialogCommandLink("buttonUpdateNow", GetResourceString("11.12_Button_2"));
            buttonUpdateNow.Click += new EventHandler(buttonUpdateNow_Click);

            TaskDialogCommandLink buttonAfterQuit = new TaskDialogCommandLink("buttonAfterQuit", GetResourceString("11.12_Button_3"));
            buttonAfterQuit.Click += new EventHandler(buttonAfterQuit_Click);

            TaskDialogCommandLink buttonRemindLater = new TaskDialogCommandLink("buttonReminderLater", GetResourceString("11.12_Button_4"));
            buttonRemindLater.Click += new EventHandler(buttonRemindLater_Click);

            _taskDialogMain.Controls.Add(buttonUpdateNow);
            _taskDialogMain.Controls.Add(buttonAfterQuit);
            _taskDialogMain.Controls.Add(buttonRemindLater);

            // Blocks until the dialog closes, which includes Close() calls from the button
            // handlers.
            _taskDialogMain.Show();

            // Reset so that later handler calls cannot close a dialog that is already gone.
            _taskDialogMain = null;
        }

        /// <summary>
        /// Shows a centred Yes/No dialog. Only Yes releases the lock and runs
        /// DownloadAndInstallSelfUpdate, synchronously on the UI thread; No leaves the lock for the
        /// worker's finally block.
        /// </summary>
        private void ShowTaskDialogForPreinstall()
        {
            TaskDialog confirmationDialog = new TaskDialog();

            bool isOk = false;
            confirmationDialog.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            confirmationDialog.StandardButtons = TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No;
            confirmationDialog.InstructionText = string.Empty;
            confirmationDialog.Caption = GetResourceString("02.00_Logo_A");
            confirmationDialog.Icon = TaskDialogStandardIcon.Information;
            confirmationDialog.Text = GetResourceString("11.09_Message_11");
            confirmationDialog.StartupLocation = TaskDialogStartupLocation.CenterScreen;

            TaskDialogResult tdResult = confirmationDialog.Show();

            if (tdResult == TaskDialogResult.Yes)
            {
                isOk = true;
            }

            if (isOk)
            {
                if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.OtherLauncher))
                {
                    AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.OtherLauncher);
                }

                _updateBL.DownloadAndInstallSelfUpdate();
            }
        }

        /// <summary>
        /// Runs for every close, including the Close() calls in the button handlers, so the lock
        /// release and guard reset may repeat; the IsLocked check keeps the repeat harmless.
        /// </summary>
        private void TaskDialogMain_Closing(object sender, TaskDialogClosingEventArgs e)
        {
            if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.OtherLauncher))
            {
                AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.OtherLauncher);
            }

            UnInitializeVU();
        }
     
        /// <summary>
        /// Order: release the lock, clear the guard, kill NorlaLia, close the prompt, then launch
        /// the updater with "/manual+".
        /// </summary>
        private void buttonUpdateNow_Click(object sender, EventArgs e)
        {
            try
            {
                if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.OtherLauncher))
                {
                    AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.OtherLauncher);
                }

                UnInitializeVU();

                // Queries again so _process is the NorlaLia instance that is running now.
                if (IsProcessExistsInActiveSession("NorlaLia") == 1)
                {
                    if (_process != null)
                    {
                        // If Kill throws, the catch clears the guard and the updater is not
                        // launched.
                        _process.Kill();
                    }
                }

                if (_taskDialogMain != null)
                {
                    _taskDialogMain.Close();
                }

                LaunchMiteVelUpdate(false);
            }
            catch
            {
                _getAvailableUpdate = false;
            }
        }

        /// <summary>
        /// Returns at once; the wait for NorlaLia and the silent launch happen on a separate
        /// thread.
        /// </summary>
        private void buttonAfterQuit_Click(object sender, EventArgs e)
        {
            if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.OtherLauncher))
            {
                AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.OtherLauncher);
            }

            UnInitializeVU();

            if (_taskDialogMain != null)
            {
                _taskDialogMain.Close();
            }

            UpdateAfterNorlaLiaQuit();
        }

        /// <summary>
        /// Only dismisses the prompt; the next check prompts again because the guard is cleared.
        /// </summary>
        private void buttonRemindLater_Click(object sender, EventArgs e)
        {
            if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.OtherLauncher))
            {
                AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.OtherLauncher);
            }

            UnInitializeVU();

            if (_taskDialogMain != null)
            {
                _taskDialogMain.Close();
            }
        }

        #endregion

        #region Helper

        private string GetResourceString(string key)
        {
            // A missing resource falls back to the key in brackets, for example "needVU" becomes
            // "[needVU]", so dialogs never get null text.
            object text = _localizationService.GetLocalizedResource(string.Empty, key) ?? string.Format("[{0}]", key);

            return text.ToString();
        }

        /// <summary>
        /// Show TaskDialog
        /// </summary>
        /// <param name="silence">is silence or not </param>
        /// <param name="key">the display text key</param>
        private void ShowTaskDialog(bool silence, string key)
        {
            // In silent mode nothing is shown; otherwise Invoke waits until the OK dialog is
            // closed.
            if (!silence)
            {             
                WelbeLio.App.AppCore.UIDispatcher.Invoke(new Action(delegate
                {
                    TaskDialog td = new TaskDialog();
                    td.Caption = GetResourceString("14.01_Logo_A");
                    td.Text = GetResourceString(key);
                    td.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                    td.StandardButtons = TaskDialogStandardButtons.Ok;
                    td.Show();
                }), System.Windows.Threading.DispatcherPriority.DataBind);
            }
        }

        #endregion

        #region Show Link TaskDialog

        /// <summary>
        /// Builds the text as needVU, a blank line and VUInfor. When the "eSupport" setting in
        /// section "Solve" is present, a blank line and an anchor to that URL follow.
        /// </summary>
        private void ShowLinkTaskDialog()
        {
            string weblink = string.Empty;
            // Passes null as the last argument; an empty or missing value leaves weblink empty and
            // no link is added.
            string eSupportLink = _solveConfigMgr.GetConfig("Solve", "eSupport", null); 
            if (!string.IsNullOrEmpty(eSupportLink))
            {
                string modelName = string.Empty;
                if (_commonFunc == null)
                {
                    _commonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();  
                }

                if (_commonFunc != null)
                {
                    _commonFunc.GetModelName(ref modelName);
                }

                if (!string.IsNullOrEmpty(modelName))
                {
                    // Replaces the "*model*" placeholder; if no model name is obtained, the URL
                    // keeps the placeholder.
                    eSupportLink = eSupportLink.Replace("*model*", modelName);
                }

                string webSupport = GetResourceString("webSupport");
                // Anchor markup is shown as a clickable link only because HyperlinksEnabled is set
                // below.
                weblink = "<a href=\"" + eSupportLink + "\">" + webSupport + "</a>";
            }
            
            string needVU = GetResourceString("needVU");
            string VUInfor = GetResourceString("VUInfor");
            string text = needVU + "\r\n" + "\r\n" + VUInfor;
            if (!string.IsNullOrEmpty(weblink))
            {
                text += "\r\n" + "\r\n" + weblink;
            }


            WelbeLio.App.AppCore.UIDispatcher.Invoke(new Action(delegate
               {
                   TaskDialog td = new TaskDialog();
                   td.Caption = GetResourceString("14.01_Logo_A");
                   td.Text = text;
                   td.HyperlinksEnabled = true;
                   td.HyperlinkClick += new EventHandler<TaskDialogHyperlinkClickedEventArgs>(this.TaskDialogMain_HyperlinkClick);
                   td.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                   td.StandardButtons = TaskDialogStandardButtons.Ok;
                   td.Show();
               }), System.Windows.Threading.DispatcherPriority.DataBind);
        }

        /// <summary>
        /// LinkText carries the clicked anchor's href, the eSupport URL, which Process.Start opens
        /// through the shell's default handler.
        /// </summary>
        private void TaskDialogMain_HyperlinkClick(object sender, TaskDialogHyperlinkClickedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.LinkText))
            {
                Process.Start(e.LinkText);
            }
        }

        #endregion
    }

    #endregion
}
