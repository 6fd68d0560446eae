/*
 * Decides whether to show a reminder dialog and stores the user's answer in two registry values: a
 * next-popup date and a status. On startup, the main-window process writes an empty flag file.
 * While that file is absent, the tray process reacts to a "-reminder" command-line parameter. It
 * reads the registry and, if the stored date has passed and the status is "0", shows a Yes/No task
 * dialog on the UI dispatcher. Yes launches a program and moves the date 29 days ahead, No moves
 * it 14 days ahead, and ticking the checkbox with either answer sets the status to "1".
 */
using System;
using System.Windows.Interop;
using System.Windows.Threading;
using System.ComponentModel.Composition;
using System.Windows;
using MiteVel.Utilities.VCUtilities;
using Microsoft.WindowsAPICodePack.Dialogs;
using WelbeLio.Plugins;
using WelbeLio.App;
using WelbeLio.PubSub;
using DispatchThread = WelbeLio.App.DispatchThread;

namespace VelneTor
{
    /// <summary>
    /// Reads registry values through VCCommonFunc and writes them only through the high-privilege
    /// helper. Each method resolves that helper again if it is still null.
    /// </summary>
    public class VelneTor
    {
        private const string REGISTRYVALUE_POPUPDATE = "PopupDate";
        private const string REGISTRYVALUE_POPUPSTATUS = "PopupStatus";

        public static int POPUP_SUCESS = 0;

        /// <summary>
        /// AllowDefault lets this stay null when nothing is exported. The methods then ask the
        /// application service, and they skip every write if that also returns nothing.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        private WelbeLio.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc _highPrivilegeFunc;

        /// <summary>
        /// Returns true only when the flag file is absent, both values exist, the status is "0" and
        /// the stored date is not later than now.
        /// </summary>
        public bool Check30DaysReminder()
        {
            bool bShowReminder = false;

            if (!IsVCLaunchedBefore())
            {
                string strData = VCCommonFunc.GetRegistryValue(REGISTRYVALUE_POPUPDATE);
                string strStatus = VCCommonFunc.GetRegistryValue(REGISTRYVALUE_POPUPSTATUS);

                if (_highPrivilegeFunc == null)
                    _highPrivilegeFunc = AppCore.ApplicationService.GetInstanceOf<WelbeLio.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc>();

                // On the first check, either value is missing, so the code seeds a date 29 days
                // ahead with status "0" and returns false. Without the helper nothing is written,
                // and the next call seeds again.
                if (strData == null || strStatus == null)
                {
                    if (_highPrivilegeFunc != null)
                    {
                        System.DateTime popupDateCompare30Days = System.DateTime.Now.AddDays(29);

                        // Writes year/month/day with a two-digit month and day under en-US, so the
                        // en-US parse below reads it back whatever the user's locale is.
                        string strRebootCompareDate = String.Format(new System.Globalization.CultureInfo("en-US"), "{0}/{1:D2}/{2:D2}", popupDateCompare30Days.Year, popupDateCompare30Days.Month, popupDateCompare30Days.Day);
                        _highPrivilegeFunc.SetRegistryValue(REGISTRYVALUE_POPUPDATE, strRebootCompareDate);
                        _highPrivilegeFunc.SetRegistryValue(REGISTRYVALUE_POPUPSTATUS, "0");
                    }
                }
                else
                {
                    DateTime popupDate = System.DateTime.Now;

                    // If the stored date cannot be parsed, popupDate stays at the time captured
                    // above. The later comparison against DateTime.Now then passes, so a status of
                    // "0" still shows the reminder.
                    try
                    {
                        popupDate = System.Convert.ToDateTime(strData, new System.Globalization.CultureInfo("en-US"));
                    }
                    catch { }


                    // Any other status, such as the "1" written when the checkbox is ticked, keeps
                    // the reminder from showing again.
                    if (strStatus == "0" || strStatus == null)
                    {
                        if (popupDate <= DateTime.Now)
                        {
                            bShowReminder = true;
                        }
                    }
                }
            }
                

            return bShowReminder;
        }

