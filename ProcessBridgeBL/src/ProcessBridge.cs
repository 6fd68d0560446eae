/*
 * Routes a cross-process command either to plug-ins in this process or over WCF net.tcp to another
 * host process. PublishCommandToTargetProcess fills in defaults for some commands and compares the
 * target with AppCore.HostProcess. A local target goes to PluginBridge. A remote target gets a
 * proxy from GetProcessBridgeServerProxy, which can start the target host through
 * OpenWcfHostProcess when the first connect fails. A static lock serializes publishing for every
 * instance. The instance field targetHostProcess carries the target into OpenWcfHostProcess, so it
 * must be set before a proxy is requested.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceModel;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using WelbeLio.Logger;
using WelbeLio.PubSub.ProcessBridge;
using WelbeLio.WcfHelper;
using ProcessBridgeBL.WCFServer;

namespace ProcessBridgeBL
{
    /// <summary>
    /// MEF shares one composed instance, while WCF makes one service instance per client session;
    /// Reentrant lets calls back into the service come in while it waits on an outbound call.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class ProcessBridge : IProcessBridgeServiceContract
    {
        #region Private members
        /// <summary>
        /// Instances made with new, as ProcessBridgeInit does, are not composed, so this stays null
        /// until the publish method fetches a logger from the application service.
        /// </summary>
        [Import]
        private ILogger logger;
        /// <summary>
        /// Static, so the lock covers every instance, including each WCF session's instance. One
        /// slow remote publish, with its retries and host launch, holds up all others in the
        /// process.
        /// </summary>
        private static readonly Object _sync = new Object();
        /// <summary>
        /// OpenWcfHostProcess takes no parameter and reads the host to start from here.
        /// </summary>
        private VCHostProcess targetHostProcess = VCHostProcess.VCService;
        #endregion Private members
        
        #region Constructor
        public ProcessBridge()
        {
        }
        #endregion Constructor

        public void PublishCommandToTargetProcess(CrossProcessCommandXME xme)
        {
            try
            {
                lock (_sync)
                {
                    string command = xme.Command;
                    string parameter = string.Empty;
                    parameter = xme.Parameter;

                    VCHostProcess targetProcess = VCHostProcess.VCService;
                    targetProcess = xme.TargetProcess;

                    if (logger == null)
                    {
                        logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                    }

                    // These defaults change only the local parameter used in the log lines; xme
                    // itself is forwarded as received.
                    switch (command)
                    {
                        case "MiteVelNavigation":
                            if (string.IsNullOrEmpty(parameter))
                            {
                                parameter = "Solve";
                            }
                            break;
                        case "InternetConnectionState":
                            if (string.IsNullOrEmpty(parameter))
                            {
                                // An InternetConnectionState command without a parameter is
                                // dropped before any publish or log, and leaving the lock block
                                // releases the lock.
                                return;
                            }
                            break;
                        case "ND&T":
                            if (string.IsNullOrEmpty(parameter))
                            {
                                parameter = "-networkdiagnostics";
                            }
                            break;
                    }

                    // For example, if this process is the system tray app and the target is also
                    // the system tray app, the command stays in-process on the plug-in bus. Any
                    // other target goes over WCF.
                    if (targetProcess == AppCore.HostProcess)
                    {
                        string logContent = string.Format("ProcessBridge publish command {0} with {1} to target plug-in", command, parameter);
                        logger.Log(logContent, Category.Info, Priority.High);
                        PluginBridge pluginBridge = new PluginBridge();
                        pluginBridge.PublishCommandToTargetPlugins(xme);
                    }
                    else
                    {
                        // Must be set before GetProcessBridgeServerProxy, because a failed connect
                        // leads to OpenWcfHostProcess reading this field.
                        targetHostProcess = targetProcess;
                        ProcessBridgeProxy proxy = GetProcessBridgeServerProxy(targetProcess);
                        // A null proxy means the host could not be reached or started, and the
                        // command is dropped without a log line.
                        if (proxy != null)
                        {
                            proxy.PublishCommandToTargetProcess(xme);
                            // Each publish opens, uses and closes its own connection, so no proxy
                            // outlives the call.
                            proxy.Close();

                            string logContent = string.Format("ProcessBridge publish command {0} with {1} to target process {2}", command, parameter, targetHostProcess.ToString());
                            logger.Log(logContent, Category.Info, Priority.High);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                logger.Log("ProcessBridge PublishCommandToTargetProcess function has exception: " + error.Message, Category.Info, Priority.High);
            }
        }

        /// <summary>
        /// Starts the host named by targetHostProcess and reports whether it is up. The tray and UI
        /// apps are launched from this application's base directory only when no such process runs
        /// in the active session (a count of 0). Any other target value, or any exception, yields
        /// false.
        /// </summary>
        private bool OpenWcfHostProcess()
        {
            bool status = false;
            try
            {
                if (targetHostProcess == VCHostProcess.LimitedService)
                {
                    status = VCCommonFunc.Instance.OpenVCAdminServic();
                }
                else if (targetHostProcess == VCHostProcess.PrivateService)
                {
                    status = VCCommonFunc.Instance.OpenVCAgentServic();
                }
                else if (targetHostProcess == VCHostProcess.SystemTrayApp)
                {
                    // Starting from true makes an already running tray count as success.
                    status = true;
                    if (VCCommonFunc.Instance.IsProcessExistsInActiveSession("VCSystemTray") == 0)
                    {
                        string appPath = AppDomain.CurrentDomain.BaseDirectory;
                        string fileName = System.IO.Path.Combine(appPath, "vcsystemtray.exe");

                        // Succeeds only if the launched program signals its state event within the
                        // launcher's 15-second wait.
                        status = Utilities.LaunchProcessAsUser(fileName, string.Empty, false, false);
                    }
                }
                else if (targetHostProcess == VCHostProcess.UIApp)
                {
                    status = true;
                    if (VCCommonFunc.Instance.IsProcessExistsInActiveSession("NorlaLia") == 0)
                    {
                        string appPath = AppDomain.CurrentDomain.BaseDirectory;
                        string fileName = System.IO.Path.Combine(appPath, "norlalia.exe");

                        // Unlike the tray, the UI app is launched with a visible window.
                        status = Utilities.LaunchProcessAsUser(fileName, string.Empty, false, true);
                    }
                }
            }
            catch
            { 
            }
            return status;
        }

        /// <summary>
        /// Connects to the target; if that fails, starts its host and retries once. Returns null
        /// when the host cannot be started or still refuses, so the command is not sent. When
        /// starting fails, the first wait's last, unopened proxy is aborted.
        /// </summary>
        private ProcessBridgeProxy GetProcessBridgeServerProxy(VCHostProcess targetHostProcess)
        {
            ProcessBridgeProxy proxy = null;

            try
            {
                proxy = new ProcessBridgeProxy(targetHostProcess);
                // Passed by ref because the wait swaps a failed proxy for a fresh one. In the
                // worst case, five one-second pauses, up to a 15-second launch wait and five more
                // pauses add about 25 seconds before null comes back, all under the lock.
                if (!ProcessBridgeProxy.WaitForProcessBridgeHostOpenEvent(ref proxy, targetHostProcess))
                {
                    if (!OpenWcfHostProcess() || !ProcessBridgeProxy.WaitForProcessBridgeHostOpenEvent(ref proxy, targetHostProcess))
                    {
                        proxy.Abort();
                        proxy = null;
                    }
                }
            }
            catch
            {
            }
            return proxy;
        }
    }
}
