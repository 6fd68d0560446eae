/*
 * Shows system information in a user control whose bindings read from the SystemInfoPaneViewModel
 * that ApplicationService.GetInstanceOf supplies.
 */
using System.Windows.Controls;
using SystemInfoPanel.ViewModel;
using static WelbeLio.App.AppCore;

namespace SystemInfoPanel.View
{
    /// <summary>
    /// Interaction logic for SystemInfoControl.xaml
    /// </summary>
    public partial class SystemInfoControl : UserControl
    {
        public SystemInfoControl()
        {
            InitializeComponent();
            this.DataContext = ApplicationService.GetInstanceOf<SystemInfoPaneViewModel>();
        }
    }
}
