/*
 * Shows the on-the-web list of contacts as a shared MEF plugin page. The navigation manager
 * arrives through the importing constructor, and the localization service and view model are
 * imported afterwards. The ViewModel setter tags the model with ContactType.OnTheWeb before making
 * it the DataContext. A click on a row's button hands that row's Contact to the view model's
 * ExecuteContactAction. SetParent stores the plugin that GetParent later turns into a parent
 * navigation item.
 */
#region

using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using ContactAndSupportAPI;
using ContactAndSupportPL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

#endregion

namespace ContactAndSupportPL.View {
    #region

    #endregion

    [PluginExport("OnTheWebView", "06.H_NavBar_A", "06.30_NavBar_A", PluginType.SubView, "ContactAndSupport", 0, "CONTACT_AND_SUPPORT")]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class OnTheWebView : IPlugin {
        private readonly INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Set by SetParent. It stays null until then, and GetParent returns null while it does.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        private ContactAndSupportViewModel _viewModel = null;

        #region constructors

        [ImportingConstructor]
        public OnTheWebView(INavigationManager navigationManager) {
            InitializeComponent();

            _navigationManager = navigationManager;
        }

        #endregion

        #region properties

        [Import]
        public ContactAndSupportViewModel ViewModel {
            get { return _viewModel; }
            set {
                _viewModel = value;
                // The type is set before DataContext, so bindings read a model already tagged for
                // this page.
                _viewModel.ContactViewType = ContactType.OnTheWeb;
                DataContext = _viewModel;
            }
        }

        #endregion

        #region interface methods

        public UIElement GetUIView() {
            return this;
        }

        public string GetTitle() {
            return (string)_localizationService.GetLocalizedResource("ContactAndSupport", "06.30_NavBar_A");
        }

        public NavItem GetParent() {
            // Builds a new NavItem on each call. Reading the Lazy's Value creates the parent
            // plugin if it does not exist yet, and then asks it for its title.
            return _parentPlugin != null
                       ? new NavItem { ViewTitle = _parentPlugin.Value.GetTitle(), Parent = null, ParentPlugin = _parentPlugin }
                       : null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin) {
            _parentPlugin = plugin;
        }

        public void SetData(object data) {
        }

        public void NavigateToView() {
            _navigationManager.NavigateTo(this);
        }

        public ShellState RequestedSize {
            get { return ShellState.Normal; }
        }

        public string HubKey {
            get { return "02.00_MenuItem_9"; }
        }

        public string HelpFilePath {
            get { return string.Empty; }
        }

        public int HelpFileIndex {
            get { return 70100; }
        }

        public bool SwitchPluginOnCreateBreadcrumb {
            get { return true; }
        }

        #endregion

        #region UI Events

        /// <summary>
        /// Uses the row holding the clicked button. The as-cast yields null when the row is not a
        /// Contact. That null is passed on unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            // The hard cast throws InvalidCastException if the handler is wired to a sender that
            // is not a FrameworkElement.
            var contact = ((FrameworkElement)sender).DataContext as Contact;

            ViewModel.ExecuteContactAction(contact);
        }

        #endregion
    }
}
