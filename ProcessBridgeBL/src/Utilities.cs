using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace ProcessBridgeBL
{
    public class Utilities
    {
        /// <summary>
        /// Function to launch specified program(s) as interactive user
        /// </summary>
        /// <param name="fileName">Name of program to launch</param>
        /// <param name="parameter">Parameters to pass them to the program</param>
        /// <param name="wait">Specifies whether LaunchProcessAsUser should wait until the program under launch is ended or not</param>
        /// <param name="showUI">Specifies whether the program is launched as a window</param>
        /// <returns>If function succeeds, return true, else return false</returns>
        public static bool LaunchProcessAsUser(string fileName, string parameter, bool wait, bool showUI)
        {
            bool status = true;
            object processHelper = null;

            try
            {
                string commandLine = string.Empty;
                commandLine = fileName + " " + parameter;

                // The launched program signals readiness through a named event, for example
                // vcsystemtray.exe gives vcsystemtraystateevent. It is reset before the launch so
                // an earlier signal is not counted.
                string eventName = Path.GetFileNameWithoutExtension(fileName);
                eventName = eventName.ToLowerInvariant() + "stateevent";

                EventWaitHandle eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                eventHandle.Reset();

                // Launching is delegated to a COM object; if its ProgID is not registered, nothing
                // is launched and the wait below times out.
                System.Type type = System.Type.GetTypeFromProgID("VCService.VCServiceObject");
                if (type != null)
                {
                    processHelper = System.Activator.CreateInstance(type);
                    if (processHelper != null)
                    {
                        string sWait = wait ? "wait" : string.Empty;
                        if (showUI)
                        {
                            type.InvokeMember("LaunchWindowASUser", BindingFlags.InvokeMethod, null, processHelper, new object[] { fileName, commandLine, sWait });
                        }
                        else
                        {
                            type.InvokeMember("LaunchProcessASUser", BindingFlags.InvokeMethod, null, processHelper, new object[] { fileName, commandLine, sWait });
                        }
                    }
                }

                // Success means the event was signalled within 15 seconds, not that the launch
                // call succeeded; with wait set, it can also depend on the program ending.
                status = eventHandle.WaitOne(15000);
            }
            catch
            {
                status = false;
            }
            finally
            {
                if (processHelper != null)
                {
                    // Releases the COM object on every path, including after an exception.
                    Marshal.FinalReleaseComObject(processHelper);
                }
            }

            return status;
        }
    }
}
