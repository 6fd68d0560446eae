/*
 * A single shared hub tile exported under the CONTACT_AND_SUPPORT group for partner links.
 * GetHubItemVisual offers it only when the view model's contact information contains at least one
 * SonyPartners entry, and otherwise returns null. Selecting it logs a metrics click and then opens
 * the SonyPartnersView plugin, which the Lazy import builds on first use.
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
    /// Interaction logic for HubItemSonyPartners.xaml
    /// </summary>
    [HubItemExport("CONTACT_AND_SUPPORT", "06.H_HubAreaTitle_4a", "06.H_HubAreaText_4b", "ContactAndSupport_Otherlink", 30)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemSonyPartners : UserControl, IHubItem
    {
        [Import("SonyPartnersView")]
        private Lazy<IPlugin, IPluginMetadata> _supportView;

        [Import]
        private ContactAndSupportViewModel _viewModel;

        public HubItemSonyPartners()
        {
            InitializeComponent();
            DataContext = this;
        }

        public UIElement GetHubItemVisual()
        {
            // A null view model, null contact info, a null array or a zero-length array all hide
            // the tile.
            if (_viewModel != null && _viewModel.ContactAndSupportInfo != null &&
                _viewModel.ContactAndSupportInfo.SonyPartners != null &&
                _viewModel.ContactAndSupportInfo.SonyPartners.Length > 0)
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
            WelbeLio.Metrics.MetricsController.LogItem("ContactSupport", "Partners", "Click");
            // Logging happens before navigation, so a click is recorded even if opening the view
            // fails.
            _supportView.Value.NavigateToView();
        }

        #region Private member
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get
            {
                // Gives the hub the same unforced Lazy wrapper.
                return _supportView;
            }
        }

        public void Initialize()
        {

        }

        /// <summary>
        /// Required by IHubItem but never raised in this class.
        /// </summary>
        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
    }
}
