/*
 * Named-pipe client for the performance contract, with a helper that retries opening the channel
 * until the agent's endpoint accepts it.
 */
using System;
using System.ServiceModel;
using System.Threading;
using WelbeLio.WcfHelper;

namespace PerformanceMonitorBL.WCF
{
    public class PerformanceProxy : ClientBase<IPerfMonitorServiceContract>, IPerfMonitorServiceContract
    {
        public PerformanceProxy()
            : base(new NetNamedPipeBinding { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }
            , AgentWcfHost<Performance, IPerfMonitorServiceContract>.EndpointAddress())
        {
        }

        public void CollectSinglePerfLogs(DateTime currentDateTime)
        {
            Channel.CollectSinglePerfLogs(currentDateTime);
        }

        /// <summary>
        /// Replaces the caller's proxy and tries Open up to 50 times, sleeping one second after
        /// each failure; on false, the caller holds a fresh proxy that is not open.
        /// </summary>
        public static bool WaitForEvent(ref PerformanceProxy instance)
        {
            var result = false;
            int maxTries;
            instance = new PerformanceProxy();
            for (maxTries = 0; maxTries < 50; maxTries++)
            {
                    try
                    {
                        instance.Open();
                    }
                    catch
                    {
                        // A ClientBase whose Open failed cannot be reused, so it is aborted and
                        // replaced before the next attempt.
                        instance.Abort();
                        instance = new PerformanceProxy();
                        Thread.Sleep(1000);
                        continue;
                    }
                break;
            }
            // maxTries reaches 50 only if every attempt failed; success on the third try breaks
            // with maxTries at 2.
            if (maxTries != 50)
            {
                result = true;
            }
            return result;
        }
    }
}
