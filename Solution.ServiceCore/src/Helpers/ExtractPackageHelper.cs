/*
 * Starts an external command in a hidden window with the given arguments and working directory. It
 * can wait for the process to exit, and any failure is silently ignored.
 */
using System;
using System.Diagnostics;

namespace Solution.ServiceCore.Helpers
{
    public class ExtractPackageHelper
    {
        public static void ExtractPackage(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            try
            {
                using (var process = new Process())
                {
                    // An empty or null startupPath falls back to the current directory.
                    // CreateNoWindow only takes effect because UseShellExecute is false.
                    var startInfo = new ProcessStartInfo(command)
                    {
                        WorkingDirectory = (String.IsNullOrEmpty(startupPath) ? Environment.CurrentDirectory : startupPath),
                        Arguments = cmdLine,
                        UseShellExecute = false,
                        RedirectStandardOutput = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                    };

                    process.StartInfo = startInfo;
                    process.Start();

                    // Without waiting, the method returns right after the start. Disposing the
                    // Process object releases its handle but does not stop the child.
                    if (waitForWindow)
                    {
                        process.WaitForExit();
                    }
                }
            }
            catch
            {
                // do nothing.. just swallow..
            }
        }
    }
}
