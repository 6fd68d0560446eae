/*
 * Holds the same five stages as AgentState in the same order, so their numeric values match.
 */
namespace Solution.Types.InferenceEngine.Enums
{
    public enum SolutionState
    {
        Diagnostic,
        ProblemSelection,
        SolutionSelection,
        Fixing,
        Review
    }
}
