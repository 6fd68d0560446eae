using System;

namespace MetricsImprovementBL
{
    using System.ServiceModel;

    [ServiceContract]
    public interface IMetricsImprovementServiceContract
    {
        /// <summary>
        /// Uploads the metrics based on provided current date/time
        /// </summary>
        /// <param name="currentDateTime">The current local date time.</param>
        [OperationContract]
        void UploadMetrics(DateTime currentDateTime);

        /// <summary>
        /// Tests if its time to do an upload
        /// </summary>
        /// <param name="currentDateTime">The current local date time</param>
        /// <returns>true, if time to upload, false otherwise.</returns>
        [OperationContract]
        bool TimeToUpload(DateTime currentDateTime);
    }
}

namespace MetricsImprovementBL.MetricsWCF
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;
    using WelbeLio.APIs;
    using WelbeLio.WcfHelper;

    /// <summary>
    /// Summary description for Metrics.
    /// </summary>
    public class Metrics : IMetricsImprovementServiceContract
    {
        /// <summary>
        /// Uploads the metrics.
        /// </summary>
        /// <param name="currentDateTime">The current date/time.</param>
        public void UploadMetrics(DateTime currentDateTime)
        {
            MetricsUpload metricsUpload = new MetricsUpload();
            metricsUpload.UploadMetrics(currentDateTime);
        }

        /// <summary>
        /// Tests if its time to do an upload
        /// </summary>
        /// <param name="currentDateTime">The current local date time</param>
        /// <returns> true, if its time to upload, false otherwise.</returns>
        public bool TimeToUpload(DateTime currentDateTime)
        {
            MetricsUpload metricsUpload = new MetricsUpload();
            return metricsUpload.TimeToUpload(currentDateTime);
        }
    }

    /// <summary>
    /// Summary description for MetricsHost.
    /// </summary>
    public class MetricsHost : AgentWcfHost<Metrics, IMetricsImprovementServiceContract>
    {
    }

    /// <summary>
    /// Summary description for MetricsProxy.
    /// </summary>
    public class MetricsProxy : System.ServiceModel.ClientBase<IMetricsImprovementServiceContract>, IMetricsImprovementServiceContract
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MetricsProxy" /> class.
        /// </summary>
        public MetricsProxy()
            : base(
            new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue },
            AgentWcfHost<Metrics, IMetricsImprovementServiceContract>.EndpointAddress())
        {
        }

        /// <summary>
        /// Uploads the metric based on the provided Current Date/Time
        /// </summary>
        /// <param name="currentDateTime">The current local date time.</param>
        public void UploadMetrics(DateTime currentDateTime)
        {
            this.Channel.UploadMetrics(currentDateTime);
        }

        /// <summary>
        /// Tests if its time to do an upload
        /// </summary>
        /// <param name="currentDateTime">The current local date time.</param>
        /// <returns>True, if it is time to do an upload, false otherwise.</returns>
        public bool TimeToUpload(DateTime currentDateTime)
        {
            return this.Channel.TimeToUpload(currentDateTime);
        }

        /// <summary>
        /// Waits for the event.
        /// </summary>
        /// <param name="instance">The Metrics Proxy instance.</param>
        /// <returns>True if wait for event is successful, false otherwise.</returns>
        public static bool WaitForEvent(ref MetricsProxy instance)
        {
            bool opened = false;
            int cnt = 0;
            instance = new MetricsProxy();
            // Up to 50 attempts about 1 s apart. Each failed channel is aborted and recreated,
            // because a faulted ClientBase cannot be reopened.
            for (; cnt < 50; cnt++)
            {
                try
                {
                    instance.Open();
                    break;
                }
                catch
                {
                    instance.Abort();
                    instance = new MetricsProxy();
                    Thread.Sleep(1000);
                }
            }
            // cnt reaches 50 only when every attempt failed.
            if (cnt != 50)
            {
                opened = true;
            }
            return opened;
        }
    }
}
