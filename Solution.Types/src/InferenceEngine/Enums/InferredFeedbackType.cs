namespace Solution.Types.InferenceEngine.Enums
{
    /// 
    /// Whether or not we receives "yes","no", or "isn't sure" feedback
    /// 
    public enum InferredFeedbackType
    {
        /// <summary>
        /// Unknown is 0, so it is the default value.
        /// </summary>
        Unknown,
        InferredYes,
        InferredNo,
        Default = Unknown,
        Exit = Unknown,
        unknown = Unknown,
        yes = InferredYes,
        no = InferredNo
    };
}
