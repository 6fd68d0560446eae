/*
 * Holds the view model's system information service and a details object.
 */
using WelbeLio.APIs;

namespace SystemInfoPanel.ViewModel
{
    public partial class SystemInfoPaneViewModel
    {
        private readonly ISystemInfomation _si;

        private SystemInfomation _sysInfoDetails;
    }
}
