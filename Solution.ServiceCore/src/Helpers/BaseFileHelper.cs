/*
 * Static file utilities for derived helpers. Reads and writes are retried when the file is locked,
 * and deletes log failures instead of throwing. Reading and writing make up to ten attempts, pause
 * 150 ms after each IOException and stop at the first success or other error. Every method logs
 * through the shared logger and reports failure only through its return value or not at all.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Solution.Types.Logger;

namespace Solution.ServiceCore.Helpers
{
    public abstract class BaseFileHelper
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected static string ReadFileToString(string filePath)
        {
            string ret = String.Empty;
            // A missing file, or a read that fails on every attempt, yields an empty string rather
            // than null.
            if (File.Exists(filePath))
            {
                // Try opening the file up to 10 times in case it is not unlocked yet.
                for (int i = 1; i < 11; i++)
                {
                    try
                    {
                        // FileShare.ReadWrite lets the read succeed while another process still
                        // holds the file open for writing.
                        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (var streamReader = new StreamReader(fileStream, Encoding.UTF8))
                            {
                                ret = streamReader.ReadToEnd();
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        // Might be in use, briefly pause and then try again.
                        LoggerEx.Instance.ErrorException(String.Format("Failed to read file {0}. Try {1} of 10", filePath, i), ex);
                        Thread.Sleep(150);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        LoggerEx.Instance.ErrorException(string.Format("UNABLE TO READ FILE {0}!", filePath), ex);
                    }
                    // Reached after a successful read or a non-IO failure and stops further
                    // attempts.
                    break;
                }
            }
            return ret;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        protected static void WriteStringToFile(string filePath, string content)
        {
            // Try writing the file up to 10 times in case it is not unlocked yet.
            for (int i = 1; i < 11; i++)
            {

                try
                {
                    // FileMode.Create makes a new file or truncates an existing one, so the
                    // previous content is fully replaced.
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
                    // Might be in use, briefly pause and then try again.
                    LoggerEx.Instance.ErrorException(String.Format("Failed to write file {0}. Try {1} of 10", filePath, i), ex);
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

        /// <summary>
        /// Missing files are ignored, and delete errors are logged and not thrown.
        /// </summary>
        public static void DeleteFile(string fullFilePath)
        {
            try
            {
                if (File.Exists(fullFilePath))
                {
                    File.Delete(fullFilePath);
                }
            }
            catch (Exception ex)
            {
                LoggerEx.Instance.ErrorException(String.Format("Failed to delete file {0}. ", fullFilePath), ex);
            }
        }


        /// <summary>
        /// Directory.Delete with recursive false fails on a non-empty directory. That failure is
        /// logged like any other.
        /// </summary>
        public static void DeleteDorectory(string fullDirectoryPath, bool recursive)
        {
            try
            {
                if (Directory.Exists(fullDirectoryPath))
                {
                    Directory.Delete(fullDirectoryPath, recursive);
                }


            }
            catch (Exception ex)
            {
                LoggerEx.Instance.ErrorException(String.Format("Failed to delete directory {0}. ", fullDirectoryPath), ex);
            }
        }

        /// <summary>
        /// matchString serves both as the Directory.GetFiles search pattern and as a regular
        /// expression, so a file is deleted only if it satisfies both. The result is false only
        /// when an exception escapes, such as an invalid pattern. Failures on individual files are
        /// logged by DeleteFile and still return true.
        /// </summary>
        public static bool DeleteFileByRegex(string matchString, string folderName)
        {
            bool success = true;
            try
            {
                Regex objRegex = new Regex(matchString);
                if (Directory.Exists(folderName))
                {
                    string[] files = Directory.GetFiles(folderName, matchString);
                    foreach (string file in files)
                    {
                        FileInfo fi = new FileInfo(file);
                        string fileName = fi.Name;
                        if (objRegex.IsMatch(fileName))
                            DeleteFile(file);
                    }
                }

            }
            catch
            {
                success = false;
            }

            return success;
        }
    }
}
