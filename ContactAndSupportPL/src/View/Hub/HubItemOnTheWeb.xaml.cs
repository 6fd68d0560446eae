/*
 * A single shared hub tile exported under the CONTACT_AND_SUPPORT group for web resources. The
 * tile is offered only when the view model's contact information has at least one OnTheWeb entry,
 * and otherwise GetHubItemVisual returns null. Selecting it logs a metrics click and opens the
 * OnTheWebView plugin, which is created only on first navigation.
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
    /// Interaction logic for HubItemOnTheWeb.xaml
    /// </summary>
    [HubItemExport("CONTACT_AND_SUPPORT", "06.H_HubAreaTitle_3a", "06.H_HubAreaText_3b", "ContactAndSupport_OnTheWeb", 20)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemOnTheWeb : UserControl, IHubItem
    {
        [Import("OnTheWebView")]
        private Lazy<IPlugin, IPluginMetadata> _supportView;

        [Import]
        private ContactAndSupportViewModel _viewModel;

        public HubItemOnTheWeb()
        {
            InitializeComponent();
            DataContext = this;
        }

        public UIElement GetHubItemVisual()
        {
            // Walks the chain view model, contact info, OnTheWeb array, returning null at the
            // first missing link or when the array is empty.
            if (_viewModel != null && _viewModel.ContactAndSupportInfo != null &&
                _viewModel.ContactAndSupportInfo.OnTheWeb != null &&
                _viewModel.ContactAndSupportInfo.OnTheWeb.Length > 0)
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
            WelbeLio.Metrics.MetricsController.LogItem("ContactSupport", "Web", "Click");
            // Assumes the import was satisfied; the Lazy wrapper builds the plugin here the first
            // time.
            _supportView.Value.NavigateToView();
        }

        #region Private member
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get
            {
                // Returns the same lazy plugin used for navigation, unforced.
                return _supportView;
            }
        }

        public void Initialize()
        {

        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
    }
}
