/*
 * Starts the tray application: run with -uninstall, it clears notification entries and exits;
 * otherwise it picks a UI font for the current culture, stores it as the fontFamily resource and
 * hands the arguments to VCSystemTrayBootstrapper. Constants holds shared event names, window
 * message numbers built on the user message range, power-broadcast codes and intervals. When
 * Windows shuts down, a held smart-update lock is released before the process exits.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.Runtime.CompilerServices;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.VGNotification;
using WelbeLio.Localization;

namespace VCSystemTray
{
    internal class Constants
    {
        public const string INTER_VCSYSTEMTRAY_SYNC_EVENT = "VCSystemTray_Snyc_Event";
        /// <summary>
        /// The Global\ prefix puts the named event in the machine-wide kernel namespace, so it is
        /// visible across user sessions, unlike the unprefixed name above.
        /// </summary>
        public const string GLOBAL_VCSYSTEMTRAY_SYNC_EVENT = "Global\\VCSystemTray_Snyc_Event";

        /// <summary>
        /// Base of the Windows WM_USER range; the private messages below are offsets from it, e.g.
        /// WM_VAU is 0x400 + 0x33 = 0x433.
        /// </summary>
        public const int USER = 0x400;

        public const int WM_VAU = USER + 0x33; //VAU done msg
        public const int WM_METRIC = USER + 0x34;
        public const int WM_AUDITMODE = USER + 0x35;
        public const int WM_30DAYS_REMINDER = USER + 0x36;
        public const int WM_CREATE_DISC = USER + 0x38;
        public const int WM_REMINDER = USER + 0x39;
        public const int WM_SAVE_VERSION = USER + 0x3A;
        public const int WM_OCC_AUTOCHECK = USER + 0x3B;
        public const int WM_VSSU_RUNNING = USER + 0x3C;
        public const int WM_SELF_UPDATE = USER + 0x3D;
        public const int WM_VC_CHECKICON = USER + 0x3E;
        public const int WM_VC_CREATEDATABASE = USER + 0x3F;
        public const int WM_VC_CONTINUETOINSTALL = USER + 0x40;
        public const int WM_VC_UPDATELEARNINFO = USER + 0x41;

        /// <summary>
        /// Standard Windows power message, with the PBT_ event codes it carries in wParam.
        /// </summary>
        public const int WM_POWERBROADCAST = 0x0218;
        public const int PBT_APMRESUMEAUTOMATIC = 0x0012;
        public const int PBT_APMSUSPEND = 0x0004;
        public const int PBT_APMRESUMESUSPEND = 0x0007;
        public const int PBT_APMPOWERSTATUSCHANGE = 0x000A;

        /// <summary>
        /// In milliseconds: 10 * 60 * 1000 = 600000, which is ten minutes.
        /// </summary>
        public const int RSOCINTERVAL = 10 * 60 * 1000;
        public const int BATTINFOINTERVAL = 10 * 60 * 1000;

        /// <summary>
        /// Standard Windows message sent when the session is about to end.
        /// </summary>
        public const int WM_QUERYENDSESSION = 0x0011;

        public const string BATTINFOCOLLECTPARAM = "-battinfocollect";
        public const string STYLUSPENCOLLECTPARAM = "-styluspendatacollect";
    }

    public partial class App : System.Windows.Application
    {
        public static EventWaitHandle _interProcessEvent ;
        public static EventWaitHandle _interProcessGlobalEvent ;


        /// <summary>
        /// Acts only when Windows is shutting down, not on logoff; Environment.Exit then ends the
        /// process at once instead of going through the normal WPF shutdown.
        /// </summary>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            if (ReasonSessionEnding.Shutdown == e.ReasonSessionEnding)
            {
                // Without a StateManager there is no lock to check or release.
                if (AppCore.StateManager != null)
                {
                    if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.SmartUpdateLock))
                    {
                        AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.SmartUpdateLock);
                    }
                }
                System.Environment.Exit(0);
            }
        }

        private void OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // Detaching first means base.OnStartup, which raises Startup, cannot call back
                // into this handler, so the handler runs only once.
                Startup -= new StartupEventHandler(OnStartup);

                // Forces software rendering for every WPF window in the process.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                base.OnStartup(e);

                //-----------------------------------------------------
                // Set Up for Font Family according to language code
                //-----------------------------------------------------
                var cmdlineArgs = Environment.GetCommandLineArgs();
                // Checked against all arguments, including the executable path; uninstall mode
                // exits with code 0 before any resource or bootstrapper is created.
                if (cmdlineArgs.Any(x => x == "-uninstall"))
                {
                    RemoveVGNotification();
                    System.Environment.Exit(0);
                }
                var localizationSupport = new LocalizationSupport();
                string fontFamilyKey = "fontFamily";
                string fontFamilyVal;

                // The culture name is lowercased to match the LOCALE_ constants; any culture
                // without its own case, English included, gets Segoe UI.
                switch (localizationSupport.GetCurrentCultureName().ToLowerInvariant())
                {
                    case LocalizationSupport.LOCALE_JAPANESE:
                        fontFamilyVal = "Meiryo";
                        break;
                    case LocalizationSupport.LOCALE_CHINESE_SIMPLIFIED:
                        fontFamilyVal = "Microsoft YaHei";
                        break;
                    case LocalizationSupport.LOCALE_CHINESE_TRADITIONAL:
                        fontFamilyVal = "微軟正黑體";
                        break;
                    case LocalizationSupport.LOCALE_KOREAN:
                        fontFamilyVal = "Malgun Gothic";
                        break;
                    case LocalizationSupport.LOCALE_THAI:
                        fontFamilyVal = "Leelawadee";
                        break;
                    case LocalizationSupport.LOCALE_ENGLISH:
                    default:
                        fontFamilyVal = "Segoe UI";
                        break;
                }
                //------------------------------------------------------
                // Set Up Font-Family in Application Resources
                //------------------------------------------------------
                this.Resources.Add(fontFamilyKey, new FontFamily(fontFamilyVal));
                //-----------------------------------------------------
                // Start Up with the bootstrapper
                //-----------------------------------------------------
                var boot = new VCSystemTrayBootstrapper(e.Args);
                // e.Args excludes the executable path, unlike cmdlineArgs above.
                boot.Run();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
                // Any failure in font setup or bootstrapping is logged through Trace, and the
                // application shuts down with exit code 1.
                Shutdown(1);
                // ShutdownMode cannot be set once shutdown has been requested.
                return;
            }
            // Reached only when startup succeeded.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }


        /// <summary>
        /// Delete VGNotification entries.
        /// </summary>
        static void RemoveVGNotification()
        {
        
            // The removal gets its own thread so it can run in an STA apartment whatever the
            // caller's apartment is; the loop below blocks the caller until it finishes.
            var t = new Thread(() =>
            {
                var vgn = new WelbeLio.VGNotification.VGNotification();

                vgn.RemoveAll();

            });

            //Make the thread STA
            t.SetApartmentState(ApartmentState.STA);

            //Make the thread as background thread
            t.IsBackground = true;

            //Start the thread
            t.Start();

            // Polls once a second, so the return can lag the thread's end by up to a second;
            // IsBackground means this thread alone cannot keep the process alive.
            while (t.IsAlive)
            {
                Thread.Sleep(1000);
            }
        }
    }
}
