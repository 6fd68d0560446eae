using System.ComponentModel.Composition;
using System.Windows;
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
    /// <remarks>
    /// The shell takes it by this contract from Libraries\SystemInfoPanel.dll, once the plug-ins
    /// that give the system information are loaded.
    /// </remarks>
    [Export("SystemInfoPane", typeof(UIElement))]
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
