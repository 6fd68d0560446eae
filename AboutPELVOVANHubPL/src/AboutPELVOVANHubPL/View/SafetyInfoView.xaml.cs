using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using AboutPELVOVANHubPL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Metrics;
using WelbeLio.Plugins;

namespace AboutPELVOVANHubPL.View
{
    [PluginExport("SafetyInfoView", "09.H_HubAreaTitle_6a", "09.H_HubAreaTitle_6a", PluginType.Page, "", 10, "ABOUT_PELVOVAN", "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class SafetyInfoView : Page, IPlugin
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
        SafetyInfoViewModel _viewModel;
        /// <summary>
        /// Only MEF and the view itself use this property, and the page reads the view model
        /// through DataContext.
        /// </summary>
        [Import]
        private SafetyInfoViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                // MEF sets the import after the constructor runs, so the XAML bindings only see
                // the view model once this setter has assigned DataContext.
                DataContext = _viewModel;
            }
        }

        /// <summary>
        /// Construct the view
        /// </summary>
        public SafetyInfoView()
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
            // The title key matches the display keys in the export attribute, so the page title
            // and the navigation label use the same resource.
            return _localizationService.GetLocalizedResource(String.Empty, "09.H_HubAreaTitle_6a").ToString();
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
            // The metric is logged before navigating, so every call to this method counts as one
            // click, whether or not the navigation goes ahead.
            MetricsController.LogItem("AboutPELVOVAN", "SafetyInformation", "Click", null);
            // No navigation data is passed, and SetData ignores it anyway.
            _navigationManager.NavigateTo(this, null);
        }
        
        /// <summary>
        /// Get the requested size of the window
        /// </summary>
        public ShellState RequestedSize
        {
            // This page opens in the smaller, centred shell.
            get { return ShellState.SmallCentered; }
        }

        /// <summary>
        /// Gets the hub key that shows the Hub's icons when this plugin is active
        /// </summary>
        public string HubKey
        {
            // This is the same hub key as the other About pages, so the hub icons stay the same
            // when moving between them.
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
                // This index selects the safety information help topic. It differs from the
                // indices of the other About pages.
                return 30500;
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
