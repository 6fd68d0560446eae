// Stand-in for the IoloToolOpt COM class; its server is not registered here, as on a machine without the tool.
using System.Runtime.InteropServices;

namespace IoloToolOpt
{
    /// <summary>
    /// Creation succeeds here, unlike an unregistered COM class; only GetRescueList and RunScan
    /// throw.
    /// </summary>
    public class IoloToolOpt
    {
        public delegate void IoloProgressEventHandle(int progress);
        public delegate void IoloStatusEventHandle(string status);
        public delegate void IoloToolStartEventHandle(string tool, bool IsScan);
        public delegate void IoloScanFinishEventHandle(string result);

        public event IoloProgressEventHandle IoloProgressEvent;
        public event IoloStatusEventHandle IoloStatusEvent;
        public event IoloToolStartEventHandle IoloToolStartEvent;
        public event IoloScanFinishEventHandle IoloScanFinishEvent;

        public string GetRescueList()
        {
            throw new COMException("Class not registered", unchecked((int)0x80040154));
        }

        public void RunScan(IoloToolOptTypes type)
        {
            throw new COMException("Class not registered", unchecked((int)0x80040154));
        }

        public void StopScanning()
        {
        }
    }
}
