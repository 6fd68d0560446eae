/*
 * Lets MobileBroadbandMgr.ConnectToWWANNetwork wait for a connect to finish: the sink stores the
 * completed connection in a static slot and signals the handle it was given.
 */
using System.Management;
using System.ServiceModel;
using NetworkDiagnosticsAPI.Entities;
using MbnApi;
using System.Threading;

namespace NetworkDiagnosticsBL.MobileBroadband
{
    public class Global
    {
        /// <summary>
        /// Static, so it is shared by every manager instance; it is written by OnConnectComplete.
        /// </summary>
        public static MbnApi.IMbnConnection g_IMbnConnection = null;
    }

    public class MbnConnectionEventsSink : IMbnConnectionEvents
    {
        EventWaitHandle _eventWaitHandle = null;
        public MbnConnectionEventsSink(EventWaitHandle ewHandle)
        {
            _eventWaitHandle = ewHandle;
        }
        /// <summary>
        /// Status is not checked, so any completion wakes the waiter.
        /// </summary>
        public void OnConnectComplete(MbnApi.IMbnConnection newConnection, uint requestID, int status)
        {
            Global.g_IMbnConnection = newConnection;
            _eventWaitHandle.Set();
        }
        public void OnConnectStateChange(MbnApi.IMbnConnection newConnection)
        {
            
        }
        public void OnDisconnectComplete(MbnApi.IMbnConnection newConnection, uint reqeustID, int status)
        {
            
        }
        public void OnVoiceCallStateChange(MbnApi.IMbnConnection newConnection)
        {
            
        }
    }
}
