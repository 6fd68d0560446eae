/*
 * A single shared hub tile exported under the ABOUT_PELVOVAN group that imports the same
 * RegistryAndWarrantyView plugin as HubItemRegistration. Because GetHubItemVisual always returns
 * null, it never supplies a visual to the hub. NavigateToContent still opens the plugin, and
 * unlike the other tiles it logs no metric.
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
    /// Interaction logic for HubItemRegistrationAndWarranty.xaml
    /// </summary>
    [HubItemExport("ABOUT_PELVOVAN", "09.H_HubAreaTitle_5a1", "09.H_HubAreaText_5b1", "ContactAndSupport", 30)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemRegistrationAndWarranty : UserControl, IHubItem
    {
        [Import("RegistryAndWarrantyView")]
        private Lazy<IPlugin, IPluginMetadata> _rwView;
        [Import]
        private ContactAndSupportViewModel _viewModel;

        public HubItemRegistrationAndWarranty()
        {
            InitializeComponent();
        }

        public UIElement GetHubItemVisual()
        {
            // Returns null unconditionally, so no view model state is consulted for visibility.
            return null;
        }

        public void NavigateToContent()
        {
            // Creates the lazy plugin on first call and navigates to it.
            _rwView.Value.NavigateToView();
        }

        #region Private member
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get
            {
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
