/*
 * Decrypts an encrypted file to a temporary copy under ProgramData and deletes such copies.
 * Failures either give an empty path or are ignored.
 */
using System;
using MiteVel.Utilities.KeyUtilities;
using System.IO;
using MiteVel.Utilities.VCUtilities.KnownPath;

namespace MiteVel.Utilities.VCUtilities.FileSecurity
{
    public class FileSecurityManager
    {
        public string GetDecryptFilePath(string cryptFilePath)
        {
            string deCryptFilePath = string.Empty;
            KnownPathManager knownPathManager = new KnownPathManager();
            // The name is cut at its first dot and the extension is taken from the last one. For
            // example, "data.v1.xml" becomes "data_tmp.xml" in the fixed folder under ProgramData.
            FileInfo fileInfo = new FileInfo(cryptFilePath);

            //Saving file in ProgramData
            deCryptFilePath = Path.Combine(knownPathManager.GetKnownPath(KnownPathManager.PathEnum.ProgramData) +
                                                    "\\Sony Corporation\\PELVOVAN Care", fileInfo.Name.Split('.')[0] 
                                                    + "_tmp" + fileInfo.Extension);

            try
            {
                // Any exception makes the method return an empty string, so an empty result
                // signals failure.
                Aes.DecryptFile(cryptFilePath, deCryptFilePath);
            }
            catch (Exception)
            {
                deCryptFilePath = string.Empty;
            }

            return deCryptFilePath;
        }

        public void DeleteDecryptFile(string cryptFilePath)
        {
            try
            {
                // Deletes the path it is given and swallows every exception. File.Delete does not
                // fail when the file is missing.
                File.Delete(cryptFilePath);
            }catch(Exception)
            {

            }
        }
    }
}
