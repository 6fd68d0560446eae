/*
 * Declares a host that passes ScheduleInfoWcf and IScheduleInfoContract as type arguments to
 * AbstractWcfHost.
 */
using Solution.ServiceCore.ServiceInterface;
using Solution.ServiceCore.Wcf;
using WelbeLio.WcfHelper;

namespace Solution.SchedulerBL.Wcf
{
    public class ScheduleInfoHost : AbstractWcfHost<ScheduleInfoWcf, IScheduleInfoContract>
    {
        /// <summary>
        /// The empty body only runs the implicit base parameterless constructor.
        /// </summary>
        public ScheduleInfoHost()
        { 

        }
    }
}
