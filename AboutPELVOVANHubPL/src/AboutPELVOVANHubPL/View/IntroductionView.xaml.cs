using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using AboutPELVOVANHubPL.ViewModel;
using Microsoft.Win32;
using WelbeLio;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.BaseClasses;

namespace AboutPELVOVANHubPL.View
{
    [PluginExport("IntroductionView", "09.H_HubAreaTitle_11a1", "09.H_HubAreaTitle_11a1", PluginType.Page, "", 10, "", "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class IntroductionView : Page, IPlugin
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
        private IntroductionViewModel _viewModel;

        /// <summary>
        /// MEF import - the view model (hooks up the data context)
        /// </summary>
        [Import]
        private IntroductionViewModel ViewModel
        {
            // Only MEF and the view itself use this property, and the page reads the view model
            // through DataContext.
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
        public IntroductionView()
        {
            InitializeComponent();

            // SystemEvents is static, so this subscription holds a reference to the page for as
            // long as the handler stays attached. Because the part is Shared, only one instance
            // subscribes.
            SystemEvents.DisplaySettingsChanged += new EventHandler(DisplaySettingsChanged);
        }

        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            // This depends on the view model import being in place before the display settings
            // first change.
            _viewModel.ChangeLayout();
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
            return _localizationService.GetLocalizedResource(String.Empty, "09.H_HubAreaTitle_11a1").ToString();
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
            // No navigation data is passed, and SetData ignores it anyway.
            _navigationManager.NavigateTo(this, null);
        }
        
        /// <summary>
        /// Get the requested size of the window
        /// </summary>
        public ShellState RequestedSize
        {
            // This is the only About page that asks for the Normal shell size. The others ask for
            // SmallCentered.
            get { return ShellState.Normal; }
        }

        /// <summary>
        /// Gets the hub key that shows the Hub's icons when this plugin is active
        /// </summary>
        public string HubKey
        {
            // All three About pages return the same hub key, so they show the same hub icons.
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
            // Each About page has its own help index: 30600 here, 30500 for safety info and 30100
            // for system info.
            get { return 30600; }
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
