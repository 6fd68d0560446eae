/*
 * Keeps the one observable list of history entries and fills it from encrypted hardware diagnostic
 * reports, disk diagnostic reports and a rescue list. The rescue list is fetched in-process inside
 * VCAdmin, or over the named-pipe proxy otherwise. GetHistoryList hands out the list emptied, and
 * GetUpdateHistory re-sorts it and reloads both report folders. OnHistoryChanged and
 * DeleteDataFromHistoryCollection react to command-line events. Additions go through
 * AddHistoryItem on the UI dispatcher, which drops duplicates unless in init mode. The list is
 * cleared and refilled in place, so a reference handed out once stays current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Text;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO;
using System.Xml;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

using WelbeLio;
using WelbeLio.App;
using WelbeLio.APIs;
using WelbeLio.Localization;
using WelbeLio.Metrics;

using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;
using IoloToolOpt;
using HistoryAPI;

namespace HistoryBL
{
    /// <summary>
    /// One shared part, exported under both IUpdateHistory and its own type.
    /// </summary>
    [Export(typeof(IUpdateHistory))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UpdateHistory : IUpdateHistory
    {
        /// <summary>
        /// Supplies the localized name formats and link text for report entries.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;
        [Import]
        private IConfigManager _iconfiguration;

        /// <summary>
        /// Created lazily by whichever method needs it first; later code clears and refills this
        /// same instance instead of assigning a new one.
        /// </summary>
        ObservableCollection<SoftwareData> History { get; set; }
        public SoftwareData SelectedSoftware { get { return _selectedSoftware; } set { _selectedSoftware = value; } }
        private SoftwareData _selectedSoftware;
        private static object _fileLocker = new object();

        public UpdateHistory()
        {
        }

        /// <summary>
        /// Reached from the command-line subscription on the UI thread, so the dispatcher calls
        /// inside the report loaders run at once and their entries are in place before the re-sort.
        /// Only the two diagnostic categories reload; any other category just re-sorts. Init false
        /// makes reports already listed get skipped as duplicates.
        /// </summary>
        internal void OnHistoryChanged(HistoryChangedEventArgs args)
        {
            if (this.History == null)
            {
                this.History = new ObservableCollection<SoftwareData>();
            }
            
            


            if (args.Type == HistoryCategory.HardwareDiagnostics)
            {
                GetOCCReport(false);
            }

            if (args.Type == HistoryCategory.DiskDiagnostics)
            {
                GetDalvetiaReport(false);
            }
            

            // Sorts a copy with SoftwareData's own comparison, then refills the existing instance
            // in that order.
            List<SoftwareData> templist = this.History.ToList();
            templist.Sort();
            History.Clear();

            foreach (SoftwareData ele in templist)
            {
                History.Add(ele);
            }
        }

        //remove data from collection
        internal void DeleteDataFromHistoryCollection(HistoryChangedEventArgs args)
        {

            // Target report number from Id. An empty Id keeps -1, which matches nothing; a
            // non-numeric Id becomes 0, because TryParse writes 0 on failure.
            int postion = -1;
            if (!string.IsNullOrEmpty(args.Id))
                int.TryParse(args.Id, out postion);
             
            if (History != null && History.Count > 0)
            {
                int position;
                foreach (SoftwareData ele in History)
                {
                    position = -1;
                    // Only entries of the requested category whose first custom-data value is set,
                    // as the report loaders set the report number, are compared.
                    if (ele.Category == args.Type && (object[])ele.CustomData != null && !string.IsNullOrEmpty(((object[])ele.CustomData)[0].ToString()))
                    {
                        int.TryParse(((Object[])ele.CustomData)[0] as string, out position);
                        if (position != -1 && position == postion)
                        {
                            History.Remove(ele);
                            // Stops after the first removal, since continuing a foreach over a
                            // modified collection would throw.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless some Task entry exists. If none of them has status "0" or empty, it
        /// adds a placeholder Task entry whose name, a single space, still passes AddHistoryItem's
        /// non-empty check. Once a Task entry with such a status and a method other than NONE
        /// exists, the NONE placeholder is removed on the UI thread.
        /// </summary>
        private void CreatEmptyHistoryItem(bool init)
        {
            if (History.Where(s => s.Category == HistoryCategory.Task).Any())
            {
                // empty history item
                if (!History.Where(s => s.Category == HistoryCategory.Task &&
                    (s.Status == "0" || string.IsNullOrEmpty(s.Status))).Any())
                {
                    SoftwareData softwareEmpty = new SoftwareData()
                    {
                        Category = HistoryCategory.Task,
                        Group = SoftwareDataGroup.NotShow,
                        Name = " ",
                        InstalledMethod = SoftwareDataMethod.NONE,
                        Size = string.Empty,
                        Status = "0",
                        ErrorCode = string.Empty,

                        Description = null,
                        LinkText = null,
                        LinkUrl = null
                    };

                    AddHistoryItem(init, softwareEmpty);
                }

                // remove empty history item
                if (History.Where(s => s.Category == HistoryCategory.Task &&
                    (s.Status == "0" || string.IsNullOrEmpty(s.Status)) &&
                    s.InstalledMethod != SoftwareDataMethod.NONE).Any())
                {
                    var empty = History.Where(s => s.Category == HistoryCategory.Task &&
                            s.InstalledMethod == SoftwareDataMethod.NONE).FirstOrDefault();
                    if (empty != null)
                    {
                        AppCore.UIDispatcher.Invoke((Action)(() =>
                            {
                                History.Remove(empty);
                            }), DispatcherPriority.DataBind);
                    }
                }
            }            
        }

        private void GetOCCReport(bool init)
        {
            //Get Setting path
            string reportPath = VCPathManager.ReportFolderPath;
            // Report HTML lives in a separate folder; both locations are recorded per entry.
            string htmlPath = VCPathManager.HtmlReportFolderPath;
            if (!Directory.Exists(reportPath))
            {
                return;
            }

            //Get File List
            string[] fileArray = Directory.GetFiles(reportPath, "Report*.xml", SearchOption.TopDirectoryOnly);
            if (fileArray.Length == 0)
            {
                return;
            }
            //Sort By date
            IComparer cmpFile = new CompareFileByDate();
            // CompareFileByDate puts the newest creation time first, so entries are added newest
            // first.
            Array.Sort(fileArray, cmpFile);

            string nameformated = (string)_localizationService.GetLocalizedResource("HistoryBL", "08.00_ItemName_6a");
            string linkName = (string)_localizationService.GetLocalizedResource("HistoryBL", "08.00_TextLink_6c");

            XMLWrapper reportXML = new XMLWrapper();
            string reportString = string.Empty;

            foreach (string file in fileArray)
            {
                try
                {
                    reportString = string.Empty;                    
                    // Only files that decrypt as UTF-8 and parse as XML become entries; the XML is
                    // not read beyond that check, and any failure skips just that file.
                    if (Aes.DecryptFileToString(file, ref reportString, System.Text.Encoding.UTF8) &&
                        reportXML.LoadXml(reportString))
                    {
                        FileInfo fileInfo = new FileInfo(file);

                        // Report number from the file name: Report12(1).xml splits to Report12(1),
                        // drops Report to leave 12(1), and cuts at the parenthesis to give 12. A
                        // non-numeric remainder throws and skips the file.
                        string[] split1 = fileInfo.Name.Split('.');
                        string[] split2 = split1[0].Replace("Report", string.Empty).Split('(');
                        int reportNumber = int.Parse(split2[0]);
                        string fileName = fileInfo.Name;
                        string itemName = string.Format(nameformated, reportNumber);
                        DateTime time = fileInfo.CreationTime;
                        string htmlFile = fileName.ToString().Split(new Char[] { '.' })[0] + ".html";

                        // Holds the report number as a string, which
                        // DeleteDataFromHistoryCollection matches on, then the HTML name joined to
                        // the HTML folder and to the report folder.
                        object[] customData = new object[]
                        {
                            reportNumber.ToString(), 
                            Path.Combine(htmlPath, htmlFile), 
                            Path.Combine(reportPath, htmlFile)
                        };

                        SoftwareData sdata = new SoftwareData()
                        {
                            Category = HistoryCategory.HardwareDiagnostics,
                            Group = SoftwareDataGroup.Deleted,
                            Name = itemName,
                            Size = string.Empty,
                            Status = string.Empty,
                            ErrorCode = string.Empty,
                            Description = string.Empty,

                            LinkText = linkName,
                            Installed = time,
                            CustomData = customData
                        };

                        AddHistoryItem(init, sdata);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same flow as the hardware loader, but for HDDReport files, with no decryption or XML
        /// load, and with the XML name joined to the HTML folder as the third custom value.
        /// </summary>
        private void GetDalvetiaReport(bool init)
        {
            //Get Setting path
            string reportPath = VCPathManager.HddDiagnosticsReportFolderPath;
            string htmlPath = VCPathManager.HtmlReportFolderPath;
            if (!Directory.Exists(reportPath))
            {
                return;
            }

            //Get File List
            string[] fileArray = Directory.GetFiles(reportPath, "HDDReport*.xml", SearchOption.TopDirectoryOnly);
            if (fileArray.Length == 0)
            {
                return;
            }
            //Sort By date
            
            IComparer cmpFile = new CompareFileByDate();
            Array.Sort(fileArray, cmpFile);

            string nameformated = (string)_localizationService.GetLocalizedResource("HistoryBL", "09.00_ItemName_9a");
            string linkName = (string)_localizationService.GetLocalizedResource("HistoryBL", "08.00_TextLink_6c");

            foreach (string file in fileArray)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(file);
                    string[] split1 = fileInfo.Name.Split('.');
                    string[] split2 = split1[0].Replace("HDDReport", string.Empty).Split('(');
                    // HDDReport00042.xml gives 42, the same number GetDalvetiaUrl pads back to
                    // five digits.
                    int reportNumber = int.Parse(split2[0]);
                    string fileName = fileInfo.Name;
                    string itemName = string.Format(nameformated, reportNumber);
                    DateTime time = fileInfo.CreationTime;
                    string htmlFile = fileName.ToString().Split(new Char[] { '.' })[0] + ".html";
                    string xmlFile = fileName.ToString().Split(new Char[] { '.' })[0] + ".xml";

                    object[] customData = new object[]
                        {
                            reportNumber.ToString(), 
                            Path.Combine(htmlPath, htmlFile), 
                            Path.Combine(htmlPath, xmlFile)
                        };

                    SoftwareData sdata = new SoftwareData()
                    {
                        Category = HistoryCategory.DiskDiagnostics,
                        Group = SoftwareDataGroup.Deleted,
                        Name = itemName,
                        Size = string.Empty,
                        Status = string.Empty,
                        ErrorCode = string.Empty,
                        Description = string.Empty,

                        LinkText = linkName,
                        Installed = time,
                        CustomData = customData
                    };

                    AddHistoryItem(init, sdata);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Gathers rescue points as DataProtection entries. Inside VCAdmin it calls the library
        /// itself on a background STA thread, polling each second as the WCF service does.
        /// Elsewhere it waits for the VCAdmin service through the proxy and asks over the pipe. Any
        /// failure leaves an empty result, and nothing is added.
        /// </summary>
        private void GetIOLOReport(bool init)
        {
            string cleanResult = string.Empty;
            if (AppCore.HostProcess == VCHostProcess.VCAdmin)
            {
                try
                {
                    ThreadStart thread_start = delegate
                    {
                        try
                        {
                            IoloToolOpt.IoloToolOpt iolo = new IoloToolOpt.IoloToolOpt();
                            cleanResult = iolo.GetRescueList();
                        }
                        catch
                        {
                            cleanResult = string.Empty;
                        }
                    };
                    Thread thread = new Thread(thread_start);
                    thread.IsBackground = true;
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();

                    while (thread.IsAlive)
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch
                {
                    cleanResult = string.Empty;
                }
            }
            else
            {
                try
                {
                    HistoryManagerVCAdminProxy vcAdminProxy = new HistoryManagerVCAdminProxy();

                    // WaitForVCAdminEvent swaps in its own proxy and can take about 25 seconds
                    // before giving up; the proxy is closed only after a successful call.
                    if (HistoryManagerVCAdminProxy.WaitForVCAdminEvent(ref vcAdminProxy))
                    {
                        if (vcAdminProxy != null)
                        {
                            cleanResult = vcAdminProxy.GetRescueList();
                            vcAdminProxy.Close();
                        }
                    }
                }
                catch
                {
                    cleanResult = string.Empty;
                }
            }


            try
            {
                if (!string.IsNullOrEmpty(cleanResult))
                {
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(cleanResult);

                    // Each child of the root is one rescue point. Its own children are read by
                    // position as date, id and URL, with any that are missing left empty.
                    XmlElement tagsNode = xDoc.DocumentElement;
                    if (tagsNode != null && tagsNode.HasChildNodes)
                    {
                        string nameformated = (string)_localizationService.GetLocalizedResource("HistoryBL", "09.00_ItemName_12a");
                        XmlNodeList rescueList = tagsNode.ChildNodes;

                        foreach (XmlElement rescue in rescueList)
                        {
                            try
                            {
                                string id = string.Empty;
                                string dateTime = string.Empty;
                                string errorCode = string.Empty;
                                string url = string.Empty;

                                XmlNodeList rescueChildNode = rescue.ChildNodes;
                                if (rescueChildNode != null && rescueChildNode.Count > 0)
                                {
                                    dateTime = rescueChildNode[0].InnerText;
                                    id = rescueChildNode.Count >= 2 ? rescueChildNode[1].InnerText : string.Empty;
                                    url = rescueChildNode.Count >= 3 ? rescueChildNode[2].InnerText : string.Empty;
                                }
                                // Dates are parsed with US English rules; an empty or unreadable
                                // date throws and skips only that rescue point.
                                DateTime dateTime_result = Convert.ToDateTime(dateTime, new System.Globalization.CultureInfo("en-US"));
                                string itemName = string.Format(nameformated, id);

                                // Holds only the id, so a delete by Id compares against the rescue
                                // id.
                                object[] customData = new object[]
                                    {
                                        id.ToString()
                                    };

                                SoftwareData sdata = new SoftwareData()
                                {
                                    Category = HistoryCategory.DataProtection,
                                    Group = SoftwareDataGroup.Deleted,
                                    Name = itemName,
                                    Size = string.Empty,
                                    Status = string.Empty,
                                    ErrorCode = string.Empty,
                                    Description = string.Empty,

                                    LinkText = string.Empty,
                                    LinkUrl = null,
                                    Installed = dateTime_result,
                                    CustomData = customData
                                };

                                AddHistoryItem(init, sdata);
                            }
                            catch 
                            { }
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Adds an entry on the UI dispatcher at DataBind priority; Invoke blocks the caller until
        /// the add is done. An entry with an empty name is never added. With init false and a
        /// non-empty list, an entry is skipped when one with the same name, install time and status
        /// exists; otherwise it is appended unchecked.
        /// </summary>
        private void AddHistoryItem(bool init, SoftwareData item)
        {
            AppCore.UIDispatcher.Invoke((Action)(() =>
            {
                if (this.History == null)
                    this.History = new ObservableCollection<SoftwareData>();

                if (this.History != null)
                {
                    bool isDup = false;
                    if (!init && History.Count != 0)
                    {
                        foreach (SoftwareData sd in this.History)
                        {
                            if (sd.Name == item.Name && sd.Installed == item.Installed && sd.Status == item.Status
                                && !string.IsNullOrEmpty(item.Name))
                            {
                                isDup = true;
                                break;
                            }
                        }
                        if (!isDup)
                            this.History.Add(item);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.Name))
                            this.History.Add(item);
                    }
                }
            }), DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Returns the single list instance emptied; the first call creates it.
        /// </summary>
        public ObservableCollection<WelbeLio.APIs.SoftwareData> GetHistoryList()
        {
            if (this.History == null)
                this.History = new ObservableCollection<WelbeLio.APIs.SoftwareData>();
            else
                this.History.Clear();

            return this.History;
        }

        /// <summary>
        /// Needs History to exist, so GetHistoryList must run first or ToList throws. The sorted
        /// snapshot is put back on the UI thread, then both report folders are appended in init
        /// mode, after the sort and newest file first.
        /// </summary>
        public void GetUpdateHistory()
        {
            List<SoftwareData> templist = this.History.ToList();
            templist.Sort();

            AppCore.UIDispatcher.Invoke((Action)(() =>
            {
                History.Clear();
                foreach (SoftwareData ele in templist)
                {
                    History.Add(ele);
                }
            }), DispatcherPriority.DataBind);

            GetOCCReport(true);
            GetDalvetiaReport(true);
        }

        /// <summary>
        /// Opens the entry's link with a started process and logs a click metric. Returns false if
        /// anything throws, including when LinkUrl is null.
        /// </summary>
        public bool ExecuteHistoryAction(SoftwareData softwareData)
        {
            bool result = true;

            try
            {
                if (!string.IsNullOrEmpty(softwareData.LinkUrl.AbsoluteUri))
                {
                    MetricsController.LogItem("History", softwareData.Name, softwareData.LinkUrl.AbsoluteUri, "Click");
                    Process process = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo(softwareData.LinkUrl.AbsoluteUri);
                    process.StartInfo = startInfo;
                    process.Start();
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
    }

    # region helper
    /// <summary>
    /// Orders file paths by creation time, newest first, reading each time from disk on every
    /// comparison.
    /// </summary>
    public class CompareFileByDate : IComparer
    {
        public int Compare(object x, object y)
        {
            FileInfo fInfo1 = new FileInfo((string)x);
            FileInfo fInfo2 = new FileInfo((string)y);
            DateTime dt1 = fInfo1.CreationTime;
            DateTime dt2 = fInfo2.CreationTime;

            // Arguments are reversed: if y was created later, the result is positive and x goes
            // after y.
            return DateTime.Compare(dt2, dt1);
        }
    }
    #endregion helper
}
