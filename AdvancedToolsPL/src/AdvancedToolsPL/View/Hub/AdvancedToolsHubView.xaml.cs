using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using MiteVel.Common.Controls;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using AdvancedToolsHubPL.ViewModel;


namespace AdvancedToolsPL.View.Hub
{
    [PluginExport(
        PluginId = "02.00_MenuItem_8",
        PluginDescription = "02.00_Description_8a",
        PluginType = PluginType.UIElement,
        PluginCategory = "Tools",
        PluginOrder = 40,
        PluginSecurityKey = "ADVANCED_TOOLS",
        PluginGroup = "PremiumTools",
        PluginReadmeTextId = "02.00_Description_8a_1"
        ),
    PartCreationPolicy(CreationPolicy.Shared)]
    public partial class AdvancedToolsHubView : Page, IPlugin
    {
        #region Properties and Fields 
        /// <summary>
        /// MEF sets the view model here, and it becomes the page's DataContext. There is no getter.
        /// </summary>
        [Import]
        private AdvancedToolsHubViewModel ViewModel
        {
            set
            {
                DataContext = value;
            }
        }
        [Import]
        private INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;  
      
        private PlugInFilter _filter;
        #endregion

        #region Constructors
        /// <summary>
        /// The service comes in through the constructor because MEF sets the [Import] fields only
        /// after construction, so _localizationService is still null here.
        /// </summary>
        [ImportingConstructor]
        public AdvancedToolsHubView(ILocalizationService localizationService)
        {
            InitializeComponent();
          
            _filter = new PlugInFilter();
            _filter.ButtonCommandHandler = null;
            _filter.PluginTitle = localizationService.GetLocalizedResource("", "8.H_PageTitle_C");
            IsVisibleChanged += VisibleChanged;
        }

        /// <summary>
        /// The filter is rebuilt each time the page becomes visible. The same event also fires with
        /// false when the page is hidden, and that case is ignored.
        /// </summary>
        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                _filter = new PlugInFilter();
                _filter.ButtonCommandHandler = null;
                _filter.PluginTitle = _localizationService.GetLocalizedResource("", "8.H_PageTitle_C");
            }

        }
        #endregion

        #region IPlugin implementation
        public UIElement GetUIView()  // To allow the shell to get at the associated UI.
        {
            return this;
        }

        public string GetTitle()  // To allow the shell to get the plugins title ... not really being used at present.
        {
            return (string)_localizationService.GetLocalizedResource("", "8.H_PageTitle_C");
        }

        public NavItem GetParent()  // For shell to get the parent ... again not being used at present.
        { return null; }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin) // Lets the plugin know who called it - and it needs to be a parent because we handle the context swith ... 
        { }                                            // in the shell.

        public void SetData(object data)  // This sets the initial data context for the plugin - we might use this if we used context switching.
        { }
        #endregion
        #region Misc
        // gets called when the hub item signals the single page to navigate to it.
        public void NavigateToView()
        {
            // With the Shared creation policy there is one instance per container, so navigating
            // always shows this same page object.
            _navigationManager.NavigateTo(this);

        }

        /// <summary>
        /// The shell shows this page maximized.
        /// </summary>
        public ShellState RequestedSize
        {
            get { return ShellState.Maximized; }
        }

        public string HubKey
        {
            get { return "8.H_PageTitle_C"; }

        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 60000; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        } 
        #endregion
    }
}
