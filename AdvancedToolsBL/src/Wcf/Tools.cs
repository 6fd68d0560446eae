/*
 * Server side of the launch-program contract. It runs the requested program through VCCommonFunc,
 * then releases the ResourceLock if it is held, so the lock the caller took before connecting is
 * freed after each launch. ToolsHost hosts this implementation.
 */
using AdvancedToolsBL.ServiceInterface;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.WcfHelper;
using WelbeLio.App;

namespace AdvancedToolsBL.Wcf
{
    public class Tools : IAdvancedToolsServiceContract
    {
        #region IAdvancedToolsServiceContract Members

        public bool LaunchProgramByVCAdmin(string command, string strCmdLine, string startuppath, bool waitforWindow)
        {
            bool bRet = VCCommonFunc.Instance.LaunchProgram(command, strCmdLine, startuppath, waitforWindow);

            if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.ResourceLock))
            {
                AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.ResourceLock);
            }

            return bRet;
        }

        #endregion
    }

    public class ToolsHost : AbstractWcfHost<Tools, IAdvancedToolsServiceContract>
    {
    }
}
