/*
 * View models for three live tiles and for the tune-up settings. Each tile view model is a shared
 * MEF part that imports an OCCViewModel and a lazy reference to one content page by contract name.
 * Each also builds a command that logs a metrics click and asks that page to navigate.
 * TuneupConfigViewModel loads its settings from an imported manager and watches its own change
 * notifications to keep IsReady in step with whether ConfigSettings is null.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using OneClickCareAPI;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Metrics;
using WelbeLio.Plugins;

namespace OneClickCarePL.ViewModel
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PerformanceTileViewModel : BaseViewModel, ILivePluginViewModel
    {
        /// <summary>
        /// Backs IsSelected. Every set raises a change notification, even when the value does not
        /// change.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// Exposed read-only through OneClickCare. The tile view's Refresh uses it to run a fix.
        /// </summary>
        [Import]
        private OCCViewModel _oneClickCare;

        /// <summary>
        /// Imported by contract name. The lazy wrapper means the content page is not created until
        /// the command first reads Value.
        /// </summary>
        [Import("PerformanceContentView")]
        public Lazy<IPlugin, IPluginMetadata> PerformancePlugin;

        /// <summary>
        ///     Command for navigate to performance content.
        /// </summary>
        public ICommand NavigateToPerformanceContent { get; set; }

        public PerformanceTileViewModel()
        {
            // The command is created in the constructor, before MEF fills the imports. It reads
            // PerformancePlugin only when it runs.
            NavigateToPerformanceContent = new DelegateCommand(OnNavigateToPerformanceContent);
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public OCCViewModel OneClickCare
        {
            get { return _oneClickCare; }
        }


        /// <summary>
        ///     Method for navigate to performance content.
        /// </summary>
        private void OnNavigateToPerformanceContent()
        {
            // Skips both the metrics entry and navigation while the import is missing. Reading
            // Value creates the page if needed. NavigateToView then decides whether navigation
            // actually happens.
            if (PerformancePlugin != null)
            {
                MetricsController.LogItem("LiveTile", "Performance", "Click");
                PerformancePlugin.Value.NavigateToView();
            }
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class SecurityTileViewModel : BaseViewModel, ILivePluginViewModel
    {
        private bool _isSelected;

        [Import]
        private OCCViewModel _oneClickCare;

        /// <summary>
        /// Imported by contract name and created only when the command first reads Value.
        /// </summary>
        [Import("SecurityContentView")]
        public Lazy<IPlugin, IPluginMetadata> SecurityPlugin;

        /// <summary>
        ///     Command for navigate to Security content.
        /// </summary>
        public ICommand NavigateToSecurityContent { get; set; }

        public SecurityTileViewModel()
        {
            // The command reads SecurityPlugin only when it runs, so building it before the
            // imports are filled causes no problem.
            NavigateToSecurityContent = new DelegateCommand(OnNavigateToSecurityContent);
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public OCCViewModel OneClickCare
        {
            get { return _oneClickCare; }
        }

        /// <summary>
        ///     Method for navigate to Security content.
        /// </summary>
        private void OnNavigateToSecurityContent()
        {
            // Logs the click and navigates only when the import is present. The page's
            // NavigateToView may still decline to navigate.
            if (SecurityPlugin != null)
            {
                MetricsController.LogItem("LiveTile", "Security", "Click");
                SecurityPlugin.Value.NavigateToView();
            }
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SystemSettingsViewModel : BaseViewModel, ILivePluginViewModel
    {
        private bool _isSelected;

        [Import]
        private OCCViewModel _oneClickCare;

        /// <summary>
        /// Imported by contract name and created only when the command first reads Value.
        /// </summary>
        [Import("SystemContentView")]
        public Lazy<IPlugin, IPluginMetadata> SystemPlugin;

        /// <summary>
        ///     Command for navigate to system settings content.
        /// </summary>
        public ICommand NavigateToSystemContent { get; set; }

        public SystemSettingsViewModel()
        {
            // The command reads SystemPlugin only when it runs, so building it before the imports
            // are filled causes no problem.
            NavigateToSystemContent = new DelegateCommand(OnNavigateToSystemContent);
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public OCCViewModel OneClickCare
        {
            get { return _oneClickCare; }
        }

        /// <summary>
        ///     Method for navigate to system settings content.
        /// </summary>
        private void OnNavigateToSystemContent()
        {
            // Logs the click and navigates only when the import is present. The page's
            // NavigateToView may still decline to navigate.
            if (SystemPlugin != null)
            {
                MetricsController.LogItem("LiveTile", "SystemSettings", "Click");
                SystemPlugin.Value.NavigateToView();
            }
        }
    }


    /// <summary>
    /// TuneUpConfigViewModel will contain all of the configuration changes
    /// that use can make for TUT
    /// </summary>
    [Export]
    public class TuneupConfigViewModel : BaseViewModel
    {
        private TuneupConfigSettings _configSettings;
        private bool _isReady;

        /// <summary>
        /// MEF supplies the manager through this constructor. The settings are loaded into the
        /// field directly, so no notification fires here and IsReady stays false until
        /// ConfigSettings is next set through its property.
        /// </summary>
        [ImportingConstructor]
        public TuneupConfigViewModel(ITuneupConfigSettingManager manager)
        {
            ConfigSettingManager = manager;
            _configSettings = ConfigSettingManager.GetConfigSetting();
            // Subscribes to its own notifications. This is how IsReady follows later assignments
            // to ConfigSettings.
            PropertyChanged += PropertyObserver;
        }

        private void PropertyObserver(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Assigning null to ConfigSettings sets IsReady to false, and any other value sets it
            // to true. The notification this raises for IsReady does not match the name checked
            // here, so it does not trigger the observer again.
            if (e.PropertyName == "ConfigSettings") IsReady = (ConfigSettings != null);
        }

        /// <summary>
        /// Instance of the ConfigSettingsManager
        /// </summary>
        public ITuneupConfigSettingManager ConfigSettingManager { get; set; }

        /// <summary>
        /// Configuration settings
        /// </summary>
        public TuneupConfigSettings ConfigSettings
        {
            get { return _configSettings; }
            set
            {
                _configSettings = value;
                // Raising this notification is what drives PropertyObserver, so the property must
                // be set through this setter for IsReady to update.
                OnPropertyChanged("ConfigSettings");
            }
        }

        public bool IsReady
        {
            get { return _isReady; }
            set
            {
                _isReady = value;
                OnPropertyChanged("IsReady");
            }
        }
    }
}
