/*
 * Extends the general action-execution contract with overloads that start a diagnostic or fix
 * action with string parameters. Each overload returns a synchronization object that is typed to
 * the action's knowledge class. The contract also asks whether an action URI can be handled and
 * provides a shutdown hook.
 */
using System;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.PowerShellBL.Interfaces
{
    public interface IScriptManager : IActionExecution
    {
        ActionSynchronizationObject<DiagnosticActionKnowledge> ExecuteAsync(
            KnowledgeAction<DiagnosticActionKnowledge> action, params string[] parameters);

        /// <summary>
        /// Takes an extra callback that receives a synchronization object; ScriptManager subscribes
        /// it to the Completed event of the object it returns.
        /// </summary>
        ActionSynchronizationObject<DiagnosticActionKnowledge> ExecuteAsync(
            Action<BaseSynchronizationObject> SyncObjectAction,
            KnowledgeAction<DiagnosticActionKnowledge> action, params string[] parameters);

        ActionSynchronizationObject<FixActionKnowledge> ExecuteAsync(KnowledgeAction<FixActionKnowledge> action,
                                                                     params string[] parameters);

        bool CanHandleActionUri(String actionUri);

        void Shutdown();
    }
}
