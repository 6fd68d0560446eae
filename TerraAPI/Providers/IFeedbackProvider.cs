using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace TerraAPI.Providers
{
    /// <summary>
    /// Asks for or records the user's feedback on a solution that was run for a problem.
    /// </summary>
    public interface IFeedbackProvider
    {
        event GetUserFeedbackHandler GetUserFeedbackEvent;

        void Execute(FixActionKnowledge solution, ProblemKnowledge problem);
    }
}
