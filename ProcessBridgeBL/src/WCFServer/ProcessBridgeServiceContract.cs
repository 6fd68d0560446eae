/*
 * Declares the WCF contract for publishing a command to a process, plus a host type serving
 * ProcessBridge under it and a net.tcp client proxy aimed at a chosen host process's endpoint.
 * Callers first open the proxy through the static wait helper, which retries with fresh proxies,
 * and then call the operation. The operation logs channel errors and swallows them, so the caller
 * cannot tell a failed call from a successful one.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceModel;
using WelbeLio.App;
using WelbeLio.Logger;
using WelbeLio.PubSub;
using WelbeLio.PubSub.ProcessBridge;
using WelbeLio.WcfHelper;

namespace ProcessBridgeBL.WCFServer
{
    [ServiceContract]
    public interface IProcessBridgeServiceContract
    {
        /// <summary>
        /// Without IsOneWay this is request-reply, so the caller waits until the remote publish,
        /// including any host launch it triggers, has finished.
        /// </summary>
        [OperationContract]
        void PublishCommandToTargetProcess(CrossProcessCommandXME xme);
    }

    public class ProcessBridgeHost : ProcessBridgeWcfHost<ProcessBridge, IProcessBridgeServiceContract>
    {
    }

    public class ProcessBridgeProxy : ClientBase<IProcessBridgeServiceContract>, IProcessBridgeServiceContract
    {
        /// <summary>
        /// Tries Open up to five times. A failure aborts the proxy, replaces it through ref with a
        /// new one because a failed client cannot be reopened, and pauses one second. The break
        /// skips the increment: success on the third try leaves retryCount at 2 and returns true,
        /// while five failures leave it at 5, return false and leave an unopened proxy for the
        /// caller.
        /// </summary>
        public static bool WaitForProcessBridgeHostOpenEvent(ref ProcessBridgeProxy instance, VCHostProcess hostProcess)
        {
            bool status = false;
            int retryCount = 0;
            while (retryCount < 5)
            {
                try
                {
                    instance.Open();
                    break;
                }
                catch
                {
                    instance.Abort();
                    instance = new ProcessBridgeProxy(hostProcess);
                    System.Threading.Thread.Sleep(1000);
                }

                retryCount++;
            }
            if (retryCount != 5)
            {
                status = true;
            }
            return status;
        }

        #region Constructor

        /// <summary>
        /// Both timeouts are unlimited in practice, so a call to a host that accepts but never
        /// answers blocks the caller. The send timeout is the longest a socket takes in
        /// milliseconds, as Mono hands it to the socket and TimeSpan.MaxValue overflows there.
        /// </summary>
        public ProcessBridgeProxy(VCHostProcess hostProcess)
            : base(new NetTcpBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue) }, ProcessBridgeWcfHost<ProcessBridge, IProcessBridgeServiceContract>.EndpointAddress(hostProcess))
        {
        }

        #endregion Constructor

        /// <summary>
        /// Channel errors end here, so ProcessBridge still writes its published log line after a
        /// failed call.
        /// </summary>
        public void PublishCommandToTargetProcess(CrossProcessCommandXME xme)
        {
            try
            {
                this.Channel.PublishCommandToTargetProcess(xme);
            }
            catch (Exception e)
            {
                ExceptionLog(e.Message);
            }
        }

        /// <summary>
        /// Writes nothing when no logger is registered.
        /// </summary>
        private void ExceptionLog(string message)
        {
            ILogger logServices = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            if (logServices != null)
            {
                logServices.Log("Process bridge proxy: " + message, Category.Exception, Priority.High);
            }
        }
    }
}
