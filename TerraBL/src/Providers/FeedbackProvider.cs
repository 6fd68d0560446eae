/*
 * Acts on a finished fix when its knowledge allows user feedback. With a zero delay it raises
 * GetUserFeedbackEvent so a subscriber can ask the user. With any other delay it records
 * Irrelevant feedback for the problem and fix through FeedbackHelper. When feedback is disabled,
 * nothing happens.
 */
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using System.ComponentModel.Composition;
using TerraAPI.Providers;

namespace TerraBL.Providers
{
    [Export(typeof(IFeedbackProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FeedbackProvider : IFeedbackProvider
    {        
        /// <summary>
        /// Subscribers receive the fix knowledge and the problem it was applied to.
        /// </summary>
        public event GetUserFeedbackHandler GetUserFeedbackEvent;

        public void Execute(FixActionKnowledge solution, ProblemKnowledge problem)
        {
            if (solution.UserFeedbackEnabled)
            {
                if (solution.UserFeedbackDelay == 0)
                {
                    GetUserFeedback(solution, problem);
                }
                else
                {
                    ScheduleDelayedFeedbackDialog(solution, problem);
                }
            }
        }

        private void WriteInitialInferredFeedback(FixActionKnowledge solution, ProblemKnowledge problem)
        {
            var feedbackHelper = new FeedbackHelper();
            feedbackHelper.SaveInferredFeedback(InferredFeedbackType.Exit, solution, problem);
        }

        private void ScheduleDelayedFeedbackDialog(FixActionKnowledge knowledge, ProblemKnowledge problem)
        {
            var feedbackHelper = new FeedbackHelper();
            // A new FeedbackHelper is created per call; nothing is kept on the provider.
            feedbackHelper.SaveFeedback(problem, knowledge, Feedback.Irrelevant);
        }

        private void GetUserFeedback(FixActionKnowledge knowledge, ProblemKnowledge problem)
        {
            // Without a subscriber the request is dropped and no feedback is recorded.
            if (this.GetUserFeedbackEvent != null)
            {
                this.GetUserFeedbackEvent(knowledge, problem);
            }
        }
    }
}
