/*
 * Appends a timestamped line with a function name and exception message to a log file in the
 * current directory, first writing a version header line when the file does not exist yet.
 */
using System;

namespace DrasaRio
{
	[Microsoft.VisualBasic.CompilerServices.StandardModule]
	internal sealed class CommonFunctions
	{
		public static void LogExceptionToFile(string functionName, string exceptionMsg)
		{
			string currDir = My.MyProject.Computer.FileSystem.CurrentDirectory;
			bool fileExists = default(bool);
			string fileName = currDir + "\\SeaTools.log";
			string logMsg = default(string);
			string timeStamp = default(string);

			// Any failure while checking or writing is swallowed, so the caller never sees an
			// exception from logging.
			try
			{
				fileExists = My.MyProject.Computer.FileSystem.FileExists(fileName);

				if (!fileExists)
				{
					// Passing false creates the file; the next two calls append, so the header
					// forms one line.
					My.MyProject.Computer.FileSystem.WriteAllText(fileName, "--------------- SeaTools for Windows v", false);
					My.MyProject.Computer.FileSystem.WriteAllText(fileName, My.MyProject.Application.Info.Version.ToString(), true);
					My.MyProject.Computer.FileSystem.WriteAllText(fileName, " ---------------\r\n", true);
				}

				timeStamp = "[" + DateTime.Now.ToString() + "]: ";

				logMsg = timeStamp + functionName + ": " + exceptionMsg;

				My.MyProject.Computer.FileSystem.WriteAllText(fileName, logMsg + "\r\n", true);
			}
			catch (Exception)
			{
			}
		}
	}
}
