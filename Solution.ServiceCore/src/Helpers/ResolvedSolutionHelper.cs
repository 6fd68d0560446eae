/*
 * Stores and loads one text file, UntilFoundSolution.ttl, in the knowledge store folder as UTF-8.
 * Both directions retry on IO errors, so a file briefly held elsewhere does not fail the call at
 * once.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Solution.Types.Logger;

namespace Solution.ServiceCore.Helpers
{
	public class ResolvedSolutionHelper
	{
		private readonly LoggerEx _logger = LoggerEx.Instance;
		private const string FILE_NAME = "UntilFoundSolution.ttl";

		public static void WriteStringToFile(string content)
		{
			var path = Path.Combine(ConfigHelper.KnowledgeStoreFolder, FILE_NAME);
			WriteStringToFile(path, content);
		}

		public static string ReadFileToString()
		{
			var content = string.Empty;
			var path = Path.Combine(ConfigHelper.KnowledgeStoreFolder, FILE_NAME);
			if (File.Exists(path))
			{
				for (var i = 1; i <= 10; ++i)
				{
					try
					{
						using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						{
							using (var streamReader = new StreamReader(fileStream, Encoding.UTF8))
							{
								content = streamReader.ReadToEnd();
							}
						}
					}
					catch (IOException ex)
					{
						LoggerEx.Instance.ErrorException(string.Format("Failed to read file {0}.", path), ex);
						// Together with the loop increment, each IOException advances the counter
						// by two, so attempts run at 1, 3, 5, 7 and 9, giving at most five tries
						// 150 ms apart. Any other exception is logged and ends the loop through
						// break.
						++i;
						Thread.Sleep(150);
						continue;
					}
					catch (Exception ex)
					{
						LoggerEx.Instance.ErrorException(string.Format("UNABLE TO READ FILE {0}!", path), ex);
					}
					break;
				}
			}
			return content;
		}

		private static void WriteStringToFile(string filePath, string content)
		{
			for (var i = 1; i <= 10; ++i)
			{
				try
				{
					// FileMode.Create truncates an existing file, and FileShare.ReadWrite lets
					// other handles use it meanwhile. Retries follow the same five-try pattern as
					// reading, and after the last failure only the log records it.
					using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
					{
						using (var streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
						{
							streamWriter.Write(content);
						}
					}
				}
				catch (IOException ex)
				{
					LoggerEx.Instance.ErrorException(string.Format("Failed to write file {0}.", filePath), ex);
					++i;
					Thread.Sleep(150);
					continue;
				}
				catch (Exception ex)
				{
					LoggerEx.Instance.ErrorException(string.Format("UNABLE TO WRITE FILE {0}!", filePath), ex);
				}
				break;
			}
		}
	}
}
