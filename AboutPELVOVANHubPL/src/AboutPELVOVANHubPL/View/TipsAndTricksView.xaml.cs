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
    /// The tips and tricks page of the About hub: the hot topic messages, read again each time the
    /// page is shown.
    /// </summary>
    [PluginExport("TipsAndTricksView", "09.H_HubAreaTitle_4a", "09.H_HubAreaText_4b", PluginType.Page, "", 10, "ABOUT_PELVOVAN", "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class TipsAndTricksView : Page, IPlugin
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
        /// Our view model
        /// </summary>
        private TipsAndTricksViewModel _viewModel;

        /// <summary>
        /// MEF import - the view model (hooks up the data context)
        /// </summary>
        [Import]
        private TipsAndTricksViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
            }
        }

        /// <summary>
        /// Construct the view
        /// </summary>
        public TipsAndTricksView()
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
            return _localizationService.GetLocalizedResource(String.Empty, "09.H_HubAreaTitle_4a").ToString();
        }

        /// <summary>
        /// Get the one and only parent for this object.
        /// </summary>
        /// <returns></returns>
        public NavItem GetParent()
        {
            if (_parentPlugin != null)
            {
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
            _viewModel.LoadMessages();
            _navigationManager.NavigateTo(this, null);
        }

        /// <summary>
        /// Get the requested size of the window
        /// </summary>
        public ShellState RequestedSize
        {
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

        /// <summary>
        /// The About hub's help topic; the page has none of its own.
        /// </summary>
        public int HelpFileIndex
        {
            get { return 30000; }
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
