namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    ///     The UserContextFileHelper is specifically used when reading/writing user context from/to its file, that is
    ///     located in the defined user context folder.
    /// </summary>
    public class UserContextFileHelper : BaseFileHelper
    {
        public static void WriteContext(string content) 
        {
            // Because the user context is XML that gives us info on country/language, 
            // we don't want people messing with it until we figure out how to absolutely
            // make invalid changes out, and the localization stuff doesn't explode...
            var filename = ConfigHelper.UserContextFullPath;
            // The path is read from ConfigHelper on every call, so a changed setting takes effect
            // on the next write.
            CryptFileHelper.WriteFile(filename, content);
        }

        public static string ReadContext()
        { 
            return CryptFileHelper.ReadFile(ConfigHelper.UserContextFullPath);
        }
        /// <summary>
        /// Read-only access to user context file path
        /// </summary>
        public static string UserContextFilePath => ConfigHelper.UserContextFullPath;
    }
}
