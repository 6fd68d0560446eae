/*
 * Contract for a component that owns an ISchedule and an activity timer with a settable interval,
 * and exposes its running state along with start, stop, shutdown, reinitialize and on-demand runs.
 */
using Solution.Types.Logger;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Contracts
{
    public interface IActionManager
    {
        bool IsRunning { get; }

        double ActivityTimerInterval { get; set; }

        ISchedule Schedule { get; }

        void Initialize();

        void ConfigureActivityTimer();

        void Stop();

        void Start();

        void Shutdown();

        void Reinitialize();

        void ExecuteOnDemandSchedules();
    }
}
