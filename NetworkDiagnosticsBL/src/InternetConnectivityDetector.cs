using System;
using System.Net.NetworkInformation;
using NETWORKLIST;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Internet connectivity as the Windows Network List Manager reports it; false at once when
    /// no adapter is connected to a network.
    /// </summary>
    internal class InternetConnectivityDetector
    {
        private static readonly Guid CLSID_NetworkListManager = new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B");

        public bool IsConnected()
        {
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }

                INetworkListManager manager = (INetworkListManager)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_NetworkListManager));
                return manager.IsConnectedToInternet;
            }
            catch
            {
                return false;
            }
        }
    }
}
