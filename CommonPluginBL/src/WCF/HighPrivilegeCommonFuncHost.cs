/*
 * Closes AbstractWcfHost over HighPrivilegeCommonFunc and its IHighPrivilegeCommonFunc contract,
 * adding nothing of its own.
 */
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.WcfHelper;

namespace CommonPluginBL.WCF
{
    public class HighPrivilegeCommonFuncHost : AbstractWcfHost<HighPrivilegeCommonFunc, IHighPrivilegeCommonFunc>
    {
    }
}
