namespace Solution.Types.InferenceEngine.Enums
{
    /// <summary>
    /// Status type of Knowledge (Dev is for in development, ReadyForQA is for indicated it is ready for QA)
    /// </summary>
    public enum StatusType
    {
        /// <summary>
        /// Dev is 0, so it is the default value.
        /// </summary>
        Dev,
        ReadyForQA
    }
}
