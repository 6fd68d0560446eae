/*
 * Concrete knowledge-engine metrics. Each takes its Id from one identifying property, and most
 * supply an Outcome that becomes the logged Result. Error entries log the fixed text "Error" and
 * detection entries log an enum name. Dated entries log the date in round-trip "o" form, and
 * download-failure entries log the URL. LogItem drops an entry whose Id is null or blank, except
 * KnowledgeSetDownloaded, which is valid only for a positive version.
 */
using System;
using Solution.Types.InferenceEngine.Enums;

namespace Solution.ServiceCore.LogEntries
{
    public class SolutionFeedback : TerraIMetricEntry
    {
        public string SolutionID { get; set; }
        public FeedbackType Feedback { get; set; }
        protected override string Id { get { return SolutionID; } }
        /// <summary>
        /// The Result is the name of the FeedbackType member that was set.
        /// </summary>
        protected override string Outcome { get { return Feedback.ToString(); } }
    }

    public class DiagnosticError : TerraIMetricEntry
    {
        public string DiagnosticID { get; set; }
        protected override string Id { get { return DiagnosticID; } }
        /// <summary>
        /// Fixed Outcome; only the DiagnosticID differs between entries.
        /// </summary>
        protected override string Outcome { get { return "Error"; } }
    }

    public class DiagnosticExecuted : TerraIMetricEntry
    {
        public string DiagnosticID { get; set; }
        public DetectedResultType DetectedResult { get; set; }
        protected override string Id { get { return DiagnosticID; } }
        /// <summary>
        /// Logs "True" or "False", the DetectedResultType names.
        /// </summary>
        protected override string Outcome { get { return DetectedResult.ToString(); } }
    }

    public class SolutionError : TerraIMetricEntry
    {
        public string SolutionID { get; set; }
        protected override string Id { get { return SolutionID; } }
        protected override string Outcome { get { return "Error"; } }
    }

    public class SolutionExecuted : TerraIMetricEntry
    {
        public string SolutionID { get; set; }
        public DateTime DiagnosticDetectDate { get; set; }
        protected override string Id { get { return SolutionID; } }
        /// <summary>
        /// The "o" format keeps full precision and the DateTime kind; an unset date still logs, as
        /// the text of DateTime.MinValue.
        /// </summary>
        protected override string Outcome { get { return DiagnosticDetectDate.ToString("o"); } }
    }

    public class SolutionDetectFix : TerraIMetricEntry
    {
        public string SolutionID { get; set; }
        public InferredResultType InferredResult { get; set; }
        protected override string Id { get { return SolutionID; } }
        /// <summary>
        /// Logs solution_detection_success or solution_detection_fail, the enum names exactly as
        /// written.
        /// </summary>
        protected override string Outcome { get { return InferredResult.ToString(); } }
    }

    public class SolutionDetectFixError : TerraIMetricEntry
    {
        public string SolutionID { get; set; }
        protected override string Id { get { return SolutionID; } }
        protected override string Outcome { get { return "Error"; } }
    }

    public class ProblemSetDismissed : TerraIMetricEntry
    {
        public string ProblemSetID { get; set; }
        public DateTime DiagnosticDetectDate { get; set; }
        protected override string Id { get { return ProblemSetID; } }
        /// <summary>
        /// Same dated Outcome as SolutionExecuted, keyed by the problem set instead of the
        /// solution.
        /// </summary>
        protected override string Outcome { get { return DiagnosticDetectDate.ToString("o"); } }
    }

    public class ProblemSetDownloaded : TerraIMetricEntry
    {
        public string ProblemSetID { get; set; }
        /// <summary>
        /// No Outcome override, so the logged Result is null.
        /// </summary>
        protected override string Id { get { return ProblemSetID; } }
    }

    public class KnowledgeSetDownloaded : TerraIMetricEntry
    {
        public long KnowledgeSetVersion { get; set; }
        protected override string Id { get { return KnowledgeSetVersion.ToString(); } }
        /// <summary>
        /// Validity rests on the version alone, so version 0 logs nothing even though its Id text
        /// "0" is not blank.
        /// </summary>
        public override bool IsValid() { return KnowledgeSetVersion > 0; }
    }

    public class KnowledgeSetDownloadFailure : TerraIMetricEntry
    {
        public string URL { get; set; }
        /// <summary>
        /// The URL is also the Id, so a failure without a URL is not logged.
        /// </summary>
        protected override string Id { get { return URL; } }
    }

    public class DiagnosticScriptDownloaded : TerraIMetricEntry
    {
        public string DiagnosticID { get; set; }
        protected override string Id { get { return DiagnosticID; } }
    }

    public class SolutionScriptDownloaded : TerraIMetricEntry
    {
        public string SolutionID { get; set; }
        protected override string Id { get { return SolutionID; } }
    }

    public class DiagnosticScriptDownloadFailure : TerraIMetricEntry
    {
        public string DiagnosticID { get; set; }
        public string URL { get; set; }
        protected override string Id { get { return DiagnosticID; } }
        /// <summary>
        /// The diagnostic is the Id and the URL goes into Result; a missing URL still logs, with a
        /// null Result.
        /// </summary>
        protected override string Outcome { get { return URL; } }
    }

    public class SolutionScriptDownloadFailure : TerraIMetricEntry
    {
        public string SolutionID { get; set; }
        public string URL { get; set; }
        protected override string Id { get { return SolutionID; } }
        /// <summary>
        /// Same layout as DiagnosticScriptDownloadFailure: the solution is the Id and the URL is
        /// the Result.
        /// </summary>
        protected override string Outcome { get { return URL; } }
    }
}
