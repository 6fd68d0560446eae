/*
 * A single shared hub tile exported under the CONTACT_AND_SUPPORT group. GetHubItemVisual offers
 * the tile only when the imported view model holds at least one ContactSony entry. Otherwise it
 * returns null. Selecting the tile logs a metrics click and opens the lazily imported
 * ContactSonyView plugin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelbeLio.Plugins;
using PL = ContactAndSupportPL.ViewModel;
using ContactAndSupportPL.ViewModel;
using WelbeLio.BaseClasses;
using WelbeLio.Metrics;
using System.ComponentModel.Composition;

namespace ContactAndSupportPL.View.Hub
{
    /// <summary>
    /// Interaction logic for HubItemContactSony.xaml
    /// </summary>
    [HubItemExport("CONTACT_AND_SUPPORT", "06.H_HubAreaTitle_2a", "06.H_HubAreaText_2b", "ContactAndSupport_Contact", 10)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemContactSony : UserControl, IHubItem
    {
        [Import("ContactSonyView")]
        private Lazy<IPlugin, IPluginMetadata> _supportView;

        [Import]
        private ContactAndSupportViewModel _viewModel;

        public HubItemContactSony()
        {
            InitializeComponent();
            DataContext = this;
        }

        public UIElement GetHubItemVisual()
        {
            // Each null check guards the access after it. An empty array is treated like a missing
            // one, so the tile is hidden when there are no entries.
            if (_viewModel != null && _viewModel.ContactAndSupportInfo != null &&
                _viewModel.ContactAndSupportInfo.ContactSony != null &&
                _viewModel.ContactAndSupportInfo.ContactSony.Length > 0)
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        public void NavigateToContent()
        {
            WelbeLio.Metrics.MetricsController.LogItem("ContactSupport", "ContactSony", "Click");
            // Reading Value creates the plugin on first use, so the view is not built until the
            // tile is selected.
            _supportView.Value.NavigateToView();
        }

        #region Private member
        /// <summary>
        /// Hands out the same Lazy wrapper, which lets callers reach the plugin without forcing its
        /// creation.
        /// </summary>
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get
            {
                return _supportView;
            }
        }

        public void Initialize()
        {

        }

        /// <summary>
        /// Declared for IHubItem; nothing in this class raises it.
        /// </summary>
        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
    }
}
