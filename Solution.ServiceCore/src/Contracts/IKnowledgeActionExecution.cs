/*
 * Extends IActionExecution for one ActionKnowledge type: ExecuteAsync takes an action with string
 * parameters and returns a sync object for it, and CanHandleActionUri tests whether a URI is
 * supported.
 */
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Synchronization;
using System.ComponentModel.Composition;
using Solution.Types.Logger;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Contracts
{
    public interface IKnowledgeActionExecution<T> : IActionExecution where T : ActionKnowledge
    {
        ActionSynchronizationObject<T> ExecuteAsync(KnowledgeAction<T> action, params string[] parameters);

        bool CanHandleActionUri(string actionUri);

        void Shutdown();
    }
}
