/*
 * Shows the registration and warranty contacts as a shared plugin page bound to the contact view
 * model. The navigation manager comes through the importing constructor. The localization service
 * and view model are imported after it, and the ViewModel setter tags the model with its contact
 * type before making it the DataContext. Its title depends on the view model's state, and button
 * clicks pass the clicked row's Contact to ExecuteContactAction.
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

    [PluginExport("RegistryAndWarrantyView", "09.H_NavBar_A", "09.H_HubAreaTitle_5a", PluginType.SubView, "ContactAndSupport", 0, "ABOUT_PELVOVAN")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class RegistryAndWarrantyView : IPlugin {
        private readonly INavigationManager _navigationManager;

        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Null until SetParent runs, and GetParent returns null in the meantime.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        private ContactAndSupportViewModel _viewModel = null;

        #region constructors

        [ImportingConstructor]
        public RegistryAndWarrantyView(INavigationManager navigationManager) {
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
                // Tagging happens before DataContext is set, so bindings first see the model
                // already switched to this page's contact type.
                _viewModel.ContactViewType = ContactType.MyVAIO;

                DataContext = _viewModel;
            }
        }

        #endregion

        #region interface methods

        public UIElement GetUIView() {
            return this;
        }

        public string GetTitle() {
            // Uses 09.04_PageTitle_C when the view model has no warranty contact and
            // 09.04_PageTitle_C1 otherwise. ViewModel must be imported before this runs, or the
            // property read throws NullReferenceException.
            return _localizationService.GetLocalizedResource<string>("ContactAndSupport", ViewModel.MyVAIOWarrantyContact == null ? "09.04_PageTitle_C" : "09.04_PageTitle_C1");
        }

        public NavItem GetParent() {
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
            // Unlike the on-the-web and partners pages, this page reports the same hub key as the
            // manual view.
            get { return "02.00_MenuItem_5"; }
        }

        public string HelpFilePath {
            get { return string.Empty; }
        }

        public int HelpFileIndex {
            get { return 30300; }
        }

        public bool SwitchPluginOnCreateBreadcrumb {
            get { return true; }
        }

        #endregion

        #region UI Events

        /// <summary>
        /// Uses the row holding the clicked button. A non-Contact row gives null, which is passed
        /// on unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            // A sender that is not a FrameworkElement makes this cast throw InvalidCastException.
            var contact = ((FrameworkElement)sender).DataContext as Contact;

            ViewModel.ExecuteContactAction(contact);
        }

        #endregion
    }
}
