using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using AboutPELVOVANHubPL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace AboutPELVOVANHubPL.View
{
    /// <summary>
    /// Interaction logic for SystemInfoView.xaml
    /// </summary>
    [PluginExport("SystemInfoView", "09.00_NavBar_A", "09.00_NavBar_A", PluginType.Page, "", 10, "ABOUT_PELVOVAN", "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class SystemInfoView : Page, IPlugin
    {
        /// <summary>
        /// The parent plugin instance.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        /// <summary>
        /// MEF import - the navigation manager's instance
        /// </summary>
        [Import]
        private INavigationManager _navigationManager;

        /// <summary>
        /// MEF import - the localization service instance
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// MEF import - the view model (hooks up the data context)
        /// </summary>
        [Import]
        private SystemInfoViewModel ViewModel
        {
            // The view model import is write-only. After injection, the view model is reachable
            // only through DataContext.
            set
            {
                // MEF sets this after the constructor, so the XAML bindings only resolve once the
                // import is satisfied.
                DataContext = value;
            }
        }

        /// <summary>
        /// Construct the view
        /// </summary>
        public SystemInfoView()
        {
            InitializeComponent();
        }

        #region PLUGIN METHODS
        //
        // IPlugin methods
        //

        /// <summary>
        /// Get the view.
        /// </summary>
        /// <returns></returns>
        public UIElement GetUIView()
        {
            return this;
        }

        /// <summary>
        /// Get the title for this object.
        /// </summary>
        /// <returns></returns>
        public string GetTitle()
        {
            // This key differs from the export's display key "09.00_NavBar_A", so the navigation
            // label and the page title can show different text.
            return _localizationService.GetLocalizedResource(String.Empty, "09.00_Heading_C").ToString();
        }

        /// <summary>
        /// Get the one and only parent for this object.
        /// </summary>
        /// <returns></returns>
        public NavItem GetParent()
        {
            // There is no parent until SetParent has been called, so a page that is not attached
            // returns no breadcrumb.
            if (_parentPlugin != null)
            {
                // Parent is null, so the breadcrumb chain stops one level above this page.
                return new NavItem
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = _parentPlugin
                };
            }
            return null;
        }

        /// <summary>
        /// Set the parent for this object.
        /// </summary>
        /// <param name="plugin"></param>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>
        /// Set the data for this object.
        /// </summary>
        /// <param name="data"></param>
        public void SetData(object data)
        {

        }

        /// <summary>
        /// Navigate to this page.
        /// </summary>
        public void NavigateToView()
        {
            // Unlike the safety page, this navigation logs no metric.
            _navigationManager.NavigateTo(this, null);
        }
        
        /// <summary>
        /// Get the requested size of the window
        /// </summary>
        public ShellState RequestedSize
        {
            // This page opens in the smaller, centred shell, like the safety page.
            get { return ShellState.SmallCentered; }
        }

        /// <summary>
        /// Gets the hub key that shows the Hub's icons when this plugin is active
        /// </summary>
        public string HubKey
        {
            get { return "02.00_MenuItem_5"; }
        }

        /// <summary>
        /// Gets the help file that shows what help file to load when this plugin is enabled
        /// </summary>
        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get
            {
                // This index selects the system information help topic and is not shared with the
                // other About pages.
                return 30100;
            }
        }
        
        /// <summary>
        /// Gets the boolean that tell's the page to switch to the plugin that this page belongs to
        /// or in the event of the area plugins, gets the boolean to tell if the breadcrumbs are included in the navigable structure
        /// or if they are just a visual representation
        /// </summary>
        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }
        #endregion PLUGIN METHODS
    }
}
