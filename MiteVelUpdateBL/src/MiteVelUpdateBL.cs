/*
 * Checks once for a pending self-update, asks the user on the UI thread whether to install it, and
 * drives the download and install through a WCF client proxy while tracking progress in a status
 * field. GetAvailableSelfUpdate signals a system-wide named manual-reset event when its check is
 * over, and other code polls that event to tell whether a check is running.
 * DownloadAndInstallSelfUpdate gets its proxy through VCAdminProxy, which relaunches the admin
 * service and rebuilds a dead channel on each access. NotifyUpdateCompleteEvent rolls a
 * Downloading status back to Available, releases the updating lock and shows the
 * unable-to-download message.
 */
using System;
using WelbeLio;
using System.ComponentModel.Composition;

using Microsoft.WindowsAPICodePack.Dialogs;
using WelbeLio.APIs;
using MiteVelUpdateBL.Wcf;
using WelbeLio.Localization;
using WelbeLio.WcfLocalization;
using MiteVel.Utilities.VCUtilities;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Threading;
using App = WelbeLio.App;
using IAuditMode = WelbeLio.AuditMode.IAuditMode;
using LockType = WelbeLio.StateManager.LockType;

namespace MiteVelUpdateBL
{
    /// <summary>
    /// Shared creation policy gives one instance per composition container, so the status, the
    /// event handle and the one-shot flag are common to everyone importing it from that container.
    /// </summary>
    [Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
    public class MiteVelUpdateBL
    {
        /// <summary>
        /// Set by the first check that gets past the audit-mode test. From then on
        /// GetAvailableSelfUpdate returns false at once, even if that first check stopped early for
        /// a non-admin user.
        /// </summary>
        private bool _selfUpdateCheckCompleted = false;
		[Import]
        private ILocalizationVCAdminServiceContract _localizationVCAdminService;
		[Import]
        private ILocalizationSupport _LocalizationSupport;
		[Import]
        private ILocalizationService _localizationService;
		[Import]
		private ISelfUpdate _selfUpdate;
		[Import]
		private INotification _notification;

        /// <summary>
        /// Cached client to the admin service; it is created, replaced or cleared only in
        /// VCAdminProxy.
        /// </summary>
        private MiteVelUpdateProxy _vcadminProxy = null;
        /// <summary>
        /// Stays None until a check finds an update. It becomes Downloading during a download
        /// request and falls back to Available when that request fails or NotifyUpdateCompleteEvent
        /// arrives.
        /// </summary>
        private SelfUpdateStatus _selfUpdateStatus = SelfUpdateStatus.None;
        /// <summary>
        /// Null until the first check gets this far; QuerySelfUpdateAvailable treats a null handle
        /// as no check in progress.
        /// </summary>
        private System.Threading.EventWaitHandle _eventHandleNet = null;

        public SelfUpdateStatus GetSelfUpdate
        {
            get { return _selfUpdateStatus; }
        }

        /// <summary>
        /// The composition engine fills [Import] fields only after construction, so each one is
        /// null here and is resolved from the application service instead; a later import may
        /// replace it.
        /// </summary>
        public MiteVelUpdateBL()
        {
            if (_localizationService == null)
            {
                _localizationService = App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }

            if (_LocalizationSupport == null)
            {
                _LocalizationSupport = App.AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            }

            if (_selfUpdate == null)
            {
                _selfUpdate = App.AppCore.ApplicationService.GetInstanceOf<ISelfUpdate>();
            }

			if (_notification == null)
			{
				_notification = App.AppCore.ApplicationService.GetInstanceOf<INotification>();
			}

            if (_localizationVCAdminService == null)
            {
                _localizationVCAdminService = App.AppCore.ApplicationService.GetInstanceOf<ILocalizationVCAdminServiceContract>();
            }
        }

        #region Self-Update Tasks

        /// <summary>
        /// EventWaitHandle for the .net 
        /// layer of the application
        /// </summary>
        public System.Threading.EventWaitHandle EventHandleNet
        {
            get
            {
                return _eventHandleNet;
            }
        }

        /// <summary>
        /// Follows a Manual Update Request, this check is to verify if there is a 
        /// self-update pending. If it is we tell the user about it, otherwise we
        /// tell the user to go check for updates further in the process.
        /// </summary>
        public bool GetAvailableSelfUpdate()
        {
            bool bStatus = false;
            try
            {
                // Check not to run if audit mode is enabled
                IAuditMode auditMode = App.AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
                // Audit mode returns before the one-shot flag is set, so a later call made outside
                // audit mode still runs the check.
                if (auditMode.IsInAuditMode())
                {
                    return bStatus;
                }
                if (_selfUpdateCheckCompleted)
                {
                    return bStatus;
                }
                _selfUpdateCheckCompleted = true;
                // The user may have started the check for update from available update tab
                if (_selfUpdateStatus == SelfUpdateStatus.Available)
                {
                    return bStatus;
                }
                // Set event state
                _eventHandleNet = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, "CheckingUpdateStateEvent");
                _eventHandleNet.Reset();
                // Every exit from here on, the catch included, sets the event, so a waiter never
                // sees the check as running forever.
                if (!VCCommonFunc.Instance.IsUserInAdminGroup())
                {
                    //WCF connection will not happen since logged in user is not a admin.
                    _eventHandleNet.Set();
                    return bStatus;
                }

	            bool updateNow = false;
	            // The event stays unsignaled for the whole lookup, which is the window in which
	            // QuerySelfUpdateAvailable reports a check in progress.
	            bStatus = this._selfUpdate.GetAvailableSelfUpdateAndFreeVUObject();
                if (bStatus)
                {                    
                    _selfUpdateStatus = SelfUpdateStatus.Available;
                    // Signaled before the prompt, so the check counts as finished while the user
                    // is still deciding.
                    _eventHandleNet.Set();

                    // Dispatcher.Invoke blocks until the dialog closes, so updateNow is final by
                    // the time it is tested below; only Yes starts the install.
                    App.AppCore.UIDispatcher.Invoke(new Action(() =>
                    {
                        TaskDialogResult dlgResult        
                            = new TaskDialog
                            {
			                    OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle,
			                    StandardButtons = TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No,
                                InstructionText = string.Empty,
                                Caption = GetL10nResource("02.00_Logo_A"), 
                                Icon = TaskDialogStandardIcon.Information, 
                                Text = GetL10nResource("11.09_Message_11"),
                                StartupLocation = TaskDialogStartupLocation.CenterOwner,
                            }.Show();
                        if (dlgResult == TaskDialogResult.Yes)
                        {
                            updateNow = true;
                        }
                    }), DispatcherPriority.DataBind);

                    if (updateNow)
                    {
                        // The install result code is discarded, and bStatus stays true because an
                        // update was found.
                        DownloadAndInstallSelfUpdate();
                    }
                }
                else
                {
                    _eventHandleNet.Set();
                }
            }
            catch
            {
                bStatus = false;
                // Any failure reports no update; the handle may still be null if the exception
                // came before it was created.
                if (_eventHandleNet != null)
                {
                    _eventHandleNet.Set();
                }
            }
            return bStatus;
        }	// Function GetAvailableSelfUpdate

        /// <summary>
        /// Frees the UpdatingApp lock if it is held and reverts Downloading to Available so the
        /// update can be offered again. It then blocks the caller until the user closes the
        /// message.
        /// </summary>
        public void NotifyUpdateCompleteEvent()
        {
            // Restore State
            if (App.AppCore.StateManager.IsLocked(LockType.UpdatingApp))
                App.AppCore.StateManager.ReleaseLock(LockType.UpdatingApp);

            if (this._selfUpdateStatus == SelfUpdateStatus.Downloading)
            {
                this._selfUpdateStatus = SelfUpdateStatus.Available;
            }

            App.AppCore.UIDispatcher.Invoke(new Action(() =>
            {
                TaskDialog dlg = new TaskDialog();
                dlg.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle; 
                dlg.StandardButtons = TaskDialogStandardButtons.Ok;
                dlg.InstructionText = string.Empty;
                dlg.Caption = this.GetL10nResource("02.00_Logo_A");
                dlg.Text = this.GetL10nResource("UnableToDownloadUpdatesTryLater");
                dlg.StartupLocation = TaskDialogStartupLocation.CenterScreen;
                TaskDialogResult dlgResult = dlg.Show();
            }), DispatcherPriority.DataBind);
        }	// Function NotifyUpdateCompleteEvent

        /// <summary>
        /// Resets the tray tooltip to a localized heading and the icon to Blank; both calls are
        /// skipped when no notification service was found.
        /// </summary>
        private void RestoreSystemTrayIcons()
        {
            string strNotifyString   = GetL10nResource("01.3.3_Heading_2");

			if(this._notification != null)
			{
				this._notification.SetSystemTrayTooltipAsync(strNotifyString);
				this._notification.SetSystemTrayIconAsync(SystemStateIcon.Blank);
			}
        }	// Function RestoreSystemTrayIcons

        /// <summary>
        /// Downloads and installs the VAIO Care self-update.
        /// </summary>
        /// <returns>Result code for the request itself. This is a synchronous operation
        /// therefore the outcome can be retrieved right now. </returns>
        public int DownloadAndInstallSelfUpdate()
        {
            // Starts as the failure code, so a null proxy returns failure without touching the
            // status.
            int result = (int)UpdatesProxyResult.VCA_E_UNSPECIFIED_FAIL;

            try
            {
                if (VCAdminProxy != null)
                {
                    // Marked before the call so a status query made meanwhile sees Downloading.
                    _selfUpdateStatus = SelfUpdateStatus.Downloading;                
                    result = VCAdminProxy.DownloadAndInstallSelfUpdate();
                    // Only this code rolls the status back; any other result leaves it Downloading
                    // until NotifyUpdateCompleteEvent reverts it.
                    if (result == (int)UpdatesProxyResult.VCA_E_UNSPECIFIED_FAIL)
                    {
                        _selfUpdateStatus = SelfUpdateStatus.Available;
                    }
                }
            }
            catch
            {
                result = (int)UpdatesProxyResult.VCA_E_UNSPECIFIED_FAIL;
                if (_selfUpdateStatus == SelfUpdateStatus.Downloading)
                {
                    _selfUpdateStatus = SelfUpdateStatus.Available;
                }
            }           
            return result;
        }	// Function DownloadAndInstallSelfUpdate

        #endregion Self-Update Tasks        

        private string GetL10nResource(string key)
        {
            // A missing resource yields the key in brackets, e.g. key "11.09_Message_11" shows as
            // "[11.09_Message_11]", so a gap shows in the UI instead of a blank.
            return _localizationService.GetLocalizedResource<string>("MiteVelUpdateBL", key) ?? string.Format("[{0}]", key);
        }	// Function GetL10nResource

        private bool LaunchVCAdmin()
        {
            // Its result gates every proxy rebuild: when it is false, VCAdminProxy returns
            // whatever proxy is cached, possibly null.
            return VCCommonFunc.Instance.OpenVCAdminServic();
        }	// Function LaunchVCAdmin

        /// <summary>
        /// Every access resends the UI culture and relaunches the admin service, then reuses the
        /// cached proxy if it is usable. It returns null when the proxy cannot be made ready or
        /// anything throws.
        /// </summary>
        private MiteVelUpdateProxy VCAdminProxy
        {
            get
            {
                try
                {
                    //Send culture info to VCAdmin.
                    _localizationVCAdminService.SetUICultureInfo(_LocalizationSupport.GetCurrentCultureName());

                    if (LaunchVCAdmin())
                    {
                        if (_vcadminProxy == null)
                        {
                            _vcadminProxy = new MiteVelUpdateProxy();
                            // WaitForEvent may replace the proxy through ref. On false the proxy
                            // is aborted and dropped, so the next access starts over.
                            if (!MiteVelUpdateProxy.WaitForEvent(ref _vcadminProxy))
                            {            
                                _vcadminProxy.Abort();
                                _vcadminProxy = null;
                            }
                        }
                        else
                        {
                            // A channel that is Closed, Closing or Faulted cannot carry calls, so
                            // it is aborted and replaced; Abort, unlike Close, does not wait on
                            // the broken channel.
                            if ((_vcadminProxy.State == System.ServiceModel.CommunicationState.Closed)
                             || (_vcadminProxy.State == System.ServiceModel.CommunicationState.Closing)
                             || (_vcadminProxy.State == System.ServiceModel.CommunicationState.Faulted))
                            {
                                _vcadminProxy.Abort();
                                _vcadminProxy = new MiteVelUpdateProxy();
                                if (!MiteVelUpdateProxy.WaitForEvent(ref _vcadminProxy))
                                {
                                    _vcadminProxy.Abort();
                                    _vcadminProxy = null;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure, the culture call included, drops the cached proxy so the next
                    // access builds a new one.
                    _vcadminProxy = null;
                }

                return _vcadminProxy;
            }

        }	// Property VCAdminProxy

    }	// Class MiteVelUpdateBL
}
