/*
 * Exports a shared MEF part that checks for an external data-restore tool and runs it hidden.
 * LaunchDataRestore starts the tool on a worker thread with the tool's folder as working
 * directory. It sets the external flag while waiting for the tool to exit, then raises CloseEvent
 * on the UI dispatcher. The return value only reports whether the thread was started.
 */
using System;
using System.ComponentModel.Composition;
using AdvancedToolsAPI;
using System.Threading;
using System.Windows.Threading;
using MiteVel.Utilities.VCUtilities;
using System.IO;
using WelbeLio.App;
using WelbeLio;
using WelbeLio.ExternalStatus;
using System.Diagnostics;

namespace AdvancedToolsBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDataRestore))]
    class DataRestorePlugin : IDataRestore
    {
        public event DataRestoreCloseEventHandler CloseEvent;

        public bool IsDataRestoreAvail()
        {
            bool bAvail = false;
            if (File.Exists(ExternalAPPpathManager.Instance.PelvovanDataRestoreToolPath))
            {
                bAvail = true;
            }

            return bAvail;


        }

        public bool LaunchDataRestore()
        {
            bool Result = false;

            string VaioDataRestoreToolPath = ExternalAPPpathManager.Instance.PelvovanDataRestoreToolPath;
            string toolPath = string.Empty;
            try
            {
                if (File.Exists(VaioDataRestoreToolPath))
                {

                    // Cuts the path at the last backslash to get the folder, so
                    // C:\Tools\Restore.exe gives C:\Tools; a path with no backslash makes
                    // Remove(-1) throw, which the outer catch turns into false.
                    int endIndex = VaioDataRestoreToolPath.LastIndexOf('\\');
                    toolPath = VaioDataRestoreToolPath.Remove(endIndex);

                    ThreadStart ts = delegate
                    {                                                                       
                        try
                        {
                            Process process = new Process();
                            ProcessStartInfo psi = new ProcessStartInfo(ExternalAPPpathManager.Instance.PelvovanDataRestoreToolPath);
                            psi.WorkingDirectory = toolPath;
                            psi.UseShellExecute = false;
                            // Standard output is redirected and read asynchronously after start,
                            // so the pipe keeps draining while the tool runs.
                            psi.RedirectStandardOutput = true;
                            psi.CreateNoWindow = true;
                            psi.WindowStyle = ProcessWindowStyle.Hidden;

                            process.StartInfo = psi;
                            process.Start();
                            process.BeginOutputReadLine();

                            ExternalStatus.SetExternalFlag(true);                            
                            process.WaitForExit();
                            ExternalStatus.SetExternalFlag(false);
                        }
                        catch (Exception)
                        {
                            
                        }

                        // Raised even when starting or waiting failed, since the catch above
                        // swallows the error; Invoke makes the worker wait for the handlers.
                        if (null != CloseEvent)
                        {
                            AppCore.UIDispatcher.Invoke((Action)delegate
                            {
                                CloseEvent();
                            }, DispatcherPriority.DataBind);
                        }
                        
                    };

                                        
                    // A foreground thread, so it keeps the process alive until the tool exits and
                    // CloseEvent has run.
                    Thread thread = new Thread(ts);
                    thread.Start();
                    // True means the worker was started, not that the tool ran successfully.
                    Result = true;
                }
            }
            catch
            {
                Result = false;
            }
            

            return Result;
        }

    }
}
