/*
 * Static helpers for the message XML file. DecryptFile reads a file as UTF-8 text and returns what
 * Aes.DecryptString produces for it. EncrypteFile encrypts a file in place and, when encryption
 * fails, replaces it with a template copied from the program-files folder.
 */
using System.IO;
using System.Text;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;

namespace MessageBL
{
    class Utilities
    {
        public static string DecryptFile(string filePathName)
        {
            string result = string.Empty;

            try
            {
                StreamReader reader = new StreamReader(filePathName, Encoding.UTF8);
                Aes.DecryptString(reader.ReadToEnd(), ref result);
                reader.Close();
            }
            catch
            {
                // Any error, including a missing file, yields an empty string, which callers such
                // as DeployMessageXml meet as unparseable XML.
                result = string.Empty;
            }

            return result;
        }

        //获取解码后的XML文件，并做加密处理
        public static bool EncrypteFile(string filePathName)
        {
            bool result = false;
            if (!Aes.EncryptFile(filePathName, filePathName, Encoding.UTF8))
            {
                try
                {
                    // If the template copy fails after the delete, no file remains at the path,
                    // and the exception is absorbed here.
                    if (File.Exists(filePathName))
                    {
                        FileInfo info = new FileInfo(filePathName);
                        info.Delete();
                        string tempMessageXml = VCPathManager.VCProgramFilesPath + _tempMessageXml;
                        File.Copy(tempMessageXml, filePathName);
                    }
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        private const string _tempMessageXml = "MessageTemp.xml";
    }
}
