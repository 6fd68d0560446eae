/*
 * Sends feedback through a TurtleBuilder and computes the next times for feedback questions.
 * GetCurrentDateTime puts the current time behind the same interface as those date calculations.
 */
using System;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Inferfaces
{
    public interface IFeedbackHelperStrategy
    {
        void CommunicateFeedback(TurtleBuilder turtleBuilder, bool inferredFeedback = false);
        DateTime GetNextDateTimeForFeedbackQuestion(FixActionKnowledge knowledge);
        DateTime GetNextDateTimeForInferredFeedback(FixActionKnowledge knowledge);
        DateTime GetCurrentDateTime();
    }
}
