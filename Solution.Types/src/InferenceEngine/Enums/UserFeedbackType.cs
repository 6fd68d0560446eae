namespace Solution.Types.InferenceEngine.Enums
{
    /// 
    /// Possible choices a user has when chatting for feedback
    /// 
    public enum UserFeedbackType
    {
        /// <summary>
        /// Unknown is 0 and means no answer was given.
        /// </summary>
        Unknown,
        Yes,
        No,
        IDontKnow
    }
}
