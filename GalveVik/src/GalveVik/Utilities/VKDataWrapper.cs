using System.IO;
using System.IO.Compression;
using System.Text;

namespace GalveVik.Utilities
{
    /// <summary>
    /// The VK data file format of the KT aggregates (.dat): the UTF-8 text, GZip-compressed.
    /// </summary>
    public static class VKDataWrapper
    {
        /// <summary>
        /// content is empty when the file is missing or not in the VK format.
        /// </summary>
        public static void ReadDataFile(string fileName, ref string content)
        {
            try
            {
                using (FileStream file = File.OpenRead(fileName))
                using (GZipStream zip = new GZipStream(file, CompressionMode.Decompress))
                using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
                {
                    content = reader.ReadToEnd();
                }
            }
            catch
            {
                content = string.Empty;
            }
        }

        /// <summary>
        /// Replaces the file; on failure no file is left behind.
        /// </summary>
        public static void WriteDataFile(string fileName, string content)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                using (FileStream file = File.Create(fileName))
                using (GZipStream zip = new GZipStream(file, CompressionMode.Compress))
                using (StreamWriter writer = new StreamWriter(zip, new UTF8Encoding(false)))
                {
                    writer.Write(content);
                }
            }
            catch
            {
                CommonFunc.DeleteFile(fileName);
            }
        }
    }
}
