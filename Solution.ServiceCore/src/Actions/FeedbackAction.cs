/*
 * Scheduled action that runs every 30 seconds and asks for feedback that is now due. Execute takes
 * the engine agent's missing feedbacks whose ask time has passed and that have no matching request
 * yet. It writes them as RequestFeedback entries into a single timestamped .ttl file in the
 * symptoms folder. Nothing is written when no item qualifies, and a failed write is logged and not
 * rethrown.
 */
using System;
using System.Linq;
using System.IO;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;

namespace Solution.ServiceCore.Actions
{
    public class FeedbackAction : GenericScheduledAction
    {
        private readonly ISolutionInferenceEngine _engine;
        private readonly LoggerEx _logger = LoggerEx.Instance;

        public FeedbackAction(ISolutionInferenceEngine engine)
        {
            _engine = engine;
        }

        public override string Name
        {
            get { return "Delayed Feedback Evaluator"; }
        }

        /// <summary>
        /// The next run is placed 30 seconds after the current local time, whatever the outcome of
        /// this run.
        /// </summary>
        public override DateTime CalculateNextEvent()
        {
            return DateTime.Now.AddSeconds(30);
        }

        public override void Execute(Action<GenericScheduledAction> callback)
        {
            if (_logger != null)
                _logger.Trace(">> FeedbackAction.Execute()");

            // The name carries month, day, year, then 24-hour time down to the second. Runs in
            // different seconds get distinct files, but two runs in the same second target the
            // same path, and WriteAllText replaces the earlier file.
            var fileName = string.Format("RequestFeedback_{0:MMddyyyy_HHmmss}.ttl", DateTime.Now);
            var fullPath = Path.Combine(ConfigHelper.SymptomsFolder, fileName);

            // An item qualifies only when AskForFeedbackOn is set, its parsed time converted to
            // UTC is at or before now, and no existing request's MissingFeedbackId equals its Id.
            // A string DateTime.Parse cannot read throws here, outside the try block.
            var items =
                _engine.Agent.MissingFeedbacks.Where(
                    f =>
                    f.AskForFeedbackOn != null && DateTime.Parse(f.AskForFeedbackOn).ToUniversalTime() <= DateTime.UtcNow &&
                    _engine.Agent.RequestFeedbacks.All(r => r.MissingFeedbackId != f.Id)).ToList();

            if (items.Count > 0)
            {
                if (_logger != null)
                    _logger.Trace(string.Format("   Writing out {0} request for feedback items", items.Count));

                var builder = new TurtleBuilder();
                // Each due item becomes one RequestFeedback entry holding a single Feedback
                // component with the item's Id.
                foreach (var item in items)
                {
                    builder.BeginEntry(TurtleEntry.RequestFeedback);
                    builder.AddComponent(TurtleComponent.Feedback, item.Id);
                    builder.EndEntry();
                }

                // Write errors are only logged, so the items stay unrequested and are picked up
                // again on the next run.
                try
                {
                    File.WriteAllText(fullPath, builder.ToString());
                }
                catch (Exception ex)
                {
                    if (_logger != null)
                        _logger.ErrorException(string.Format("   Failed to write to file {0}!", fullPath), ex);
                }
            }

            if (_logger != null)
                _logger.Trace("<< FeedbackAction.Execute()");
        }
    }
}
