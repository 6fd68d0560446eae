/*
 * A hidden, borderless window that saves plugin data and passes Windows messages on to plugins.
 * The constructor starts a repeating timer whose interval comes from config, and each tick saves
 * with the scheduled flag. When the form is shown, it registers for session notifications and
 * hides itself. WndProc saves with the logoff flag when a session-logoff message arrives, and
 * republishes any message listed in AppCore.MessageList as an EventPublishXME. Each save calls
 * SaveData on every IPlugin instance.
 */
using System.Runtime.InteropServices;
using System;
using System.Windows.Forms;
using VAIOTmToolkit.App;
using System.Threading;
using VAIOTmToolkit.Plugins;
using System.Collections.Generic;

using VAIOTmToolkit.PubSub;
using VAIOTmToolkit.Utility;
using System.Timers;

namespace GarleTix
{
	public partial class GarleTix_Form : Form
	{
		/// <summary>
		/// This flag lets the window get session-change messages for all sessions, not only its
		/// own.
		/// </summary>
		private static readonly int NOTIFY_FOR_ALL_SESSIONS = 1;

		private System.Timers.Timer timer = null;

		[DllImport("wtsapi32.dll")]
		public static extern Int32 WTSRegisterSessionNotification(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] Int32 flags);

		public GarleTix_Form()
		{
			this.InitializeComponent();

            ParseConfig cfg = new ParseConfig();

            int intervalTime = cfg.GetConfigInterval("SaveDataInterval", 600000);// 600000 msec = 10 min

            timer = new System.Timers.Timer(intervalTime);

            // Without a SynchronizingObject, Elapsed fires on a thread-pool thread. This means a
            // scheduled Save(false) can run at the same time as a logoff Save(true) called from
            // WndProc on the UI thread.
            timer.Elapsed += Timer_SaveData; ;
            timer.AutoReset = true;
            timer.Enabled   = true;
            
            timer.Start();
	    }

		protected override void WndProc(ref Message m)
		{
			// WParam carries the reason for the session change. Only the logoff reason triggers a
			// save; every other session change falls through.
			if ((Constants.WM_WTSSESSION_CHANGE == m.Msg) && ((IntPtr)Constants.WTS_SESSION_LOGOFF == m.WParam))
			{
                // 登出(新增儲存帳號登出時的資料)
                Save(true);
			}

            // When MessageList is null, no message is relayed. A relayed message still goes on to
            // base.WndProc, so its default handling is not suppressed.
            if (AppCore.MessageList != null) { 
                if(AppCore.MessageList.Contains(m.Msg)) 
                {
                    EventPublishXME epXME = new EventPublishXME
                    {
                        EventTarget = "SystemEvent",
                        Msg = m.Msg,
                        LParam = m.LParam,
                        WParam = m.WParam,
                        Result = m.Result
                    };

                    CrossModuleCommunication<EventPublishXME>.Publish(epXME);
                }
            }

			base.WndProc(ref m);
		}

        private void Timer_SaveData(Object sender, ElapsedEventArgs e) 
        {
            // 方便修改間隔時間儲存的程式
            // 10 min auto save
            Save(false);
        }

        /// <summary>
        /// 登出或是定時儲存時的機制(SaveData)
        /// call IPlugin Interface
        /// </summary>
        /// <param name="type">
        /// true: 登出, false: 定時儲存
        /// </param>
        private void Save(bool type){
            // The lookup runs on every save; when it returns an empty list, the save does nothing.
            List<IPlugin> plugins = AppCore.ApplicationService.GetManyInstancesOf<IPlugin>();

            foreach (IPlugin p in plugins)
            {
                p.SaveData(type); // call interface
            }

        }

        private void GarleTix_Form_Shown(object sender, EventArgs e)
        {
            // The handle is registered for session notifications before the form hides. A hidden
            // window still receives messages through WndProc.
            WTSRegisterSessionNotification(this.Handle, NOTIFY_FOR_ALL_SESSIONS);
            this.Hide();
        }
	}
}
