/*
 * Signature for handlers asked to collect feedback on a solution run for a problem.
 */
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace TerraAPI.Providers
{
    public delegate void GetUserFeedbackHandler(FixActionKnowledge knowledge, ProblemKnowledge problem);
}
