/*
 * Contract for the schedule store. It holds time-ordered pending diagnostics and generic actions,
 * a running-diagnostics queue and persisted diagnostic ids, and is backed by an inference engine.
 * Its operations add, clear, persist, clean and update entries, run workers, execute on-demand
 * schedules and shut down.
 */
using System;
using Solution.Types.InferenceEngine;
using System.Collections.Generic;
using Solution.ServiceCore.Actions;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Contracts
{
    public interface ISchedule
    {
        ISolutionInferenceEngine InferenceEngine { get; set; }
        /// <summary>
        /// SortedList keys are unique, so diagnostics due at the same DateTime share one list,
        /// while PendingGenericActions holds at most one action per DateTime.
        /// </summary>
        SortedList<DateTime, List<DiagnosticAction>> PendingDiagnostics { get; }
        SortedList<DateTime, GenericScheduledAction> PendingGenericActions { get; }
        List<DiagnosticAction> RunningDiagnosticsQueue { get; }
        List<string> PersistedDiagnosticsList { get; }

        void AddDiagnosticsToSchedule(DiagnosticAction action, bool isInitialCreation = false);

        void AddPersistedDiagnosticSchedule(DiagnosticAction action, DateTime runOn);

        void RunWorkers();

        void Shutdown();

        void AddGenericTaskToSchedule(GenericScheduledAction action);

        void ClearDiagnostics();

        void BeginUpdateSchedule(List<DiagnosticAction> newDiagnostics);

        void PersistInfrequentDiagnosticSchedules();

        void CleanPersistedDiagnostics(IEnumerable<string> newDiagnostics);

        void ClearPersistedDiagnostics(IEnumerable<string> ids);

        void ExecuteOnDemandSchedules();

        void UpdatePersistedSchedules(List<ScheduleKnowledge> persistedSchedule);
    }
}
