/*
 * Starts the VCAdmin service through VCCommonFunc and returns whether that succeeded.
 */
using MiteVel.Utilities.VCUtilities;

namespace HistoryBL
{
    public class Utilities
    {
        public bool LaunchVCAdmin()
        {
            return VCCommonFunc.Instance.OpenVCAdminServic();
        }
    }
}
