/*
 * Shows the partner contacts as a shared MEF plugin page bound to the contact view model. The
 * importing constructor supplies the navigation manager. MEF then fills the localization service
 * and the ViewModel property, whose setter tags the model with this page's partners contact type
 * before making it the DataContext. GetParent builds a navigation item from whatever plugin
 * SetParent stored. Each row button hands that row's Contact to ExecuteContactAction.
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

    [PluginExport("SonyPartnersView", "06.H_NavBar_A", "06.40_NavBar_A", PluginType.SubView, "ContactAndSupport", 0, "CONTACT_AND_SUPPORT")]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class SonyPartnersView : IPlugin {
        private readonly INavigationManager _navigationManager;
        [Import]
        private ILocalizationService _localizationService;
        /// <summary>
        /// Stored by SetParent and read by GetParent. Null means no parent item is built.
        /// </summary>
        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        private ContactAndSupportViewModel _viewModel = null;

        #region constructors

        [ImportingConstructor]
        public SonyPartnersView(INavigationManager navigationManager) {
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
                // Set before DataContext so that the first binding pass sees this page's contact
                // type.
                _viewModel.ContactViewType = ContactType.SonyPartners;
                DataContext = _viewModel;
            }
        }

        #endregion

        #region interface methods

        public UIElement GetUIView() {
            return this;
        }

        public string GetTitle() {
            // Casts the untyped lookup to string, so a non-string resource under this key would
            // throw InvalidCastException.
            return (string)_localizationService.GetLocalizedResource("ContactAndSupport", "06.40_NavBar_A");
        }

        public NavItem GetParent() {
            // A fresh NavItem is created on each call, and reading Value instantiates the parent
            // plugin on first use.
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
            // Groups this page under the same hub key that the hub view itself reports.
            get { return "02.00_MenuItem_9"; }
        }

        public string HelpFilePath {
            get { return string.Empty; }
        }

        public int HelpFileIndex {
            get { return 70200; }
        }

        public bool SwitchPluginOnCreateBreadcrumb {
            get { return true; }
        }

        #endregion

        #region UI Events

        /// <summary>
        /// Uses the row holding the clicked button. The as-cast gives null when the row is not a
        /// Contact. The null goes to ExecuteContactAction as is.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            // The cast assumes a FrameworkElement sender, and any other sender throws
            // InvalidCastException.
            var contact = ((FrameworkElement)sender).DataContext as Contact;

            ViewModel.ExecuteContactAction(contact);
        }

        #endregion
    }
}
