using System.Net.NetworkInformation;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Whether a network cable is plugged into a wired adapter: a wired adapter without a cable
    /// reports itself down.
    /// </summary>
    internal class CablePlugin
    {
        public bool IsCablePlugin()
        {
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                        && adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
