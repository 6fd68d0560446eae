/*
 * Reads and writes the per-language knowledge store file in the configured knowledge store folder.
 * Reading goes through a signed cab: the cab's signature is checked, the cab is expanded into the
 * temp folder, and the extracted .ttl is read with CryptFileHelper. The temp copies are deleted
 * afterwards whatever the outcome. Writing skips the cab and writes the .ttl directly.
 */
using System;
using MiteVel.Utilities.KeyUtilities;
using System.IO;
using Solution.ServiceCore.Verify;

namespace Solution.ServiceCore.Helpers
{
	public class KnowledgeStoreFileHelper : BaseFileHelper
	{
		private static readonly object _unzipLocker = new object();

		public static string ReadContent(string language)
		{
			// One shared lock serialises reads, because every call expands into and then cleans
			// the same temp folder; without it one call could delete another call's extracted file
			// before it is read.
			lock (_unzipLocker)
			{
				var retVal = String.Empty;

			    try
			    {
			        string cabPath = FullCabFilePath(language);
			        string tempPath = FullTempFilePath(language);
			        if (File.Exists(cabPath))
			        {
			            // Expansion is attempted only for a cab whose signature verifies;
			            // otherwise the result stays empty and only a diagnostic line is logged.
			            if (ExtractHelper.VerifyDigitalSignature(cabPath,false))
			            {
			                string arguments =
			                    string.Format("-r \"{0}\" \"{1}\"", cabPath, ConfigHelper.TempKnowledgeStoreFolder);

			                ExtractPackageHelper.ExtractPackage("expand",
			                    arguments, ConfigHelper.KnowledgeStoreFolder, true);
			                    

			                if (File.Exists(tempPath))
			                {
			                    retVal = CryptFileHelper.ReadFile(tempPath);
			                    // Returning here still runs the finally block, so the extracted
			                    // plain file is removed before the content reaches the caller.
			                    return retVal;
			                }
			                else
			                {
			                    if (Types.Logger.LoggerEx.Instance != null)
			                    {
			                        var message = string.Format("KnowledgeStoreFileHelper - failed to expand {0}", cabPath);
			                        Types.Logger.LoggerEx.Instance.DiagnosticRuntimeLog(message);
			                    }
			                }
			            }
			            else
			            {
			                if (Types.Logger.LoggerEx.Instance != null)
			                {
			                    var message = string.Format("KnowledgeStoreFileHelper - {0} has no signature",
			                        cabPath);
			                    Types.Logger.LoggerEx.Instance.DiagnosticRuntimeLog(message);
			                }
			            }

			        }
			    }
			    catch
			    {
			        // Any failure while checking, expanding or reading yields an empty string
			        // rather than an exception.
			        retVal = String.Empty;
			    }
			    finally
			    {
			        DeleteTempKnowledgeStore(language);
			    }
			    return retVal;
			}
		}

		public static string FullFilePath(string language)
		{
			var folder = ConfigHelper.KnowledgeStoreFolder;
			var filename = string.Format("KnowledgeStore.{0}.ttl", language);


			return Path.Combine(folder, filename);
		}

		/// <summary>
		/// For language "en" this gives KnowledgeStore.en.cab under the knowledge store folder,
		/// while FullTempFilePath gives KnowledgeStore.en.ttl under the temp folder, which is the
		/// path ReadContent checks after expanding.
		/// </summary>
		public static string FullCabFilePath(string language)
		{
			var folder = ConfigHelper.KnowledgeStoreFolder;
			var filename = string.Format("KnowledgeStore.{0}.cab", language);


			return Path.Combine(folder, filename);
		}

		public static string FullTempFilePath(string language)
		{
			var folder = ConfigHelper.TempKnowledgeStoreFolder;
			var filename = string.Format("KnowledgeStore.{0}.ttl", language);


			return Path.Combine(folder, filename);
		}

		public static void WriteContent(string language, string contents)
		{
			var path = FullFilePath(language);
			CryptFileHelper.WriteFile(path, contents);
		}

		private static void DeleteTempKnowledgeStore(string language)
		{
			string path = FullTempFilePath(language);
			DeleteFile(path);
			DeleteFileByRegex(@"KnowledgeStore.*.ttl", ConfigHelper.TempKnowledgeStoreFolder);
		}
	}
}
