/*
 * Named-pipe client for the launch-program contract at the Tools host's endpoint; WaitForWcf
 * retries until the host accepts a connection.
 */
using System;
using AdvancedToolsBL.ServiceInterface;
using System.ServiceModel;
using WelbeLio.WcfHelper;
using MiteVel.Utilities.VCUtilities;

namespace AdvancedToolsBL.Wcf
{
    public class ToolsProxy : ClientBase<IAdvancedToolsServiceContract>, IAdvancedToolsServiceContract
    {
        /// <summary>
        /// Both timeouts are set to TimeSpan.MaxValue, so a launch that waits for the program's
        /// window does not time out on the client.
        /// </summary>
        public ToolsProxy() : 
            base(new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, AbstractWcfHost<Tools, IAdvancedToolsServiceContract>.EndpointAddress())
        {
        }

        /// <summary>
        /// Tries Open up to 50 times, one second apart; each failure aborts the faulted proxy and
        /// replaces it. Example: success on the third try leaves waitCounter at 2 and returns true,
        /// while 50 failures return false with an unopened proxy in instance.
        /// </summary>
        public static bool WaitForWcf(ref ToolsProxy instance)
        {
            bool ret = false;

            int waitCounter = 0;
            instance = new ToolsProxy();
            while (waitCounter < 50)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new ToolsProxy();

                    System.Threading.Thread.Sleep(1000);
                    waitCounter++;
                    continue;
                }

                break;
            }

            if (waitCounter != 50)
            {
                ret = true;
            }

            return ret;

        }

        #region IAdvancedToolsServiceContract Members

        public bool LaunchProgramByVCAdmin(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            return base.Channel.LaunchProgramByVCAdmin(command, cmdLine, startupPath, waitForWindow);
        }

        #endregion
    }
}
