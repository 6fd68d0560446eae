using System;

namespace Solution.Types.InferenceEngine.Enums
{
    /// <summary>
    /// Diagnostic event trigger types are represented in the order of their priority.
    /// Type 1 has the highest priority; type 4 has the lowest.
    /// </summary>
    public enum DiagnosticEventTriggerType
    {
        /// <summary>
        /// A lower number means a higher priority; Unknown (0) sits outside that ranking.
        /// </summary>
        Unknown = 0,
        WM_DEVICECHANGE = 1,
		WM_POWERBROADCAST = 2, // this event is only triggered after resume form sleep/hibernation not otherwise for a 90 second startup diagnostics case.
		SONYASYNCEVENT = 3,
		LOGON = 4
    }
}
