/*
 * Runs a program built beside the tests and returns its exit code. It starts the program directly,
 * or through mono when running under Mono, with every argument quoted. Standard output and
 * standard error are captured into one string, output first, and the method waits for the process
 * to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Programs.Tests
{
    /// <summary>Starts a program of the build the way its README start command does.</summary>
    internal static class ProgramRunner
    {
        /// <summary>The build output the programs run from.</summary>
        public static readonly string Folder = Path.GetDirectoryName(new Uri(typeof(ProgramRunner).Assembly.CodeBase).LocalPath);

        public static int Run(string assemblyName, out string output, params string[] args)
        {
            string exe = Path.Combine(Folder, assemblyName + ".exe");
            // Each argument is wrapped in quotes and the results are joined with spaces, so
            // "/Metrics" becomes "\"/Metrics\"".
            string arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so a full error pipe cannot stall the child. The error text is appended after
                // the output.
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// This overload discards the captured output and returns only the exit code.
        /// </summary>
        public static int Run(string assemblyName, params string[] args)
        {
            string output;
            return Run(assemblyName, out output, args);
        }
    }
}
