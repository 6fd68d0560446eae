/*
 * Makes this page a MEF plugin in the same way as the storage list page, but binds it to
 * SystemListViewModel and uses its own title key. The importing constructor loads the XAML and
 * stores the services. Property imports then bind the page and its RightBottomImage element.
 * Navigation and layout settings are fixed values.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SolvePL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace SolvePL.View
{
	/// <summary>
	/// SystemListView.xaml 的交互逻辑
	/// </summary>
    [Export(typeof(SystemListView))]
    public partial class SystemListView: Page, IPlugin
	{
        #region Privates
        /// <summary>
        /// Runs after construction, when MEF sets property imports. Only this setter makes the
        /// model the DataContext for the whole page.
        /// </summary>
        [Import]
        private SystemListViewModel ViewModel
        {
            set
            {
                _viewModel = value;
                this.DataContext = value;
            }
            get { return _viewModel; }
        }

        /// <summary>
        /// Binding to the single RightBottomImage element relies on the constructor having created
        /// it through InitializeComponent.
        /// </summary>
        [Import]
        private ListImageViewModel BaseViewModel
        {
            set
            {
                _baseViewModel = value;
                this.RightBottomImage.DataContext = value;
            }
            get { return _baseViewModel; }
        }

        // the private variables for Body View model
        private SystemListViewModel _viewModel;
        private ListImageViewModel _baseViewModel;      

		#endregion Privates
        
        #region Initialize
		/// <summary>
		/// The constructor keeps the injected model in the field but leaves binding to the import
		/// setter.
		/// </summary>
		[ImportingConstructor]
        public SystemListView(ILocalizationService localizationService, SystemListViewModel viewModel)
		{
			this.InitializeComponent();
            _localizationService = localizationService;
            _viewModel = viewModel;
         }

        #endregion Initialize

        #region IPlugin
        #region IPlugin Members

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            // Looks up the title in the Solve resource set each time it is called.
            return (string)(_localizationService.GetLocalizedResource("Solve", "07.00_Section_4"));
        }

        public NavItem GetParent()
        {
            return null;
        }

        /// <summary>
        /// Stores the parent plugin that the shell passes in. GetParent still returns null.
        /// </summary>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        public void SetData(object data)
        {
        }

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        public void NavigateToView()
        {
            // Navigates to this page with a null payload through the imported navigation manager.
            _navigationManager.NavigateTo(this, null); 
        }
        [Import]
        private ILocalizationService _localizationService;

        [Import]
        private INavigationManager _navigationManager;

        public WelbeLio.BaseClasses.ShellState RequestedSize
        {
            get { return WelbeLio.BaseClasses.ShellState.Restored; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_7"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public Int32 HelpFileIndex
        {
            get { return 50000; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }


        #endregion IPlugin Members


        #endregion IPlugin

       
	}
}
