using System.IO;

namespace GalveVik.Utilities
{
    /// <summary>
    /// Reads a raw VT data file written by the collectors (tab-separated text, CRLF lines, a
    /// header line first).
    /// </summary>
    public static class ReadVTRawData
    {
        /// <summary>
        /// fileContent is empty when the file is missing or cannot be read.
        /// </summary>
        public static void ReadRawData(string fileName, ref string fileContent)
        {
            try
            {
                fileContent = File.ReadAllText(fileName);
            }
            catch
            {
                fileContent = string.Empty;
            }
        }
    }
}
