/*
 * Test doubles for the metrics tests. Install puts a Services object holding the given parts into
 * the static AppCore.ApplicationService, and lookups then return those parts by type. CapturedLog
 * keeps logged entries in two lists under locks, and HighPrivilege answers the privileged
 * interface through a remoting proxy. Because the application service, host process, registry and
 * PATH are process-wide, the assembly attribute runs the tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Metrics.Tests
{
    internal class Services : IApplicationService
    {
        private readonly List<object> _parts = new List<object>();

        public static Services Install(params object[] parts)
        {
            var services = new Services();
            services._parts.AddRange(parts);
            AppCore.ApplicationService = services;
            return services;
        }

        /// <summary>
        /// Returns the first part assignable to T, or default when there is none; contract-name
        /// lookups always give null.
        /// </summary>
        public T GetInstanceOf<T>() { return _parts.OfType<T>().FirstOrDefault(); }
        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return null; }
        public List<T> GetManyInstancesOf<T>() { return _parts.OfType<T>().ToList(); }
    }

    internal class CapturedLog : IMetricsLog
    {
        public readonly List<IMetricEntry> Items = new List<IMetricEntry>();
        public readonly List<IMetricEntry> Vcr = new List<IMetricEntry>();

        public void LogItem(IMetricEntry metricEntry) { lock (Items) Items.Add(metricEntry); }
        public void LogVCR(IMetricEntry metricEntry) { lock (Vcr) Vcr.Add(metricEntry); }
        public void UpdateMetricsFile() { }
    }

    /// <summary>The high-privilege service: deletes files, answers nothing else.</summary>
    internal class HighPrivilege : RealProxy
    {
        public HighPrivilege() : base(typeof(IHighPrivilegeCommonFunc)) { }

        public static IHighPrivilegeCommonFunc Create() { return (IHighPrivilegeCommonFunc)new HighPrivilege().GetTransparentProxy(); }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            if (call.MethodName == "DeleteFile")
                System.IO.File.Delete((string)call.Args[0]);
            // DeleteFile reports true after deleting; every other call returns false and does
            // nothing.
            return new ReturnMessage(call.MethodName == "DeleteFile", null, 0, call.LogicalCallContext, call);
        }
    }
}
