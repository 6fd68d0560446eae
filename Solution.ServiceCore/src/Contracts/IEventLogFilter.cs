/*
 * Contract for a disposable event log filter: it subscribes to an event id and log source,
 * evaluates entries, resets per-ssid counts, raises EventLogEventReadReached, and can be started
 * and stopped.
 */
using System;
using System.Diagnostics;
using System.Management;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Contracts
{
    public interface IEventLogFilter : IDisposable
    {
        event EventHandler EventLogEventReadReached;

        int EventId { get; set; }

        void ResetCount(string ssid);

        void Evaluate(EventLogEntry entry);

        void SubscribeToEvents(string eventId, string logSource);

        void EventLogEventRead(object obj, System.Diagnostics.Eventing.Reader.EventRecordWrittenEventArgs arg);

        void Stop();

        void Start();
    }
}
