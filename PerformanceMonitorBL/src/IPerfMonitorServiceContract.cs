/*
 * Defines the WCF contract whose single operation requests performance log collection for a given
 * time.
 */
using System;
using System.ServiceModel;

namespace PerformanceMonitorBL
{
    [ServiceContract]
    public interface IPerfMonitorServiceContract
    {
        [OperationContract]
        void CollectSinglePerfLogs(DateTime currentDateTime);
    }
}
