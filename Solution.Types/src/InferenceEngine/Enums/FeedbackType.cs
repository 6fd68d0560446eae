namespace Solution.Types.InferenceEngine.Enums
{
    /// 
    /// Determines whether the solution should ask for feedback
    /// 
    public enum FeedbackType
    {
        /// <summary>
        /// The member order defines the underlying values 0 to 4.
        /// </summary>
        NoFeedback,
        DelayFeedback,
        InferredFeedback,
        ImmediatelyFeedback,
        InferredDetecing,
        Yes,
        No,
        IDontKnow,
        NotAnswered
    };
}
