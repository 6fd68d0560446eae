using System;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.ServiceCore.Actions;

namespace Solution.ServiceCore.Synchronization
{
    /// <summary>
    /// Ties a task to the knowledge action that produced it. The action is fixed at construction
    /// and cannot be reassigned from outside.
    /// </summary>
    [Serializable]
    public abstract class ActionSynchronizationObject<T> : BaseSynchronizationObject where T : ActionKnowledge
    {
        protected ActionSynchronizationObject(KnowledgeAction<T> action)
        {
            Action = action;
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public T Knowledge { get; set; }

        public KnowledgeAction<T> Action { get; private set; }

        public IAsyncResult Result { get; set; }

        /// <summary>
        /// Contains extra data passed between a caller and the executing process, or none if not used
        /// </summary>
        public object Tag { get; set; }

        protected virtual void AbortAction()
        { }
    }
}
