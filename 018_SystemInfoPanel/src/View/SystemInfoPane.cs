using System.ComponentModel.Composition;
using static WelbeLio.App.AppCore;
using WelbeLio.BaseClasses;
using WelbeLio.APIs;
using System.Windows.Controls;
using SystemInfoPanel.ViewModel;

namespace SystemInfoPanel.View
{
    /// <summary>
    /// Interaction logic for SystemInfoPanel.xaml
    /// </summary>
    public partial class SystemInfoPane : UserControl
    {
        /// <summary>
        /// Binds to the SystemInfoPaneViewModel resolved through ApplicationService, so it shows
        /// the same SysInfoDetails as SystemInfoControl.
        /// </summary>
        public SystemInfoPane()
        {
            InitializeComponent();
            this.DataContext = ApplicationService.GetInstanceOf<SystemInfoPaneViewModel>();
        }

    }
}
