/*
 * Client side of the finish callback: DalvetiaTool gets an open DalvetiaFinishProxy from
 * WaitForWcf, calls OnDalvetiaFinish once and then aborts the channel.
 */
using System;
using System.Threading;
using WelbeLio.WcfHelper;
using AdvancedToolsBL.ServiceInterface;
using AdvancedToolsBL.HardwareDiagnostic.DalvetiaWcf;
using AdvancedToolsAPI;

namespace AdvancedToolsBL.HardwareDiagnostic.VCWcf
{
    public class DalvetiaFinishProxy : System.ServiceModel.ClientBase<IDalvetiaFinishServiceContract>, IDalvetiaFinishServiceContract
    {
        /// <summary>
        /// Unlimited timeouts match DalvetiaProxy, so a slow receiver does not fault the call.
        /// </summary>
        public DalvetiaFinishProxy()
            : base(new System.ServiceModel.NetNamedPipeBinding()
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue},
            DalvetiaFinishHost.EndpointAddress())
        { }

        /// <summary>
        /// Same pattern as DalvetiaProxy.WaitForWcf but only 5 tries (about 5 s); i equals 5 only
        /// when every open failed.
        /// </summary>
        public static bool WaitForWcf(ref DalvetiaFinishProxy instance)
        {
            bool ret = false;
            int i = 0;

            // The ref parameter always receives a new proxy, and after a failed wait it holds an
            // unopened one, so callers must check the return value before using it.
            instance = new DalvetiaFinishProxy();
            for (i = 0; i < 5; i++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    // A channel whose Open threw cannot be opened again, so it is aborted and
                    // replaced before the next try.
                    instance.Abort();
                    instance = new DalvetiaFinishProxy();
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }

            if (i != 5)
            {
                ret = true;
            }

            return ret;
        }


        #region IDalvetiaFinishServiceContract Members

        public void OnDalvetiaFinish(FinishStatus status, string reportFileNum)
        {
            // With SendTimeout set to TimeSpan.MaxValue, this call is never ended by a timeout.
            Channel.OnDalvetiaFinish(status, reportFileNum);            
        }

        #endregion
    }
}
