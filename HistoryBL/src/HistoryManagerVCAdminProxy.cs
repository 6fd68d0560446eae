/*
 * Client for the VCAdmin history service over a named pipe, plus a helper that retries opening it
 * until the service answers.
 */
using System;
using System.ServiceModel;
using System.Threading;

using HistoryAPI.CrossProcessCommunication;

using WelbeLio.WcfHelper;
using WelbeLio.APIs;

using HistoryBL;

namespace HistoryBL
{
    public class HistoryManagerVCAdminProxy : ClientBase<HistoryAPI.CrossProcessCommunication.IHistoryVCAdminServiceContract>, HistoryAPI.CrossProcessCommunication.IHistoryVCAdminServiceContract
    {
        /// <summary>
        /// Takes the endpoint address from the host base, so both sides use the same pipe; send and
        /// receive timeouts are unlimited.
        /// </summary>
        public HistoryManagerVCAdminProxy()
            : base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, AbstractWcfHost<HistoryVCAdminManager, IHistoryVCAdminServiceContract>.EndpointAddress())
        {
        }

        #region IHistoryVCAdminServiceContract Members
        public string GetRescueList()
        {
            return this.Channel.GetRescueList();
        }

        #endregion

        /// <summary>
        /// Replaces instance with a new proxy and tries Open up to 50 times, 500 ms apart, about 25
        /// seconds in all. A failed proxy is aborted and rebuilt, since a faulted channel cannot be
        /// reopened. On success instance holds the open proxy; after 50 failures it returns false
        /// and instance holds a fresh, unopened proxy.
        /// </summary>
        public static bool WaitForVCAdminEvent(ref HistoryManagerVCAdminProxy instance)
        {
            bool bRet = false;
            int counter = 0;
            instance = new HistoryManagerVCAdminProxy();
            while (counter < 50)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new HistoryManagerVCAdminProxy();
                    Thread.Sleep(500);
                    counter++;
                    continue;
                }
                break;
            }

            if (counter != 50)
            {
                bRet = true;
            }

            return bRet;
        }
    }
}
