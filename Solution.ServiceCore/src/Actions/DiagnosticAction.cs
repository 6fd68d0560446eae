/*
 * Wraps a diagnostic knowledge record as an action and copies its start delay and repeat interval
 * into plain integer properties. The interval is placed in exactly one of four unit-specific
 * properties, chosen by the record's time unit, so a scheduler can read whichever one is non-zero.
 */
using System.Diagnostics;
using Solution.Types.InferenceEngine.KnowledgeClasses;

namespace Solution.ServiceCore.Actions
{
    [DebuggerDisplay("{Knowledge.Title}")]
    public class DiagnosticAction : KnowledgeAction<DiagnosticActionKnowledge>
    {
        public DiagnosticAction(DiagnosticActionKnowledge diagnostic)
            : base(diagnostic)
        {
            // The knowledge value is cast to int before it is stored.
            DelaySeconds = (int)diagnostic.DelaySeconds;
            GetInterval(diagnostic);
        }

        public int DelaySeconds { get; set; }

        public int IntervalSeconds { get; set; }

        public int IntervalMinutes { get; set; }

        public int IntervalHours { get; set; }

        public int IntervalDays { get; set; }

        /// <summary>
        /// Only the property matching IntervalUnit is assigned, and the others stay 0. For example,
        /// Interval 15 with unit Minutes gives IntervalMinutes = 15. An unrecognised unit hits the
        /// default branch and leaves all four at 0.
        /// </summary>
        private void GetInterval(DiagnosticActionKnowledge diagnostic)
        {
            switch (diagnostic.IntervalUnit)
            {
                case Types.InferenceEngine.Enums.TimeUnit.Seconds:
                    IntervalSeconds = (int)diagnostic.Interval;
                    break;
                case Types.InferenceEngine.Enums.TimeUnit.Minutes:
                    IntervalMinutes = (int)diagnostic.Interval;
                    break;
                case Types.InferenceEngine.Enums.TimeUnit.Hours:
                    IntervalHours = (int)diagnostic.Interval;
                    break;
                case Types.InferenceEngine.Enums.TimeUnit.Days:
                    IntervalDays = (int)diagnostic.Interval;
                    break;
                default:
                    return;
            }
        }
    }
}
