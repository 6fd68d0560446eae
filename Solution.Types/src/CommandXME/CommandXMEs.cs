using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;

namespace Solution.Types.CommandXME
{
    /// <summary>
    /// Command identifiers are plain strings, so a sender and a listener match only on exact text,
    /// including case. Changing a value breaks every party that still uses the old text.
    /// </summary>
    public class CommandIds
    {
        /// <summary>
        /// Notifies all registered listeners that a knowledge store has been successfully updated.
        /// Payload: None
        /// </summary>
        public const string KnowledgeStoreUpdatedCommand = "KnowledgeStoreUpdated";
        /// <summary>
        /// Notifies InferenceEngine to output that a diagnostic test ran with a certain result.
        /// Payload : DiagnosticOuputKnowledge
        /// </summary>
        public const string AssertDiagnosticResultCommand = "AssertDiagnosticResult";
        /// <summary>
        /// Removes entries from the KnowledgeStore based on the accompanying XML.
        /// Payload : List<IAbstractKnowledge>
        /// </summary>
        public const string DeleteEntriesFromPersistedListCommand = "DeleteEntriesFromPersistedList";
        /// <summary>
        /// Dictates to framework that a new schedule is to be generated.  Does not directly change 
        /// the current schedule, but effects when the next schedule will be executed.
        /// Payload : ScheduleKnowledge
        /// </summary>
        public const string AssertScheduleCommand = "AssertSchedule";
        /// <summary>
        /// Notifies Inference Engine that all UIs for MiteVel are displayed.
        /// Payload : None
        /// </summary>
        public const string MiteVelUIDisplayedCommand = "MiteVelUIDisplayed";
        /// <summary>
        /// This value repeats the word Command inside the string while the ones above do not. Keep
        /// it as written, since listeners compare the full text.
        /// </summary>
        public const string AssertSolutionResultCommand = "AssertSolutionResultCommand";
        /// <summary>
        /// Lower case, unlike its neighbours, and string matching is case sensitive.
        /// </summary>
        public const string ShutdownApp = "shutdownapp";
        public const string InferenceEngineInitialized = "InferenceEngineInitialized";
        public const string GetDiagnosticsCommand = "GetDiagnosticsCommand";
        public const string ExecuteFixActionCommand = "ExecuteFixActionCommand";
        public const string FixActionScriptExecutionCompleted = "FixActionScriptExecutionCompleted";

        /// <summary>
        /// Names for incoming system and login events, kept as strings so they travel through the
        /// same command channel as the constants above.
        /// </summary>
        public const string EventTrigger = "EventTrigger";
        public const string WM_DEVICECHANGE = "WM_DEVICECHANGE";
        public const string WM_POWERBROADCAST = "WM_POWERBROADCAST";
        public const string SonyAsyncEvent = "SONYASYNCEVENT";
        public const string LogonEvent = "LOGONEVENT";
    }

    /// <summary>
    /// Kinds of script execution, given as strings that are matched by exact text.
    /// </summary>
    public class PowerShellCommandXME
    {
        public const string FIX_ACTION = "FixScriptExecution";
        public const string DIAG_ACTION = "DiagnosticScriptExecution";
        public const string WEB = "WebAction";
        public const string METRICS_DIAG_ACTION = "MetricsScriptExecution";
    }

    /// <summary>
    /// KnownType lists the concrete knowledge types the data contract serializer will accept for
    /// these members. A subclass that is not listed fails when serialized.
    /// </summary>
    [DataContract]
    [KnownType(typeof(FixActionKnowledge))]
    [KnownType(typeof(ProblemKnowledge))]
    [Serializable]
    public class ScriptExecutionPayload
    {
        [DataMember]
        public FixActionKnowledge FixAction { get; set; }
        [DataMember]
        public ProblemKnowledge Problem { get; set; }
    }

    /// <summary>
    /// Marked only Serializable, with no DataContract, so it is meant for binary or in-process
    /// transfer rather than the data contract path.
    /// </summary>
    [Serializable]
    public class PowerShellExecutionResultPayload
    {
        public ActionKnowledge Knowledge { get; set; }
        public Exception[] Exceptions { get; set; }
        public string[] SolutionNames { get; set; }
    }

    /// <summary>
    /// Holds plain lists and an engine reference and carries no serialization attributes, so it is
    /// meant for use inside one process.
    /// </summary>
    public class RetrievedScheduleCollection
    {
        public List<DiagnosticActionKnowledge> Diagnostics { get; set; }
        public List<ScheduleKnowledge> PersistedSchedule { get; set; }
        public ISolutionInferenceEngine InferenceEngine { get; set; }
    }
}
