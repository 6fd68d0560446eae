/*
 * Runs a hidden window that has every loaded plugin save its data, both on a repeating timer and
 * when the Windows session ends, and republishes selected window messages to other modules. Save
 * is the shared path: the timer calls it with false and the end-session message with true, and
 * each plugin that AppCore.ApplicationService returns receives that flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using ObvoVikToolkit.App;
using ObvoVikToolkit.Plugins;
using ObvoVikToolkit.PubSub;
using ObvoVikToolkit.Utility;

namespace ObvoVik
{
    public class Constants
    {
        /// <summary>
        /// Window message numbers that WndProc compares against m.Msg to detect logoff or shutdown.
        /// </summary>
        public const Int32 WM_QUERYENDSESSION = 0x11;
        public const Int32 WM_ENDSESSION = 0x16;
    }

    public class ObvoVik_Form : Form
    {
        private System.Timers.Timer timer;
        private IContainer components;
        private Button button1;

        public ObvoVik_Form()
        {
            InitializeComponent();
            ParseConfig config = new ParseConfig();
            // The interval is in milliseconds: 10 * 60 * 1000 gives 600000, which is ten minutes,
            // passed along with the config key.
            int timerInterval = config.GetConfigInterval("SaveDataInterval", 10 * 60 * 1000);
            timer = new System.Timers.Timer(timerInterval);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so plugin saves started
            // by the timer run off the UI thread.
            timer.Elapsed += new ElapsedEventHandler(Timer_SaveData);
            timer.AutoReset = true;
            timer.Enabled = true;
            timer.Start();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)Constants.WM_QUERYENDSESSION)
            {
                // Returning 1 lets the session end; the saving happens later, when WM_ENDSESSION
                // arrives.
                m.Result = (IntPtr)1;
            }
            else if (m.Msg == (int)Constants.WM_ENDSESSION)
            {
                Save(true);
                m.Result = (IntPtr)0;
            }

            if (AppCore.MessageList != null)
            {
                if (AppCore.MessageList.Contains(m.Msg))
                {
                    // Only message numbers in AppCore.MessageList are forwarded, and the published
                    // Result is the value set above, before base.WndProc runs.
                    var eventPublishXme = new EventPublishXME
                    {
                        EventTarget = "SystemEvent",
                        Msg = m.Msg,
                        LParam = m.LParam,
                        WParam = m.WParam,
                        Result = m.Result
                    };
                    CrossModuleCommunication<EventPublishXME>.Publish(eventPublishXme);
                }
            }

            base.WndProc(ref m);
        }


        private void Timer_SaveData(object sender, ElapsedEventArgs e)
        {
            Save(false);
        }

        private void Save(bool type)
        {
            var plugins = AppCore.ApplicationService.GetManyInstancesOf<IPlugin>();
            foreach (var plugin in plugins)
            {
                plugin.SaveData(type);
            }
        }

        private void ObvoVik_Form_Shown(object sender, EventArgs e)
        {
            this.Hide();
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
            // ObvoVik_Form
            // 
            this.ClientSize = new Size(0, 0);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.ImeMode = ImeMode.Disable;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ObvoVik_Form";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "ObvoVik";
            this.Shown += new EventHandler(this.ObvoVik_Form_Shown);
            this.ResumeLayout(false);
        }
    }
}
