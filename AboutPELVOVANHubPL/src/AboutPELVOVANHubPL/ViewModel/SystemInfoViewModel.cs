using System.ComponentModel.Composition;
using System.Threading;
using WelbeLio.APIs;
using WelbeLio.BaseClasses;

namespace AboutPELVOVANHubPL.ViewModel
{
    /// <summary>
    /// Reads the system information on a background thread and raises SysInfoDetails when it is
    /// in.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SystemInfoViewModel : BaseViewModel
    {
        private SystemInfomation _sysInfoDetails;

        [ImportingConstructor]
        public SystemInfoViewModel(ISystemInfomation systemInfomation)
        {
            Thread thread = new Thread(() => SysInfoDetails = systemInfomation.GetSystemInformation()) { IsBackground = true };
            thread.Start();
        }

        public SystemInfomation SysInfoDetails
        {
            get { return _sysInfoDetails; }
            set { Set("SysInfoDetails", ref _sysInfoDetails, value); }
        }
    }
}
