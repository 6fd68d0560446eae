/*
 * Names the five stages of the agent: diagnosing, choosing a problem, choosing a solution, fixing
 * and review.
 */
namespace Solution.Types.InferenceEngine.Enums
{
    /// <summary>
    /// Agent state.
    /// </summary>
    public enum AgentState
    {
        Diagnostic,
        ProblemSelection,
        SolutionSelection,
        Fixing,
        Review
    }
}
