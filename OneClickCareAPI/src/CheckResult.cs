namespace OneClickCareAPI
{
    /// <summary>
    /// Check result
    /// </summary>
    public enum CheckResult
    {
        /// <summary>
        /// Pass
        /// </summary>
        Pass,

        /// <summary>
        /// Critical
        /// </summary>
        Critical,

        /// <summary>
        /// Warning
        /// </summary>
        Warning,

        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// Excellent, Good and Poor take the values 4 to 6 after None. Reordering the members
        /// changes any stored numbers.
        /// </summary>
        Excellent,

        Good,

        Poor,

        PreviouslyResolved,

        Information,

        NotInstalled,

        BatteryExpired,

        BatteryCareFunctionDisabledAndChargeControlAvailable,

        BatteryCareFunctionDisabledAndChargeControlNotSupported,

        BatteryCareFunctionNotSetMin,

        Bad = Warning,

        ActionNeeded = Warning
    }
}
