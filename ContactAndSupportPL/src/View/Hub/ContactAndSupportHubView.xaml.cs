/*
 * Registers the hub page as a shared MEF plugin and binds it to the hub view model. MEF fills the
 * imported fields and the ViewModel property after construction. The ViewModel setter makes that
 * model the DataContext, so XAML bindings resolve against it. The navigation manager and
 * localization service are only available once composition has run.
 */
#region

using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using ContactAndSupportPL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

#endregion

namespace ContactAndSupportPL.View.Hub {
    #region

    #endregion

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [PluginExport("02.00_MenuItem_9", "02.00_Description_9a", PluginType.SubView, "ContactAndSupport", 50, "CONTACT_AND_SUPPORT")]
    public partial class ContactAndSupportHubView : IPlugin {
        [Import]
        private INavigationManager _navigationManager;

        /// <summary>
        /// Backing field for ViewModel. Only the setter should write it, so that DataContext stays
        /// in step with it.
        /// </summary>
        private ContactAndSupportHubViewModel _viewModel;

        #region constructor

        [Import]
        private ILocalizationService _localizationService;

        public ContactAndSupportHubView() {
            InitializeComponent();
        }

        #endregion

        #region properties

        [Import]
        private ContactAndSupportHubViewModel ViewModel {
            get { return _viewModel; }
            set {
                _viewModel = value;
                DataContext = value;
            }
        }

        #endregion

        #region interface methods

        public UIElement GetUIView() {
            return this;
        }

        public string GetTitle() {
            // The resource group is empty and the key matches HubKey, so the title and the hub
            // lookup share one resource key.
            return _localizationService.GetLocalizedResource<string>(string.Empty, "02.00_MenuItem_9");
        }

        /// <summary>
        /// Returns null, so no parent navigation item is built for this page, and SetParent below
        /// ignores what it is given.
        /// </summary>
        public NavItem GetParent() {
            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin) {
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
            get { return 70000; }
        }

        public bool SwitchPluginOnCreateBreadcrumb {
            get { return true; }
        }

        #endregion
    }
}
