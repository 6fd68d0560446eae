/*
 * A WPF configuration panel exported to the host's configuration system, with its view model
 * injected by MEF and also used as the data context for bindings. GetConfigView hands back this
 * control only when the current region is not "US", and null otherwise. Save, restore and cancel
 * each go through the view model's setting manager. Restore and cancel replace the view model's
 * ConfigSettings with what the manager returns.
 */
using System.Windows;
using System.Windows.Controls;

using WelbeLio.Configuration;
using System.ComponentModel.Composition;
using MetricsPL.ViewModel;
using MetricsAPI;
using WelbeLio.Localization;

namespace MetricsPL.View
{
    /// <summary>
    /// Interaction logic for MetricsConfigView.xaml
    /// </summary>
    [ConfigExport("01.5.9_SubMenuOption_1", "01.5.9_SubMenuOption_1", "Metrics", 70, "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MetricsConfigView : UserControl, IConfig
    {
        MetricsConfigViewModel _viewModel;

        [Import]
        public MetricsConfigViewModel ViewModel
        {
            get { return _viewModel; }
            // MEF sets this import after the constructor runs, so bindings have no source until
            // this assignment.
            set { this._viewModel = value; this.DataContext = value;
                
            }
        }
        public MetricsConfigView()
        {
            InitializeComponent();

            Utilities.LogInformation("MetricsPL.View.MetricsConfigView.MetricsConfigView", "Loaded");
        }

        #region IConfig Members

        public System.Windows.UIElement GetConfigView()
        {
            Utilities.LogInformation("MetricsPL.View.MetricsConfigView.GetConfigView", string.Format("IsInUSRegion={0}", this.IsInUSRegion()));
            // The region is looked up twice, once for the log line and once for this choice.
            if (!this.IsInUSRegion())
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        private bool IsInUSRegion()
        {
            ILocalizationSupport localizationSupport = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
            // This is an exact, case-sensitive match, so any other string, including an empty one,
            // counts as outside the US.
            return localizationSupport.GetCurrentRegion() == "US";
        }

        public void SaveConfigView(Window configurationWindow)
        {
            // This saves whatever ConfigSettings the view model holds at that moment; the window
            // argument is not used.
            this.ViewModel.ConfigSettingManager.SaveConfigSetting(this.ViewModel.ConfigSettings);
        }

        public void RestoreConfigView()
        {
            this.ViewModel.ConfigSettings = this.ViewModel.ConfigSettingManager.RestoreConfigSetting();
        }

        public void Cancel()
        {
            this.ViewModel.ConfigSettings = this.ViewModel.ConfigSettingManager.Cancel();
        }

        public string HelpFilePath {
            get
            {
                return null;
            }
        }

        public int HelpFileIndex {
            get
            {
                return 10205;
            }
        }

        public bool RequiresAdminPrivileges {
            get
            {
                return false;
            }
        }

        public Window ParentWindow { get; set; }
        #endregion
    }
}
