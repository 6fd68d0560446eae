/*
 * Fix action built on knowledge that tracks whether it is running, which problem and symptom it
 * belongs to, and an optional completion callback. Completion clears the running flag and then
 * forwards the synchronization object to the callback, if one is set.
 */
using System;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Actions
{
    [Serializable]
    public class FixAction : KnowledgeAction<FixActionKnowledge>
    {
        public FixAction(FixActionKnowledge fix)
            : base(fix)
        {
        }

        public bool FixActionRunning { get; set; }

        public string ProblemId { get; set; }

        public string SymptomId { get; set; }

        /// <summary>
        /// Optional handler invoked by FixActionCompleted. It is cleared on Dispose.
        /// </summary>
        public Action<ActionSynchronizationObject<FixActionKnowledge>> OnFixActionCompletedCallback;

        /// <summary>
        /// The flag is cleared before the callback runs, so the handler already sees the action as
        /// not running.
        /// </summary>
        public void FixActionCompleted(ActionSynchronizationObject<FixActionKnowledge> sync)
        {
            FixActionRunning = false;
            if (OnFixActionCompletedCallback != null)
                OnFixActionCompletedCallback(sync);
        }

        /// <summary>
        /// Dropping the callback stops it from holding the handler's target alive. The base call
        /// then clears the execution and synchronization references.
        /// </summary>
        public override void Dispose()
        {
            OnFixActionCompletedCallback = null;
            base.Dispose();
        }
    }
}
