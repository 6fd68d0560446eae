/*
 * Entry point: it exits if another process with the same name is running. It then checks the
 * signature of the toolkit DLL beside the executable, and runs the bootstrapper only when that
 * check passes.
 */
using System;
using System.Windows.Forms;
using VAIOTmToolkit.App;
using System.Diagnostics;

using GarleTix.Utilities;

namespace GarleTix
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
			// The count includes this process, so a value above one means another instance exists.
			// Two instances started at the same moment may each see the other, and then both exit.
			Int32 runningProcessCount = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
			if (runningProcessCount > 1) {
				Environment.Exit(0);
			}

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string vaioTmToolkitDefaultDllPath = AppDomain.CurrentDomain.BaseDirectory;
            vaioTmToolkitDefaultDllPath = System.IO.Path.Combine(vaioTmToolkitDefaultDllPath, "VAIOTmToolkit.dll");
            
            // An unverified DLL ends the process with exit code 0, the same code used when another
            // instance is found.
            bool verified = ExtractHelper.VerifyDigitalSignature(vaioTmToolkitDefaultDllPath);

            if (!verified)
            {
                Environment.Exit(0);
            }
            else
            {
                GarleTixBootstrapper bootstrapper = new GarleTixBootstrapper();
                bootstrapper.Run();
            }
        }
    }
}
