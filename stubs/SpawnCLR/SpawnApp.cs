// Stand-in for SpawnCLR.SpawnApp: runs a console program with redirected standard input and output.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SpawnCLR
{
    public class SpawnApp : IDisposable
    {
        private Process process;
        private readonly Queue<string> lines = new Queue<string>();

        public bool IsValid
        {
            get { return process != null && !process.HasExited; }
        }

        public bool Launch(string commandLine, string workingDirectory)
        {
            string file = commandLine;
            string args = string.Empty;
            int exe = commandLine.IndexOf(".exe ", StringComparison.OrdinalIgnoreCase);
            if (exe >= 0)
            {
                file = commandLine.Substring(0, exe + 4);
                args = commandLine.Substring(exe + 5);
            }
            var info = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            try
            {
                process = Process.Start(info);
            }
            catch (Exception)
            {
                process = null;
                return false;
            }
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null)
                {
                    lock (lines) { lines.Enqueue(e.Data); }
                }
            };
            process.BeginOutputReadLine();
            return true;
        }

        public bool Write(string text)
        {
            if (!IsValid)
            {
                return false;
            }
            process.StandardInput.Write(text);
            process.StandardInput.Flush();
            return true;
        }

        /// <summary>
        /// The next output line (the delimiter for an empty line), or the no-data value when nothing is waiting.
        /// </summary>
        public string GetNextLine(ref string delimiter, ref string noData)
        {
            lock (lines)
            {
                if (lines.Count > 0)
                {
                    string line = lines.Dequeue();
                    return line.Length == 0 ? delimiter : line;
                }
            }
            return noData;
        }

        public void Dispose()
        {
            if (IsValid)
            {
                process.Kill();
            }
            process = null;
        }
    }
}
