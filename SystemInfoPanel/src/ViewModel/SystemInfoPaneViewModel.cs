/*
 * Loads system information for the panel away from the caller's thread: the constructor stores the
 * ISystemInfomation source and starts a worker thread, whose result is assigned to SysInfoDetails,
 * which then raises change notification so bound views refresh.
 */
using System.ComponentModel.Composition;
using System.Threading;
using static WelbeLio.App.AppCore;
using WelbeLio.BaseClasses;
using WelbeLio.APIs;
using System.Windows.Controls;
using SystemInfoPanel.ViewModel;
namespace SystemInfoPanel.ViewModel
{
    #region SystemInfoPaneViewModel

    [Export]
    public partial class SystemInfoPaneViewModel : BaseViewModel
    {
        #region Constructor
        [ImportingConstructor]
        public SystemInfoPaneViewModel(ISystemInfomation si)
        {
            _si = si;
            // IsBackground set to true keeps this worker from holding the process open if the
            // application exits before the lookup finishes.
            Thread InitThread = new Thread(InitSysInfoThread) { IsBackground = true, Name = "MiteVel System Info Initialization worker", Priority = ThreadPriority.Normal };
            InitThread.Start(this);
        }
        #endregion

        #region Public Properties
        public SystemInfomation SysInfoDetails
        {
            get
            {
                return _sysInfoDetails;
            }
            set
            {
                _sysInfoDetails = value;
                // The name passed must match the property name exactly, or bindings to
                // SysInfoDetails will not refresh.
                OnPropertyChanged("SysInfoDetails");
            }
        }
        #endregion
        #region Private Methods

        private void InitSysInfoThread(object sender)
        {
            SysInfoDetails = _si.GetSystemInformationForPanel();
        }
        #endregion

    }
    #endregion
}
