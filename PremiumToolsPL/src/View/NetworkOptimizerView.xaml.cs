/*
 * Hosts the network optimizer page as a shared navigation plugin bound to the imported
 * NetworkOptimizerViewModel, which the ViewModel setter places in DataContext. Unlike the memory
 * and program views, its constructor leaves Language unset. Title, breadcrumb parent and
 * navigation follow the same pattern: imported fields are filled after construction, and the
 * parent arrives through SetParent.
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
    /// Interaction logic for NetworkOptimizerView.xaml
    /// </summary>
    [PluginExport("NetworkOptimizerView", "02.00_MenuItem_8", "08.53_NavBar_A", PluginType.Primary, "PremiumTools", 10, "PremiumTools")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class NetworkOptimizerView : IPlugin
    {

        /// <summary>
        /// Setter for the view model
        /// </summary>
        [Import]
        private NetworkOptimizerViewModel ViewModel { set => DataContext = value; }

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        [Import]
        private INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Initializes a new instance of the NetworkOptimizerView class.
        /// </summary>
        [ImportingConstructor]
        public NetworkOptimizerView(ILocalizationService localizationService)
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
            // The title comes from the empty-named resource set through the imported service. That
            // field is filled only after construction, so calling this earlier throws a
            // NullReferenceException.
            return (string)_localizationService.GetLocalizedResource("", "08.51_PageTitle_C");
        }

        public NavItem GetParent()
        {
            if (_parentPlugin == null)
            {
                return null;
            }

            // The returned item has no parent of its own, and its title comes from the lazily
            // created parent plugin.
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

        /// <summary>
        /// Navigation data is ignored.
        /// </summary>
        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            // The shared instance itself is passed, so every navigation shows the same page
            // object.
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize => ShellState.Medium;
        public string HubKey => "02.00_MenuItem_8";

        public string HelpFilePath => "";

        public int HelpFileIndex => 60401;

        public bool SwitchPluginOnCreateBreadcrumb => true;

        #endregion
    }
}
