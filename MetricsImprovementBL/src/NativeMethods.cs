/*
 * Writes a byte array to a file, creating or truncating it, with no sharing while the stream is
 * open.
 */
namespace MetricsImprovementBL
{
    using System.IO;

    internal static class NativeMethods
    {
        internal static void CreateAndWriteFile(byte[] data, string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
