/*
 * Provides helper work for the notification service: starting signed executables from the
 * application folder, starting the system tray process in the console user's session through a COM
 * object, and checking whether the user currently accepts notifications. It also keeps
 * notifications in an XML file under the program data path between a save and a later resend.
 * SaveNotificationDuringQuietTime appends one Notification element per call, and
 * ResendNotificationAfterQuietTime reads every stored element back into NotificationInformation
 * objects and then deletes the file. Both file methods lock the static _fileLocker, so all Utility
 * instances take turns with the file. Enum and bool fields are written as their ToString text and
 * parsed back by the private string-to-enum helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using System.Xml.Xsl;
using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;
using Microsoft.Win32;
using WelbeLio.APIs.Notification;
using WelbeLio.APIs;
using MiteVel.Utilities.KeyUtilities;
using System.Threading;


namespace NotificationBL
{
    class Utility
    {
        #region Members
        /// <summary>
        /// Object to sync the addition of the Carbon Notification to services.
        /// </summary>
        private object _syncLaunchVCSystemTray = new object();
        /// <summary>
        /// Full path of the file that both quiet-time methods read and write; it is fixed when the
        /// instance is built.
        /// </summary>
        private readonly string _notificationFilePathName = Path.Combine(VCPathManager.VCProgramDataPath, NOTIFICATIONFILENAME);
        private const string NOTIFICATIONFILENAME = "NotificationInfo.xml";
        /// <summary>
        /// Static, so saves and resends from different Utility instances never work on the file at
        /// the same time.
        /// </summary>
        private static object _fileLocker = new object();
        private static bool isFirstBoot = true;

        #endregion

        #region Win32 Functions
        /// <summary>
        /// Retrieves the session identifier of the console session.
        /// </summary>
        /// <returns>
        /// The session identifier of the session that is attached to the physical console.
        /// If there is no session attached to the physical console, (for example, if the
        /// physical console session is in the process of being attached or detached),
        /// this function returns 0xFFFFFFFF.
        /// </returns>
        [DllImport("kernel32.dll", EntryPoint = "WTSGetActiveConsoleSessionId", SetLastError = true)]
        public static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// To determine whether to toast a notification 
        /// betweem now to next 1 second using user notification state
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        [DllImport("Shell32.dll", EntryPoint = "SHQueryUserNotificationState", SetLastError = true)]
        private static extern uint SHQueryUserNotificationState(ref QUERY_USER_NOTIFICATION_STATE state);
        #endregion

        #region Public Methods
        /// <summary>
        /// To launch the target executable 
        /// </summary>
        public bool LaunchTargetProcess(string name, string command, bool wait)
        {
            // Starts true, so a launch without waiting reports success as soon as Start returns;
            // only a failed signature check, a nonzero exit code or an exception makes it false.
            bool launched = true;
            try
            {
                using (Process launcher = new Process())
                {
                    string currentDir = AppDomain.CurrentDomain.BaseDirectory.ToString();
                    // The name is resolved against the application base directory, so a bare name
                    // such as tool.exe points to that folder.
                    string targetProcess = Path.Combine(currentDir, name);

                    // An unsigned or unverifiable file is never started; the method returns false
                    // before any process is created.
                    if (!VCCommonFunc.Instance.VerifyDigitalSignature(targetProcess))
                        return false;

                    ProcessStartInfo info = new ProcessStartInfo(targetProcess);
                    info.WorkingDirectory = currentDir;
                    info.Arguments = command;
                    // UseShellExecute must be false for RedirectStandardOutput to be allowed.
                    info.UseShellExecute = false;
                    info.RedirectStandardOutput = true;
                    info.CreateNoWindow = true;
                    info.WindowStyle = ProcessWindowStyle.Normal;
                    launcher.StartInfo = info;
                    // Standard output is redirected and drained while waiting, so a child that
                    // writes a lot does not block.
                    launcher.Start();

                    // Without wait the exit code is never inspected, and disposing the Process
                    // object at the end of the using block does not stop the child.
                    if (wait)
                    {
                        launcher.StandardOutput.ReadToEnd();
                        launcher.WaitForExit();
                        // Any nonzero exit code counts as failure; for example, exit 1 returns
                        // false while exit 0 keeps true.
                        if (launcher.ExitCode != 0)
                        {
                            launched = false;
                        }
                    }
                }
            }
            catch
            {
                // Exceptions from path building, signature checking, Start or the wait all end
                // here, so callers only see false.
                launched = false;
            }
            return launched;
        }

        /// <summary>
        /// To launch the system tray process in the user session
        /// </summary>
        public bool LaunchVCSystemTrayProcess()
        {
            // Stays true when the tray process is already running in the console session, in which
            // case nothing is started.
            bool bLaunched = true;

            // The check returns 1 when a vcsystemtray process runs in the active console session
            // and 0 otherwise, so a launch is attempted only on 0.
            if (IsVCsystemTrayExistsInActiveSession("vcsystemtray.exe") == 0)
            {
                //To prevent two instances of Carbon Notification being started when the user
                //does an Unlock/Login/LogOff before some Carbon Notifications are toasted.
                lock (_syncLaunchVCSystemTray)
                {
                    //get the carbon notification binary and execute
                    string currentDir = AppDomain.CurrentDomain.BaseDirectory;
                    string targetProcess = Path.Combine(currentDir, "vcsystemtray.exe");

                    // Starts the process without waiting and without the window variant; the
                    // result comes from LaunchProcessAsUser.
                    bLaunched = LaunchProcessAsUser(targetProcess, string.Empty, false, false);
                }
            }
            return bLaunched;
        }

        /// <summary>
        /// To action center show time or prbolem fix window.
        /// </summary>
        public bool PopUpNotification()
        {
            bool bPopUp = true;

            try
            {
                // The initial value does not affect the result, because state is read only when
                // the native call returns 0.
                QUERY_USER_NOTIFICATION_STATE state = QUERY_USER_NOTIFICATION_STATE.QUNS_QUIET_TIME;

                // hr is an HRESULT where 0 means success; a failure code leaves bPopUp true, so a
                // notification is shown when the state cannot be queried.
                uint hr = SHQueryUserNotificationState(ref state);
                // Any state other than 5 suppresses the popup; for example, 6 (quiet time) or 4
                // (presentation mode) return false, while 5 returns true.
                if (hr == 0 && state != QUERY_USER_NOTIFICATION_STATE.QUNS_ACCEPTS_NOTIFICATIONS)
                {
                    bPopUp = false;
                }
            }
            catch
            {
                // Ignore notification not toasted.
            }
            return bPopUp;
        }

        /// <summary>
        /// To save notification in an xml file
        /// </summary>
        /// <param name="info">NotificationInformation</param>
        public void SaveNotificationDuringQuietTime(NotificationInformation info)
        {
            XmlDocument xmlDoc;
            lock (_fileLocker)
            {
                // Load, append and save failures are all swallowed; the notification is then not
                // stored and the caller is not told.
                try
                {
                    xmlDoc = new XmlDocument();
                    // With no resolver, Load does not fetch external resources the file refers to,
                    // such as DTDs.
                    xmlDoc.XmlResolver = null;

                    // A missing file starts a new document whose Notifications root receives the
                    // first element; an existing file is loaded and the new element is appended
                    // under its first child node.
                    if (!File.Exists(_notificationFilePathName))
                        AppendElementToXml(info, ref xmlDoc, false);
                    else
                    {
                        xmlDoc.Load(_notificationFilePathName);
                        AppendElementToXml(info, ref xmlDoc, true);
                    }

                    //save
                    xmlDoc.Save(_notificationFilePathName);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// To resend Notification after quiet hours completed
        /// </summary>
        public void ResendNotificationAfterQuietTime(ref List<NotificationInformation> info)
        {
            XMLWrapper Xml;
            lock (_fileLocker)
            {
                try
                {
                    // When the file is absent, info is left exactly as the caller passed it. When
                    // it is present, info is replaced by a new list before parsing, so the caller
                    // keeps whatever was parsed even if a later entry throws.
                    if (File.Exists(_notificationFilePathName))
                    {
                        info = new List<NotificationInformation>();
                        Xml = new XMLWrapper();
                        if (Xml.LoadXmlFile(_notificationFilePathName) && Xml != null)
                        {
                            // Each child that XMLWrapper reports is read as one Notification
                            // element, using the attribute names AppendElementToXml writes.
                            for (int i = 0; i < Xml.NumChildren; i++)
                            {
                                NotificationInformation notification = new NotificationInformation();
                                string NotificationAPI = Xml.GetChild(i).GetAttrValue("NotificationAPI");
                                string VaioGateFlag = Xml.GetChild(i).GetAttrValue("VaioGateFlag");
                                string Notification = Xml.GetChild(i).GetAttrValue("Notification");
                                string Action = Xml.GetChild(i).GetAttrValue("Action");
                                string Type = Xml.GetChild(i).GetAttrValue("Type");
                                string Duration = Xml.GetChild(i).GetAttrValue("Duration");
                                string Description = Xml.GetChild(i).GetAttrValue("Description");
                                string Displayed = Xml.GetChild(i).GetAttrValue("Displayed");
                                string NotifyTp = Xml.GetChild(i).GetAttrValue("NotifyTp");

                                notification.NotificationAPI = NotificationAPI;
                                // bool.ToString wrote these values as True or False; only text
                                // equal to false, ignoring case, gives false, so any other text,
                                // including an empty value, gives true. A null value would throw
                                // on ToLowerInvariant and end parsing in the catch.
                                notification.VaioGateFlag = (VaioGateFlag.ToLowerInvariant() == "false" ? false : true);
                                notification.Notification = Notification;
                                notification.Action = Action;
                                // Enum fields were saved as their names, so each helper maps the
                                // name back; unknown text is handled differently per helper.
                                notification.Type = GetNotificationTypeFormString(Type);
                                notification.Duration = GetToastDurationFromString(Duration);
                                notification.Description = Description;
                                notification.Displayed = (Displayed.ToLowerInvariant() == "false" ? false : true);
                                notification.NotifyTp = GetNotifyTypeFromString(NotifyTp);

                                // A notification saved without items comes back with an empty list
                                // rather than null.
                                List<NotificationItemState> problemItems = GetProblemItems(Xml.GetChild(i));
                                notification.ItemsState = problemItems;
                                info.Add(notification);
                            }
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Deleted in finally after success or failure, so each stored notification is
                    // returned by at most one call; File.Delete does not throw when the file is
                    // missing.
                    File.Delete(_notificationFilePathName);
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// To find specified process started in the user session
        /// </summary>
        private int IsVCsystemTrayExistsInActiveSession(string targetProcess)
        {
            // An int flag rather than a bool: 1 means found, 0 means not found.
            int bExists = 0;
            string targetProcessName = string.Empty;

            //retrieved the session id.
            uint iSessionID = WTSGetActiveConsoleSessionId();

            // Strips the extension because GetProcessesByName expects names without .exe; for
            // example, vcsystemtray.exe gives index 12 and the name vcsystemtray.
            int iIndex = targetProcess.IndexOf(".exe");
            if (iIndex != -1)
                targetProcessName = targetProcess.Substring(0, iIndex);
            // When no session is attached to the console, the session id is 0xFFFFFFFF, which
            // casts to -1 and matches no process, so the result stays 0.
            foreach (Process proc in Process.GetProcessesByName(targetProcessName))
            {
                // A process that cannot be inspected throws here; the catch skips it and the
                // search goes on with the next process.
                try
                {
                    // The process name is lowercased but targetProcessName is not, so the argument
                    // must be lowercase to match; the only call passes vcsystemtray.exe.
                    string sProcessName = proc.ProcessName;
                    sProcessName += ".exe";
                    //find a process with the name "system tray.exe"
                    //and check if it has been started in the user session
                    if (sProcessName.ToLowerInvariant().Equals(targetProcessName + ".exe") && proc.SessionId == (int)iSessionID)
                    {
                        bExists = 1;
                        break;
                    }
                }
                catch
                {
                    //could not find any process started in the user session
                    bExists = 0;
                }
            }
            return bExists;
        }

        /// <summary>
        /// Passed by reference to the native call, so the members must keep these exact numbers;
        /// PopUpNotification relies on 5 meaning that notifications are accepted.
        /// </summary>
        private enum QUERY_USER_NOTIFICATION_STATE
        {
            QUNS_NOT_PRESENT = 1,
            QUNS_BUSY = 2,
            QUNS_RUNNING_D3D_FULL_SCREEN = 3,
            QUNS_PRESENTATION_MODE = 4,
            QUNS_ACCEPTS_NOTIFICATIONS = 5,
            QUNS_QUIET_TIME = 6,
            QUNS_APP = 7
        }

        /// <summary>
        /// Builds one Notification element with nine attributes and an optional ProblemItems child,
        /// then attaches it. With append false the Notifications root is created first; with append
        /// true the document's first child node is taken as the root. A null document or null info
        /// adds nothing, and the caller still saves.
        /// </summary>
        private void AppendElementToXml(NotificationInformation info, ref XmlDocument xmlDoc, bool append = true)
        {
            if (xmlDoc == null || info == null)
                return;

            XmlElement rootElement = null;
            if (!append)
            {
                //create & append the root element.
                rootElement = xmlDoc.CreateElement("Notifications");
                xmlDoc.AppendChild(rootElement);
            }

            XmlElement Notification = xmlDoc.CreateElement("Notification");
            XmlAttribute NotificationAPI = xmlDoc.CreateAttribute("NotificationAPI");
            XmlAttribute VaioGateFlag = xmlDoc.CreateAttribute("VaioGateFlag");
            XmlAttribute sNotification = xmlDoc.CreateAttribute("Notification");
            XmlAttribute Action = xmlDoc.CreateAttribute("Action");
            XmlAttribute Type = xmlDoc.CreateAttribute("Type");
            XmlAttribute Duration = xmlDoc.CreateAttribute("Duration");
            XmlAttribute Description = xmlDoc.CreateAttribute("Description");
            XmlAttribute Displayed = xmlDoc.CreateAttribute("Displayed");
            XmlAttribute NotifyTp = xmlDoc.CreateAttribute("NotifyTp");


            NotificationAPI.Value = info.NotificationAPI;
            // bool and enum values are stored as their ToString text, for example True or Warning,
            // which the reading side parses back.
            VaioGateFlag.Value = info.VaioGateFlag.ToString();
            sNotification.Value = info.Notification;
            Action.Value = info.Action;
            Type.Value = info.Type.ToString();
            Duration.Value = info.Duration.ToString();
            Description.Value = info.Description;
            Displayed.Value = info.Displayed.ToString();
            NotifyTp.Value = info.NotifyTp.ToString();

            Notification.Attributes.Append(NotificationAPI);
            Notification.Attributes.Append(VaioGateFlag);
            Notification.Attributes.Append(sNotification);
            Notification.Attributes.Append(Action);
            Notification.Attributes.Append(Type);
            Notification.Attributes.Append(Duration);
            Notification.Attributes.Append(Description);
            Notification.Attributes.Append(Displayed);
            Notification.Attributes.Append(NotifyTp);

            // Null and empty item lists both produce no ProblemItems element.
            if (info.ItemsState != null && info.ItemsState.Count > 0)
            {
                XmlElement ProblemItems = xmlDoc.CreateElement("ProblemItems");
                foreach (NotificationItemState item in info.ItemsState)
                {
                    XmlElement ProblemItem = xmlDoc.CreateElement("ProblemItem");
                    XmlAttribute ProblemId = xmlDoc.CreateAttribute("ProblemId");
                    XmlAttribute ProblemTitle = xmlDoc.CreateAttribute("ProblemTitle");
                    // Stored under the name ActionTriggerType, the same attribute name
                    // GetProblemItems reads.
                    XmlAttribute TriggerType = xmlDoc.CreateAttribute("ActionTriggerType");

                    ProblemId.Value = item.ProblemId;
                    ProblemTitle.Value = item.ProblemTitle;
                    TriggerType.Value = item.TriggerType.ToString();

                    ProblemItem.Attributes.Append(ProblemId);
                    ProblemItem.Attributes.Append(ProblemTitle);
                    ProblemItem.Attributes.Append(TriggerType);

                    ProblemItems.AppendChild(ProblemItem);
                }
                Notification.AppendChild(ProblemItems);
            }

            // The rootElement test applies only to the new-document path. On append the element
            // goes to ChildNodes[0], which throws if the loaded document has no child, and the
            // saving method swallows that exception.
            if (!append && rootElement != null)
            {
                rootElement.AppendChild(Notification);
            }
            else
                xmlDoc.ChildNodes[0].AppendChild(Notification);
        }

        /// <summary>
        /// To get problem item state details 
        /// </summary>
        /// <param name="notificationItem"></param>
        /// <returns></returns>
        private List<NotificationItemState> GetProblemItems(XMLWrapper notificationItem)
        {
            // Returns an empty list when there is no ProblemItems child, so callers never get
            // null.
            List<NotificationItemState> problemItems = new List<NotificationItemState>();
            XMLWrapper ItemsState = notificationItem.GetChildWithTag("ProblemItems");
            if (ItemsState != null)
            {
                for (int k = 0; k < ItemsState.NumChildren; k++)
                {
                    NotificationItemState item = new NotificationItemState();
                    string ProblemId = ItemsState.GetChild(k).GetAttrValue("ProblemId");
                    string ProblemTitle = ItemsState.GetChild(k).GetAttrValue("ProblemTitle");
                    string TriggerType = ItemsState.GetChild(k).GetAttrValue("ActionTriggerType");
                    item.ProblemId = ProblemId;
                    item.ProblemTitle = ProblemTitle;
                    item.TriggerType = ActionTriggerType.Unknown;
                    problemItems.Add(item);
                }
            }
            return problemItems;
        }

        /// <summary>
        /// To get the NotificationType from the NotificationInfo.xml
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        private NotificationType GetNotificationTypeFormString(string typeName)
        {
            // Known names map directly. Other text, including null, goes to Enum.TryParse, which
            // also accepts numeric text such as 3. TryParse always writes its out argument, so on
            // failure type becomes the enum's zero value rather than staying Normal.
            NotificationType type = NotificationType.Normal;
            switch (typeName)
            {
                case "Normal":
                    type = NotificationType.Normal;
                    break;
                case "Information":
                    type = NotificationType.Information;
                    break;
                case "Warning":
                    type = NotificationType.Warning;
                    break;
                case "Error":
                    type = NotificationType.Error;
                    break;
                case "Shield":
                    type = NotificationType.Shield;
                    break;
                case "Help":
                    type = NotificationType.Help;
                    break;
                case "Critical":
                    type = NotificationType.Critical;
                    break;
                default:
                    Enum.TryParse(typeName, out type);
                    break;
            }
            return type;
        }

        /// <summary>
        /// To get the Duration time from the NotificationInfo.xml
        /// </summary>
        /// <param name="durationName"></param>
        /// <returns></returns>
        private ToastDuration GetToastDurationFromString(string durationName)
        {
            // Here a failed TryParse is caught and the result reset to Medium, so null or unknown
            // text gives Medium.
            ToastDuration duration = ToastDuration.Medium;
            switch(durationName)
            {
                case "Infinite":
                    duration = ToastDuration.Infinite;
                    break;
                case "Short":
                    duration = ToastDuration.Medium;
                    break;
                case "Long":
                    duration = ToastDuration.Long;
                    break;
                default:
                    if (!Enum.TryParse(durationName, out duration))
                        duration = ToastDuration.Medium;
                    break;
            }
            return duration;
        }

        /// <summary>
        /// To get the notification type from string to get which eait of the window is linked to that window
        /// </summary>
        /// <param name="notifyType"></param>
        /// <returns></returns>
        private NotifyType GetNotifyTypeFromString(string notifyType)
        {
            // Only Terra is listed; other names go through Enum.TryParse, and text that does not
            // parse gives NotifyType's zero value.
            NotifyType currentType = NotifyType.Default;
            switch (notifyType)
            {
                case "Terra":
                    currentType = NotifyType.Terra;
                    break;
                default:
                    Enum.TryParse(notifyType, out currentType);
                    break;
            }
            return currentType;
        }

        /// <summary>
        /// To launch exe under the user session
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="parameter"></param>
        /// <param name="wait"></param>
        /// <param name="showUI"></param>
        /// <returns></returns>
        private bool LaunchProcessAsUser(string fileName, string parameter, bool wait, bool showUI)
        {
            // Only an exception sets this to false; the outcome of the event wait does not change
            // it.
            bool bLaunched = true;
            object earlyboot = null;

            try
            {
                string commandLine = string.Empty;
                // With an empty parameter this is the path followed by one space.
                commandLine = fileName + " " + parameter;
                //define the full path name of the process to start

                //build the event name
                string vcApplicationFileName = Path.GetFileNameWithoutExtension(fileName);
                // For example, a path ending in vcsystemtray.exe gives the event name
                // vcsystemtraystateevent.
                string vcSystemTrayFsEventName = vcApplicationFileName.ToLowerInvariant() + "stateevent";

                // Create a global event so that VCService can signal us when Rendering is up and running
                EventWaitHandle vcSystemTryFsEventHandle = new EventWaitHandle(false,
                                                                              EventResetMode.ManualReset,
                                                                              vcSystemTrayFsEventName);
                // The named event may already exist and be signalled from an earlier launch;
                // resetting it makes the wait below block until a new signal arrives.
                vcSystemTryFsEventHandle.Reset();

                //create an object for COM marshalling
                Type earlyBootCompObject12 = Type.GetTypeFromProgID("VCService.VCServiceObject");
                // GetTypeFromProgID returns null when the ProgID is not registered; then no launch
                // request is made, but the wait below still runs.
                if (earlyBootCompObject12 != null)
                {
                    earlyboot = Activator.CreateInstance(earlyBootCompObject12);
                    if (earlyboot != null)
                    {
                        //call the function  
                        string sWaitFlag = wait ? "wait" : string.Empty;
                        // The third argument is the text wait or an empty string. showUI selects
                        // LaunchWindowASUser instead of LaunchProcessASUser, and both are called
                        // late-bound by name.
                        if (showUI)
                        {
                            earlyBootCompObject12.InvokeMember("LaunchWindowASUser", System.Reflection.BindingFlags.InvokeMethod,
                                null, earlyboot, new object[] { fileName, commandLine, sWaitFlag });
                        }
                        else
                        {
                            earlyBootCompObject12.InvokeMember("LaunchProcessASUser", System.Reflection.BindingFlags.InvokeMethod,
                                null, earlyboot, new object[] { fileName, commandLine, sWaitFlag });
                        }
                    }
                }
                // Blocks for up to 15000 ms (15 s) until the launched process signals the event;
                // the bool result of the wait is not used.
                vcSystemTryFsEventHandle.WaitOne(15000);
            }
            catch
            {
                bLaunched = false;
            }
            finally
            {
                // Releases the COM object in finally, so its references are dropped whether or not
                // the call threw.
                if (earlyboot != null)
                {
                    Marshal.FinalReleaseComObject(earlyboot);
                }
            }
            return bLaunched;
        }
        #endregion
    }
}
