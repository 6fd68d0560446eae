/*
 * Hosts NetBooster as a WCF service for INetworkOptimizer, with all setup inherited from
 * AbstractWcfHost.
 */
using System.ComponentModel.Composition;
using WelbeLio.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace PremiumToolsBL.NetBoosterWcf
{
    public class NetBoosterHost : AbstractWcfHost<NetBooster, INetworkOptimizer>
    {        
        public NetBoosterHost()
        {
        }
    }
}
