/*
 * Starts a program by name from the exe folder, with that folder as working directory. A start
 * failure is reported as false instead of an exception.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;

namespace WelbeLio.ContextMenuLaunchApp
{
    [Export(typeof(ILaunchApp))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LaunchApp : ILaunchApp
    {
        public bool LaunchApplication(string application, string arguments)
        {
            try
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                // The application name is joined to the base folder, but a rooted path replaces
                // the folder entirely.
                ProcessStartInfo info = new ProcessStartInfo(Path.Combine(folder, application), arguments);
                info.WorkingDirectory = folder;
                info.UseShellExecute = false;
                // Disposing the Process object releases only its handle; the program keeps running
                // and is not waited for. A null return from Process.Start is accepted by using.
                using (Process.Start(info))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
