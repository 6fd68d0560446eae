/*
 * Runs as a hidden, zero-size, borderless window that drives plugin execution and ends the process
 * when it is done. Selected window messages are republished as EventPublishXME events targeted at
 * "SystemEvent". When a PluginLoadXME event arrives with both its load and initialized flags set,
 * its target is turned into a ParameterEnum, each plugin is asked whether it supports it,
 * supporting plugins are marked pending in KTPluginsLoader.PluginsExecuteState and started with a
 * completion callback. That callback, also handed to CommonFunc.AbortThreadWhenTimeOut, marks
 * plugins done and exits the application once no entry is still pending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using GalveVik;
using GalveVik.Utilities;
using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.PubSub;

namespace JalroVan
{
    public class JalroVan_Form : Form
    {
        /// <summary>
        /// Thread returned by CommonFunc.AbortThreadWhenTimeOut; aborted when everything has
        /// finished.
        /// </summary>
        Thread _timerThread;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Serializes completion callbacks that read and update the shared execute-state map and
        /// _timerThread.
        /// </summary>
        object _locker = new object();

        public JalroVan_Form()
        {
            InitializeComponent();
            // Subscribes in the constructor so the form receives the bootstrapper's load events.
            CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalAllPluginsLoaded, DispatchThread.CurrentThread);
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Only message codes listed in AppCore.MessageList are forwarded; a null list forwards
            // nothing.
            if (AppCore.MessageList != null && AppCore.MessageList.Contains(m.Msg))
            {
                // Result is captured before base.WndProc runs, so it reflects the value prior to
                // default handling.
                EventPublishXME eventRaised = new EventPublishXME()
                    {
                        EventTarget = "SystemEvent",
                        Msg = m.Msg,
                        LParam = m.LParam,
                        WParam = m.WParam,
                        Result = m.Result
                    };
                CrossModuleCommunication<EventPublishXME>.Publish(eventRaised);
            }

            base.WndProc(ref m);
        }

        private void SignalAllPluginsLoaded(PluginLoadXME obj)
        {
            // The bootstrapper's "ModuleInitializer" event does not set InitializedEvent and so
            // does not reach this block.
            if (obj.InitializedEvent && obj.LoadEvent)
            {
                List<IKTPlugin> ktPlugins = AppCore.ApplicationService.GetManyInstancesOf<IKTPlugin>();
                Dictionary<string, IKTPlugin> excutedPlugins = new Dictionary<string, IKTPlugin>();

                string excutingMessage;
                foreach (IKTPlugin plugin in ktPlugins)
                {
                    excutingMessage = string.Empty;
                    // A plugin counts only if it reports support and fills in a non-empty name;
                    // that name becomes its key in the state map.
                    if (plugin.IsSupport(GetParameter(obj.EventTarget), ref excutingMessage) &&
                        !string.IsNullOrEmpty(excutingMessage))
                    {
                        KTPluginsLoader.SetPluginsExecuteState(excutingMessage, false);
                        // Two plugins reporting the same name share one entry, and the later one
                        // replaces the earlier.
                        if (!excutedPlugins.ContainsKey(excutingMessage))
                            excutedPlugins.Add(excutingMessage, plugin);
                        else
                            excutedPlugins[excutingMessage] = plugin;
                    }
                }
                #region Support Scan One type PELVOVAN & Scan PELVOVAN One key

                //if no plugin supports the given parameter => exit
                if (excutedPlugins.Count == 0)
                {
                    Application.Exit();
                    return;
                }
                foreach (KeyValuePair<string, IKTPlugin> excutedPlugin in excutedPlugins)
                {
                    try
                    {
                        // Each plugin receives ActionHasBeenExecutedThenExit to report its own
                        // completion by name.
                        excutedPlugin.Value.AggregateData(ActionHasBeenExecutedThenExit);
                    }
                    catch
                    {
                        // A plugin that throws is marked done so it cannot keep the application
                        // from exiting.
                        KTPluginsLoader.SetPluginsExecuteState(excutedPlugin.Key, true);
                    }
                }
                #endregion

                CommonFunc.AbortThreadWhenTimeOut(DateTime.Now, ActionHasBeenExecutedThenExit, out _timerThread);
            }
        }

        private void ActionHasBeenExecutedThenExit(string PluginName)
        {
            bool check;
            lock (_locker)
            {
                // Unknown or empty names change no state but still trigger the all-done check
                // below.
                if (!string.IsNullOrEmpty(PluginName) && KTPluginsLoader.PluginsExecuteState.ContainsKey(PluginName))
                {
                    KTPluginsLoader.SetPluginsExecuteState(PluginName, true);
                }
                // With pending A and B, finishing A leaves B false and nothing happens; finishing
                // B leaves none false and the application exits.
                check = KTPluginsLoader.PluginsExecuteState.Where(item => !item.Value).Any();
                if (!check)
                {
                    // Cleanup runs once everything has finished, before the timer thread is
                    // stopped and the application exits.
                    RecordToVI.UnInitialize();
                    try
                    {
                        if (_timerThread != null)
                            _timerThread.Abort();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // In finally so the exit happens even if aborting the timer thread throws.
                        Application.Exit();
                    }
                }
            }
        }

        /// <summary>
        /// Maps the command-line codes "1" to "7" to ParameterEnum values, for example "3" to
        /// BatteryImproving; null, empty or any other text gives None.
        /// </summary>
        private ParameterEnum GetParameter(string para)
        {
            ParameterEnum parameterValue = ParameterEnum.None;

            if (string.IsNullOrEmpty(para))
                return parameterValue;

            switch (para)
            {
                case "1":
                    parameterValue = ParameterEnum.PreDeployment;
                    break;
                case "2":
                    parameterValue = ParameterEnum.OSFinalization_FirstBoot;
                    break;
                case "3":
                    parameterValue = ParameterEnum.BatteryImproving;
                    break;
                case "4":
                    parameterValue = ParameterEnum.OSFinalization_FirstBoot_AF;
                    break;
                case "5":
                    parameterValue = ParameterEnum.PmxInstallation;
                    break;
                case "6":
                    parameterValue = ParameterEnum.DotNet35_DISM;
                    break;
                case "7":
                    parameterValue = ParameterEnum.SettingAppearance;
                    break;
                default:
                    parameterValue = ParameterEnum.None;
                    break;
            }
            return parameterValue;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // JalroVan_Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "JalroVan";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "JalroVan_Form";
            this.ResumeLayout(false);

        }
    }
}
