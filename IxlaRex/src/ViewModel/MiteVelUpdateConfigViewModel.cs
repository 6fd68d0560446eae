/*
 * View model behind the update configuration page: MEF builds it through the importing
 * constructor, which stores the settings manager and localization service and loads the current
 * settings at once. ConfigSettings raises PropertyChanged on every assignment, so the bound view
 * refreshes whenever the settings object is replaced by a get, restore or cancel through the
 * manager. CheckForUpdatesNowCommand runs CheckForUpdatesNow, which shows an information dialog in
 * audit mode or on a guest account and otherwise launches an external process for a manual update,
 * logging any launch failure. ConfigView must be assigned before the command runs, because the
 * blocked path reads its ParentWindow.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Dialogs;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.AuditMode;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.UserAccountCheck;
using WelbeLio.StateManager;
using WelbeLio.Configuration;



namespace IxlaRex.ViewModel
{
    [Export]
    public class MiteVelUpdateConfigViewModel : INotifyPropertyChanged
    {
        #region Local variables

        /// <summary>
        /// Public so the owning view can call the manager directly to get, save, restore or cancel
        /// settings; MEF sets this import after the constructor has already assigned it from its
        /// argument.
        /// </summary>
        [Import] public DorvoRia.IMiteVelUpdateConfigSettingManager _configSettingMgr;

        private DorvoRia.MiteVelUpdateConfigSettings _configSettings;
        private WelbeLio.Localization.ILocalizationService _localizationService;

        #endregion

        #region Public properties

        /// <summary>
        /// Set by the owning view; its ParentWindow becomes the owner of the blocked-update dialog.
        /// </summary>
        public WelbeLio.Configuration.IConfig ConfigView { get; set; }
        
        /// <summary>
        /// Check for Updates Now button command
        /// </summary>
        public ICommand CheckForUpdatesNowCommand { get; private set; }

        #endregion

        #region Constructor/Destructor & Initialization


        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="manager"></param>
        [ImportingConstructor]
        public MiteVelUpdateConfigViewModel(DorvoRia.IMiteVelUpdateConfigSettingManager manager, WelbeLio.Localization.ILocalizationService localizationService)
        {
            // Assigned first because the next line loads the settings through this manager.
            _configSettingMgr = manager;
            //get config setting from the manager service
            this._configSettings = this._configSettingMgr.GetConfigSetting();
            _localizationService = localizationService;
            CheckForUpdatesNowCommand = new DelegateCommand(CheckForUpdatesNow);

        }
        #endregion

        #region Event
        /// <summary>
        /// Check for PELVOVAN Care Update Now button event
        /// </summary>
        private void CheckForUpdatesNow()
        {            
            WelbeLio.UserAccountCheck.IUserAccountCheck userAccountCheck = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<IUserAccountCheck>();
            IAuditMode auditmode = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
            // Either condition alone blocks the update launch and shows a message instead.
            if (auditmode.IsInAuditMode() || userAccountCheck.IsGuestAccount())
            {
                // A null plugin name is passed straight through to the localization service.
                string contentMessage = GetL10nResource(null, "05.21_Report_16d");
                string headTitle = GetL10nResource(null, "01.3.3_Heading_2");
                // Only an Ok button and no instruction text; a null ConfigView throws here.
                this.ShowTaskDialog(headTitle, contentMessage, String.Empty,
                    (int)TaskDialogStandardButtons.Ok,
                    TaskDialogStandardIcon.Information,
                    ConfigView.ParentWindow);
            }
            else
                CheckMiteVelUpdateNow();
        }
        #endregion
        #region Property change notifications

        /// <summary>
        /// <see cref="INotifyPropertyChanged.PropertyChanged">PropertyChanged</see>
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Config settings
        /// </summary>
        public DorvoRia.MiteVelUpdateConfigSettings ConfigSettings
        {
            get { return _configSettings; }
            set
            {
                // Raises the notification even when the same instance is assigned again, so a
                // reloaded object still refreshes the binding.
                _configSettings = value;
                // Copying the handler to a local keeps an unsubscribe between the null check and
                // the call from causing a null reference.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("ConfigSettings"));
            }
        }

        #endregion

        #region  Private methods

        /// <summary>
        /// Get Resource(string value) for corresponding key
        /// </summary>
        /// <param name="pluginname"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string GetL10nResource(string pluginname, string key)
        {
            // The cast to object lets ?? work on the returned value; a missing key such as "abc"
            // yields "[abc]" so the gap is visible on screen.
            var localizedResource = ((object)_localizationService.GetLocalizedResource(pluginname, key)) ?? String.Format("[{0}]", key);
            return localizedResource.ToString();

        }

        /// <summary>
        /// Show task dialog
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="content"></param>
        /// <param name="instruction"></param>
        /// <param name="buttonSet"></param>
        /// <param name="icon"></param>
        /// <param name="parentWindow"></param>
        /// <returns></returns>
        public TaskDialogResult ShowTaskDialog(string caption, string content, string instruction, int buttonSet, TaskDialogStandardIcon icon, Window parentWindow = null)
        {
            var dialog = new TaskDialog();
            // The default enum value has no flags set, so only buttons picked below appear.
            TaskDialogStandardButtons buttons = new TaskDialogStandardButtons();

            // Each of the six buttons is copied only when its whole flag is set in buttonSet; any
            // other bits are dropped, so Ok|Cancel gives both buttons and 0 gives none.
            if ((buttonSet & (int)TaskDialogStandardButtons.Ok) == (int)TaskDialogStandardButtons.Ok)            
                buttons |= TaskDialogStandardButtons.Ok;
            if ((buttonSet & (int)TaskDialogStandardButtons.Cancel) == (int)TaskDialogStandardButtons.Cancel)            
                buttons |= TaskDialogStandardButtons.Cancel;
            if ((buttonSet & (int)TaskDialogStandardButtons.Yes) == (int)TaskDialogStandardButtons.Yes)            
                buttons |= TaskDialogStandardButtons.Yes;
            if ((buttonSet & (int)TaskDialogStandardButtons.No) == (int)TaskDialogStandardButtons.No)            
                buttons |= TaskDialogStandardButtons.No;
            if ((buttonSet & (int)TaskDialogStandardButtons.Close) == (int)TaskDialogStandardButtons.Close)            
                buttons |= TaskDialogStandardButtons.Close;
            if ((buttonSet & (int)TaskDialogStandardButtons.Retry) == (int)TaskDialogStandardButtons.Retry)               
               buttons |= TaskDialogStandardButtons.Retry;

            dialog.Icon = icon;
            dialog.StandardButtons = buttons;
            dialog.InstructionText = instruction;
            dialog.Caption = caption;
            dialog.Text = content;
            // Without a parent the application's main window becomes the owner, which CenterOwner
            // uses to position the dialog.
            dialog.OwnerWindowHandle = new WindowInteropHelper(parentWindow == null ? Application.Current.MainWindow : parentWindow).Handle;
            dialog.StartupLocation = TaskDialogStartupLocation.CenterOwner;
            // Show blocks until the user closes the dialog and returns which button was pressed.
            var result = dialog.Show();
            return result;
        }

        /// <summary>
        /// Start VCSystemTray to check for PELVOVAN Care updates
        /// </summary>
        private void CheckMiteVelUpdateNow()
        {
            try
            {
                // The executable is named without a path, so it must be found by normal process
                // lookup; failures are caught below rather than reaching the command.
                Process.Start("vcsystemtray.exe", "-selfmanualupdate");                                            
            }
            catch (Exception ex)
            {
                // The logger is resolved only on failure, so the success path never touches the
                // application service.
                ILogger logger = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to start VCSystemTray with Self Update manual check : " + ex.Message, Category.Error, Priority.High);
            }           
        }


        #endregion
    }
}
