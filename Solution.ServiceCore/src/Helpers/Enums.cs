/*
 * Defines Feedback answers with fixed values and TurtleComponent names, which take implicit values
 * counting from zero.
 */
using System;

namespace Solution.ServiceCore.Helpers
{
    public enum Feedback
    {
        Unknown = 0,
        Yes = 1,
        No = 2,
        IDontKnow = 3,
        NoProgress = 4,
        Dismiss = 5,
        /// <summary>
        /// Irrelevant shares the value 0 with Unknown, so the two compare equal.
        /// </summary>
        Irrelevant = Unknown
    }

    /// <summary>
    /// ModelId is 0 and Timeblock is 23, so inserting a member renumbers every member after it.
    /// </summary>
    public enum TurtleComponent
    {
        ModelId,
        SerialNumber,
        Region,
        Language,
        Country,
        Symptom,
        Feedback,
        Solution,
        Problem,
        TimeStamp,
        Result,
        AskForFeedbackOn,
        FeedbackProvidedOn,
        Guid,
        Diagnostic,
        ExceptionMessage,
        ExceptionTarget,
        ExceptionId,
        ExceptionCategory,
        RunOn,
        NextAlertOn,
        NextRuntOn,
        HasDiagnosticsId,
        Timeblock
    }
}
