/*
 * WPF page exported to MEF as a navigation plugin that lists touch troubleshooters. The importing
 * constructor receives the localization service and list view model, and MEF later injects the
 * navigation manager and both view model properties. Those property setters wire the DataContexts:
 * the page binds to TouchListViewModel and the bottom-right image binds to ListImageViewModel. The
 * IPlugin members give the shell a fixed title, size, hub key and help index.
 */
using System;
using System.Windows.Controls;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using System.Windows;
using WelbeLio.PubSub;
using MiteVel.Utilities;
using MiteVel.Common.Controls;

namespace SolvePL.View
{
    [System.ComponentModel.Composition.Export(typeof(TouchListView))]
    public partial class TouchListView : Page, IPlugin
    {
        [System.ComponentModel.Composition.Import]
        private ILocalizationService _localizationService;

        [System.ComponentModel.Composition.Import]
        private INavigationManager _navigationManager;

        /// <summary>
        /// Stored by SetParent and read nowhere else in this class.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        ViewModel.TouchListViewModel _viewModel;

        [System.ComponentModel.Composition.Import]
        ViewModel.TouchListViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }

        /// <summary>
        /// Its setter binds only the RightBottomImage element, whose pen and snap-view flags decide
        /// how that image is shown.
        /// </summary>
        ViewModel.ListImageViewModel _baseViewModel;
        [System.ComponentModel.Composition.Import]
        ViewModel.ListImageViewModel BaseViewModel
        {
            get { return _baseViewModel; }
            set
            {
                _baseViewModel = value;
                RightBottomImage.DataContext = value;
            }
        }

        [System.ComponentModel.Composition.ImportingConstructor]
        public TouchListView(ILocalizationService localizationService, ViewModel.TouchListViewModel viewModel)
        {
            InitializeComponent();

            _localizationService = localizationService;

            // Sets the field, bypassing the ViewModel setter, so DataContext is assigned only when
            // MEF injects the imported ViewModel property after construction.
            _viewModel = viewModel;
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // Uses the same resource key as TouchListViewModel.Title, so the page title and header
            // text match.
            return (string)_localizationService
                .GetLocalizedResource(string.Empty, "7.0_Title_11");
        }

        public NavItem GetParent()
        {
            // Returns no parent item.
            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>
        /// Ignores any data passed by the navigation system.
        /// </summary>
        public void SetData(object data)
        {

        }

        public void NavigateToView()
        {
            // Relies on the imported _navigationManager; unlike QuickLinkInTerraView, this class
            // has no service-locator fallback for it.
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get
            {
                return ShellState.MaximumPlus;
            }
        }

        public string HubKey
        {
            get
            {
                // Same key as the resource for the "Contact PELVOVAN experts" menu item.
                return "02.00_MenuItem_7";
            }
        }

        public string HelpFilePath
        {
            get
            {
                return string.Empty;
            }
        }

        public int HelpFileIndex
        {
            get
            {
                // Fixed help index returned together with an empty help file path.
                return 50000;
            }
        }
        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }
    }
}