        /// <summary>
        /// Handles No: the next reminder moves 14 days ahead, and a ticked checkbox also sets the
        /// status to "1". It always returns 0.
        /// </summary>
        private int Decline30DaysReminder(bool bDoNotReminderAgain)
        {
            if (_highPrivilegeFunc == null)
                _highPrivilegeFunc =  AppCore.ApplicationService.GetInstanceOf<WelbeLio.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc>();

            if (_highPrivilegeFunc != null)
            {
                System.DateTime popupDateCompare14 = System.DateTime.Now.AddDays(14);

                string strRebootCompareDate = String.Format(new System.Globalization.CultureInfo("en-US"), "{0}/{1:D2}/{2:D2}", popupDateCompare14.Year, popupDateCompare14.Month, popupDateCompare14.Day);
                _highPrivilegeFunc.SetRegistryValue(REGISTRYVALUE_POPUPDATE, strRebootCompareDate);
            }


            if (bDoNotReminderAgain)
            {
                if (_highPrivilegeFunc != null)
                    _highPrivilegeFunc.SetRegistryValue(REGISTRYVALUE_POPUPSTATUS, "1");
            }
            return 0;
        }

        /// <summary>
        /// Handles Yes: it first launches NorlaLia.exe from the program files path with the quoted
        /// path and "-solutioncenter" as arguments, then moves the next reminder 29 days ahead. The
        /// launch comes before the helper is resolved, so it happens even when no registry write
        /// can follow.
        /// </summary>
        private int Accept30DaysReminder(bool bDoNotReminderAgain)
        {
            int riResult = 0;


            string strAppLaunch = System.IO.Path.Combine(VCPathManager.VCProgramFilesPath, "NorlaLia.exe");

            string strArguments = "\"" + strAppLaunch + "\" -solutioncenter";

            VCCommonFunc.Instance.LaunchProgram(strAppLaunch, strArguments, "", false);


            if (_highPrivilegeFunc == null)
                _highPrivilegeFunc = AppCore.ApplicationService.GetInstanceOf<WelbeLio.HighPrivilegeCommonFunc.IHighPrivilegeCommonFunc>();


            if (_highPrivilegeFunc != null)
            {
                System.DateTime popupDateCompare30Days = System.DateTime.Now.AddDays(29);

                string strRebootCompareDate = String.Format(new System.Globalization.CultureInfo("en-US"), "{0}/{1:D2}/{2:D2}", popupDateCompare30Days.Year, popupDateCompare30Days.Month, popupDateCompare30Days.Day);
                _highPrivilegeFunc.SetRegistryValue(REGISTRYVALUE_POPUPDATE, strRebootCompareDate);
            }


            if (bDoNotReminderAgain)
            {
                if (_highPrivilegeFunc != null)
                    _highPrivilegeFunc.SetRegistryValue(REGISTRYVALUE_POPUPSTATUS, "1");
            }
            return riResult;
        }

        /// <summary>
        /// Shows a Yes/No dialog with a footer checkbox that starts unchecked, and passes the
        /// checkbox state to the handler for the chosen button. Any other result, such as closing
        /// the dialog, writes nothing, so the same conditions can show the reminder again.
        /// </summary>
        public void ShowTaskDialog(string caption, string instruction, string CheckBoxText)
        {
            TaskDialog dialog = new TaskDialog();
            //set our default buttons for this dialg.
            TaskDialogStandardButtons buttons = TaskDialogStandardButtons.None;

            buttons |= TaskDialogStandardButtons.Yes;
            buttons |= TaskDialogStandardButtons.No;

            // Reading Application.Current.MainWindow needs the UI thread, which is why
            // ParseCommandLine calls this method through the UI dispatcher.
            WindowInteropHelper helper = new WindowInteropHelper(Application.Current.MainWindow);

            //dialog options
            dialog.OwnerWindowHandle = helper.Handle;
            dialog.StandardButtons = buttons;
            dialog.Icon = TaskDialogStandardIcon.None ;
            dialog.Caption = caption;
            dialog.Text = instruction;
            dialog.StartupLocation = TaskDialogStartupLocation.CenterScreen;
            dialog.FooterCheckBoxChecked = false;
            dialog.FooterCheckBoxText = CheckBoxText;

            TaskDialogResult result = dialog.Show();

            if (result == TaskDialogResult.No)
            {
                Boolean doNotReminderAgain = (Boolean)dialog.FooterCheckBoxChecked;
                Decline30DaysReminder(doNotReminderAgain);
                return;
            }

            if (result == TaskDialogResult.Yes)
            {
                Boolean doNotReminderAgain = (Boolean)dialog.FooterCheckBoxChecked;
                Accept30DaysReminder(doNotReminderAgain);
            }
        }

