using System.Diagnostics;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Starts the Windows network diagnostics troubleshooter.
    /// </summary>
    internal static class WindowsNDMgr
    {
        public static bool LaunchWindowsNDUI()
        {
            try
            {
                // False when no new process is reported or the launch throws; the exception is
                // never passed on.
                return Process.Start("rundll32.exe", "ndfapi.dll,NdfRunDllDiagnoseIncident") != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
