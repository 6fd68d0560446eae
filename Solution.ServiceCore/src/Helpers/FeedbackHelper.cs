using System;
using Solution.Types.Logger;
using Solution.ServiceCore.Inferfaces;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.ServiceCore.LogEntries;
using System.ComponentModel.Composition;
using WelbeLio.APIs;

namespace Solution.ServiceCore.Helpers
{
	/// <summary>
	/// Gets nessesary info to produce user feedback question at the appropriate time
	/// </summary>
	public class FeedbackHelper
	{
		/// <summary>
		/// Filled by MEF composition only when an instance is created through a container; the
		/// feedback methods below never read it.
		/// </summary>
		[Import]
		public IMetricsLog _metricLog;

		private readonly LoggerEx _logger = LoggerEx.Instance;
		private readonly IFeedbackHelperStrategy _strategy;

		/// <summary>
		/// Default constructor writes feedback entries as files under the symptoms folder.
		/// </summary>
		public FeedbackHelper()
		{
			_strategy = new FeedbackHelperFileStrategy();
		}

		//Just for testing
		public FeedbackHelper(IFeedbackHelperStrategy strategy)
		{
			_strategy = strategy;
		}

		/// <summary>
		/// Passes no missing-feedback entry, so the private overload always takes the new-feedback
		/// path.
		/// </summary>
		public void SaveFeedback(ProblemKnowledge problemKnowledge, FixActionKnowledge knowledge, Feedback feedback)
		{
			_logger.Trace(">> FeedbackProvider.SaveFeedback()");

			SaveFeedback(feedback, null, knowledge, problemKnowledge);

			_logger.Trace("<< FeedbackProvider.SaveFeedback()");
		}

		/// <summary>
		/// A non-null missingFeedback sends this to the updated-feedback path even when
		/// problemKnowledge is null.
		/// </summary>
		public void SaveFeedback(MissingFeedbackKnowledge missingFeedback, Feedback feedback, ProblemKnowledge problemKnowledge, FixActionKnowledge fixActionKnowledge = null)
		{
			_logger.Trace(">> FeedbackProvider.SaveFeedback()");

			SaveFeedback(feedback, missingFeedback, fixActionKnowledge, problemKnowledge);

			_logger.Trace("<< FeedbackProvider.SaveFeedback()");
		}

		/// <summary>
		/// Builds and writes an inferred-feedback entry. problemKnowledge must not be null once
		/// fixActionKnowledge is set, because its Id and SymptomIds are read.
		/// </summary>
		public void SaveInferredFeedback(InferredFeedbackType efeedback, FixActionKnowledge fixActionKnowledge, ProblemKnowledge problemKnowledge)
		{
			TurtleBuilder turtle = new TurtleBuilder();
			// Add timestamp to ID to avoid overwriting of files if solution is found
			// multiple times with no feedback or feedback later is provided, 
			// so that it always writes to new file.
			var id = String.Format("sc:InferredFeedbackID-{0:MMddyyyy-HHmmss}", _strategy.GetCurrentDateTime());
			turtle.BeginInferredFeedbackEntry(id);
			// A follow-up date is only scheduled for Default feedback on a solution with inferred
			// feedback enabled.
			if (fixActionKnowledge != null && efeedback == InferredFeedbackType.Default && fixActionKnowledge.InferredFeedbackEnabled)
			{
				var nextDateTimeForFeedbackQuestion = _strategy.GetNextDateTimeForInferredFeedback(fixActionKnowledge);
				turtle.AddTimeComponent(TurtleComponent.AskForFeedbackOn, nextDateTimeForFeedbackQuestion);
			}
			turtle.AddComponent(TurtleComponent.Feedback, efeedback.ToString().ToLowerInvariant(), true);

			// With no solution the entry is left unfinished and is never passed to the strategy,
			// so nothing is written.
			if (fixActionKnowledge == null)
			{
				_logger.Error("SaveNewFeedback: Unexpected null fixActionKnowledge");
				return;
			}

			turtle.AddComponent(TurtleComponent.Solution, fixActionKnowledge.Id);
			turtle.AddComponent(TurtleComponent.Problem, problemKnowledge.Id);
			foreach (var symptomId in problemKnowledge.SymptomIds)
			{
				turtle.AddComponent(TurtleComponent.Symptom, symptomId);
			}
			// UTC time from the strategy; the file name itself uses local time.
			turtle.AddTimeStamp(_strategy.GetCurrentDateTime());
			turtle.EndEntry();

			_strategy.CommunicateFeedback(turtle, true);
		}

