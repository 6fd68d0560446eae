/*
 * Hosts HistoryVCAdminManager as a WCF service for IHistoryVCAdminServiceContract through the
 * generic host base.
 */
using System.ServiceModel;

using HistoryAPI;
using HistoryAPI.CrossProcessCommunication;

using WelbeLio.App;
using WelbeLio.WcfHelper;

namespace HistoryBL
{
    public class HistoryManagerVCAdminHost : AbstractWcfHost<HistoryVCAdminManager, IHistoryVCAdminServiceContract> 
    {
    }
}
