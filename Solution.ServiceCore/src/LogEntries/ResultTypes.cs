/*
 * Outcome values whose enum names are the text the metric entries log.
 */
namespace Solution.ServiceCore.LogEntries
{
    public enum DetectedResultType
    {
        True,
        False
    }

    public enum InferredResultType
    {
        solution_detection_success,
        solution_detection_fail
    }
}
