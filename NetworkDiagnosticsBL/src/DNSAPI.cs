using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// The DNS client resolver cache (dnsapi.dll).
    /// </summary>
    internal class DNSAPI
    {
        [DllImport("dnsapi.dll", EntryPoint = "DnsFlushResolverCache")]
        private static extern int DnsFlushResolverCache();

        public bool FlushDNSCache()
        {
            return DnsFlushResolverCache() != 0;
        }
    }
}
