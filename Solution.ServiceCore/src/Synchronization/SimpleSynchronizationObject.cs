/*
 * A concrete ActionSynchronizationObject for FixActionKnowledge actions that only passes the
 * action to the base constructor.
 */
using Solution.ServiceCore.Actions;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Synchronization
{
    public class SimpleSynchronizationObject : ActionSynchronizationObject<FixActionKnowledge>
    {
        public SimpleSynchronizationObject(KnowledgeAction<FixActionKnowledge> action)
            : base(action)
        {
        }
    }
}
