namespace OneClickCareAPI
{
    /// <summary>
    /// Badge contents
    /// </summary>
    public enum BadgeContentsEnum
    {
        /// <summary>
        /// Enable is 0, the default value of the enum.
        /// </summary>
        Enable,

        Optimize,

        Fix,

        Renew
    }
}
