/*
 * A metric entry for an inferred diagnostic. It is valid only with a non-blank DiagnosticID and
 * converts implicitly into a BaseMetricEntry.
 */
using System.ComponentModel.Composition;
using Solution.Types.Logger;
using System.Management;
using System.Xml.Serialization;
using WelbeLio.APIs;

namespace Solution.ServiceCore.LogEntries.MiteVelMetrics
{
    public class InferredDiagnostic : MiteVelBaseMetricEntry
    {
        public string DiagnosticID { get; set; }
        public string DetectResult { get; set; }

        public override bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(DiagnosticID);
        }

        public static implicit operator BaseMetricEntry(InferredDiagnostic logEntry)
        {
            BaseMetricEntry baseMetric = CreateTerraMetricEntry(logEntry);
            baseMetric.Function = logEntry.DiagnosticID; // common
            baseMetric.Result = "Inferred Feedback";
            // DetectResult is appended as an extension key even when null or empty, and the Result
            // text is the same for every entry.
            baseMetric.ExtensionKeys.Add(logEntry.DetectResult);
            return baseMetric;
        }
    }
}
