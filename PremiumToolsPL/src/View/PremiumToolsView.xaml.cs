/*
 * Hosts the premium tools landing page as a shared navigation plugin whose DataContext is the
 * imported PremiumToolsViewModel, which lists the three optimizer tools. It follows the same
 * plugin pattern as the optimizer views. Imports are filled after construction, the parent is
 * handed in by SetParent, and NavigateToView asks the navigation manager to show this shared
 * instance.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MiteVel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using System;
using PremiumToolsPL.ViewModel;
using MiteVel.Common.Controls;

namespace PremiumToolsPL.View
{
    /// <summary>
    /// Interaction logic for PremiumToolsView.xaml
    /// </summary>
    [PluginExport("PremiumToolsView", "02.00_MenuItem_8", "08.40_NavBar_A", PluginType.Primary, "PremiumTools", 10, "PremiumTools")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class PremiumToolsView : IPlugin
    {

        /// <summary>
        /// Setter for the view model
        /// </summary>
        [Import]
        private PremiumToolsViewModel ViewModel { set => DataContext = value; }

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        [Import]
        private INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Initializes a new instance of the PremiumToolsView class.
        /// </summary>
        [ImportingConstructor]
        public PremiumToolsView(ILocalizationService localizationService)
        {
            InitializeComponent();
        }

        #region IPlugin

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // Unlike the optimizer views, the title is looked up in the PremiumTools resource set,
            // under the same key that the export attribute gives as its third argument.
            return (string)_localizationService.GetLocalizedResource("PremiumTools", "08.40_NavBar_A");
        }

        public NavItem GetParent()
        {
            if (_parentPlugin == null)
            {
                return null;
            }

            // Value creates the parent plugin on first access if it does not exist yet.
            return new NavItem()
                       {
                           ViewTitle = _parentPlugin.Value.GetTitle(),
                           Parent = null,
                           ParentPlugin = _parentPlugin
                       };
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize => ShellState.Medium;
        public string HubKey => "02.00_MenuItem_8";

        public string HelpFilePath => "";

        /// <summary>
        /// Help indices across these views are 60400 here, 60401 for network, 60402 for program and
        /// 60403 for memory.
        /// </summary>
        public int HelpFileIndex => 60400;

        public bool SwitchPluginOnCreateBreadcrumb => true;

        #endregion
    }
}
