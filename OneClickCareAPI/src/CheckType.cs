namespace OneClickCareAPI
{
    /// <summary>
    /// Check Type
    /// </summary>
    public enum CheckType
    {
        /// <summary>
        /// Auto is 0 and is the default check type for BeginOneClickCare.
        /// </summary>
        Auto,

        Manual,

        User = Manual
    }
}
