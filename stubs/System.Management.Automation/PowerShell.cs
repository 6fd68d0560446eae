// Stand-in for System.Management.Automation.PowerShell: hands the script to pwsh and collects its output.
using System.Diagnostics;
using System.IO;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Threading.Tasks;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private PowerShell()
        {
            Commands = new PSCommand();
            Streams = new PSDataStreams();
            InvocationStateInfo = new PSInvocationStateInfo(PSInvocationState.NotStarted, null);
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PSCommand Commands { get; set; }

        public RunspacePool RunspacePool { get; set; }

        public PSDataStreams Streams { get; private set; }

        public PSInvocationStateInfo InvocationStateInfo { get; private set; }

        public event EventHandler<PSInvocationStateChangedEventArgs> InvocationStateChanged;

        /// <summary>
        /// Unlike PowerShell, the input is ignored, RunspacePool is never used, and state events
        /// fire on a pool thread. A script's terminating error ends in Completed with an error
        /// record here, where PowerShell reports Failed.
        /// </summary>
        public IAsyncResult BeginInvoke<TInput, TOutput>(PSDataCollection<TInput> input, PSDataCollection<TOutput> output)
        {
            SetState(PSInvocationState.Running, null);
            return Task.Run(() =>
            {
                try
                {
                    foreach (var command in Commands.Commands)
                        Run(command, output);
                    SetState(PSInvocationState.Completed, null);
                }
                catch (Exception ex)
                {
                    SetState(PSInvocationState.Failed, ex);
                }
            });
        }

        /// <summary>
        /// Each command runs in its own pwsh process, so output arrives as one PSObject per text
        /// line, not as the script's objects.
        /// </summary>
        private void Run<TOutput>(Command command, PSDataCollection<TOutput> output)
        {
            string script = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ps1");
            File.WriteAllText(script, command.CommandText);
            try
            {
                var arguments = new StringBuilder("-NoLogo -NoProfile -NonInteractive -ExecutionPolicy Bypass -File ");
                arguments.Append(Quote(script));
                foreach (var parameter in command.Parameters)
                {
                    if (!string.IsNullOrEmpty(parameter.Name))
                        arguments.Append(" -").Append(parameter.Name);
                    if (parameter.Value != null)
                        arguments.Append(' ').Append(Quote(parameter.Value.ToString()));
                }

                var startInfo = new ProcessStartInfo(PwshPath(), arguments.ToString())
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                startInfo.EnvironmentVariables["NO_COLOR"] = "1";

                using (var process = Process.Start(startInfo))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                        output.Add((TOutput)(object)new PSObject(line));
                    process.WaitForExit();

                    string errorText = error.Result.Trim();
                    if (errorText.Length > 0)
                    {
                        var exception = new RuntimeException(errorText);
                        Streams.Error.Add(exception.ErrorRecord);
                    }
                }
            }
            finally
            {
                File.Delete(script);
            }
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }

        private static string PwshPath()
        {
            string tool = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dotnet", "tools", "pwsh");
            return File.Exists(tool) ? tool : "pwsh";
        }

        private void SetState(PSInvocationState state, Exception reason)
        {
            InvocationStateInfo = new PSInvocationStateInfo(state, reason);
            var handler = InvocationStateChanged;
            if (handler != null)
                handler(this, new PSInvocationStateChangedEventArgs(InvocationStateInfo));
        }

        public void Dispose()
        {
        }
    }
}
