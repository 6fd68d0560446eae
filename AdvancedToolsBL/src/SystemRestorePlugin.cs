/*
 * Starts the Windows restore program on a background thread. The thread takes the resource lock,
 * connects to the Tools WCF service, decrypts the launch batch file, and asks the service to run
 * the restore program through it. The decrypted copy is deleted afterwards. The click is logged
 * right away, without waiting for the thread.
 */
using AdvancedToolsAPI;
using System.Threading;
using System.IO;
using System.ComponentModel.Composition;
using AdvancedToolsBL.Wcf;
using WelbeLio.App;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.VCUtilities.FileSecurity;

namespace AdvancedToolsBL
{
    [Export(typeof(ISystemRestore))]
    public class SystemRestorePlugin : ISystemRestore
    {
        public void LaunchSystemRestore()
        {
            Thread iThread = new Thread(delegate()
            {
                string filePath = ExternalAPPpathManager.Instance.WindowsRestorePath;
                string workingDir = Directory.GetParent(filePath).ToString();

                // Tools.LaunchProgramByVCAdmin releases this ResourceLock on the service side once
                // its launch returns.
                if (AppCore.StateManager.RequestLock(this, WelbeLio.StateManager.LockType.ResourceLock))
                {
                    ToolsProxy toolsProxy = new ToolsProxy();
                    if (ToolsProxy.WaitForWcf(ref toolsProxy))
                    {
                        FileSecurityManager securityMgr = new FileSecurityManager();
                        string cmdFile = securityMgr.GetDecryptFilePath(VCPathManager.LaunchProcessBatPath);
                        if (!string.IsNullOrEmpty(cmdFile))
                        {
                            try
                            {
                                toolsProxy.LaunchProgramByVCAdmin(cmdFile, filePath, workingDir, true);
                                toolsProxy.Close();
                            }
                            finally
                            {
                                // Runs even when the launch call throws, so the decrypted batch
                                // file does not stay on disk.
                                securityMgr.DeleteDecryptFile(cmdFile);
                            }
                        }
                    }
                }
            }
            );
            iThread.Start();

            // log
            WelbeLio.Metrics.MetricsController.LogItem("RestoreTab", "WindowsRestore", "Click");
        }
    }
}
