namespace Solution.Types.InferenceEngine.Enums
{
    /// <summary>
    /// The lifecycle of a diagnostic determine when it can be run.
    /// </summary>
    public enum DiagnosticLifeCycle
    {
        /// <summary>
        /// Values start at 1, so a default of 0 is not a defined lifecycle.
        /// </summary>
        RealTime = 1,
        Scheduled = 2,
        OnDemand = 3,
		/// <summary>
		/// The "UntilFound" members are variants of Scheduled and EventTrigger.
		/// </summary>
		ScheduledUntilFound = 4,
		EventTrigger = 5,
		EventTriggerUntilFound = 6,
		solution_detection = 7
    }
}
