using MiteVel.Utilities.KeyUtilities;

namespace MiteVel.Utilities
{
    /// <summary>
    /// System power actions.
    /// </summary>
    public class SysUtils
    {
        /// <summary>
        /// Restarts the PC when restart is true, otherwise shuts it down.
        /// </summary>
        public static void ShutdownOrRestart(bool restart)
        {
            if (restart)
            {
                SystemInformationWrapper.RestartSystem();
            }
            else
            {
                SystemInformationWrapper.ShutdownSystem();
            }
        }
    }
}
