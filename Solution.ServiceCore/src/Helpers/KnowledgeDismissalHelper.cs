using System;
using Solution.Types.Time;

namespace Solution.ServiceCore.Helpers
{
	public class KnowledgeDismissalHelper
	{
		public static void DismissEntity(string problemId)
		{
			var filename = GenerateDismissalFilename();

			var content = GetCreateDismissalEntry(problemId);

			SymptomFolderFileHelper.WriteFileToSymptomsFolder(filename, content);
		}

		/// <summary>
		/// Generates the name of the dismissal filename.
		/// </summary>
		private static string GenerateDismissalFilename()
		{
			// We need to add time stamp to the file name in order to differentiate files if user answers 
			// Ask MiteVel again few times until resolution.
			var filename = string.Format("Dismissal_{0:MMddyyyy-HHmmss}.ttl", TestableTime.Now);
			return filename;
		}

		/// <summary>
		/// Gets the create dismissal entry.
		/// </summary>
		/// <param name="problemId">The problem id.</param>
		public static string GetCreateDismissalEntry(string problemId)
		{
			var id = string.Format("{0}Dismissal", problemId);

			var turtleBuilder = new TurtleBuilder();
			turtleBuilder.BeginDismissalEntry(id);
			turtleBuilder.AddComponent(TurtleComponent.Problem, problemId);
			turtleBuilder.AddTimeStamp();
			turtleBuilder.EndEntry();

			return turtleBuilder.ToString();
		}

		/// <summary>
		/// Clears the dismissal.
		/// </summary>
		/// <param name="problemId">The problem id.</param>
		public static void ClearDismissal(string problemId)
		{
			var filename = GenerateClearDismissalsFilename();

			var content = GetClearDismissalsTurtle(problemId);

			SymptomFolderFileHelper.WriteFileToSymptomsFolder(filename, content);
		}

		/// <summary>
		/// Generates the name of the clear dismissal files.
		/// </summary>
		private static string GenerateClearDismissalsFilename()
		{
			// We need to add time stamp to the file name in order to differentiate files if user asks for clear dismissal files
			// few times.
			var filename = string.Format("ClearDismissals_{0:MMddyyyy-HHmmss}.ttl", TestableTime.Now);
			return filename;
		}

		/// <summary>
		/// Gets the clear dismissals content.
		/// </summary>
		public static string GetClearDismissalsTurtle(string problemId)
		{
			var turtleBuilder = new TurtleBuilder();
			turtleBuilder.BeginClearDismissalEntry();

			if (!String.IsNullOrWhiteSpace(problemId))
			{
				turtleBuilder.AddComponent(TurtleComponent.Problem, problemId);
			}

		    turtleBuilder.AddTimeStamp();
			turtleBuilder.EndEntry();

			return turtleBuilder.ToString();
		}
	}
}