		/// <summary>
		/// Saves the feedback user provided to the local folder.
		/// </summary>
		/// <param name="efeedback">The feedback.</param>
		/// <param name="missingFeedback">The missing feedback.</param>
		/// <param name="fixActionKnowledge">The fix action knowledge.</param>
		/// <param name="problemKnowledge">The problem knowledge.</param>
		private void SaveFeedback(Feedback efeedback, MissingFeedbackKnowledge missingFeedback = null, FixActionKnowledge fixActionKnowledge = null, ProblemKnowledge problemKnowledge = null)
		{
			_logger.Trace(">> FeedbackProvider.SaveFeedback() [PRIVATE]");

			// Without a missing-feedback entry or a problem there is nothing to link the answer
			// to, so no entry is written and no metric is logged.
			if (missingFeedback == null && problemKnowledge == null)
			{
				_logger.Trace("<< FeedbackProvider.SaveFeedback() [PRIVATE]: No feedback file written out");
				return;
			}

			// If this is for a missing feedback...
			if (missingFeedback != null)
			{
				SaveMissingUserFeedback(efeedback, missingFeedback, fixActionKnowledge, problemKnowledge);
			}
			else
			{
				SaveNewFeedback(efeedback, fixActionKnowledge, problemKnowledge);
			}

			// Set when the feedback question is delayed. In that case the answer is not logged as
			// a resolution metric at this point.
			var isNotMetricEvent = false;

			//We only say that a solution has been found if Feedback feature was shown on UI
			//If the feature was enabled, but the delay time was not 0, we're not logging this as a resolution event.
			//A solution is only added to the metrics for AskMiteVel if the feedback is going to be shown to the user
			//AND if that feedback occurs at the same time that the solution is given to the user.
			if (fixActionKnowledge != null && missingFeedback == null)
			{
				if (fixActionKnowledge.UserFeedbackEnabled)
				{
					if (fixActionKnowledge.UserFeedbackDelay != 0)
					{
						isNotMetricEvent = true;
					}
				}
			}

			//If it's for a problem that has a version associated with it...
			if (!isNotMetricEvent && (problemKnowledge != null) && (problemKnowledge.UpdatedInVersion > 0)
				&& (fixActionKnowledge != null) && (!String.IsNullOrWhiteSpace(fixActionKnowledge.Id)))
			{
				//...record it in the logs...
				var solutionID = fixActionKnowledge.Id;
				// Any Feedback value not listed below is logged as IDontKnow.
				var userFeedback = FeedbackType.IDontKnow;
				switch (efeedback)
				{
					case Feedback.IDontKnow:
						userFeedback = FeedbackType.IDontKnow;
						break;
					case Feedback.No:
						userFeedback = FeedbackType.No;
						break;
					case Feedback.Unknown:
						userFeedback = FeedbackType.NotAnswered;
						break;
					case Feedback.Yes:
						userFeedback = FeedbackType.Yes;
						break;
				}

				SolutionFeedback.LogItem(new SolutionFeedback()
				{
					ProblemSetVersion = problemKnowledge.UpdatedInVersion,
					SolutionID = solutionID,
					Feedback = userFeedback
				});
			}

			_logger.Trace("<< FeedbackProvider.SaveFeedback() [PRIVATE]");
		}