        //Should make a flag for recording user already run MiteVel before.  We cannot use first time log in because end user can still reg VC first time 14 days before.
        private Boolean IsVCLaunchedBefore()
        {
            // The file name is appended straight to VCProgramDataPath by string concatenation, and
            // the file's existence is the only signal checked.
            if (System.IO.File.Exists(VCPathManager.VCProgramDataPath + "3bf1ccdf-1e97-405d-8f91-e57ebaa65c44.dat"))
                return true;
            else
                return false;
	    }

        /// <summary>
        /// Creates the empty flag file only if it does not exist yet and disposes the returned
        /// stream at once. Any exception is swallowed, and the tray process then keeps running its
        /// reminder check.
        /// </summary>
        public void CreateVCLaunchFlagFile()
        {
            try
            {
                if (!IsVCLaunchedBefore())
                    System.IO.File.Create(VCPathManager.VCProgramDataPath + "3bf1ccdf-1e97-405d-8f91-e57ebaa65c44.dat").Dispose();
            }
            catch (Exception)
            {
            }

	    }

        
    }

    /// <summary>
    /// Shared creation policy gives one instance per container, so the IsPublished flag applies
    /// across every command-line message that instance receives.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class WeldaRoRemindersModuleInit: IModuleInit
    {
        /// <summary>
        /// In the main-window process it writes the flag file, and in the tray process it
        /// subscribes to command-line messages on the task thread. Other host processes do neither.
        /// </summary>
        public void Initialize()
        {
            IsInitialized = true;
            IsPublished = false;

            //Creat VC launched flag file
            if (AppCore.HostProcess == VCHostProcess.MAIN_WINDOW)
            {

                VelneTor reminder = new VelneTor();
                reminder.CreateVCLaunchFlagFile();
            }
            if (AppCore.HostProcess == VCHostProcess.TASK_TRAY)
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.TaskThread);
            
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized { get; set; }
        public bool IsPublished { get; set; }

        /// <summary>
        /// Parses commands in command line.
        /// </summary>
        /// <param name="xme">Command line parameter pass in</param>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // Matching is case-insensitive, so "-Reminder" also triggers the check, and unknown
            // parameters are ignored.
            foreach (var item in xme.CommandLineParameters)
            {
                switch (item.ToLowerInvariant())
                {
                    case "-reminder":
                        // IsPublished is set before the check runs, so later "-reminder" messages
                        // are ignored even when this check returns false or no dialog appears.
                        if (AppCore.HostProcess == VCHostProcess.TASK_TRAY && !IsPublished)
                        { 
                            IsPublished = true;

                            VelneTor reminder = new VelneTor();

                            if (reminder.Check30DaysReminder())
                            {
                                var localizationService = AppCore.ApplicationService.GetInstanceOf<WelbeLio.Localization.ILocalizationService>();
                                // Without a localization service no dialog is shown. The caption,
                                // text and checkbox label come from resource keys and are passed
                                // at DataBind priority.
                                if (localizationService != null)
                                    AppCore.UIDispatcher.Invoke((Action)(() => reminder.ShowTaskDialog((string)localizationService.GetLocalizedResource("", "02.00_Logo_A"), (string)localizationService.GetLocalizedResource("", "14.01_Notification_17"), (string)localizationService.GetLocalizedResource("", "01.7.03_Text_4"))), DispatcherPriority.DataBind);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
