using System.IO;

namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    ///     SymptomFolderFileHelper is used to specifically write content to the symptom folder as a symptom file.
    /// </summary>
    public class SymptomFolderFileHelper : BaseFileHelper
    {
        /// <summary>
        ///     Writes the content to the symptom file located in the symptom folder. If the file exists, it
        ///     will be overwritten.
        /// </summary>
        /// <param name="filename">Symptom filename</param>
        /// <param name="content">The content to be written to the symptom file</param>
        public static void WriteFileToSymptomsFolder(string filename, string content)
        {
            // If filename is an absolute path, Path.Combine returns it unchanged and the symptoms
            // folder is ignored.
            var filePath = Path.Combine(ConfigHelper.SymptomsFolder, filename);

            // Writes the file - overwriting the file if it already exists
            WriteStringToFile(filePath, content);
        }
    }
}
