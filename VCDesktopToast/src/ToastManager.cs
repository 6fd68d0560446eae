/*
 * Reads unread toast entries from an XML file under ProgramData, marks them read, and shows each
 * one as a Windows toast under a fixed app ID. DisplayToast first checks for a shortcut in the
 * common programs folder and, when it is absent, runs a helper executable with /Create and waits
 * for it. It then calls GetParameters to fill _toastInfoList and builds and shows one notification
 * per entry. The process ends from toast events: activation launches the main program with the
 * entry's Action as its argument and exits with 0, dismissal exits with 0, failure exits with -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using VCDesktopToast.ShellHelpers;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace VCDesktopToast
{
    public class ToastManager
    {
        /// <summary>
        /// Application user model ID passed to CreateToastNotifier; every toast is shown under this
        /// ID.
        /// </summary>
        private const string APP_ID = "Sony.VAIO.MiteVel";
        private const string SHORTCUT_NAME = @"VAIO Care (Desktop).lnk";
        /// <summary>
        /// These relative paths start with a backslash because they are joined to known-folder
        /// paths by plain string concatenation, not Path.Combine.
        /// </summary>
        private const string APP_NAME = @"\Sony\VAIO Care\MiteVel.exe";
        private const string CREATESHORTCUT_NAME = @"\Sony\VAIO Care\CreateShortCuts.exe";
        private const string FILE_NAME = @"\Sony Corporation\VAIO Care\ToastManager\ToastConfiguration.xml";
        /// <summary>
        /// Filled by GetParameters; DisplayToast shows one toast per entry.
        /// </summary>
        private List<ToastInfo> _toastInfoList;

        public ToastManager()
        {
            _toastInfoList = new List<ToastInfo>();
        }

        /// <summary>
        /// Exits with 0 when nothing is pending or any step throws; otherwise it returns after
        /// queuing the toasts, and the toast event handlers end the process.
        /// </summary>
        public void DisplayToast()
        {
            try
            {
                // The result is ignored; display proceeds whether or not the helper had to run.
                TryCreateShortcut();
                GetParameters();
                if (_toastInfoList.Count == 0)
                {
                    Environment.Exit(0);
                }

                foreach (var item in _toastInfoList)
                {
                    // The toast XML is built by concatenation; the notification text goes through
                    // SecurityElement.Escape so characters like < and & keep the document well
                    // formed, and Duration is always long or short from
                    // GetToastDurationFromString.
                    string strPopContent = "<toast duration='" + item.Duration + "'><visual version='1'><binding template='ToastText01'><text id='1'>" + System.Security.SecurityElement.Escape(item.Notification) + "</text></binding></visual></toast>";

                    Windows.Data.Xml.Dom.XmlDocument toastXml = new Windows.Data.Xml.Dom.XmlDocument();
                    toastXml.LoadXml(strPopContent);

                    var toast = new Windows.UI.Notifications.ToastNotification(toastXml);
                    // The lambda captures this iteration's item, so each toast passes its own
                    // Action; C# 5 and later scope the foreach variable per iteration.
                    toast.Activated += (toastNotification, param) => ToastActivated(toast, item.Action);
                    toast.Dismissed += ToastDismissed;
                    toast.Failed += ToastFailed;

                    // A new notifier is created for each toast, all under the same APP_ID.
                    ToastNotificationManager.CreateToastNotifier(APP_ID).Show(toast);
                }
            }
            catch
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Returns true only when the common programs folder resolved with result 0 and the
        /// shortcut file was absent, after the helper has run; a failed folder lookup skips
        /// creation and returns false.
        /// </summary>
        private bool TryCreateShortcut()
        {
            var folderPath = string.Empty;

            int ret = GetFolderPath.GetSystemFolderPath(GetFolderPath.CSIDL_COMMON_PROGRAM, ref folderPath);
            string shortcutPath = Path.Combine(folderPath, SHORTCUT_NAME);
            if (ret == 0 && !File.Exists(shortcutPath))
            {
                InstallShortcut(shortcutPath);
                return true;
            }
            else
            {
                return false;
            }
        }

        private void InstallShortcut(string shortcutPath)
        {
            var target = Utility.GetKnownPath(Utility.PathEnum.ProgramFiles) + CREATESHORTCUT_NAME;
            var workDirectory = Utility.GetKnownPath(Utility.PathEnum.ProgramFiles) + @"\Sony\VAIO Care";

            // The helper is started with /Create and this process waits for it to exit before
            // GetParameters reads the configuration.
            Utility.LaunchTargetProcessWithNoDigitalSignature(target, workDirectory, "/Create", true);
        }

        /// <summary>
        /// e is the Action string passed by the lambda in DisplayToast, not platform event data; it
        /// becomes the main program's command line, and the program only starts if
        /// LaunchTargetProcess's signature check passes. The process exits with 0 either way.
        /// </summary>
        private void ToastActivated(ToastNotification sender, object e)
        {
            var target = Utility.GetKnownPath(Utility.PathEnum.ProgramFiles) + APP_NAME;
            var workDirectory = Utility.GetKnownPath(Utility.PathEnum.ProgramFiles) + @"\Sony\VAIO Care";
            var command = e.ToString();
            Utility.LaunchTargetProcess(target, workDirectory, command, false);

            ApplicaionExist(0);
        }

        private void ToastDismissed(ToastNotification sender, ToastDismissedEventArgs e)
        {
            ApplicaionExist(0);
        }

        private void ToastFailed(ToastNotification sender, ToastFailedEventArgs e)
        {
            // Failure exits with -1 so it can be told apart from activation and dismissal, which
            // exit with 0.
            ApplicaionExist(-1);
        }

        /// <summary>
        /// Collects each ToastItem child of the root whose Read attribute is false, sets that
        /// attribute to true and saves the file, so later runs skip those entries once the save
        /// succeeds. An IOException, such as a locked file, is retried: noofretries goes 0, 1, 2,
        /// 3, 4, giving four attempts with a 150 ms pause after each. Any other exception stops the
        /// read without saving. A missing file leaves the list empty.
        /// </summary>
        private void GetParameters()
        {
            var programData = Utility.GetKnownPath(Utility.PathEnum.ProgramData);
            string filePath = programData + FILE_NAME;
            var noofretries = 0;
            while (noofretries < 4)
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        // A null XmlResolver keeps Load from fetching external resources such as a
                        // DTD.
                        doc.XmlResolver = null;
                        doc.Load(filePath);
                        var toastItemsElement = doc.DocumentElement;
                        foreach (XmlNode toastItem in toastItemsElement.ChildNodes)
                        {
                            if (toastItem.Name == "ToastItem")
                            {
                                // A ToastItem missing any of these five attributes makes the
                                // indexer return null and .Value throw, which the general catch
                                // turns into ending the read.
                                var notification = toastItem.Attributes["Notification"].Value;
                                var action = toastItem.Attributes["Action"].Value;
                                var notificationType = toastItem.Attributes["NotificationType"].Value;
                                var toastDuration = toastItem.Attributes["ToastDuration"].Value;
                                var read = toastItem.Attributes["Read"].Value;
                                // Read is compared case-insensitively, so False and FALSE both
                                // count as unread; any other value skips the item.
                                if (read.ToLowerInvariant().Equals("false"))
                                {
                                    toastItem.Attributes["Read"].Value = "true";
                                    _toastInfoList.Add(new ToastInfo()
                                    {
                                        Notification = notification,
                                        Action = action,
                                        ImagePath = Utility.GetImagePathFromNicationType(notificationType),
                                        Duration = Utility.GetToastDurationFromString(toastDuration)
                                    });
                                }
                            }
                        }
                        // Saved whenever the file was read, even if no item changed, to persist
                        // the Read flags.
                        doc.Save(filePath);
                    }
                    // Both a missing file and a completed read leave the retry loop here.
                    break;
                }
                catch (IOException)
                {
                    noofretries++;
                    System.Threading.Thread.Sleep(150);
                    continue;
                }
                catch (Exception)
                {
                    break;
                }

            }
        }

        /// <summary>
        /// Ends the process at once with the given exit code; each toast event handler calls it.
        /// </summary>
        void ApplicaionExist(int errorCode = 0)
        {
            Environment.Exit(errorCode);
        }
    }
}
