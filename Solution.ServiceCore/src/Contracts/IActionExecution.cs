/*
 * Declares the base action executor contract, which requires only a parameterless Initialize step.
 */
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.ServiceCore.Synchronization;
using System.Management;
using Solution.ServiceCore.Actions;

namespace Solution.ServiceCore.Contracts
{
    public interface IActionExecution
    {
        void Initialize();
    }
}
