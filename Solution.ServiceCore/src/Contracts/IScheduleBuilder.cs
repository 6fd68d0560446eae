using System;
using Solution.Types.Logger;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.InferenceEngine;
using Solution.ServiceCore.Actions;

namespace Solution.ServiceCore.Contracts
{
    /// <summary>
    /// Fills the schedule given to Initialize and raises ScheduleChanged when it changes.
    /// </summary>
    public interface IScheduleBuilder
    {
        ISchedule Schedule { get; }

        event Action ScheduleChanged;

        void Initialize(ISchedule schedule);

        void PopulateSchedule();

        void Shutdown();

        void Reinitialize();
    }
}
