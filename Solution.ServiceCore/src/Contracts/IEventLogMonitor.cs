/*
 * Contract for a disposable event log monitor that can merge in further filters and be started or
 * stopped.
 */
using System;
using Solution.Types.Logger;
using System.Management;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.InferenceEngine;

namespace Solution.ServiceCore.Contracts
{
    public interface IEventLogMonitor : IDisposable
    {
        void MergeFilters(IEventLogFilter filter);

        void Stop();
        
        void Start();
    }
}
