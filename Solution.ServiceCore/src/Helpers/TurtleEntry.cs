namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    /// The sc: classes an entry is written as; the names are parsed back from " a sc:Name".
    /// </summary>
    public enum TurtleEntry
    {
        Component,
        Symptom,
        Feedback,
        RequestFeedback,
        InferredFeedback,
        UpdatedFeedback,
        Schedule,
        ScheduleEntry,
        SolutionReport,
        Note,
        ClearDismissalKnowledge
    }
}
