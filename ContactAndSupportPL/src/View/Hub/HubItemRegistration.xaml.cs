/*
 * A single shared hub tile exported under the ABOUT_PELVOVAN group for registration. It is offered
 * only when the view model has a MyVAIOOtherContact. Selecting it logs a metrics click and opens
 * the plugin imported under the RegistryAndWarrantyView contract. HubItemRegistrationAndWarranty
 * imports that same contract.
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
using WelbeLio;
using WelbeLio.Localization;

namespace ContactAndSupportPL.View.Hub
{
    /// <summary>
    /// Interaction logic for HubItemRegistration.xaml
    /// </summary>
    [HubItemExport("ABOUT_PELVOVAN", "09.H_HubAreaTitle_5a", "09.H_HubAreaText_5b", "ContactAndSupport_Registration", 31)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemRegistration : UserControl, IHubItem
    {
        [Import("RegistryAndWarrantyView")]
        private Lazy<IPlugin, IPluginMetadata> _rwView;
        [Import]
        private ContactAndSupportViewModel _viewModel;

        public HubItemRegistration()
        {
            InitializeComponent();
        }

        public UIElement GetHubItemVisual()
        {
            // Unlike the contact tiles, this checks only that one contact object is present, not
            // an array length.
            if (_viewModel != null && _viewModel.MyVAIOOtherContact != null)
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
            WelbeLio.Metrics.MetricsController.LogItem("AboutVAIO", "Registration", "Click");
            // The first access to Value creates the plugin, and later selections reuse that
            // instance.
            _rwView.Value.NavigateToView();
        }

        #region Private member
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get
            {
                // Exposes the lazy plugin without creating it.
                return _rwView;
            }
        }

        public void Initialize()
        {

        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
    }
}
