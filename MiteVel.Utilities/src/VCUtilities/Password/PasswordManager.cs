namespace MiteVel.Utilities.VCUtilities.Password
{
    using System;
    using System.IO;

    /// <summary>
    /// Password manager class.
    /// </summary>
    public class PasswordManager
    {
        #region Public Method

        /// <summary>
        /// Get Database Password
        /// </summary>
        /// <returns>Database Password</returns>
        public static String GetDatabasePassword()
        {
            // This stays the empty string on any failure, so callers cannot tell a missing or
            // unreadable file apart from an empty password.
            String strKey = String.Empty;

            // The folder is resolved through KnownPathManager on every call. Nothing is cached
            // between calls.
            KnownPath.KnownPathManager knownPathManager = new KnownPath.KnownPathManager();

            // Get password file path.
            String programDataPath = knownPathManager.GetKnownPath(KnownPath.KnownPathManager.PathEnum.ProgramData);

            // The subfolder and file name are fixed here. Moving the data file requires changing
            // this literal.
            String filePath = programDataPath + @"\Sony Corporation\PELVOVAN Care\databaseCrypt.dat";

            VCUtilities.FileSecurity.FileSecurityManager fileSecurity = new FileSecurity.FileSecurityManager();

            // Decryption writes the plain text to a separate file. That file is read and then
            // removed in this order, so the password is only in memory when the method returns.
            try
            {
                // Get temp file path.
                String tempFilePath = fileSecurity.GetDecryptFilePath(filePath);

                // Read key.
                using (StreamReader passFile = File.OpenText(tempFilePath))
                {
                    // The whole file is returned as one string, including any trailing newline,
                    // because nothing is trimmed.
                    strKey = passFile.ReadToEnd();
                }

                fileSecurity.DeleteDecryptFile(tempFilePath);
            }
            catch (Exception)
            {
                // In case of exception, do nothing.
            }

            // Any exception raised while getting the path, decrypting, reading or deleting is
            // swallowed. The result is then whatever had been read before the failure, or empty.
            return strKey;
        }

        /// <summary>
        /// Get Network Password
        /// </summary>
        /// <returns>Network Password</returns>
        public static String GetNetworkPassword()
        {
            String strKey = String.Empty;

            KnownPath.KnownPathManager knownPathManager = new KnownPath.KnownPathManager();

            // Get password file path.
            String programDataPath = knownPathManager.GetKnownPath(KnownPath.KnownPathManager.PathEnum.ProgramData);

            // Same steps as the database password, but this reads networkCrypt.dat from the same
            // folder.
            String filePath = programDataPath + @"\Sony Corporation\PELVOVAN Care\networkCrypt.dat";

            VCUtilities.FileSecurity.FileSecurityManager fileSecurity = new FileSecurity.FileSecurityManager();

            try
            {
                // Get temp file path.
                String tempFilePath = fileSecurity.GetDecryptFilePath(filePath);

                // Read key.
                using (StreamReader passFile = File.OpenText(tempFilePath))
                {
                    // As in the database method, the file is read whole and not trimmed.
                    strKey = passFile.ReadToEnd();
                }

                fileSecurity.DeleteDecryptFile(tempFilePath);
            }
            catch (Exception)
            {
                // In case of exception, do nothing.
            }

            // Returns the empty string whenever any step inside the try block throws.
            return strKey;
        }
        #endregion
    }
}
