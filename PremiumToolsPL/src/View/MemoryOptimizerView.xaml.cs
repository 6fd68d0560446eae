/*
 * Hosts the memory optimizer page as a shared navigation plugin whose data context is the imported
 * MemoryOptimizerViewModel. The container builds it through the importing constructor and then
 * fills the imported fields, so GetTitle and NavigateToView work only after composition has
 * finished. The shell hands in a parent with SetParent, and GetParent later turns that parent into
 * a breadcrumb item.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MiteVel;
using WelbeLio;
using static WelbeLio.App.AppCore;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using System;
using PremiumToolsPL.ViewModel;
using MiteVel.Common.Controls;
using PremiumToolsPL.Controls;

namespace PremiumToolsPL.View
{
    /// <summary>
    /// Interaction logic for MemoryOptimizerView.xaml
    /// </summary>
    [PluginExport("MemoryOptimizerView", "02.00_MenuItem_8", "08.53_NavBar_A", PluginType.Primary, "PremiumTools", 10, "PremiumTools")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MemoryOptimizerView : IPlugin
    {

        /// <summary>
        /// Setter for the view model
        /// </summary>
        [Import]
        private MemoryOptimizerViewModel ViewModel { set => DataContext = value; }

        /// <summary>
        /// Set only by SetParent and read only by GetParent. While it is null, the page reports no
        /// parent.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        [Import]
        private INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Initializes a new instance of the MemoryOptimizerView class.
        /// </summary>
        [ImportingConstructor]
        public MemoryOptimizerView(ILocalizationService localizationService)
        {
            InitializeComponent();

            // When a localization support service is registered, the page's Language is set from
            // its current culture name, which WPF uses for culture-sensitive formatting such as in
            // bindings. Otherwise the default language stays.
            var localizationSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
            if (localizationSupport != null)
                Language = XmlLanguage.GetLanguage(localizationSupport.GetCurrentCultureName());
        }

        #region IPlugin

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("", "08.56_PageTitle_C");
        }

        public NavItem GetParent()
        {
            if (_parentPlugin == null)
            {
                return null;
            }

            // Reading Value creates the parent plugin on first access, so asking for a breadcrumb
            // may construct the parent view.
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
        /// Navigation data is ignored, so the page looks the same whatever is passed.
        /// </summary>
        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            // Passing this with no data asks the navigation manager to show this same shared
            // instance.
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize => ShellState.Medium;
        public string HubKey => "02.00_MenuItem_8";

        public string HelpFilePath => "";

        public int HelpFileIndex => 60403;

        public bool SwitchPluginOnCreateBreadcrumb => true;

        #endregion
    }
}
