/*
 * Waits for a command-line message and, when it carries the auto-log switch, drains two log
 * folders under the user's AppData. Each XML file named in the form day-month-year-vcr.xml is
 * parsed, and every named item under its event elements is sent as one metrics entry. Every XML
 * file in the folder is then deleted through the privileged helper, whether or not its name
 * matched. Initialize must run first, because it sets up the subscription that starts all of this.
 */
namespace VCRescueMetricsBL
{
    using System;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Xml;
    using WelbeLio.App;
    using WelbeLio.HighPrivilegeCommonFunc;
    using WelbeLio.KnownPath;
    using WelbeLio.Metrics;
    using WelbeLio.Plugins;
    using WelbeLio.PubSub;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ModuleInit : IModuleInit
    {
        /// <summary>
        /// Filled by composition when it is available; if it is still null before the first delete,
        /// LogFiles fetches it from the application service locator instead.
        /// </summary>
        [Import]
        private IHighPrivilegeCommonFunc _highCommonFunc;

        /// <summary>
        /// Processes one folder; a folder that does not exist is a no-op.
        /// </summary>
        private void LogFiles(string logPath)
        {
            try
            {
                if (Directory.Exists(logPath))
                {
                    string[] files = Directory.GetFiles(logPath, "*.xml");
                    foreach (string file in files)
                    {
                        FileInfo fi = new FileInfo(file);
                        string fileName = fi.Name;
                        // A name like 3-7-2021-VCR.xml splits into 3, 7, 2021 and VCR.xml; a name
                        // with any other number of dashes is not logged.
                        string[] splitList = fileName.Split(new char[] { '-' });
                        if (4 == splitList.Length)
                        {
                            string uppernameString = ("vcr.xml").ToUpperInvariant();
                            if (splitList[3].ToUpperInvariant().Equals(uppernameString))
                            {
                                int day = 0;
                                int month = 0;
                                int year = 0;
                                // The three parts only need to parse as integers, so
                                // 31-02-0-vcr.xml still passes, because no calendar check is made.
                                bool isDay = int.TryParse(splitList[0], out day);
                                bool isMonth = int.TryParse(splitList[1], out month);
                                bool isYear = int.TryParse(splitList[2], out year);

                                if (isYear && isMonth && isDay)
                                {
                                    LogFile(file);
                                }
                            }
                        }

                        // Delete xml file
                        if (null == _highCommonFunc)
                        {
                            _highCommonFunc = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        }
                        // Runs for every .xml file in the folder, logged or not, so files with
                        // unrecognized names are removed as well.
                        _highCommonFunc.DeleteFile(file);
                    }
                }
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Reads one log file and makes one metrics call per qualifying item; a load or parse error
        /// abandons the rest of that file.
        /// </summary>
        private void LogFile(string fileName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With a null resolver, Load does not fetch external DTDs or entities that the
                // file references.
                doc.XmlResolver = null;
                doc.Load(fileName);
                XmlElement root = doc.DocumentElement;
                if (null != root)
                {
                    // Read file and send Metrics Log
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            // Version elements are read but produce no metrics.
                            case "version":
                                break;
                            case"event":
                                {
                                    foreach (XmlNode info in node.ChildNodes)
                                    {
                                        // Only the first attribute is checked, so <item id="1"
                                        // name="x"/> is skipped, while <item name="x"/> logs one
                                        // entry with key x.
                                        if (info.Attributes != null && info.Attributes.Count > 0
                                            && info.Attributes[0].Name.Equals("name", StringComparison.OrdinalIgnoreCase))
                                        { 
                                            // Each entry carries a single extension key, which is
                                            // the attribute's value.
                                            VCRescueMetricsEntry entry = new VCRescueMetricsEntry();
                                            string attributesValue = info.Attributes[0].InnerText;
                                            entry.ExtensionKeys.Add(attributesValue);
                                            WelbeLio.Metrics.MetricsController.LogVCR(entry);
                                        }
                                    }
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }

                }
            }
            catch (Exception exc)
            {
            }
        }

        #region IModuleInit Members
        public bool IsInitialized { get; set; }

        public bool IsPublished { get; set; }

        public void ConfigureLocalization()
        {
            
        }

        /// <summary>
        /// Sets the flags and subscribes; no work happens until a command-line message arrives, on
        /// whatever thread publishes it.
        /// </summary>
        public void Initialize()
        {
            IsInitialized = true;
            IsPublished = false;
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(
                ParseCommandLine, DispatchThread.AnyThread);
        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string arg = xme.CommandLineParameters[i];
                // Matching is case-insensitive, so -VcrAutoLog also triggers the scan.
                switch (arg.ToUpperInvariant())
                {
                    case "-VCRAUTOLOG":
                        {
                            // Blanks the consumed switch in the message's own array.
                            xme.CommandLineParameters[i] = string.Empty;
                            KnownPathManager knownPath =
                                AppCore.ApplicationService.GetInstanceOf<KnownPathManager>();
                            string appdataLocath =
                                knownPath.GetKnownPath(KnownPathManager.PathEnum.AppData);
                            // vilog is drained before vilog2, and a repeated switch rescans both
                            // folders.
                            LogFiles(Path.Combine(appdataLocath,
                                    "Sony Corporation",
                                    "PELVOVAN Care Rescue",
                                    "log",
                                    "vilog"));
                            LogFiles(Path.Combine(appdataLocath,
                                    "Sony Corporation",
                                    "PELVOVAN Care Rescue",
                                    "log",
                                    "vilog2"));
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

        }
        #endregion
    }
}
