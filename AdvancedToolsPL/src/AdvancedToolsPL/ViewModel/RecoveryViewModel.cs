/*
 * Builds the advanced-tools recovery page: it works out which recovery, repair and diagnostic
 * tools can be shown, and it launches them. The constructor wires the commands and stores the
 * injected services, then calls CheckRecoveryOptions to set the availability flags and the
 * OS-specific wording. CheckConfig sets the diagnostics flags separately, and it is called again
 * whenever the disk configuration changes. Most launchers save the plugin state and maximize the
 * content panel before starting a tool. Each one then subscribes a finish or close handler, which
 * restores the plugin state on the UI dispatcher.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using MiteVel.Utilities.VCUtilities;
using WelbeLio;
using WelbeLio.Localization;
using WelbeLio.UserAccessControl;
using WelbeLio.Logger;

using WelbeLio.BaseClasses;
using WelbeLio.StateManager;
using WelbeLio.App;
using AdvancedToolsAPI;
using WelbeLio.APIs;

namespace AdvancedToolsPL.ViewModel
{
    [Export]
    public class RecoveryViewModel : BaseViewModel
    {
        /// <summary>
        /// Fetched from the service locator on the first CheckConfig call and kept after that.
        /// Because it is only fetched while still null, its OnConfigChanged handler is attached
        /// just once.
        /// </summary>
        private IHDDConfigSettingManager _iconfig;
      
        /// <summary>
        /// Backing fields for the three diagnostics flags, which are set only by CheckConfig. Until
        /// CheckConfig runs they stay false.
        /// </summary>
        private bool _isVsstAvail;
        private bool _isRebootToBiosAvail;
        private bool _isAdvDiagsAvail;


        private IVaioStartupSettings _iVsst=null;

        /// <summary>
        /// MEF fills field imports only after the importing constructor returns. While the
        /// constructor runs, these fields still hold null.
        /// </summary>
        [Import]
        private INavigationManager _navigationManager = null;
        private ICreateRecoveryMedia _crm;
        private IRebootToBios _rebootToBios = null;
        [Import]
        private ISystemRestore _sysRestore = null;
        [Import]
        private IREAD _read = null;
        [Import]
        private IVRC _vrc=null;
        /// <summary>
        /// Lazy, so the access-control component is created on the first UAC check in a launcher
        /// rather than when the page is built.
        /// </summary>
        [Import]
        private Lazy<UserAccessControl> _userAccessControl = null;
        [Import]
        private IDataRestore _dataRestoreTool = null;
        private IRestore _restore;
        private readonly ILocalizationService _localizationService;
        private ILogger _logger;


        #region "Commands"
        /// <summary>
        /// Each command wraps a private or public launcher method in a DelegateCommand created in
        /// the constructor.
        /// </summary>
        public ICommand LaunchCrmCommand { get; set; }
        public ICommand LaunchVRCCommand { get; set; }
        public ICommand LaunchSystemRestoreCommand { get; set; }
        public ICommand LaunchReadCommand { get; set; }
        public ICommand LaunchReadOnceCommand { get; set; }
        public ICommand LaunchRecoveryCommand { get; set; }

        public ICommand LaunchVsstCommand { get; set; }
        public ICommand LaunchBiosRebootCommand { get; set; }
        public ICommand LaunchVaioRestoreToolCommand { get; set; }
        #endregion


        #region "Properties"
        /// <summary>
        /// Unlike the plain auto-properties below, these three raise PropertyChanged, so a binding
        /// sees the values that CheckConfig sets after construction.
        /// </summary>
        public bool IsVsstAvail
        {
            get { return _isVsstAvail; }
            set
            {
                _isVsstAvail = value;
                OnPropertyChanged("IsVsstAvail");
            }
        }

        public bool IsRebootToBiosAvail
        {
            get { return _isRebootToBiosAvail; }
            set
            {
                _isRebootToBiosAvail = value;
                OnPropertyChanged("IsRebootToBiosAvail");
            }
        }

        public bool IsAdvDiagsAvail
        {
            get { return _isAdvDiagsAvail; }
            set
            {
                _isAdvDiagsAvail = value;
                OnPropertyChanged("IsAdvDiagsAvail");
            }
        }

        /// <summary>
        /// Set in CheckRecoveryOptions without change notification. If it is called again later,
        /// bindings see the new values only when they re-read them.
        /// </summary>
        public bool IsREADAvail { get; set; }
        public bool IsVRCAvail { get; set; }
        public bool IsCrmAvail { get; set; }
        public bool IsRecoveryAvail { get; set; }
        public bool IsRecoveryOptionsAvail { get; set; }
        public bool IsVaioDataRestoreAvail { get; set; }


        /// <summary>
        /// Localized from the "AdvancedTools" resource group once, in the constructor.
        /// </summary>
        public string FilterPluginTitle { get; set; }

        public string FilterPluginDescription { get; set; }

        public string RecoveryTooltip { get; set; }

        public string RecoveryDescription { get; set; }

        public string RecoveryName { get; set; }

        public bool IsWin7 { get; set; }

        public string ImagePath { get; set; }
        #endregion

        [ImportingConstructor]
        public RecoveryViewModel(IVaioStartupSettings iVsst, WelbeLio.Localization.ILocalizationService localizationService,
            IRebootToBios rebootToBios, ICreateRecoveryMedia crm, IRestore restore, ILogger logger, IVRC ivrc)
        {
            LaunchCrmCommand = new DelegateCommand(StartCrmProcess);
            LaunchSystemRestoreCommand = new DelegateCommand(StartSystemRestore);
            LaunchRecoveryCommand = new DelegateCommand(StartRecovery);
            LaunchVsstCommand = new DelegateCommand(StartVSST);
            LaunchBiosRebootCommand = new DelegateCommand(RebootToBios);
            LaunchReadCommand = new DelegateCommand(LaunchRead);
            LaunchReadOnceCommand = new DelegateCommand(LaunchReadOnce);
            LaunchVRCCommand = new DelegateCommand(LaunchVRC);
            LaunchVaioRestoreToolCommand = new DelegateCommand(LaunchVaioRestoreTool);

            _localizationService = localizationService;

            _iVsst = iVsst;
            _rebootToBios = rebootToBios;
            _crm = crm;

            _vrc = ivrc;
            _restore = restore;
            _logger = logger;


            FilterPluginTitle = _localizationService.GetLocalizedResource("AdvancedTools", "08.20_PageTitle_C").ToString();
            FilterPluginDescription = _localizationService.GetLocalizedResource("AdvancedTools", "08.20_InstructionalText_C1").ToString();

            // The field import for the data restore tool has not been applied yet at this point,
            // so it is looked up through the service locator. A failed lookup is logged, and the
            // tool then counts as unavailable.
            try
            {
                if (_dataRestoreTool == null)
                {
                    _dataRestoreTool = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<IDataRestore>();
                }
            }
            catch (Exception e)
            {
                _logger.Log(string.Format("Initialize data restore tool fail: {0}", e.Message + e.StackTrace), Category.Exception, Priority.High);
            }

            // Runs last, because it reads _vrc, _crm, _restore and _dataRestoreTool, which are all
            // assigned above.
            CheckRecoveryOptions();
        }

        /// <summary>
        /// Guards the CRM finish subscription, so repeated CRM launches do not stack handlers. That
        /// handler stays attached for the lifetime of this object.
        /// </summary>
        private bool _isCRMEventRegistered = false;

        /// <summary>
        /// Sets the recovery flags and wording. A failure anywhere in the try block clears the four
        /// main flags but leaves IsVaioDataRestoreAvail and the wording as they were.
        /// </summary>
        public void CheckRecoveryOptions()
        {
            string stMsg;

            try
            {
                // A null instance is turned into an exception, so the catch block below clears
                // every flag in one place.
                _read = AppCore.ApplicationService.GetInstanceOf<IREAD>();

                if (_read == null)
                {
                    throw new Exception("Could not obtain instance of IREAD");
                }

                IsVRCAvail = _vrc.IsVRCAvail();
                _logger.Log(string.Format("Obtained IsVRCAvail = {0}", IsVRCAvail), Category.Debug, Priority.Medium);

                // VRC takes priority: when it is available, READ, CRM and the restore option are
                // all forced false without their own checks being called. For example, if
                // IsVRCAvail is true, then IsCrmAvail is false even if _crm.IsCRMAvail() would
                // return true.
                IsREADAvail = !IsVRCAvail && _read.IsREADAvail();
                _logger.Log(string.Format("Obtained IsREADAvail = {0}", IsREADAvail), Category.Debug, Priority.Medium);


                IsCrmAvail = !IsVRCAvail && _crm.IsCRMAvail();
                _logger.Log(string.Format("Obtained IsCrmAvail = {0}", IsCrmAvail), Category.Debug, Priority.Medium);

                IsRecoveryAvail = !IsVRCAvail && _restore.IsRecoveryAvail();
                _logger.Log(string.Format("Obtained IsRecoveryAvail = {0}", IsRecoveryAvail), Category.Debug, Priority.Medium);

                // When the tool could not be resolved, the flag keeps its previous value, which is
                // false on first use.
                if (_dataRestoreTool != null)
                {
                    IsVaioDataRestoreAvail = _dataRestoreTool.IsDataRestoreAvail();
                }

                // Change wording based on OS
                // Figure out what OS we're on
                Version currentOSVersion = System.Environment.OSVersion.Version;
                // Version 6.2 is the threshold for the newer wording and image. For example, 6.1
                // is below it and gets the older text, while 6.2 or 10.0 get the newer text unless
                // IsUpgrade returns true.
                Version win8Version = new Version("6.2");
                //if current OS is higher or equal to Win8, use Win8 wordings.
                if (currentOSVersion >=win8Version && !IsUpgrade())
                {
                    IsWin7 = false;
                    RecoveryName = (string)_localizationService.GetLocalizedResource("", "08.20_LinkedName_4b_win8");
                    RecoveryDescription = (string)_localizationService.GetLocalizedResource("", "08.20_Description_4c_win8");
                    RecoveryTooltip = (string)_localizationService.GetLocalizedResource("", "08.20_Tooltip_4a");
                    ImagePath = @"../Assets/StartRecovery_Win8.png";
                }
                else
                {
                    IsWin7 = true;
                    RecoveryName = (string)_localizationService.GetLocalizedResource("", "08.20_LinkedName_4b");
                    RecoveryDescription = (string)_localizationService.GetLocalizedResource("", "08.20_Description_4c");
                    RecoveryTooltip = (string)_localizationService.GetLocalizedResource("", "08.20_Tooltip_4a");
                    ImagePath = @"../Assets/StartRecovery.png";
                }

            }
            catch (Exception ex)
            {
                // IsVaioDataRestoreAvail and IsWin7 are not reset here. The text properties keep
                // whatever the try block reached before the failure.
                IsVRCAvail = false;
                IsREADAvail = false;
                IsCrmAvail = false;
                IsRecoveryAvail = false;
                stMsg = string.Format("[Recovery] CheckRecoveryOptions() exception: {0}", ex.Message);
                _logger.Log(stMsg, Category.Exception, Priority.Medium);
            }

            // This check runs after the try/catch, so it overrides IsRecoveryAvail on both paths.
            // The aggregate below counts only CRM, restore and VRC. If CRM and restore are both
            // false, IsRecoveryOptionsAvail equals IsVRCAvail. If either one is true, it is true.
            // READ and data restore do not affect it.
            if (!VCCommonFunc.IsCheckP1Exist())
                IsRecoveryAvail = false;


            //if any recovery option is available
            IsRecoveryOptionsAvail = (!IsCrmAvail && !IsRecoveryAvail) ? IsVRCAvail : true;
        }

        /// <summary>
        /// With UAC disabled, a notice is shown and nothing is launched. Otherwise the shell state
        /// is saved and the panel maximized before READ starts, and OnREADFinishEvent undoes this
        /// afterwards.
        /// </summary>
        private void LaunchRead()
        {
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string NoticeCancleUAC = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                ShowStandardTaskDialog(NoticeCancleUAC);
            }
            else if (_read != null)
            {
                // A handler is added on every launch and removed in OnREADFinishEvent. Each
                // completed run therefore leaves no handler behind.
                _read.READFinishEvent += new READFinishedEventHandler(OnREADFinishEvent);
                _navigationManager.SaveCurrentPluginState();
                _navigationManager.SetContentPanelSize(WelbeLio.BaseClasses.ShellState.Maximized);

                _read.LaunchREAD();
            }
        }

        /// <summary>
        /// Shares OnREADFinishEvent with LaunchRead, so RestorePluginState runs when READ finishes
        /// even though this path saved no state and did not maximize the panel.
        /// </summary>
        private void LaunchReadOnce()
        {
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string NoticeCancleUAC = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                ShowStandardTaskDialog(NoticeCancleUAC);
            }
            else if (_read != null)
            {
                _read.READFinishEvent += new READFinishedEventHandler(OnREADFinishEvent);
                _read.LaunchREAD();
            }
        }

        private void OnREADFinishEvent()
        {
            Action action = () => _navigationManager.RestorePluginState();
            // Invoke blocks until RestorePluginState has run on the UI dispatcher, so the finish
            // event can be raised from any thread.
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
            // A new delegate with the same target and method compares equal to the one added, so
            // this removes one subscription.
            _read.READFinishEvent -= new READFinishedEventHandler(OnREADFinishEvent);
        }

        /// <summary>
        /// Same sequence as LaunchRead, but for VRC, paired with OnVRCFinishEvent.
        /// </summary>
        private void LaunchVRC()
        {
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string NoticeCancleUAC = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                ShowStandardTaskDialog(NoticeCancleUAC);
            }
            else if (_vrc != null)
            {
                _vrc.VRCFinishEvent += new VRCFinishedEventHandler(OnVRCFinishEvent);
                _navigationManager.SaveCurrentPluginState();
                _navigationManager.SetContentPanelSize(WelbeLio.BaseClasses.ShellState.Maximized);

                _vrc.LaunchVRC();
            }
        }

        private void OnVRCFinishEvent()
        {
            Action action = () => _navigationManager.RestorePluginState();
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
            _vrc.VRCFinishEvent -= new VRCFinishedEventHandler(OnVRCFinishEvent);
        }

        /// <summary>
        /// The three diagnostics flags depend on the disk configuration's ShowAdvancedDiagnostics
        /// setting and on which services were injected. They stay false until a caller invokes this
        /// method.
        /// </summary>
        public void CheckConfig()
        {
            if (null == _iconfig)
            {
                _iconfig = AppCore.ApplicationService.GetInstanceOf<IHDDConfigSettingManager>();
                _iconfig.OnConfigChanged += new AdvancedToolsAPI.EventHandler(_iconfig_OnConfigChanged);
            }

            HDDConfigSettings hddSetting = _iconfig.GetConfigSetting();
            // IsAdvDiagsAvail is computed after the other two because it reads them. For example,
            // if VSSD is unavailable but reboot-to-BIOS is visible, the result is false, true,
            // true.
            if (hddSetting.ShowAdvancedDiagnostics)
            {
                IsVsstAvail = (null != _iVsst && _iVsst.IsVSSDAvailable()) ? true : false;
                IsRebootToBiosAvail = (null != _rebootToBios && _rebootToBios.IsRebootToBiosVisable()) ? true : false;
                IsAdvDiagsAvail = (IsRebootToBiosAvail || IsVsstAvail) ? true : false;
            }
            else
            {
                IsAdvDiagsAvail = false;
                IsVsstAvail = false;
                IsRebootToBiosAvail = false;
            }
        }

        /// <summary>
        /// Recomputes the flags on each configuration change. _iconfig is already set by then, so
        /// no second subscription is made.
        /// </summary>
        private void _iconfig_OnConfigChanged()
        {
            CheckConfig();
        }

        private void RebootToBios()
        {
            _rebootToBios.RebootToBios();
        }

        private void StartVSST()
        {
            _iVsst.LaunchVSSD();
        }

        /// <summary>
        /// Runs the restore service's recovery action directly, without a UAC check or any change
        /// to the shell state.
        /// </summary>
        private void StartRecovery()
        {
            if (_restore != null)
            {
                _restore.RestoreToRecoveryConfig();
            }
        }

        /// <summary>
        /// _sysRestore comes only from the MEF import. If that import was not satisfied, a plain
        /// message box appears instead.
        /// </summary>
        private void StartSystemRestore()
        {
            if (_sysRestore != null)
            {
                _sysRestore.LaunchSystemRestore();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("BL Not Exported!");
            }
        }

        /// <summary>
        /// Unlike the READ and VRC launchers, this one does not check the service for null, and it
        /// subscribes its finish handler only once.
        /// </summary>
        public void StartCrmProcess()
        {
            if (_userAccessControl.Value.IsUACDisabled())
            {
                string NoticeCancleUAC = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                ShowStandardTaskDialog(NoticeCancleUAC);
            }
            else
            {
                if (!_isCRMEventRegistered)
                {
                    _isCRMEventRegistered = true;
                    _crm.CRMFinishEvent += new CRMFinishEventHandler(_crm_CRMFinishEvent);
                }
                _navigationManager.SaveCurrentPluginState();
                _navigationManager.SetContentPanelSize(WelbeLio.BaseClasses.ShellState.Maximized);
                _crm.LaunchCRM();
            }
        }

        /// <summary>
        /// Restores the shell state after CRM ends. The handler is not removed here, so that
        /// _isCRMEventRegistered stays accurate.
        /// </summary>
        private void _crm_CRMFinishEvent()
        {
            Action action = () => _navigationManager.RestorePluginState();
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Shows a modal task dialog centered on the application's main window, with an OK button
        /// by default. The result is returned, but the current callers ignore it.
        /// </summary>
        private TaskDialogResult ShowStandardTaskDialog(string message, TaskDialogStandardButtons buttons = TaskDialogStandardButtons.Ok)
        {
            var td = new TaskDialog
            {
                OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle,
                Cancelable = true,
                StandardButtons = buttons,
                InstructionText = string.Empty,
                Caption = "VAIO Care",
                Icon = TaskDialogStandardIcon.Information,
                Text = message,
                StartupLocation = TaskDialogStartupLocation.CenterOwner
            };

            var result = td.Show();
            return result;
        }

        /// <summary>
        /// Launches only when the tool resolved and reports itself available at click time, so a
        /// stale IsVaioDataRestoreAvail cannot start it.
        /// </summary>
        private void LaunchVaioRestoreTool()
        {
            if (_dataRestoreTool != null && _dataRestoreTool.IsDataRestoreAvail())
            {
                _dataRestoreTool.CloseEvent += new DataRestoreCloseEventHandler(VaioRestoreToolClose);
                _navigationManager.SaveCurrentPluginState();
                _navigationManager.SetContentPanelSize(WelbeLio.BaseClasses.ShellState.Maximized);

                _dataRestoreTool.LaunchDataRestore();
            }
        }

        private void VaioRestoreToolClose()
        {
            Action action = () => _navigationManager.RestorePluginState();
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);

            // The close handler removes itself, as the READ and VRC handlers do, so the next
            // launch adds exactly one handler.
            _dataRestoreTool.CloseEvent -= new DataRestoreCloseEventHandler(VaioRestoreToolClose);
        }

        /// <summary>
        /// Check if it's upgrade
        /// </summary>
        private bool IsUpgrade()
        {
            // Returns true only when the UpgradeFlag registry value parses as the integer 1. For
            // example, 1 gives true, while 0, "yes", a missing value or a missing key give false.
            bool upgradeFlag = false;

            try
            {
                int flag = 0;

                // The key is opened read-only. Any exception, such as denied access, is swallowed,
                // and the method returns false.
                var regUpgradeFlag = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Sony Corporation\VAIO Care", false);
                if (regUpgradeFlag != null)
                {
                    object flagValue = regUpgradeFlag.GetValue("UpgradeFlag");
                    if (flagValue != null && int.TryParse(flagValue.ToString(), out flag) == true)
                    {
                        if (flag == 1)
                        {
                            upgradeFlag = true;
                        }
                    }
                    // The key is closed only after a successful read, and only when the key
                    // exists.
                    regUpgradeFlag.Close();
                }
            }
            catch
            {
            }

            return upgradeFlag;
        }
    }
}
