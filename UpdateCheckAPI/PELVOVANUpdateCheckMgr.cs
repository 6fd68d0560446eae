using System.IO;
using Microsoft.Win32;

namespace UpdateCheckAPI
{
    /// <summary>
    /// Tells whether the update application's automation server is registered and present, so it
    /// can be launched.
    /// </summary>
    public static class PELVOVANUpdateCheckMgr
    {
        private const string UPDATE_APP_CLSID = @"CLSID\{FF400668-95B6-41CA-922E-125E5482B0B7}\LocalServer32";

        public static bool LaunchPELVOVANUpdateAppIsEnbale()
        {
            try
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(UPDATE_APP_CLSID))
                {
                    if (key == null)
                        return false;
                    string server = key.GetValue(string.Empty) as string;
                    return !string.IsNullOrEmpty(server) && File.Exists(server.Trim('"'));
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
