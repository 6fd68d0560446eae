/*
 * Separates feedback a user gave from feedback that was inferred.
 */
namespace Solution.ServiceCore.Helpers
{
    public enum TurtleSubclassComponent
    {
        UserFeedback,
        InferredFeedback
    }
}
