using System;
using System.ComponentModel.Composition;
using System.Windows;
using AdvancedToolsPL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace AdvancedToolsPL.View
{
    [PluginExport("RecoveryView", "02.00_MenuItem_8", "08.20_PageTitle_C", PluginType.View, "AdvancedToolsHub", 20, "ADVANCED_TOOLS", "", "")]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class RecoveryView : System.Windows.Controls.Page, IPlugin
    {
        /// <summary>
        /// Set by SetParent; GetParent returns null until then.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private readonly RecoveryViewModel _viewModel;

        [Import]
        private INavigationManager _navigationManager = null;

        [Import]
        private ILocalizationService _localizationService = null;

        [ImportingConstructor]
        public RecoveryView(RecoveryViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
        }

        /// <summary>
        /// Checks the recovery options again and rebinds, as the flags raise no change notice.
        /// </summary>
        public void Refresh()
        {
            _viewModel.CheckRecoveryOptions();
            // Clearing first forces every binding to re-evaluate. Setting the same object again
            // would not change DataContext.
            DataContext = null;
            DataContext = _viewModel;
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("", "08.20_PageTitle_C");
        }

        public NavItem GetParent()
        {
            if (_parentPlugin != null)
            {
                return new NavItem() { ViewTitle = _parentPlugin.Value.GetTitle(), Parent = null, ParentPlugin = _parentPlugin };
            }
            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        public void SetData(object data)
        {
            // The navigation data is ignored; arriving here only triggers a refresh.
            Refresh();
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.MainView; }
        }

        public string HubKey
        {
            // Must match the hub key given in the PluginExport attribute.
            get { return "02.00_MenuItem_8"; }
        }
    }
}
