/*
 * A settings page for disk cleanup that the host composes once and shares. The imported view model
 * becomes the DataContext, so the XAML edits ViewModel.ConfigSettings directly. The host persists
 * those edits through SaveConfigView, or replaces them with the manager's copy through
 * RestoreConfigView or Cancel. Saving first checks whether the disk cleaner is on with no category
 * chosen, and if so shows a notice.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Interop;
using OneClickCarePL.ViewModel;
using WelbeLio.Configuration;
using WelbeLio.Localization;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace OneClickCarePL.View
{
    /// <summary>
    /// Interaction logic for DiskConfigView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ConfigExport("01.5.4_SubMenuOption_1", "01.5.4_SubMenuOption_1", "OneClickCarePL", 50, "", "")]
    public partial class DiskConfigView : IConfig
    {
        /// <summary>
        /// Filled in by MEF after construction. It is used only to look up the text of the
        /// empty-selection notice in SaveConfigView.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        private DiskConfigViewModel _viewModel;

        public DiskConfigView()
        {
            InitializeComponent();
        }

        #region IConfig Implementation
        /// <summary>
        /// Setting this also makes the view model the DataContext, which is how the XAML bindings
        /// reach ConfigSettings.
        /// </summary>
        [Import]
        public DiskConfigViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }

        /// <summary>
        /// Returns the new configuration view of the plugin
        /// </summary>
        /// <returns></returns>
        public UIElement GetConfigView()
        {
            return this;
        }

        public void SaveConfigView(Window configurationWindow)
        {
            // True only when HardDiskCleaner is on and all nine category flags are off. For
            // example, with the cleaner on and every cache, recycle bin, offline and temp flag
            // cleared, the notice appears. With the cleaner off, it never appears.
            if (!ViewModel.ConfigSettings.ChromeCache && !ViewModel.ConfigSettings.FFCache && !ViewModel.ConfigSettings.IECache && !ViewModel.ConfigSettings.OfflineFiles
                && !ViewModel.ConfigSettings.RecycleBin && !ViewModel.ConfigSettings.SafariCache && !ViewModel.ConfigSettings.TempOfflineFiles && !ViewModel.ConfigSettings.TempWinFiles
                && !ViewModel.ConfigSettings.UnusedDownloadFiles && ViewModel.HardDiskCleaner)
            {
                // The owner handle comes from the window the host passes in, so the notice is
                // centered on the configuration window and owned by it.
                var taskDialog = new TaskDialog
                {
                    OwnerWindowHandle = new WindowInteropHelper(configurationWindow).Handle,
                    Cancelable = true,
                    StandardButtons = TaskDialogStandardButtons.Ok,
                    InstructionText = string.Empty,
                    Caption = @"PELVOVAN Care",
                    Icon = TaskDialogStandardIcon.Information,
                    Text = _localizationService.GetLocalizedResource<string>("OneClickCarePL", "01.6.06_Message_1a"),
                    StartupLocation = TaskDialogStartupLocation.CenterOwner,									
                };
                taskDialog.Show();
            }
                // Runs whether or not the notice was shown, and the dialog result is not read, so
                // the settings are saved either way.
                ViewModel.ConfigSettingManager.SaveConfigSetting(ViewModel.ConfigSettings);			
        }

        public void RestoreConfigView()
        {
            // The page discards its edits by swapping in the settings object the manager hands
            // back.
            ViewModel.ConfigSettings = ViewModel.ConfigSettingManager.RestoreConfigSetting();
        }

        public void Cancel()
        {
            ViewModel.ConfigSettings = ViewModel.ConfigSettingManager.Cancel();
        }


        /// <summary>
        /// Gets the help file path for the chm file.
        /// </summary>
        public string HelpFilePath { get { return null; } }

        /// <summary>
        /// Gets the help file index for the chm file
        /// </summary>
        public int HelpFileIndex { get { return 10202; } }

        public bool RequiresAdminPrivileges
        {
            get { return false; }
        }

        /// <summary>
        /// The containing window. This is needed to get the owner handle to display modal dialogs
        /// </summary>
        public Window ParentWindow { get; set; }
        #endregion
    }
}
