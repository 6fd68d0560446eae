/*
 * Adds an ExecuteAsync overload whose first argument is a callback taking a
 * BaseSynchronizationObject, placed before the action and string parameters of the base overload.
 */
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Contracts
{
    public interface IKnowledgeDiagnosticActionExecution<T> : IKnowledgeActionExecution<T> where T : ActionKnowledge
    {
        ActionSynchronizationObject<T> ExecuteAsync(System.Action<BaseSynchronizationObject> SyncObjectAction, 
            KnowledgeAction<T> action, params string[] parameters);
    }
}
