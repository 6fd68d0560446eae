/*
 * Generic action tied to one piece of action knowledge. Execution is delegated to a pluggable
 * IKnowledgeActionExecution that returns a synchronization object for tracking the asynchronous
 * run.
 */
using System;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Actions
{
    [Serializable]
    public class KnowledgeAction<T> : BaseAction where T : ActionKnowledge
    {
        public KnowledgeAction(T knowledge)
        {
            Knowledge = knowledge;
        }

        public IKnowledgeActionExecution<T> ActionExecution { set; get; }

        public ActionSynchronizationObject<T> SynchronizationObject { set; get; }

        public T Knowledge { get; private set; }

        public FeedbackType FeedbackDetecting { get; set; }

        /// <summary>
        /// Forwards to ActionExecution. That property must be assigned first, otherwise this call
        /// throws a NullReferenceException.
        /// </summary>
        public ActionSynchronizationObject<T> ExecuteAsync(KnowledgeAction<T> action, params string[] parameters)
        {
            return ActionExecution.ExecuteAsync(action, parameters);
        }

        /// <summary>
        /// Only drops references and does not call the base Dispose.
        /// </summary>
        public override void Dispose()
        {
            ActionExecution = null;
            SynchronizationObject = null;
        }
    }
}
