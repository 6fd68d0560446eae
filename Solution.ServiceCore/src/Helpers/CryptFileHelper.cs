/*
 * Reads and writes text files through the AES helper and falls back to plain text when the
 * registry flag allows unencrypted content. Reading decrypts what BaseFileHelper returns, and
 * writing encrypts before handing the result to BaseFileHelper. When the flag is set, writes store
 * plain text, so reads then depend on the same flag to return it.
 */
using System;
using Solution.Types.Logger;
using MiteVel.Utilities.KeyUtilities;

namespace Solution.ServiceCore.Helpers
{
    public class CryptFileHelper : BaseFileHelper
    {
        public static string ReadFile(string filename)
        {
            LoggerEx logger = LoggerEx.Instance;

            string content = ReadFileToString(filename);
            // A missing or empty file reads as an empty string, which is returned without any
            // decryption attempt.
            if (String.IsNullOrWhiteSpace(content))
            {
                return content; // file empty or does not exist
            }

            try
            {
                var cypto = new Aes();
                string decoded = cypto.Decrypt(content);
                return decoded;
            }
            catch (Exception ex)
            {
                logger.ErrorException(String.Format("Failed to decode content of {0}", filename), ex);
                if (RegistryHelper.AllowDecrypted())
                {
                    return content; // content is not encrypted
                }
            }

            return null; // content is either "encrypted" but the decryption failed or is not encrypted at all but flag to allow unencrypted content is not set
        }

        public static void WriteFile(string filename, string content)
        {
            LoggerEx logger = LoggerEx.Instance;

            // With the flag set, content is stored unencrypted and encryption is skipped entirely.
            if (RegistryHelper.AllowDecrypted())
            {
                WriteStringToFile(filename, content);
                return;
            }

            try
            {
                var cypto = new Aes();
                string encoded = cypto.Encrypt(content);
                WriteStringToFile(filename, encoded);
                return;
            }
            catch (Exception ex)
            {
                logger.ErrorException(String.Format("Failed to encode content to {0}", filename), ex);
            }
        }

    }
}
