using VAIOIntegrations.Tools;
using WelbeLio.WcfHelper;
using WelbeLio.Archival;
using CommonPluginBL.IoloCommomWCF;
using WelbeLio.App;

namespace CommonPluginBL.IoloCommonWcf
{
    public class IoloCommonHost : AbstractWcfHost<IoloCommon, IIoloCommon>
    {
    }
}
