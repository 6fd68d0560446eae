using System.ComponentModel.Composition;
using System.Windows;
using OneClickCarePL.ViewModel;
using WelbeLio.Configuration;

namespace OneClickCarePL.View
{
    /// <summary>
    /// Interaction logic for OCCConfigView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ConfigExport("01.5.2_MenuOption_1", "01.5.2_MenuOption_1", "OneClickCarePL", 30, "", "")]
    public partial class OCCConfigView : IConfig
    {
        /// <summary>
        /// Injected through the imported property, not the constructor.
        /// </summary>
        private OCCConfigViewModel _viewModel;

        public OCCConfigView()
        {
            InitializeComponent();
        }

        #region IConfig Implementation

        [Import]
        public OCCConfigViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }

        /// <summary>
        /// Returns the new configuration view of the pluginProp
        /// </summary>
        /// <returns></returns>
        public UIElement GetConfigView()
        {
            // This assigns the value to itself; it only raises the change event, which refreshes
            // bindings and IsReady-style observers.
            ViewModel.ConfigSettings = _viewModel.ConfigSettings;
            return this;
        }

        public void SaveConfigView(Window configurationWindow)
        {
            // Saves without any validation, unlike the disk settings page.
            ViewModel.ConfigSettingManager.SaveConfigSetting(ViewModel.ConfigSettings);
        }

        public void RestoreConfigView()
        {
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
        public int HelpFileIndex { get { return 10210; } }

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
