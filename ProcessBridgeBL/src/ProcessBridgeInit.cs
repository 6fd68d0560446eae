/*
 * Starts the process bridge when the module is initialized. Initialize subscribes ParseCommandLine
 * to cross-process commands published in this process, then opens this process's bridge host on a
 * background thread so other processes can send commands in. Each received command is handed to a
 * new ProcessBridge, which routes it locally or to another process.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.PubSub.ProcessBridge;
using WelbeLio.WcfHelper;
using ProcessBridgeBL.WCFServer;

namespace ProcessBridgeBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ProcessBridgeInit : IModuleInit
    {
        #region Private members
        private bool _isInitialized;
        private bool _isPublishedInstall;
        #endregion Private members

        #region Properties
        public bool IsInitialized 
        {
            get
            { 
                return _isInitialized; 
            }

            set
            {
               _isInitialized = value;
            }
        }

        public bool IsPublishedInstall 
        {
            get
            {
                return _isPublishedInstall;
            }
            set 
            {
                _isPublishedInstall = value;
            }
        }
        #endregion Properties

        #region IModuleInit Members
        public void Initialize()
        {
            // IsPublishedInstall is reset here and not read anywhere in this file.
            IsInitialized = true;
            IsPublishedInstall = false;

            // The subscription is made before the host opens, so local commands are routed even if
            // opening the host is slow or fails.
            CrossModuleCommunication<CrossProcessCommandXME>.Subscribe(ParseCommandLine, DispatchThread.NewThread);
            OpenProcessBridgeHost();
        }

        public void ConfigureLocalization()
        {
        }
        #endregion IModuleInit Members

        /// <summary>
        /// Forwards one non-empty command to a new ProcessBridge, then empties Command on this
        /// object. A later pass over the same object then stops at the empty check.
        /// </summary>
        private void ParseCommandLine(CrossProcessCommandXME xme)
        {
            string command = xme.Command;
            if (string.IsNullOrEmpty(command))
            {
                return;
            }

            ProcessBridge processBridge = new ProcessBridge();
            processBridge.PublishCommandToTargetProcess(xme);

            xme.Command = string.Empty;
        }

        private void OpenProcessBridgeHost()
        {
            // Opening runs off the initializing thread so Initialize returns at once. If opening
            // or registering fails, the error is traced and the module stays initialized without a
            // host.
            Thread thread = new Thread(() => 
            {
                try
                {
                    ProcessBridgeHost host = new ProcessBridgeHost();
                    host.Open();

                    AppCore.WcfHosts.RegisterHost("ProcessBridgeBL", host);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Process bridge host could not be opened or registered: {0}", ex);
                }
            });
            // Background, so this thread never keeps the process alive.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
