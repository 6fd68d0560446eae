using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace TerraAPI.Factory
{
    /// <summary>
    /// Runs a solution's fix action and records its report.
    /// </summary>
    public interface IFixFactory
    {
        ActionSynchronizationObject<FixActionKnowledge> Execute(FixActionKnowledge fixAction, ProblemKnowledge problem);

        void SaveSolutionReport(FixActionKnowledge knowledge, ProblemKnowledge problem, BaseSynchronizationObject sync);
    }
}
