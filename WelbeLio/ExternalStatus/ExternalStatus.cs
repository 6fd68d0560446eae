using System;
using System.IO;

namespace WelbeLio.ExternalStatus
{
    /// <summary>
    /// Marks, for every process of the suite, that a module has launched an external program and
    /// waits for it. The mark is a file in the common application data folder.
    /// </summary>
    public static class ExternalStatus
    {
        private static string FlagFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WelbeLio", "ExternalEXELaunched.flag"); }
        }

        public static void SetExternalFlag(bool launched)
        {
            try
            {
                if (launched)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FlagFile));
                    File.WriteAllText(FlagFile, string.Empty);
                }
                else if (File.Exists(FlagFile))
                {
                    File.Delete(FlagFile);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        public static bool IsExternalEXELaunched()
        {
            return File.Exists(FlagFile);
        }
    }
}
