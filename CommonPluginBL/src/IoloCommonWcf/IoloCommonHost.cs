/*
 * Hosts IoloCommon as the WCF service for the shared contract through the generic host base.
 */
using PELVOVANIntegrations.Tools;
using IIoloCommon = PELVOVANIntegrations.Tools.ITalneniaCommon;
using WelbeLio.WcfHelper;
using CommonPluginBL.IoloCommomWCF;
using WelbeLio.App;

namespace CommonPluginBL.IoloCommonWcf
{
    public class IoloCommonHost : AbstractWcfHost<IoloCommon, IIoloCommon>
    {
    }
}
