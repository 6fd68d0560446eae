using System;
using System.IO;
using Solution.ServiceCore.Inferfaces;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using Solution.Types.Time;

namespace Solution.ServiceCore.Helpers
{
	public class FeedbackHelperFileStrategy : IFeedbackHelperStrategy
	{
		private readonly LoggerEx _logger = LoggerEx.Instance; 

		/// <summary>
		/// Write failures are logged and swallowed, so the caller is never told that nothing was
		/// saved.
		/// </summary>
		public void CommunicateFeedback(TurtleBuilder turtleBuilder, bool inferredFeedback = false)
		{
			var filename = string.Empty;
			if (inferredFeedback)
			{
				// Add timestamp to the end of file name to avoid overwriting of files if solution is found
				// multiple times with no feedback, so that it always writes to new file.
				filename = string.Format("inferred_feedback_{0:MMddyyyy_HHmmss}.ttl", DateTime.Now);
			}
			else
			{
				// Add timestamp to the end of file name to avoid overwriting of files if solution is found
				// multiple times with feedback given on one occassion but not another, so that it 
				// always writes to new file.
				filename = string.Format("feedback_{0:MMddyyyy_HHmmss}.ttl", DateTime.Now);
			}

			var pathname = Path.Combine(ConfigHelper.SymptomsFolder, filename);

			try
			{
				File.WriteAllText(pathname, turtleBuilder.ToString());
			}
			catch (Exception ex)
			{
				_logger.ErrorException(string.Format("   failed to write to file {0}!", pathname), ex);
			}
		}

		/// <summary>
		/// Gets the next date time for feedback question to the user based solution knowledge values.
		/// </summary>
		/// <param name="knowledge">The knowledge.</param>
		public DateTime GetNextDateTimeForFeedbackQuestion(FixActionKnowledge knowledge)
		{
			// Converts the solution's delay value and unit into a TimeSpan; an unrecognised unit
			// yields zero.
			TimeSpan delay = ScheduleHelper.CalculateTimespanDuration(knowledge.UserFeedbackDelay, knowledge.UserFeedbackDelayUnit);

			//Postpone asking the user for feedback for Yes/No questions
			var time = TestableTime.UtcNow.Add(delay);

			return time;
		}

		#region Implementation of IFeedbackHelperStrategy

		/// <summary>
		/// Same calculation as the user-feedback delay, but using the inferred-feedback delay
		/// settings.
		/// </summary>
		public DateTime GetNextDateTimeForInferredFeedback(FixActionKnowledge knowledge)
		{
			TimeSpan delay = ScheduleHelper.CalculateTimespanDuration(knowledge.InferredFeedbackDelay, knowledge.InferredFeedbackDelayUnit);

			
			var time = TestableTime.UtcNow.Add(delay);

			return time;
		}

		public DateTime GetCurrentDateTime()
		{
			return DateTime.UtcNow;
		}

		#endregion
	}
}
