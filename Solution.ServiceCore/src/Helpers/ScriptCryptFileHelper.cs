using System;
using System.IO;
using System.Text;
using System.Threading;
using Solution.Types.Logger;
using MiteVel.Utilities.KeyUtilities;

namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    ///     ScriptCryptFileHelper provides simple mechanisms for encyrpted reading/writing of small (AKA XML) text files
    ///     and temp ps1 files.
    ///     THIS VERSION is especially about the need to read and write files that are scripts during installation per the
    ///     CryptFileHelper
    /// </summary>
    public class ScriptCryptFileHelper : BaseFileHelper
    {
        /// <summary>
        ///     Reads the specified file (using AES encrypt/decrypt tool).
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>a string or null</returns>
        public static string ReadFile(string filename)
        {
            // A missing file comes back from ReadFileToString as an empty string, and so does a
            // file that still fails after ten locked retries. Callers therefore get "" and not
            // null in both cases.
            var content = ReadFileToString(filename);

            // Empty or whitespace-only content is returned as it is, without any decryption
            // attempt.
            if (string.IsNullOrWhiteSpace(content))
            {
                return content;
            }

            // The result is null only when decryption fails and the registry does not allow plain
            // text. Callers can use null to tell "unreadable" apart from "empty".
            try
            {
                Aes aes = new Aes();
                string decValue = aes.Decrypt(content);
                return decValue;
            }
            catch (Exception exception)
            {
                LoggerEx.Instance.ErrorException(string.Format("Failed to decode content of {0}", filename), exception);

                // If-and-only-if registry indicates we will allow decrypted files,
                // allow it.
                if (RegistryHelper.AllowDecrypted())
                {
                    // This is the counterpart of the plain-text branch in WriteFile. A file
                    // written in plain-text mode is read back unchanged here.
                    return content;
                }
            }

            return null;
        }

        /// <summary>
        ///     Writes the specified filename (using AES encrypt/decrypt tool).
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="content">The content.</param>
        public static void WriteFile(string filename, string content)
        {
            // If I have been forced into plain text mode, let me write that way...
            if (RegistryHelper.AllowDecrypted())
            {
                // In plain-text mode the content is written without encryption. ReadFile accepts
                // such a file only while the same registry setting is on.
                WriteStringToFile(filename, content);
                return;
            }

            // If encryption throws, the error is only logged. Nothing is written, so any earlier
            // file at this path stays as it was.
            try
            {
                Aes aes = new Aes();
                string strKey = aes.Encrypt(content);
                WriteStringToFile(filename, strKey);
            }
            catch (Exception exception)
            {
                LoggerEx.Instance.ErrorException(string.Format("Failed to encode content to {0}", filename), exception);
            }
        }

        /// <summary>
        ///     Create a temp ps1 file to specified backup folder
        /// </summary>
        /// <param name="sFileName">The filename.</param>
        /// <param name="content">The content.</param>
        /// <param name="download">if set to <c>true</c> [download].</param>
        /// <returns>the specific ps1 file path</returns>
        public static string GetSignatureFile(string sFileName, string content, bool download = false)
        {
            // The result is empty for a null or empty name or content, for a name without ".ps1",
            // and for any exception. Callers must check for an empty path.
            string sResult = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(sFileName) && !string.IsNullOrEmpty(content))
                {
                    FileInfo fileInfo = new FileInfo(sFileName);
                    string strMid = "TMP";
                    if (download)
                    {
                        strMid = "DLTMP";
                    }

                    // The match is case-sensitive, so a name like "Fix.PS1" produces no file and
                    // an empty result.
                    if (fileInfo.Name.IndexOf(".ps1") != -1)
                    {
                        // The name is cut at the first ".ps1". For example, "C:\scripts\Fix.ps1"
                        // becomes "<temp>\FixTMP.ps1", or "FixDLTMP.ps1" when download is set.
                        string sName =
                            fileInfo.Name.Substring(0, fileInfo.Name.IndexOf(".ps1"));

                        string strNewFileName = sName + strMid;
                        // The extension comes from FileInfo, not from the match, so "a.ps1.txt"
                        // yields "aTMP.txt".
                        string strExtension = fileInfo.Extension;
                        string strTempDir = Path.GetTempPath();
                        sResult = Path.Combine(strTempDir, strNewFileName + strExtension);

                        // Any earlier temp file with this name is removed first. The script is
                        // then written in plain text, unlike WriteFile.
                        BaseFileHelper.DeleteFile(sResult);
                        WriteStringToFile(sResult, content);
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerEx.Instance.ErrorException(
                    string.Format("ScriptCryptFileHelper - Failed to generate the temp ps1 file of {0}", sFileName), exception);
                sResult = string.Empty;
            }

            return sResult;
        }

        /// <summary>
        ///     Reads the file to string.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        protected static string ReadFileToString(string filePath)
        {
            string remValue = string.Empty;

            // A missing file is not an error here and returns an empty string.
            if (File.Exists(filePath))
            {
                // Only IOException is retried, for up to 10 tries with 150 ms between them. Ten
                // failures add up to about 1.5 s of waiting and end with an empty string.
                for (int tryCount = 1; tryCount < 11; tryCount++)
                {
                    try
                    {
                        // FileShare.ReadWrite lets the read succeed while another handle keeps the
                        // file open for writing.
                        using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (var buffer = new StreamReader(fs, Encoding.UTF8))
                            {
                                remValue = buffer.ReadToEnd();
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        // If we get an indication that the file is locked, we want to retry...
                        LoggerEx.Instance.ErrorException(
                            string.Format(" ScriptCryptFileHelper - Failed to read file {0}. Try {1} of 10", filePath,
                                tryCount), ex);
                        Thread.Sleep(150);
                        continue;
                    }
                    catch (Exception ex)
                    {
                        LoggerEx.Instance.ErrorException(
                            string.Format("ScriptCryptFileHelper - UNABLE TO READ FILE {0}!", filePath), ex);
                    }
                    // Any other exception ends the loop at once, without a retry.
                    break;
                }
            }

            return remValue;
        }

        private static void WriteStringToFile(string filePath, string content)
        {
            // Up to 10 tries are made with 150 ms between them, and the same retry rules apply as
            // for reading. If every try fails, the caller is not told; only the log shows it.
            for (int tryCount = 1; tryCount < 11; tryCount++)
            {
                try
                {
                    // FileMode.Create truncates an existing file, so the content always replaces
                    // the whole file.
                    using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (var buffer = new StreamWriter(fs, Encoding.UTF8))
                        {
                            buffer.Write(content);
                        }
                    }
                }
                catch (IOException ex)
                {
                    // If we see a file is locked, we try retyring...
                    LoggerEx.Instance.ErrorException(
                        string.Format("ScriptCryptFileHelper - Failed to write file {0}. Try {1} of 10", filePath, tryCount), ex);
                    Thread.Sleep(150);
                    continue;
                }
                catch (Exception ex)
                {
                    LoggerEx.Instance.ErrorException(
                        string.Format("ScriptCryptFileHelper - UNABLE TO WRITE FILE {0}!", filePath), ex);
                }

                break;
            }
        }
    }
}
