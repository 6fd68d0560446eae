/*
 * Contract for a watcher that attaches an IEventLogFilter to a named log, configures its log
 * filters, and supports start, stop and a final shutdown.
 */
using Solution.Types.Logger;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using System.Timers;
using System.Management;

namespace Solution.ServiceCore.Contracts
{
    public interface IEventLogWatcher
    {
        void MonitorEvents(string logName, IEventLogFilter filter);

        void ConfigureLogFilters();

        void Start();

        void Stop();

        void Shutdown();
    }
}
