/*
 * A single shared hub tile exported under the ABOUT_PELVOVAN group that has no plugin view of its
 * own. It is offered only while the view model has a MyVAIOManualContact. Selecting it logs a
 * metrics click and asks the view model to launch the manual.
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
    /// Interaction logic for HubItemManual.xaml
    /// </summary>
    [HubItemExport("ABOUT_PELVOVAN", "09.H_HubAreaTitle_3a", "09.H_HubAreaText_3b", "ContactAndSupport_Manual", 30)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemManual : UserControl, IHubItem
    {
        [Import]
        private ContactAndSupportViewModel _viewModel;

        public HubItemManual()
        {
            // No DataContext is assigned, so bindings in this control inherit the parent's
            // context.
            InitializeComponent();
        }

        public UIElement GetHubItemVisual()
        {
            if (_viewModel != null && _viewModel.MyVAIOManualContact != null)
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
            MetricsController.LogItem("AboutVAIO", "VAIOManual", "Click");

            // If the view model was not imported, only the metric is logged and nothing opens.
            if (_viewModel != null) _viewModel.LaunchManual();
        }

        #region Private member
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get
            {
                // Null here means the tile has no plugin view to expose.
                return null;
            }
        }

        public void Initialize()
        {

        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
    }
}
