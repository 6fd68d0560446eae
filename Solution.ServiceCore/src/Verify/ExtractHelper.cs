using System.IO;

namespace Solution.ServiceCore.Verify
{
    /// <summary>
    /// Authenticode check of a knowledge package or script; a temporary copy is deleted after the
    /// check when deleteFile is set.
    /// </summary>
    public class ExtractHelper
    {
        public static bool VerifyDigitalSignature(string fileName, bool deleteFile)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return false;

            bool verified = VerifyTrustWrapper.WinVerifyTrust(fileName);

            if (deleteFile)
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (IOException)
                {
                }
            }
            return verified;
        }
    }
}
