/*
 * Hosts MemoryMechanic as a WCF service for the IMemoryOptimizer contract, with all setup
 * inherited from AbstractWcfHost.
 */
using System.ComponentModel.Composition;
using WelbeLio.WcfHelper;
using PELVOVANIntegrations.Tools;

namespace PremiumToolsBL.MemoryMechanicWcf
{
    public class MemoryMechanicHost: AbstractWcfHost<MemoryMechanic, IMemoryOptimizer>
    {
        public MemoryMechanicHost()
        {
        }
    }
}
