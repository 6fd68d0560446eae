/*
 * A navigation page exposed to the shell as a plugin, answering the shell's questions about its
 * title, size, hub key and help while showing a device list bound to its view model. The
 * constructor receives the view model, but DataContext is only set when MEF later assigns the
 * imported ViewModel property. A separate imported ListImageViewModel feeds just the bottom-right
 * image.
 */
namespace SolvePL.View
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows.Controls;
    using WelbeLio;
    using WelbeLio.App;
    using WelbeLio.BaseClasses;
    using WelbeLio.Localization;
    using SolvePL.ViewModel;
    using System.Windows;
    using WelbeLio.Plugins;    
    using WelbeLio.ShowHelp;

    /// <summary>
    /// Interaction logic for ExternalDeviceListView.xaml
    /// </summary>
    [Export(typeof(SolvePL.View.ExternalDeviceListView))]
    public partial class ExternalDeviceListView : Page, IPlugin
    {
        [Import] 
        private ILocalizationService _localizationService;
        [Import]
        private INavigationManager _navigationManager;
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin = null;
        private ExternalDeviceListViewModel _viewModel;
        private ListImageViewModel _baseViewModel;


        [Import]
        private ExternalDeviceListViewModel ViewModel
        {
            get { return _viewModel; }
            set { _viewModel = value; DataContext = value; }
        }

        [Import]
        private ListImageViewModel BaseViewModel
        {
            get { return _baseViewModel; }
            // Only RightBottomImage gets this view model; the rest of the page keeps
            // ExternalDeviceListViewModel as its context.
            set { _baseViewModel = value; RightBottomImage.DataContext = value; }
        }

        [ImportingConstructor]
        public ExternalDeviceListView(ILocalizationService localizationService, ExternalDeviceListViewModel viewModel)
        {
            InitializeComponent();
            _localizationService = localizationService;
            _viewModel = viewModel;
        }

        #region IPlugin Members

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // Reads the localized title on every call rather than caching it.
            return _localizationService.GetLocalizedResource<String>("Solve", "07.00_Section_5");
        }

        public NavItem GetParent()
        {
            // Returning null gives the page no parent navigation item; the plugin passed to
            // SetParent is kept only in _parentPlugin.
            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            this._parentPlugin = plugin;
        }

        public void SetData(Object data)
        {
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize
        {
            get
            {
                return ShellState.StateTwo;
            }
        }

        public string HubKey
        {
            get
            {
                return "02.00_MenuItem_7";                
            }
        }

        public string HelpFilePath
        {
            get
            {
                return "";
            }
        }

        public int HelpFileIndex
        {
            get
            {
                return 50000;
            }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get
            {
                return true;
            }
        }

        #endregion
    }
}
