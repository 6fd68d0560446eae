/*
 * Client side of the program tool's named-pipe duplex channel, with quotas raised for large
 * messages. Every forwarded call catches any exception, logs its message through ExceptionLog and
 * returns a default, false or an empty string. Callers therefore cannot tell a failure from a real
 * false. WaitForVCAdminEvent opens a proxy with retries and hands the caller the instance that
 * finally opened; ProgramAccelerator's proxy getter relies on this.
 */
using System;
using System.Linq;
using PELVOVANIntegrations.Tools;
using System.Collections.Specialized;
using System.Xml;
using System.ServiceModel;
using WelbeLio.WcfLocalization;
using WelbeLio.WcfHelper;
using WelbeLio.App;
using WelbeLio.Logger;
using System.ServiceModel.Description;

namespace PremiumToolsBL.ProgramAcceleratorWcf
{
    public class ProgramAcceleratorProxy: DuplexClientBase<IProgramOptimizer>, IProgramOptimizer
    {
        #region IOptimizer Members

        public IProgramOptimizerCallBack LocalCallback
        {
            get;
            set;
        } 

        #endregion         

        /// <summary>
        /// Message size, buffer pool, array length and string length limits all use
        /// Constants.MAX_WCF_DATA_SIZE, the same constant as the host's graph limit. Both timeouts
        /// are unbounded.
        /// </summary>
        public ProgramAcceleratorProxy(InstanceContext callbackInstance)
            : base(callbackInstance, new NetNamedPipeBinding()
            {
                ReceiveTimeout= TimeSpan.MaxValue,
                SendTimeout= TimeSpan.MaxValue,      
                 MaxReceivedMessageSize = Constants.MAX_WCF_DATA_SIZE,
                 MaxBufferPoolSize = Constants.MAX_WCF_DATA_SIZE,
                 ReaderQuotas=new XmlDictionaryReaderQuotas()
                 {
                     // allow transfer of huge message-body
                     MaxArrayLength = Constants.MAX_WCF_DATA_SIZE,
                     // allow large string-based messages
                     MaxStringContentLength = Constants.MAX_WCF_DATA_SIZE
                 }
                 
            }, AbstractWcfHost<ProgramAccelerator, IProgramOptimizer>.EndpointAddress())
        {    
            //set max message size processing
            var imageOperations = Endpoint.Contract.Operations.Where(op => op.Name.StartsWith("OnImage"));
            // The OnImage callbacks are received on this side, so their serializer graph limit is
            // raised here too. This side uses a fixed 1000000 rather than the constant used by the
            // host.
            foreach (OperationDescription opDescription in imageOperations)
            {
                DataContractSerializerOperationBehavior dataContractBehavior =
                    opDescription.Behaviors.Find<DataContractSerializerOperationBehavior>()
                    as DataContractSerializerOperationBehavior;
                dataContractBehavior.MaxItemsInObjectGraph = 1000000;
            }      
			 
        }

        #region IOptimizer Implementations

        public bool IsOptimizing()
        {
            bool result = false;
            try
            {
                // A faulted channel keeps failing here until ProgramAccelerator's getter sees the
                // Faulted state and rebuilds the proxy.
                result = Channel.IsOptimizing();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }

            return result;
        }

        public string GetCurrentDrive()
        {
            string result = string.Empty;
            try
            {
                result = Channel.GetCurrentDrive();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }

            return result; 
        }

        #region IProgramOptimizer Members

        public bool StartAnalyze(char drive, StringDictionary options)
        {
            bool result = false; 
            try
            {
                result = Channel.StartAnalyze(drive, options);
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }

            return result; 
        }

        public bool StartOptimize(char drive, StringDictionary options)
        {
            bool result = false; 
            try
            {
                result = Channel.StartOptimize(drive, options);
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }

            return result; 
        }

        public void Cancel()
        {
            try
            {
                Channel.Cancel();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }
        }

        public bool IsAnalyzing()
        {
            bool result = false;
            try
            {
                result = Channel.IsAnalyzing();
            }
            catch (Exception ex)
            {
                ExceptionLog(ex.Message);
            }

            return result;
        }

        #endregion

        #endregion


        /// <summary>
        /// Tries up to 100 times to open instance. After each failure it aborts that instance,
        /// builds a new one on context, sleeps one second and tries again, so a host that never
        /// answers costs about 100 seconds. Because instance is passed by ref, the caller's
        /// variable ends up holding the last proxy built. Example: failures on tries 1 and 2 and
        /// success on try 3 leave count at 2 and return true. 100 failures leave count at 100 and
        /// return false, with an unopened new proxy in instance.
        /// </summary>
        public static bool WaitForVCAdminEvent(InstanceContext context, ref ProgramAcceleratorProxy instance)
        {
            bool res = false;
            int count = 0;
            for(; count < 100; count ++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new ProgramAcceleratorProxy(context);
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }

                break;
            }

            if (count != 100)
                res = true;

            return res;
        }


        /// <summary>
        /// Looks up the logger on each call and skips logging when none is registered. Only the
        /// exception message is recorded.
        /// </summary>
        void ExceptionLog(string message)
        {
            ILogger _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
            if (_logger != null)
                _logger.Log("ProgramAcceleratorProxy: " + message, Category.Error, Priority.High);
        }
    }
}