		/// <summary>
		/// Creates a file from the feedback user provided.
		/// </summary>
		/// <param name="efeedback">The feedback.</param>
		/// <param name="fixActionKnowledge">The fix action knowledge.</param>
		/// <param name="problemKnowledge">The problem knowledge.</param>
		private void SaveNewFeedback(Feedback efeedback, FixActionKnowledge fixActionKnowledge, ProblemKnowledge problemKnowledge)
		{
			// Writes an entry for feedback given right after a solution was shown.
			var turtle = new TurtleBuilder();
			// Add timestamp to ID to avoid overwriting of files if solution is found
			// multiple times with no feedback or feedback later is provided, 
			// so that it always writes to new file.
			var id = String.Format("sc:FeedbackID-{0:MMddyyyy-HHmmss}", _strategy.GetCurrentDateTime());
			turtle.BeginUserFeedbackEntry(id);
			//Only add the AskForFeedbackOn if the "efeedback" is Feedback.Unknown. A true feedback shouldn't have this property
			//though it may occur.
			if (fixActionKnowledge != null && efeedback == Feedback.Unknown && fixActionKnowledge.UserFeedbackEnabled && fixActionKnowledge.UserFeedbackDelay != 0)
			{
				var nextDateTimeForFeedbackQuestion = _strategy.GetNextDateTimeForFeedbackQuestion(fixActionKnowledge);
				turtle.AddTimeComponent(TurtleComponent.AskForFeedbackOn, nextDateTimeForFeedbackQuestion);
			}

			turtle.AddComponent(TurtleComponent.Feedback, efeedback.ToString().ToLowerInvariant(), true);

			if (fixActionKnowledge == null)
			{
				_logger.Error("SaveNewFeedback: Unexpected null fixActionKnowledge");
				return;
			}

			turtle.AddComponent(TurtleComponent.Solution, fixActionKnowledge.Id);
			turtle.AddComponent(TurtleComponent.Problem, problemKnowledge.Id);
			foreach (var symptomId in problemKnowledge.SymptomIds)
			{
				turtle.AddComponent(TurtleComponent.Symptom, symptomId);
			}
			turtle.AddTimeStamp(_strategy.GetCurrentDateTime());
			// The two calls read the clock separately, so they can differ by a tick.
			turtle.AddFeedbackProvidedOn(_strategy.GetCurrentDateTime());
			turtle.EndEntry();
			_strategy.CommunicateFeedback(turtle);
		}

		/// <summary>
		/// Creates a file from the missing feedback user provided.
		/// </summary>
		/// <param name="efeedback">The feedback.</param>
		/// <param name="missingFeedback">The missing feedback.</param>
		/// <param name="fixActionKnowledge">The fix action knowledge.</param>
		/// <param name="problemKnowledge">The problem knowledge.</param>
		private void SaveMissingUserFeedback(Feedback efeedback, MissingFeedbackKnowledge missingFeedback, FixActionKnowledge fixActionKnowledge, ProblemKnowledge problemKnowledge)
		{
			// Rewrites a stored MissingFeedback entry as an UpdatedFeedback entry that carries the
			// user's answer.
			if (missingFeedback == null)
			{
				_logger.Error("missingFeedback is null in SameMissingUserFeedback.");
				return;
			}

			if (missingFeedback.Id == null)
			{
				_logger.Error("missingFeedback.Id is null in SameMissingUserFeedback.");
				return;
			}

			var turtle = new TurtleBuilder();
			var id = string.Empty;
			//We're replacing "sc:MissingFeedback" with "sc:UpdatedFeedback" to avoid duplicate ID names (file name problem)
			id = missingFeedback.Id.Replace("sc:MissingFeedback", "sc:UpdatedFeedback");
			turtle.BeginUpdatedFeedbackEntry(id);
			if (fixActionKnowledge != null && efeedback == Feedback.Unknown && fixActionKnowledge.UserFeedbackEnabled && fixActionKnowledge.UserFeedbackDelay != 0)
			{
				var nextDateTimeForFeedbackQuestion = _strategy.GetNextDateTimeForFeedbackQuestion(fixActionKnowledge);
				turtle.AddTimeComponent(TurtleComponent.AskForFeedbackOn, nextDateTimeForFeedbackQuestion);
			}

			turtle.AddComponent(TurtleComponent.Feedback, efeedback.ToString().ToLowerInvariant(), true);

			//Use the same timestamp as the old file.
			turtle.AddTimeStamp(DateTime.Parse(missingFeedback.TimeStamp));
			// Solution and problem come from the stored entry, not from the current knowledge
			// objects. Symptoms come from problemKnowledge when one is given.
			if (missingFeedback.Solution != null)
			{
				turtle.AddComponent(TurtleComponent.Solution, missingFeedback.Solution);
			}
			if (missingFeedback.Problem != null)
			{
				turtle.AddComponent(TurtleComponent.Problem, missingFeedback.Problem);
			}

			if (problemKnowledge != null)
			{
				foreach (var symptomId in problemKnowledge.SymptomIds)
				{
					turtle.AddComponent(TurtleComponent.Symptom, symptomId);
				}
			}

			turtle.AddFeedbackProvidedOn(_strategy.GetCurrentDateTime());
			turtle.EndEntry();

			_strategy.CommunicateFeedback(turtle);
		}
	}
}
