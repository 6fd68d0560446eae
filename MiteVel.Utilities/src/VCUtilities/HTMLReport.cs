/*
 * Turns an encrypted XML health-check report into one HTML page, and keeps an XML index of
 * generated reports. A constructor decrypts and parses the report, loads two key/value string
 * tables from culture files, collects the localized task names for each section and records
 * whether performance data is on; every later step reads this shared state. GenerateHtml then
 * reads an HTML template with $name$ placeholders and runs ReplaceTemplate. That calls the section
 * builders, which append table rows to instance fields, and swaps those fields into the template.
 * Last, GenerateHtml checks free space, copies the image folder beside the output and writes the
 * file. The three-argument constructor makes an export page without interactive links, while the
 * two-argument one keeps them; UpdateHTMLIndex works alone on a wrapper the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using MiteVel.Utilities.KeyUtilities;
using System.Xml;
using System.Drawing;
using WelbeLio.Localization;
using WelbeLio.App;
using System.Runtime.InteropServices;
using System.Linq;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Each instance holds the state of a single report. The section builders append to string
    /// fields and globalCounter only grows, so a second generation from the same instance would
    /// repeat rows. GenerateHtml also clears the parsed report after writing the file.
    /// </summary>
    public class HTMLReport
    {
        /// <summary>
        /// Root of the culture folders. Region folder and file name are appended to it for the
        /// region table, and "US\en-US" is appended for the fallback table.
        /// </summary>
        private string CULTURE_PATH = VCPathManager.LangRegionFolderPath;
        /// <summary>
        /// Both template paths, like IMAGES_PATH, are relative, so they resolve against the
        /// process's current directory. The first is read when GenerateHtml is asked for the VC
        /// template, the second otherwise.
        /// </summary>
        private const string REPORT_TEMP_PATH = "html\\reportTemplate.html";
        private const string REPORT_TEMP_RES_PATH = "html\\reportTemplateForRES.html";
        private const string CULTURE_FILE_NAME = "\\startup_content.xml";
        /// <summary>
        /// These three values are image base names: CreateNewElement builds
        /// "images\&lt;name&gt;.png" from them and ShowColor writes them into the $...color$
        /// placeholders. NORMAL marks a passed check, WARNING a "101" result or a group needing
        /// attention, and ERR any other failing result.
        /// </summary>
        private const string NORMAL_COLOR = "green";
        private const string WARNING_COLOR = "information";
        private const string ERR_COLOR = "yellow";
        private const string IMAGES_PATH = "html\\images";
        /// <summary>
        /// Highest index ID that is kept. UpdateHTMLIndex deletes entries whose ID is at or above
        /// it before shifting the rest up by one and inserting ID 1, so IDs stay within 1..25.
        /// </summary>
        private const int MAXHTMLREPNUM = 25;
        private const string ANTIMALWARE_MCAFEE = "McAfeeVS";
        /// <summary>
        /// Resource base name passed to the localization service for task names, gateway and MAC
        /// texts and the battery-level words.
        /// </summary>
        private const string CURRENT_BLNAME = "OneClickCare";

        #region ------------- Variables -------------
        /// <summary>
        /// Launch string for the Windows problem reports page. Only the non-export constructor
        /// builds it. Every link that uses it is emitted only when bExportFlg is false, so export
        /// pages never need it.
        /// </summary>
        private string windowsCrash = string.Empty;
        private string reportFileName = string.Empty;
        private string reportPath = string.Empty;
        /// <summary>
        /// Output file path. CheckRemainingSpace takes the drive from it and GenerateHtml writes
        /// the page to it.
        /// </summary>
        private string generationHTMLPath = string.Empty;
        private string culturePath = string.Empty;
        /// <summary>
        /// Folder the images are copied into. Both constructors put it beside the HTML file as
        /// "images", so the page's relative "images/..." sources resolve.
        /// </summary>
        private string imagesPath = string.Empty;
        /// <summary>
        /// Incremented by each CreateNewElement call. It keeps the healthTitle, healthImg,
        /// healthText, healthFixIssue and healthClick names unique within one page.
        /// </summary>
        private int globalCounter = 0;
        private string currentculture = string.Empty;
        /// <summary>
        /// Set to "VOA" when the region enum is US and "NotVOA" otherwise. It gates the
        /// background-programs row, the extra legend cell and the support buttons, and is written
        /// into the page as $currentregion$.
        /// </summary>
        private string currentregion = string.Empty;
        /// <summary>
        /// Only CheckPerformance assigns it: "2" when the report has no Performance node or that
        /// node is empty, "0" when the node's first child is tagged TurnOn, otherwise it keeps "1".
        /// GetStartupInfo branches on the three values.
        /// </summary>
        private string performanceOn = "1"; // 0: turn on, 1: no has data, 2: not aviliable
        /// <summary>
        /// The four section colours start as the ERR image name. ShowColor replaces a colour only
        /// when its group is clean or, for security and settings, has only warnings. A group with a
        /// hard failure therefore stays yellow, and so does every group when the report failed to
        /// load.
        /// </summary>
        private string securitycolor = "yellow";
        private string settingscolor = "yellow";
        private string updatescolor = "yellow";
        private string maintenancecolor = "yellow";
        /// <summary>
        /// True only after the three-argument constructor. In that mode CreateNewElement adds no
        /// links, the page's start function is empty, the support buttons are left out, and
        /// CheckRemainingSpace can return false.
        /// </summary>
        private bool bExportFlg = false;
        /// <summary>
        /// Holds what LoadXml returned for the decrypted report. When it is false, ShowColor
        /// returns -1 and GenerateHtml reports false, but GenerateHtml still fills and writes the
        /// template.
        /// </summary>
        private bool bSourceFileLoaded = false;
        /// <summary>
        /// Sizes for the VC template at 96 DPI, rescaled by SetFontSize. The "Res" trio is used
        /// unchanged with the other template.
        /// </summary>
        private string fontsize = "9pt";
        private string fontsize2 = "10pt";
        private string fontsize3 = "12pt";
        private string fontsizeRes = "7pt";
        private string fontsize2Res = "8pt";
        private string fontsize3Res = "10pt";
        private VCCommonFunc vcCommon = VCCommonFunc.Instance;
        private StringBuilder htmlText = new StringBuilder();
        /// <summary>
        /// Strings from the region culture file's indexHTML node. GetCultureValueByKey reads this
        /// table first.
        /// </summary>
        private Dictionary<string, string> strLocal = new Dictionary<string, string>();
        /// <summary>
        /// Same kind of table, loaded from the en-US culture file.
        /// </summary>
        private Dictionary<string, string> strLocalUS = new Dictionary<string, string>();
        private XMLWrapper reportXML = new XMLWrapper();
        private string fontFamily = "Trebuchet MS";
        private ILocalizationService _localizationService;
        /// <summary>
        /// LoadSystemCare fills one array of localized names per task: 4 for security, 5 for
        /// settings, 3 for updates and 11 for maintenance, matching the indexes it writes.
        /// ShowReport and ShowReportResult count a report check as part of a group when its Task
        /// attribute equals any string in any of the group's arrays.
        /// </summary>
        private string[][] security = new string[4][];
        private string[][] settings = new string[5][];
        private string[][] updates = new string[3][];
        private string[][] maintenance = new string[11][];
        /// <summary>
        /// These section fields are filled by the Get... builders and ShowReport while
        /// ReplaceTemplate runs, then substituted for the matching placeholders.
        /// </summary>
        private string startupInfor = string.Empty;
        private string startupAdvanceInfor = string.Empty;
        private string hardDiskInfo = string.Empty;
        private string performance = string.Empty;
        private string securityInfor = string.Empty;
        private string settingsInfo = string.Empty;
        private string updatesInfo = string.Empty;
        private string maintenanceInfo = string.Empty;
        /// <summary>
        /// Help topic of the last HardDisk node seen. CreateNewElement compares every row's help
        /// topic with it to decide whether the paragraph uses a monospaced font.
        /// </summary>
        private string hardDiskHelpTopic = string.Empty;
        private string modelInformation = string.Empty;
        #endregion ------------- Variables -------------

        /// <summary>
        /// Constructor
        /// </summary>
        public HTMLReport()
        {
            // BugFix - CC.Refactoring
            _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
        }

        /// <summary>
        /// HTMLReport Constructor. Params: string generationPath, string report, string htmlName
        /// </summary>
        public HTMLReport(string generationPath, string report, string htmlName)
        {
            // BugFix - CC.Refactoring
            _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            // Export mode: the page is written to a caller-chosen path and built without links.
            bExportFlg = true;

            // generationPath must contain a backslash, because the images folder is made by
            // cutting the path at its last one. For example, "D:\out\r.html" gives
            // "D:\out\images"; with no backslash, Remove(-1) throws.
            generationHTMLPath = generationPath;
            reportFileName = report;
            int extIndex = generationHTMLPath.LastIndexOf('\\');
            imagesPath = generationHTMLPath.Remove(extIndex) + "\\images";
            // Both constructors read the encrypted source report by file name from the shared
            // report folder.
            reportPath = VCPathManager.ReportFolderPath + report;
            currentregion = "NotVOA";
            // Only the US region enum value selects "VOA"; every other region stays "NotVOA".
            if (VCCommonFunc.RegionEnum.Region_US == VCCommonFunc.Instance.GetRegionEnumValue())
            {
                currentregion = "VOA";
            }
            // Region culture file, for example CULTURE_PATH + RegionFolder +
            // "\startup_content.xml".
            culturePath = CULTURE_PATH + vcCommon.RegionFolder + CULTURE_FILE_NAME;

            // Order matters here. LoadReportInfo must run before CheckPerformance, which reads
            // reportXML, and LoadCulture must fill the tables before any text lookup.
            // LoadSystemCare needs only the localization service obtained above.
            LoadReportInfo();
            LoadCulture();
            LoadSystemCare();
            CheckPerformance();
        }

        /// <summary>
        /// HTMLReport Constructor.  Params: string report, string htmlName
        /// </summary>
        public HTMLReport(string report, string htmlName)
        {
            // BugFix - CC.Refactoring
            _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
           
            // Interactive mode: links and the refresh call are kept.
            bExportFlg = false;
            // HTML file and images folder both go under the HTML report folder.
            generationHTMLPath = VCPathManager.HtmlReportFolderPath + htmlName;
            imagesPath = VCPathManager.HtmlReportFolderPath + "images";
            reportFileName = report;
            reportPath = VCPathManager.ReportFolderPath + report;
            currentregion = "NotVOA";
            if (VCCommonFunc.RegionEnum.Region_US == VCCommonFunc.Instance.GetRegionEnumValue())
            {
                currentregion = "VOA";
            }
            culturePath = CULTURE_PATH + vcCommon.RegionFolder + CULTURE_FILE_NAME;

            // Executable and argument are joined with "*", the separator the page's LaunchApp
            // strings use. If windir is unset, GetEnvironmentVar returns "" and the string starts
            // at "\system32".
            windowsCrash = GetEnvironmentVar("windir") + "\\system32\\control.exe*/name Microsoft.ProblemReportsAndSolutions";
            // Spaces become %20, as in the other link strings built for LaunchApp.
            windowsCrash = windowsCrash.Replace(" ", "%20");

            // Same load order as the export constructor.
            LoadReportInfo();
            LoadCulture();
            LoadSystemCare();
            CheckPerformance();
        }

        // Reads the variable from the process environment in case it was deleted.
        private string GetEnvironmentVar(string key)
        {
            string variable = string.Empty;

            try
            {
                // GetEnvironmentVariables returns a dictionary, and its indexer gives null for a
                // missing key. ToString then throws, and the empty catch turns that into the
                // empty-string result.
                var enumerator = Environment.GetEnvironmentVariables();
                variable = enumerator[key].ToString();
            }

            catch { }
            return variable;
        }

        /// <summary>
        /// Load Report Info
        /// </summary>
        private void LoadReportInfo()
        {
            // A fresh wrapper makes sure nothing from an earlier parse remains.
            reportXML = new XMLWrapper();
            string decryptString = string.Empty;
            // Decryption writes its output into decryptString by ref. bSourceFileLoaded then holds
            // whatever LoadXml reports for that text.
            Aes.DecryptFileToString(reportPath, ref decryptString, System.Text.Encoding.UTF8);
            bSourceFileLoaded = reportXML.LoadXml(decryptString);
        }

        /// <summary>
        /// Load Culture
        /// </summary>
        private void LoadCulture()
        {
            // Each indexHTML child adds its key and value attributes. Dictionary.Add throws on a
            // repeated key, so a culture file with duplicate keys makes the constructor throw.
            XMLWrapper culture = new XMLWrapper();
            culture.LoadXmlFile(culturePath);
            culture.LoadXml(culturePath);
            XMLWrapper html = culture.FindChild("indexHTML");
            for (int i = 0; i < html.NumChildren; i++)
            {
                strLocal.Add(html.GetChild(i).GetAttrValue("key"), html.GetChild(i).GetAttrValue("value"));
            }
            // The same wrapper is reused for the second file, so it is cleared first.
            culture.Clear();

            // Fallback table path, CULTURE_PATH + "US\en-US\startup_content.xml", whatever the
            // current region is.
            string startFile = CULTURE_PATH + "US" + "\\en-US" + CULTURE_FILE_NAME; // Will always have en-US (Default Language always en-US in US Region)
            culture.LoadXmlFile(startFile);
            culture.LoadXml(startFile);
            XMLWrapper htmlUS = culture.FindChild("indexHTML");
            for (int i = 0; i < htmlUS.NumChildren; i++)
            {
                strLocalUS.Add(htmlUS.GetChild(i).GetAttrValue("key"), htmlUS.GetChild(i).GetAttrValue("value"));
            }
            culture.Clear();
        }

        /// <summary>
        /// The region table wins. Otherwise the localization service is asked with an empty base
        /// name, and a null answer becomes "", so an unknown key puts empty text in the page.
        /// </summary>
        private string GetCultureValueByKey(string key)
        {
            if (strLocal.ContainsKey(key))
            {
                return strLocal[key];
            }

            // BugFix - CC.Refactoring
            return _localizationService.GetLocalizedResource<string>(string.Empty, key) ?? string.Empty;
        }

        /// <summary>
        /// Load SystemCare
        /// </summary>
        private void LoadSystemCare()
        {
            // Each call returns a string array for one task key. Matching uses exact equality
            // against any element, so a report check whose Task text matches any entry belongs to
            // that group.
            security[0] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.01_Tiles_6_firewall");
            security[1] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.01_Tiles_6_antivirus");
            security[2] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.01_Tiles_6_antispyware");
            security[3] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.01_Tiles_6_basicviruscheck");

            settings[0] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.02_Tiles_6_internetsetting");
            settings[1] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.02_Tiles_6_uacsetting");
            settings[2] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.02_Tiles_6_internetconnectivity");
            settings[3] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.02_Tiles_6_autoupdatesetting");
            settings[4] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.02_Tiles_6_devicemanager");

            updates[0] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.01_Tiles_6_VAIOupdate");
            updates[1] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.01_Tiles_6_windowsupdate");
            updates[2] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.01_Tiles_6_selfheal");

            // The maintenance array has 11 slots and indexes 0..10 are all filled; ShowReport
            // iterates task.Length, so an unfilled slot would be null.
            maintenance[0] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.02_Tiles_6_mymemorycenter");
            maintenance[1] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.02_Tiles_6_backup");
            maintenance[2] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.02_Tiles_6_restorepoint");
            maintenance[3] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.00_Tiles_6_diskclean");
            maintenance[4] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.00_Tiles_6_diskdefrag");
            maintenance[5] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.00_Tiles_6_regdefrag");
            maintenance[6] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.00_Tiles_6_regclean");
            maintenance[7] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "05.02_Tiles_6_crm");
            maintenance[8] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "08.50_ToolName_4");
            maintenance[9] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "08.50_ToolName_6a");
            maintenance[10] = _localizationService.GetAllLocalizedResource(CURRENT_BLNAME, "08.50_ToolName_8");
        }

        /// <summary>
        /// Check Performance
        /// </summary>
        private void CheckPerformance()
        {
            // The new wrapper is replaced at once by the lookup result, which can be null when the
            // report has no Performance node.
            XMLWrapper performance = new XMLWrapper();
            performance = reportXML.GetNthChildWithTag("Performance", 0);
            string turnOn = string.Empty;
            if (performance == null || performance.NumChildren == 0)
            {
                this.performanceOn = "2";
                return;
            }
            // Only the first child's tag is checked. TurnOn sets "0"; any other first tag leaves
            // the field at its default "1".
            turnOn = performance.GetChild(0).Tag;
            if (turnOn.Equals("TurnOn"))
            {
                this.performanceOn = "0";
            }
        }

        /// <summary>
        /// Show Report Result
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private int ShowReportResult(string[][] task)
        {
            // Result is 0 when no matching, unclicked check failed, -1 when every such failure is
            // "101", and 1 when any other failing result exists. Trace: Result "101" then "3"
            // gives -1 then 1; "3" then "101" stays 1 because of the guard at 295. A check whose
            // Clicked is not "0" is ignored.
            int returnValue = 0;
            int taskIndex;
            int numCheckChild;
            string result = string.Empty;
            string clicked = string.Empty;

            XMLWrapper xmlVC = reportXML.GetChildWithTag("VC");

            XMLWrapper checkXMLChild = new XMLWrapper();

            numCheckChild = xmlVC.NumChildren;
            for (int checkIndex = 0; checkIndex < numCheckChild; checkIndex++)
            {
                checkXMLChild = xmlVC.GetChild(checkIndex);
                if (checkXMLChild.Tag.Equals("check"))
                {
                    // Every check is tested against every task array of the group, so a check
                    // whose Task appears in two arrays is counted twice; that does not change the
                    // result value.
                    for (taskIndex = 0; taskIndex < task.Length; taskIndex++)
                    {
                        string[] localizetask;
                        string reportTask;
                        reportTask = checkXMLChild.GetAttrValue("Task");
                        localizetask = task[taskIndex];
                        // LINQ Contains on the array compares whole strings exactly.
                        if (localizetask.Contains(reportTask))
                        {
                            result = checkXMLChild.GetAttrValue("Result");
                            clicked = checkXMLChild.GetAttrValue("Clicked");
                            if (!result.Equals("0") && clicked.Equals("0"))
                            {
                                if (result.Equals("101"))
                                {
                                    if (1 != returnValue)
                                    {
                                        returnValue = -1;
                                    }
                                }
                                else
                                {
                                    returnValue = 1;
                                }
                            }
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Show Color
        /// </summary>
        /// <returns></returns>
        public int ShowColor()
        {
            // Without a loaded report the colours keep their defaults and -1 is returned.
            // Otherwise the result counts the groups that came out clean, 0 to 4.
            if (!bSourceFileLoaded)
                return -1;

            int returnValue = ShowReportResult(security);
            int fwResult = 0;
            // For security and settings, a 1 leaves the default yellow and a -1 gives WARNING. For
            // updates and maintenance any nonzero result gives WARNING, so those two never stay
            // yellow once the report loads. Example: security 1, settings -1, updates 1,
            // maintenance 0 gives yellow, information, information, green and returns 1.
            if (returnValue == 0)
            {
                securitycolor = NORMAL_COLOR;
                fwResult++;
            }
            if (returnValue == -1)
            {
                securitycolor = WARNING_COLOR;
            }

            returnValue = ShowReportResult(settings);
            if (returnValue == 0)
            {
                settingscolor = NORMAL_COLOR;
                fwResult++;
            }
            if (returnValue == -1)
            {
                settingscolor = WARNING_COLOR;
            }

            returnValue = ShowReportResult(updates);
            if (returnValue == 0)
            {
                updatescolor = NORMAL_COLOR;
                fwResult++;
            }
            else
            {
                updatescolor = WARNING_COLOR;
            }

            returnValue = ShowReportResult(maintenance);
            if (returnValue == 0)
            {
                maintenancecolor = NORMAL_COLOR;
                fwResult++;
            }
            else
            {
                maintenancecolor = WARNING_COLOR;
            }

            return fwResult;
        }

        /// <summary>
        /// Create New Element
        /// </summary>
        /// <param name="title"></param>
        /// <param name="result"></param>
        /// <param name="paragraph"></param>
        /// <param name="command"></param>
        /// <param name="helpTopic"></param>
        /// <returns></returns>
        private string CreateNewElement(string title, string result, string paragraph, string command, string helpTopic, bool suppressRed)
        {
            // Builds three table rows: a title row, a hidden input holding the title, and a row
            // with the status image, the paragraph and the mode- and result-dependent links.
            string tableContainerStr = string.Empty;
            string img = string.Empty;
            XMLWrapper newXMLElement = new XMLWrapper();
            XMLWrapper lastXml = new XMLWrapper();
            // Help link used by every "MoreInfo" anchor; the help topic goes after "Help*" inside
            // the LaunchApp call.
            string hyperlink = "javascript:LaunchApp('Help*" + helpTopic + "')";
            //Remove a trailing <br>
            if (paragraph.IndexOf("<br>") > 0)
            {
                // A trailing "<br>" is removed once. "abc<br>" has length 7 and its last "<br>" is
                // at 3 = 7 - 4, so it becomes "abc". The IndexOf > 0 test leaves a paragraph that
                // is exactly "<br>" unchanged.
                int indexOf = paragraph.LastIndexOf("<br>");
                if (indexOf == paragraph.Length - 4)
                {
                    paragraph = paragraph.Substring(0, paragraph.Length - 4);
                }
            }
            // Incremented before use, so the first row's element names end in 1.
            globalCounter++;
            // Picks the image: "0" is passed, "101" a warning, "" or "Battery" or "VHD" no image,
            // and anything else, such as "3", is an error.
            if (result.Equals("0"))
            {
                img = NORMAL_COLOR;
            }
            else if (result.Equals("101"))
            {
                img = WARNING_COLOR;
            }
            else if (string.IsNullOrEmpty(result) || result.Equals("Battery") || result.Equals("VHD"))
            {
                img = "";
            }
            else
            {
                img = ERR_COLOR;
            }

            // ShowReport passes true for updates and maintenance, so an error there shows the
            // WARNING image instead. For example, result "3" becomes information rather than
            // yellow.
            if (suppressRed && img.Equals(ERR_COLOR))
                img = WARNING_COLOR;

            tableContainerStr += "<tr><td colspan=\"3\" class=\"dynamictitle\">" + title + "</td></tr>" +
               "<tr><td><input type=\"hidden\" value=\"" + title + "\" name=\"healthTitle" + globalCounter + "\"/></td></tr>" +
               "<tr>";

            if (!string.IsNullOrEmpty(img))
            {
                tableContainerStr += "<td style=\"width: 10px\" valign=\"top\"><img name=\"healthImg" + globalCounter + "\" alt=\"\" src=\"images\\" + img + ".png\" align=\"top\" />";
            }
            // The VHD row has no image cell, so its paragraph spans all three columns.
            if (result.Equals("VHD"))
            {
                tableContainerStr += "<td colspan=\"3\" valign='top' class='infoparagraph'><div id=\"healthText" + globalCounter + "\" >" + paragraph + "</div>";
            }
            //hard disk usage uses monospaced fonts
            else if (helpTopic.Equals(this.hardDiskHelpTopic))
            {
                // Compared with the topic GetHardDiskInfo stored, so any row sharing the hard disk
                // help topic gets Courier New.
                tableContainerStr += "<td valign='top' class='infoparagraph'><div id=\"healthText" + globalCounter + "\" style=\"font-family:Courier New;\" >" + paragraph + "</div>";
            }
            else
            {
                tableContainerStr += "<td valign='top' class='infoparagraph'><div id=\"healthText" + globalCounter + "\" >" + paragraph + "</div>";
            }
            // Export pages get no links at all. The paragraph cell is closed after this block in
            // both modes.
            if (!bExportFlg)
            {
                // Link set by result: "" or "0" gets MoreInfo only; "102" adds the backup-centre
                // and do-not-check links; "104" adds the turn-on link; "Battery" may add Change
                // settings; "VHD" adds nothing; anything else, including "101", adds MoreInfo plus
                // the "click here to correct" command.
                if (string.IsNullOrEmpty(result) || result.Equals("0"))
                {
                    tableContainerStr = tableContainerStr + "<a href=\"" + hyperlink + "\">" + GetCultureValueByKey("MoreInfo") + "</a>";
                }
                else if (result.Equals("102"))
                {
                    tableContainerStr += "<div style=\"float: left; text-align: left;\">";
                    tableContainerStr = tableContainerStr + "<a href=\"" + hyperlink + "\">" + GetCultureValueByKey("MoreInfo") + "</a>";
                    tableContainerStr += "</div><br/>";
                    tableContainerStr += "<div style=\"float: left; text-align: left;\"id=\"healthFixIssue" + globalCounter + "\">";
                    // The crash-page string and the localized backup text are joined with "*" into
                    // one LaunchApp argument, tagged with this row's healthClick name.
                    tableContainerStr += "<a href=\"javascript:LaunchApp('healthClick" + globalCounter + "', '" + windowsCrash + "*"
                        + GetCultureValueByKey("BackupFiles") + "')\">" + GetCultureValueByKey("WindowsBackupRestoreCenter") + "</a><br />";
                    tableContainerStr += "<a href=\"javascript:LaunchApp('healthClick" + globalCounter + "', 'RemoveBackup*m*"
                       + GetCultureValueByKey("BackupFiles") + "')\">" + GetCultureValueByKey("Donotcheckthissetting") + "</a><br />";
                    tableContainerStr += "<br/></div>";
                }
                else if (result.Equals("104"))
                {
                    // "104" is the result GetStartupInfo uses for a disabled performance monitor,
                    // so this link calls RecoverPerformance.
                    tableContainerStr = tableContainerStr + "<p><a href=\"javascript:LaunchApp('RecoverPerformance')\">" + GetCultureValueByKey("Clickhere") + "</a> " +
                    GetCultureValueByKey("toturniton") + "</a><br /></p>";
                    tableContainerStr = tableContainerStr + "<a href=\"" + hyperlink + "\">" + GetCultureValueByKey("MoreInfo") + "</a>";
                }
                else if (result.Equals("Battery"))
                {
                    tableContainerStr = tableContainerStr + "<a href=\"" + hyperlink + "\">" + GetCultureValueByKey("MoreInfo") + "</a>";
                    // command has the form "Link*Arg*Task", so the part before the first "*" is
                    // the link. For example, "*x*y" has an empty link and gets no Change settings
                    // anchor.
                    if (!string.IsNullOrEmpty((command.Split('*'))[0]))
                    {
                        tableContainerStr = tableContainerStr + "&nbsp;&nbsp;|&nbsp;&nbsp;" +
                                            "<a name='healthClick" + globalCounter + "' href=\"javascript:LaunchApp('ChangeSettings', '" + command + "')\" >"
                                            + GetCultureValueByKey("ChangSettiongs") + "</a>";
                    }
                }
                else if (result.Equals("VHD"))
                {
                    if (tableContainerStr == null)
                    {
                        tableContainerStr = "";
                    }
                }
                else
                {
                    tableContainerStr += "<div style=\"float: left; text-align: left;\">";
                    tableContainerStr = tableContainerStr + "<a href=\"" + hyperlink + "\">" + GetCultureValueByKey("MoreInfo") + "</a>&nbsp;&nbsp;</div>";
                    tableContainerStr += "<div style=\"float: left; text-align: left;\" id=\"healthFixIssue" + globalCounter + "\">";
                    // Not a good practice but this has been done as we cannot validate command hence changing it to replace for now.
                    command = command.Replace("'", "\\\\\\'");
                    tableContainerStr = tableContainerStr + "|&nbsp;&nbsp;<a name='healthClick" + globalCounter + "' href=\"javascript:LaunchApp('healthClick" + globalCounter + "', '" + command + "')\" >"
                                        + GetCultureValueByKey("Clickhere") + "</a> "
                                        + GetCultureValueByKey("tocorrecttheissue")
                                        + "</div>";
                }
            }

            // Every row ends with two line breaks and closes the cell and row opened above.
            tableContainerStr = tableContainerStr + "<br /><br /></td></tr>";
            return tableContainerStr;
        }

        /// <summary>
        /// Get Start up Info
        /// </summary>
        private void GetStartupInfo()
        {
            // Any value but "0" collects Performance data. The "0" branch at the end emits a
            // single disabled row with result "104", which offers the turn-on link.
            if (!this.performanceOn.Equals("0"))
            {
                int numPerChild = 0;
                int index = 0;
                int boottimeindex = 0;
                string boottime = string.Empty;
                string totalstartup = string.Empty;
                string boottimeHelp = string.Empty;
                string totalstartupHelp = string.Empty;

                XMLWrapper xmlPerf = new XMLWrapper();
                XMLWrapper xmlPerfChild = new XMLWrapper();

                numPerChild = index = 0;
                for (; index < reportXML.NumChildren; index++)
                {
                    xmlPerf = reportXML.GetChild(index);
                    if (xmlPerf.Tag.Equals("Performance"))
                    {
                        // Counts the top-level Performance nodes. The boot-time and startup-app
                        // texts from every node are appended, and the last node's help topics win.
                        boottimeindex++;//if valid data,increase 1
                        numPerChild = 0;
                        for (; numPerChild < xmlPerf.NumChildren; numPerChild++)
                        {
                            xmlPerfChild = xmlPerf.GetChild(numPerChild);
                            if (xmlPerfChild.Tag.Equals("BootTime"))
                            {
                                boottime = boottime + GetCultureValueByKey("FirstBootTime") + " = " + xmlPerfChild.GetAttrValue("first") + "<BR/>" +
                                                        GetCultureValueByKey("AverageMonthBootTime") + " = " + xmlPerfChild.GetAttrValue("time");
                                boottimeHelp = xmlPerfChild.GetAttrValue("HelpTopic");
                            }
                            if (xmlPerfChild.Tag.Equals("TotalStartupApp"))
                            {
                                totalstartup = totalstartup + GetCultureValueByKey("TotalStartupApplications") + " = " + xmlPerfChild.GetAttrValue("apps") + "<br>";
                                totalstartupHelp = xmlPerfChild.GetAttrValue("HelpTopic");
                            }
                        }
                    }
                }

                // "2" means CheckPerformance found no usable Performance node, so a not-available
                // row replaces the data rows.
                if (this.performanceOn.Equals("2"))
                {
                    startupInfor += CreateNewElement(GetCultureValueByKey("PerformanceMonitor"), "",
                                            GetCultureValueByKey("PerformanceMonitornotavail"), "", "MainMenu", false);
                }

                else if (boottimeindex > 0)
                {
                    startupInfor += CreateNewElement(GetCultureValueByKey("WindowsStartupTime"), "", boottime + "<br>", "", boottimeHelp, false);
                    startupInfor += CreateNewElement(GetCultureValueByKey("TotalStartupApplications"), "", totalstartup, "", totalstartupHelp, false);
                    // Extra link row that calls the page's MoreDetails(6) script.
                    startupInfor = startupInfor + "<tr><td colspan='3' class='infoparagraphLink'><a href='javascript:MoreDetails(6)';>" + GetCultureValueByKey("GoMaintenance") + "</a></td></tr>";

                }
            }
            else
            {
                startupInfor += CreateNewElement(GetCultureValueByKey("PerformanceMonitor"), "104",
                                        GetCultureValueByKey("PerformanceMonitordisabled"), "", "MainMenu", false);
            }
        }

        /// <summary>
        /// Builds the shutdown-time row from every top-level Performance node's ShutdownTime
        /// children. The row is added whenever such a node exists, even if it holds no
        /// ShutdownTime.
        /// </summary>
        private void GetStartupAdvanceInfo()
        {
            int numPerChild = 0;
            int index = 0;
            int dataFound = 0;
            string shutdowntime = string.Empty;
            string shutdowntimeHelp = string.Empty;

            XMLWrapper xmlPerf = new XMLWrapper();
            XMLWrapper xmlPerfChild = new XMLWrapper();

            numPerChild = index = 0;
            for (; index < reportXML.NumChildren; index++)
            {
                xmlPerf = reportXML.GetChild(index);
                if (xmlPerf.Tag.Equals("Performance"))
                {
                    dataFound++;
                    numPerChild = 0;
                    for (; numPerChild < xmlPerf.NumChildren; numPerChild++)
                    {
                        xmlPerfChild = xmlPerf.GetChild(numPerChild);
                        if (xmlPerfChild.Tag.Equals("ShutdownTime"))
                        {
                            shutdowntime = shutdowntime + GetCultureValueByKey("FirstShutdownTime") + " = " + xmlPerfChild.GetAttrValue("first") + "<BR/>" +
                                                        GetCultureValueByKey("AverageMonthShutdownTime") + " = " + xmlPerfChild.GetAttrValue("time");
                            shutdowntimeHelp = xmlPerfChild.GetAttrValue("HelpTopic");
                        }
                    }
                }
            }
            if (dataFound > 0)
            {
                if (string.IsNullOrEmpty(shutdowntimeHelp))
                {
                    // When no node supplies a help topic, "StartupPerformance" is used.
                    shutdowntimeHelp = "StartupPerformance";
                }
                startupAdvanceInfor += CreateNewElement(GetCultureValueByKey("WindowsShutdownTime"), "", shutdowntime + "<br>", "", shutdowntimeHelp, false);
            }
        }

        private void GetModeInformation()
        {
            int index = 0;
            string vcRevision = string.Empty;
            string serviceTag = string.Empty;
            string modelName = string.Empty;
            string serialNumber = string.Empty;
            XMLWrapper xmlVC = new XMLWrapper();
            XMLWrapper xmlVCChild = new XMLWrapper();
            // Reads the ModelName, SerialNumber, STAG and VCVersion children of a VC-tagged child;
            // a later match of the same tag overwrites an earlier one.
            for (int racStatusChild = 0; racStatusChild < reportXML.NumChildren; racStatusChild++)
            {
                xmlVC = reportXML.GetChild(index);
                if (xmlVC.Tag.Equals("VC"))
                {
                    racStatusChild = 0;
                    for (; racStatusChild < xmlVC.NumChildren; racStatusChild++)
                    {
                        xmlVCChild = xmlVC.GetChild(racStatusChild);
                        if (xmlVCChild.Tag.Equals("ModelName"))
                        {
                            modelName = xmlVCChild.GetAttrValue("Name");
                            continue;
                        }
                        if (xmlVCChild.Tag.Equals("SerialNumber"))
                        {
                            serialNumber = xmlVCChild.GetAttrValue("SNumber");
                            continue;
                        }
                        if (xmlVCChild.Tag.Equals("STAG"))
                        {
                            serviceTag = xmlVCChild.GetAttrValue("Stag");
                            continue;
                        }
                        if (xmlVCChild.Tag.Equals("VCVersion"))
                        {
                            vcRevision = xmlVCChild.GetAttrValue("Version");
                            continue;
                        }
                    }
                }
            }
            // All four values must be present; if any one is missing, the placeholder is replaced
            // with an empty string.
            if (string.IsNullOrEmpty(vcRevision) || string.IsNullOrEmpty(serialNumber) || string.IsNullOrEmpty(serviceTag) || string.IsNullOrEmpty(modelName))
            {
                this.modelInformation = "";
            }
            else
            {
                // Two lines result: "<revision label><rev> | <model label><model>", then "<tag
                // label><tag> | <serial label><serial>", with each label taken from the culture
                // tables.
                this.modelInformation = GetCultureValueByKey("09.00_Item_6") + vcRevision +
                                        " | " + GetCultureValueByKey("09.00_Item_4b") + modelName + "<BR/>" +
                                        GetCultureValueByKey("09.00_Item_4c") + serviceTag +
                                        " | " + GetCultureValueByKey("09.00_Item_4d") + serialNumber;
            }
        }

        /// <summary>
        /// Get Hard Disk Info
        /// </summary>
        private void GetHardDiskInfo()
        {
            int hardDiskIndex = 0;
            int numChbar = 0;
            int chbarIndex = 0;
            GetDPI();
            string strHardDiskIndex = string.Empty;
            string htmlHardDiskIndex = string.Empty;
            string htmlnetwork = string.Empty;
            string strnetworkip = string.Empty;
            string strnetworkgw = string.Empty;
            string strnetworkping = string.Empty;
            string strMACAddress = string.Empty;
            string strnetworkHelpTopic = string.Empty;
            string strbatteryLife = string.Empty;
            string htmlbattery = string.Empty;
            string strbatteryHelpTopic = string.Empty;
            string htmlbattryCareFunc = string.Empty;
            string strbatteryCareFuncHelpTopic = string.Empty;
            string strBatteryCareFuncLink = string.Empty;
            string strInternalBatteryLife = string.Empty;
            string htmlInternalbattery = string.Empty;
            string strInternalbatteryHelpTopic = string.Empty;

            // Orb images for the four-step battery gauge. The current level's orb is "on", better
            // levels use the disabled orb with greyed (#CCCCCC) labels, and worse levels use their
            // "off" orb.
            string strPathGreenOn = "images/orb_green_on.png";
            string strPathGreenOff = "images/orb_green_off.png";
            string strPathYellowOn = "images/orb_yellow_on.png";
            string strPathYellowOff = "images/orb_yellow_off.png";
            string strPathRedOn = "images/orb_red_on.png";
            string strPathRedOff = "images/orb_red_off.png";
            string strPath = "images/Orb_disable.png";

            // If the report has no VC node, no hard disk, network or battery rows are added.
            XMLWrapper xmlVC = reportXML.GetNthChildWithTag("VC", 0);
            XMLWrapper xmlVCChild = new XMLWrapper();
            string flag = string.Empty;
            if (xmlVC == null)
                return;

            chbarIndex = 0;
            // Each child of the VC node is tested against every tag below; HardDisk and Network
            // rows accumulate, while the battery values keep the last matching node.
            for (; chbarIndex < xmlVC.NumChildren; chbarIndex++)
            {
                xmlVCChild = xmlVC.GetChild(chbarIndex);
                if (xmlVC.GetChild(chbarIndex).Tag.Equals("HardDisk"))
                {
                    strHardDiskIndex = xmlVC.GetChild(chbarIndex).GetAttrValue("ID");
                    // int.Parse throws when the Usage attribute is missing or not numeric.
                    hardDiskIndex = int.Parse(xmlVC.GetChild(chbarIndex).GetAttrValue("Usage"));
                    htmlHardDiskIndex = htmlHardDiskIndex + strHardDiskIndex + "&nbsp;&nbsp;";
                    this.hardDiskHelpTopic = xmlVC.GetChild(chbarIndex).GetAttrValue("HelpTopic");
                    numChbar = 0;
                    // Seven bar images are drawn, at thresholds 0, 15, ..., 90, and a bar is lit
                    // when usage exceeds its threshold. Usage 50 exceeds 0, 15, 30 and 45, giving
                    // 4 on and 3 off; 0 gives all off; 100 gives all 7 on.
                    for (; numChbar < 100; numChbar += 15)
                    {

                        if (hardDiskIndex > numChbar)
                        {
                            htmlHardDiskIndex += "<img src=\"images/chart_on.jpg\"/>&nbsp;&nbsp;";
                        }
                        else
                        {
                            htmlHardDiskIndex += "<img src=\"images/chart_off.jpg\"/>&nbsp;&nbsp;";
                        }

                    }
                    htmlHardDiskIndex += "<br>";
                }
                if (xmlVC.GetChild(chbarIndex).Tag.Equals("Network"))
                {
                    // Each Network node appends IP, gateway, ping and MAC lines. When MAC is
                    // missing, a localized text from the resource set is shown instead.
                    string strGateWay = _localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.00_Tiles_GateWay");
                    strnetworkip = xmlVC.GetChild(chbarIndex).GetAttrValue("IP");
                    strnetworkgw = xmlVC.GetChild(chbarIndex).GetAttrValue("GW");
                    strnetworkping = xmlVC.GetChild(chbarIndex).GetAttrValue("PING");
                    strMACAddress = xmlVC.GetChild(chbarIndex).GetAttrValue("MAC");
                    if (string.IsNullOrEmpty(strMACAddress))
                    {
                        strMACAddress = _localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_18c");
                    }
                    strnetworkHelpTopic = xmlVC.GetChild(chbarIndex).GetAttrValue("HelpTopic");
                    htmlnetwork = htmlnetwork +
                                     "IP:  " + strnetworkip + "<br>" +
                                     strGateWay + ":  " + strnetworkgw + "<br>" +
                                     GetCultureValueByKey("PingName") + ":  " + strnetworkping + "<br>" +
                                     GetCultureValueByKey("08.21_Text_1") + "  " + strMACAddress + "<br>";
                }
                if (xmlVCChild.Tag.Equals("InternalBatteryHealth"))
                {
                    // The level text is compared with both the culture-table word and the resource
                    // word for each level. A value matching none of the four leaves
                    // htmlInternalbattery unchanged.
                    strInternalBatteryLife = xmlVCChild.GetAttrValue("BatteryLife");
                    if (strInternalBatteryLife.Equals(GetCultureValueByKey("Excellent")) ||
                        strInternalBatteryLife.Equals(_localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_1o")))
                    {
                        htmlInternalbattery = "<table border=\"0\"><tr>" 
                             +"<td align='center' width='25%'>" + GetCultureValueByKey("Excellent")
                             +"</td><td align='center' width='25%'>" + GetCultureValueByKey("Good") 
                                +"</td><td align='center' width='25%'>" + GetCultureValueByKey("Poor") 
                                +"</td><td align='center' width='25%'>" + GetCultureValueByKey("Critical") + "</td></tr>" 
                                + "<tr><td cellpadding=\"0\" align='center'><img src=\"" + strPathGreenOn + "\" alt=\"\"></td>" 
                                + "<td cellpadding=\"0\" align='center'><img src=\"" + strPathGreenOff + "\" alt=\"\"></td>" 
                                + "<td cellpadding=\"0\" align='center'><img src=\"" + strPathYellowOff+ "\" alt=\"\"></td>" 
                                + "<td cellpadding=\"0\" align='center'><img src=\"" + strPathRedOff + "\" alt=\"\"></td>"
                                + "</tr></table>" + xmlVCChild.GetAttrValue("Description");
                    }
                    else if (strInternalBatteryLife.Equals(GetCultureValueByKey("Good")) ||
                        strInternalBatteryLife.Equals(_localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_1p")))
                    {
                   
                        htmlInternalbattery = "<table border=\"0\"><tr><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Excellent") +
                            "</td><td align='center' width='25%'>" + GetCultureValueByKey("Good") 
                                +"</td><td align='center' width='25%'>" + GetCultureValueByKey("Poor") 
                                +"</td><td align='center' width='25%'>" + GetCultureValueByKey("Critical") + "</td></tr>" 
                                + "<tr><td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" 
                                + "<td cellpadding=\"0\" align='center'><img src=\"" + strPathGreenOn  +"\" alt=\"\"></td>"
                               + "<td cellpadding=\"0\" align='center'><img src=\"" + strPathYellowOff + "\" alt=\"\"></td>" 
                                + "<td cellpadding=\"0\" align='center'><img src=\"" + strPathRedOff + "\" alt=\"\"></td></tr></table>" + xmlVCChild.GetAttrValue("Description");
                    }
                    else if (strInternalBatteryLife.Equals(GetCultureValueByKey("Poor")) ||
                        strInternalBatteryLife.Equals(_localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_1q")))
                    {
                        htmlInternalbattery = "<table border=\"0\"><tr><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Excellent") +
                            "</td><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Good") +
                                     "</td><td align='center' width='25%'>" + GetCultureValueByKey("Poor") +
                                     "</td><td align='center' width='25%'>" + GetCultureValueByKey("Critical") + "</td></tr>" +
                                     "<tr><td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPathYellowOn + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPathRedOff + "\" alt=\"\"></td>" +
                                     "</tr></table>" + xmlVCChild.GetAttrValue("Description");
                    }
                    else if (strInternalBatteryLife.Equals(GetCultureValueByKey("Critical")) ||
                        strInternalBatteryLife.Equals(_localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_1r")))
                    {
                        htmlInternalbattery = "<table border=\"0\"><tr><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Excellent") + "</td><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Good") +
                            "</td><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Poor") + "</td><td align='center' width='25%'>" + GetCultureValueByKey("Critical") + "</td></tr>" +
                                     "<tr><td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPathRedOn + "\" alt=\"\"></td>" +
                                     "</tr></table>" + xmlVCChild.GetAttrValue("Description");
                    }
                    strInternalbatteryHelpTopic = xmlVCChild.GetAttrValue("HelpTopic");
                }
                if (xmlVCChild.Tag.Equals("BatteryHealth"))
                {
                    // Same four-level gauge as the internal battery, built into htmlbattery from
                    // the BatteryHealth node.
                    strbatteryLife = xmlVCChild.GetAttrValue("BatteryLife");
                    if (strbatteryLife.Equals(GetCultureValueByKey("Excellent")) ||
                        strbatteryLife.Equals(_localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_1o")))
                    {
                        htmlbattery = "<table border=\"0\"><tr><td align='center' width='25%'>" + GetCultureValueByKey("Excellent") + 
                            "</td><td align='center' width='25%'>" + GetCultureValueByKey("Good") 
                                + "</td><td align='center' width='25%'>" + GetCultureValueByKey("Poor") 
                                + "</td><td align='center' width='25%'>" + GetCultureValueByKey("Critical") + "</td></tr>" 
                                + "<tr><td cellpadding=\"0\" align='center'><img src=\"" + strPathGreenOn + "\" alt=\"\"></td>" 
                                + "<td cellpadding=\"0\" align='center'><img src=\"" + strPathGreenOff + "\" alt=\"\"></td>" 
                                + "<td cellpadding=\"0\" align='center'><img src=\"" + strPathYellowOff + "\" alt=\"\"></td>" 
                                + "<td cellpadding=\"0\" align='center'><img src=\"" + strPathRedOff + "\" alt=\"\"></td></tr></table>" 
                                + xmlVCChild.GetAttrValue("Description");
                    }
                    else if (strbatteryLife.Equals(GetCultureValueByKey("Good")) ||
                        strbatteryLife.Equals(_localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_1p")))
                    {
                        htmlbattery = "<table border=\"0\"><tr><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Excellent") +
                            "</td><td align='center' width='25%'>" + GetCultureValueByKey("Good") + 
                                "</td><td align='center' width='25%'>" + GetCultureValueByKey("Poor") + 
                                "</td><td align='center' width='25%'>" + GetCultureValueByKey("Critical") + "</td></tr>" + 
                                "<tr><td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" + 
                                "<td cellpadding=\"0\" align='center'><img src=\"" + strPathGreenOn + "\" alt=\"\"></td>" + 
                                "<td cellpadding=\"0\" align='center'><img src=\"" + strPathYellowOff + "\" alt=\"\"></td>" + 
                                "<td cellpadding=\"0\" align='center'><img src=\"" + strPathRedOff + "\" alt=\"\"></td></tr></table>" + 
                                xmlVCChild.GetAttrValue("Description");
                    }
                    else if (strbatteryLife.Equals(GetCultureValueByKey("Poor")) || 
                        strbatteryLife.Equals(_localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_1q")))
                    {
                        htmlbattery = "<table border=\"0\"><tr><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Excellent") + 
                            "</td><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Good") + 
                                     "</td><td align='center' width='25%'>" + GetCultureValueByKey("Poor") +
                                     "</td><td align='center' width='25%'>" + GetCultureValueByKey("Critical") + "</td></tr>" +
                                     "<tr><td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPathYellowOn + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPathRedOff + "\" alt=\"\"></td></tr></table>" +
                                     xmlVCChild.GetAttrValue("Description");
                    }
                    else if (strbatteryLife.Equals(GetCultureValueByKey("Critical")) ||
                        strbatteryLife.Equals(_localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_1r")))
                    {
                        htmlbattery = "<table border=\"0\"><tr><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Excellent") + "</td><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Good") +
                            "</td><td align='center' style=\"color:#CCCCCC\" width='25%'>" + GetCultureValueByKey("Poor") + "</td><td align='center' width='25%'>" + GetCultureValueByKey("Critical") + "</td></tr>"+
                                     "<tr><td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPath + "\" alt=\"\"></td>" +
                                     "<td cellpadding=\"0\" align='center'><img src=\"" + strPathRedOn + "\" alt=\"\"></td>" +
                                     "</tr></table>" + xmlVCChild.GetAttrValue("Description");
                    }
                    strbatteryHelpTopic = xmlVCChild.GetAttrValue("HelpTopic");
                }
                if (xmlVCChild.Tag.Equals("BatteryBCF"))
                {
                    htmlbattryCareFunc = xmlVCChild.GetAttrValue("Description");
                    // Same "Link*Arg*Task" form that ShowReport builds, with spaces turned into
                    // %20.
                    strBatteryCareFuncLink = xmlVCChild.GetAttrValue("Link") + "*" + xmlVCChild.GetAttrValue("Arg") + "*" + xmlVCChild.GetAttrValue("Task");
                    strBatteryCareFuncLink = strBatteryCareFuncLink.Replace(" ", "%20");
                    strbatteryCareFuncHelpTopic = xmlVCChild.GetAttrValue("HelpTopic");
                    // Records the Link attribute. The battery-care row is only added when it is
                    // non-empty.
                    flag = xmlVCChild.GetAttrValue("Link");
                }
            }

            // Once a VC node exists, the disk usage and network rows are added even when no
            // HardDisk or Network node was found.
            hardDiskInfo += CreateNewElement(GetCultureValueByKey("HDDUsage"), "", htmlHardDiskIndex, "", hardDiskHelpTopic, false);
            hardDiskInfo += CreateNewElement(GetCultureValueByKey("NetworkInfo"), "", htmlnetwork, "", strnetworkHelpTopic, false);
            
            // Battery rows: external only gives one row with its help topic; internal plus
            // external gives one combined row, internal first, using the external help topic;
            // internal only uses the internal help topic.
            if (string.IsNullOrEmpty(htmlInternalbattery) && !string.IsNullOrEmpty(htmlbattery))
                hardDiskInfo += CreateNewElement(GetCultureValueByKey("BatteryHealth"), "", htmlbattery, "", strbatteryHelpTopic, false);
                
            if (!string.IsNullOrEmpty(htmlInternalbattery))
            {
                if (!string.IsNullOrEmpty(htmlbattery))
                {
                    htmlbattery = htmlInternalbattery + "<br /><br />" + htmlbattery;
                    hardDiskInfo += CreateNewElement(GetCultureValueByKey("BatteryHealth"), "", htmlbattery, "", strbatteryHelpTopic, false);
                }
                else
                {
                    hardDiskInfo += CreateNewElement(GetCultureValueByKey("BatteryHealth"), "", htmlInternalbattery, "", strInternalbatteryHelpTopic, false);
                }
            }
            // The battery-care row is skipped only when the battery life text equals both the
            // NoBattery culture word and the 05.21_Report_1n resource and no internal battery row
            // exists, or when flag is empty.
            if ((!strbatteryLife.Equals(GetCultureValueByKey("NoBattery")) || !string.IsNullOrEmpty(htmlInternalbattery)) ||
                (!strbatteryLife.Equals(_localizationService.GetLocalizedResource<string>(CURRENT_BLNAME, "05.21_Report_1n"))))
            {
                if (!string.IsNullOrEmpty(flag))
                {
                    // Passing "Battery" as the result shows no image and, in interactive mode,
                    // adds MoreInfo plus a Change settings link carrying the care-function
                    // command.
                    hardDiskInfo += CreateNewElement(GetCultureValueByKey("BatteryBCF"), "Battery", htmlbattryCareFunc, strBatteryCareFuncLink, strbatteryCareFuncHelpTopic, false);
                }
            }
        }

        /// <summary>
        /// Get Performance
        /// </summary>
        private void GetPerformance()
        {
            int numPerChild = 0;
            int index = 0;
            string usageinlastmonth = string.Empty;
            string usageinthismonth = string.Empty;
            string regfil = string.Empty;
            string usageinlastmonthHelp = string.Empty;
            string cpuintense = string.Empty;
            string mostPopularApp = string.Empty;
            string backgroundintense = string.Empty;
            string appCrashesThisMonth = string.Empty;
            string windowsCrashesThisMonth = string.Empty;
            // Help topics default to "MainMenu" when no matching node exists. A node that exists
            // but lacks HelpTopic gets "UsagePerformance" below.
            string usageHelp = "MainMenu";
            string appCrashesHelp = "MainMenu";
            string windowsCrashesHelp = "MainMenu";
            string mostPopularAppHelp = "MainMenu";
            string cpuintenseHelp = "MainMenu";
            string backgroundIntenseHelp = "MainMenu";
            float appCrashes = 0;
            float windowsCrashes1 = 0;

            XMLWrapper xmlPerf = new XMLWrapper();
            XMLWrapper xmlPerfChild = new XMLWrapper();

            numPerChild = index = 0;
            for (; index < reportXML.NumChildren; index++)
            {
                xmlPerf = reportXML.GetChild(index);
                if (xmlPerf.Tag.Equals("Performance"))
                {
                    numPerChild = 0;
                    for (; numPerChild < xmlPerf.NumChildren; numPerChild++)
                    {
                        xmlPerfChild = xmlPerf.GetChild(numPerChild);
                        // Each "check" node gives its own usage row right away, titled with its
                        // Task attribute, so these rows come before the list rows added after the
                        // loop.
                        if (xmlPerfChild.Tag.Equals("check"))
                        {
                            usageinlastmonth = xmlPerfChild.GetAttrValue("Result1");
                            usageinthismonth = xmlPerfChild.GetAttrValue("Result2");
                            regfil = xmlPerfChild.GetAttrValue("Result3");
                            usageinlastmonthHelp = xmlPerfChild.GetAttrValue("Task");
                            usageHelp = xmlPerfChild.GetAttrValue("HelpTopic");
                            if (string.IsNullOrEmpty(usageHelp))
                            {
                                usageHelp = "UsagePerformance";
                            }

                            this.performance += CreateNewElement(usageinlastmonthHelp, "", GetCultureValueByKey("LastMonthUsage") + " = " + usageinlastmonth + "<br>" +
                                                                    GetCultureValueByKey("ThisMonthUsage") + " = " + usageinthismonth, "", usageHelp, false);
                        }
                        if (xmlPerfChild.Tag.Equals("busyproc"))
                        {
                            // Program names from every busyproc node are listed one per line; the
                            // last node's help topic is used.
                            cpuintense = cpuintense + xmlPerfChild.GetAttrValue("Name") + "<br>";
                            cpuintenseHelp = xmlPerfChild.GetAttrValue("HelpTopic");
                            if (string.IsNullOrEmpty(cpuintenseHelp))
                            {
                                cpuintenseHelp = "UsagePerformance";
                            }

                        }
                        if (xmlPerfChild.Tag.Equals("mostInv"))
                        {
                            mostPopularApp = mostPopularApp + xmlPerfChild.GetAttrValue("Name") + "<br>";
                            mostPopularAppHelp = xmlPerfChild.GetAttrValue("HelpTopic");
                            if (string.IsNullOrEmpty(mostPopularAppHelp))
                            {
                                mostPopularAppHelp = "UsagePerformance";
                            }
                        }
                        if (xmlPerfChild.Tag.Equals("mostBusyBack"))
                        {
                            backgroundintense = backgroundintense + xmlPerfChild.GetAttrValue("Name") + "<br>";
                            backgroundIntenseHelp = xmlPerfChild.GetAttrValue("HelpTopic");
                            if (string.IsNullOrEmpty(backgroundIntenseHelp))
                            {
                                backgroundIntenseHelp = "UsagePerformance";
                            }
                        }

                        if (xmlPerfChild.Tag.Equals("TotalCrashApp"))
                        {
                            appCrashesThisMonth = appCrashesThisMonth + (GetCultureValueByKey("Totalapplicationfailureslastmonth")) + " = " + xmlPerfChild.GetAttrValue("crashNow") + "<br>"
                                                        + GetCultureValueByKey("Totalapplicationfailurestwomonthsago") + " = " + xmlPerfChild.GetAttrValue("crashBefore");
                            // crashNow is summed over all TotalCrashApp nodes to choose the row
                            // variant below. float.Parse throws when the attribute is missing or
                            // not numeric.
                            appCrashes = appCrashes + float.Parse(xmlPerfChild.GetAttrValue("crashNow"));
                            appCrashesHelp = xmlPerfChild.GetAttrValue("HelpTopic");
                            if (string.IsNullOrEmpty(appCrashesHelp))
                            {
                                appCrashesHelp = "UsagePerformance";
                            }
                        }

                        if (xmlPerfChild.Tag.Equals("TotalWindowCrash"))
                        {
                            // Each line here ends in "<br>", so the crash-page link added later
                            // starts on its own line without an extra break, unlike the
                            // application row.
                            windowsCrashesThisMonth = windowsCrashesThisMonth + GetCultureValueByKey("TotalWindowsfailureslastmonth") + " = " + xmlPerfChild.GetAttrValue("crashNow") + "<br>";
                            windowsCrashes1 = windowsCrashes1 + float.Parse(xmlPerfChild.GetAttrValue("crashNow"));
                            windowsCrashesHelp = xmlPerfChild.GetAttrValue("HelpTopic");
                            if (string.IsNullOrEmpty(windowsCrashesHelp))
                            {
                                windowsCrashesHelp = "UsagePerformance";
                            }
                        }
                    }

                }
            }

            this.performance += CreateNewElement(GetCultureValueByKey("MostFrequentlyUsedApplications"), "", mostPopularApp, "", mostPopularAppHelp, false);
            this.performance += CreateNewElement(GetCultureValueByKey("MostCPUIntensivePrograms"), "", cpuintense, "", cpuintenseHelp, false);
            // The background-programs row appears only for the VOA region.
            if (this.currentregion.Equals("VOA"))
            {
                this.performance += CreateNewElement(GetCultureValueByKey("MostIntensiveBackgroundPrograms"), "", backgroundintense, "", backgroundIntenseHelp, false);
            }

            // With fewer than 2 application failures the row is plain. With 2 or more, the
            // interactive page adds a link to the Windows problem reports page. For example,
            // crashNow "3" gives appCrashes 3 and a link.
            if (appCrashes < 2)
            {
                this.performance += CreateNewElement(GetCultureValueByKey("AppFail"), "", appCrashesThisMonth, "", appCrashesHelp, false);
            }
            else if (!this.bExportFlg)
            {
                this.performance += CreateNewElement(GetCultureValueByKey("AppFail"), "", appCrashesThisMonth +
                                    "<br><a href=\"javascript:LaunchApp('" + this.windowsCrash + "')\">" + GetCultureValueByKey("MicrosoftProblemandSolutions") + "</a>", "", appCrashesHelp, false);
            }
            else
            {
                this.performance += CreateNewElement(GetCultureValueByKey("AppFail"), "", appCrashesThisMonth, "", appCrashesHelp, false);
            }

            if (windowsCrashes1 < 2)
            {
                this.performance += CreateNewElement(GetCultureValueByKey("WinFail"), "", windowsCrashesThisMonth, "", windowsCrashesHelp, false);
            }
            else if (!this.bExportFlg)
            {
                this.performance += CreateNewElement(GetCultureValueByKey("WinFail"), "", windowsCrashesThisMonth +
                                            "<a href=\"javascript:LaunchApp('" + this.windowsCrash + "')\">" + GetCultureValueByKey("MicrosoftProblemandSolutions") + "</a>", "", windowsCrashesHelp, false);
            }
            else
            {
                this.performance += CreateNewElement(GetCultureValueByKey("WinFail"), "", windowsCrashesThisMonth, "", windowsCrashesHelp, false);
            }
        }

        /// <summary>
        /// Show Report
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private string ShowReport(string[][] task, bool suppressRed)
        {
            int taskIndex;
            int numCheckChild;
            string ehtmlDescription = string.Empty;
            string result = string.Empty;
            string taskElement = string.Empty;
            string description = string.Empty;
            string clicked = string.Empty;
            string link = string.Empty;
            string helpTopic = string.Empty;

            XMLWrapper xmlVC = reportXML.GetNthChildWithTag("VC", 0);
            XMLWrapper checkXMLChild = new XMLWrapper();

            ehtmlDescription = "";
            // With no VC node the section is empty.
            if (xmlVC == null)
                return ehtmlDescription;
            numCheckChild = xmlVC.NumChildren;
            for (int checkIndex = 0; checkIndex < numCheckChild; checkIndex++)
            {
                checkXMLChild = xmlVC.GetChild(checkIndex);
                if (checkXMLChild.Tag.Equals("check"))
                {
                    for (taskIndex = 0; taskIndex < task.Length; taskIndex++)
                    {

                        string[] localizetask;
                        string reportTask;
                        reportTask = checkXMLChild.GetAttrValue("Task");
                        localizetask = task[taskIndex];

                        if (localizetask.Contains(reportTask))
                        {
                            description = checkXMLChild.GetAttrValue("Description");
                            // A check without a Description produces nothing. Further down, one
                            // without a HelpTopic produces nothing either.
                            if (!string.IsNullOrEmpty(description))
                            {
                                taskElement = checkXMLChild.GetAttrValue("Task");
                                result = checkXMLChild.GetAttrValue("Result");
                                clicked = checkXMLChild.GetAttrValue("Clicked");
                                // Command string for the row's fix link. For example, Link "a
                                // b.exe", Arg "x" and Task "T" give "a%20b.exe*x*T".
                                link = checkXMLChild.GetAttrValue("Link") + "*" + checkXMLChild.GetAttrValue("Arg") + "*" + taskElement;
                                link = link.Replace(" ", "%20");
                                description = description.Replace("\n", "<br>");
                                helpTopic = checkXMLChild.GetAttrValue("HelpTopic");
                                // A check the user has already acted on is shown as passed with
                                // the "itemReviewed" text, whatever its result.
                                if (!clicked.Equals("0"))
                                {
                                    result = "0";
                                    description = GetCultureValueByKey("itemReviewed");
                                }
                                if (!String.IsNullOrEmpty(helpTopic))
                                {
                                    // The ANTIMALWARE topic is matched case-insensitively, and
                                    // such rows appear only when IsShowAntiMalware allows them.
                                    if (helpTopic.ToUpperInvariant().Equals("ANTIMALWARE"))
                                    {
                                        if (this.IsShowAntiMalware(checkXMLChild.GetAttrValue("Link"), checkXMLChild.GetAttrValue("Arg")))
                                        {
                                            ehtmlDescription += CreateNewElement(taskElement, result, description, link, helpTopic, suppressRed);
                                        }

                                    }
                                    else
                                    {
                                        ehtmlDescription += CreateNewElement(taskElement, result, description, link, helpTopic, suppressRed);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ehtmlDescription;
        }
        
        /// <summary>
        /// To show/hide AntiMalware info in Health report, 
        /// based on config setting as well as the link argument:
        ///  - UPSELLRENEW 
        ///  - UPSELLNEW
        ///  - LAUNCH_VB
        /// </summary>
        /// <returns>true if show AntiMalware, else false</returns>
        private bool IsShowAntiMalware(string link, string argument)
        {
            // True only when link is non-empty and not HIDEANTIMALWARE, argument is non-empty and
            // none of UPSELLRENEW, UPSELLNEW or LAUNCH_VB, and basic checking is enabled in
            // configuration; all comparisons ignore case.
            bool showAntiMalware = false;
            if (!string.IsNullOrEmpty(link) && !link.ToUpperInvariant().Equals("HIDEANTIMALWARE"))
            {
                bool isBasicCheckingEnabled = IsBasicCheckingEnbale(ANTIMALWARE_MCAFEE);

                if (!string.IsNullOrEmpty(argument))
                {
                    if (isBasicCheckingEnabled
                        && !argument.ToUpperInvariant().Equals("UPSELLRENEW")
                        && !argument.ToUpperInvariant().Equals("UPSELLNEW")
                        && !argument.ToUpperInvariant().Equals("LAUNCH_VB"))
                    {
                        showAntiMalware = true;
                    }
                }
            }
       
            return showAntiMalware;
        }

        private bool IsBasicCheckingEnbale(string programName)
        {
            bool returnValue = false;
            string enabled = string.Empty;
            // Reads EnableBasicCheck for the given program name, defaulting to "false", and
            // accepts "true" in any case. With no config manager registered, the text stays empty
            // and the result is false.
            var cfg = AppCore.ApplicationService.GetInstanceOf<IConfigManager>();
            if (cfg != null)
            {
                enabled = cfg.GetConfig(programName, "EnableBasicCheck", "false");
            }
            
            if (string.Equals(enabled.ToLowerInvariant(), "true")) {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Get VHD Info
        /// </summary>
        /// <returns></returns>
        private string GetVHDInfo()
        {
            int vhdIndex = 0;
            int numvhdCheckChild = 0;
            int vhdHTMLDiagnosticsIndex = 0;
            string vhdHTMLDiagnostics = string.Empty;
            string HTMLDiagnosticsRepairCat = string.Empty;
            string HTMLDiagnosticsImg = string.Empty;
            string HTMLDiagnosticsType = string.Empty;

            XMLWrapper xmlvhdChild = new XMLWrapper();
            XMLWrapper xmlvhdCheckChild = new XMLWrapper();

            vhdIndex = 0;
            for (; vhdIndex < reportXML.NumChildren; vhdIndex++)
            {
                xmlvhdChild = reportXML.GetChild(vhdIndex);
                if (xmlvhdChild.Tag.Equals("VHD"))
                {
                    numvhdCheckChild = 0;
                    for (; numvhdCheckChild < xmlvhdChild.NumChildren; numvhdCheckChild++)
                    {
                        // Counts every child of every VHD node. One child is enough for the
                        // diagnostics row to be added.
                        vhdHTMLDiagnosticsIndex++;
                        xmlvhdCheckChild = xmlvhdChild.GetChild(numvhdCheckChild);
                        // "Pass" shows the green image with the legendimmediateattention text; any
                        // other value, including a missing one, shows the information image with
                        // NeedAttention.
                        if (xmlvhdCheckChild.GetAttrValue("OverallResult").Equals("Pass"))
                        {
                            HTMLDiagnosticsImg = "images\\green.png";
                            HTMLDiagnosticsType = GetCultureValueByKey("legendimmediateattention");
                        }
                        else
                        {
                            HTMLDiagnosticsImg = "images\\information.png";
                            HTMLDiagnosticsType = GetCultureValueByKey("NeedAttention");
                        }

                        HTMLDiagnosticsRepairCat = HTMLDiagnosticsRepairCat + xmlvhdCheckChild.GetAttrValue("Task") + "<br>";
                        HTMLDiagnosticsRepairCat = HTMLDiagnosticsRepairCat + "<img src=\"" + HTMLDiagnosticsImg + "\">&nbsp;" +
                                                   HTMLDiagnosticsType + "<br>";

                    }
                }
            }

            if (vhdHTMLDiagnosticsIndex > 0)
            {
                // Result "VHD" gives no image, a three-column paragraph and no links; the empty
                // help topic is never used for the help link.
                vhdHTMLDiagnostics += CreateNewElement(GetCultureValueByKey("PELVOVANHardwareDiagnostics"), "VHD", HTMLDiagnosticsRepairCat, "", "", false);
            }
            return vhdHTMLDiagnostics;
        }

        /// <summary>
        /// Get DPI
        /// </summary>
        /// <returns></returns>

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int Index);
        private int GetDPI()
        {
            // Creates a panel to get a window handle, takes a device context from it, and returns
            // what GetDeviceCaps gives for index 88; SetFontSize treats that value as the DPI.
            Panel panel = new Panel();
            Graphics g = Graphics.FromHwnd(panel.Handle);
            IntPtr hdc = g.GetHdc();
            int dpi = GetDeviceCaps(hdc, 88);
            return dpi;
        }

        /// <summary>
        /// Set Font Size
        /// </summary>
        private void SetFontSize()
        {
            int dpi = GetDPI();
            // Sizes are scaled by 96/dpi and truncated. At 120 DPI the rate is 0.8, giving 9 * 0.8
            // = 7.2 → 7pt, 10 * 0.8 = 8pt and 12 * 0.8 = 9.6 → 9pt; at 96 DPI they stay 9, 10 and
            // 12pt.
            double rate = 96d / dpi;
            fontsize = (((int)(9d * rate)).ToString()) + "pt";
            fontsize2 = (((int)(10d * rate)).ToString()) + "pt";
            fontsize3 = (((int)(12d * rate)).ToString()) + "pt";
        }

        /// <summary>
        /// Load Report Template
        /// </summary>
        private void LoadReportTemp(bool bUsingVCTemp)
        {
            string reportReadLine = string.Empty;
            // Appends to htmlText, so repeated calls would concatenate templates. Any read failure
            // is swallowed and leaves htmlText as it was, so an empty page can still be written.
            try
            {
                if (bUsingVCTemp)
                {
                    using (StreamReader sr = new StreamReader(REPORT_TEMP_PATH))
                    {
                        htmlText.Append(sr.ReadToEnd());
                        sr.Close();
                    }
                }
                else
                {
                    using (StreamReader sr = new StreamReader(REPORT_TEMP_RES_PATH))
                    {
                        htmlText.Append(sr.ReadToEnd());
                        sr.Close();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Replace Template
        /// </summary>
        private void ReplaceTemplate(bool bUsingVCTemp)
        {
            string esupport = string.Empty;
            string esupport2 = string.Empty;
            string reportPath = string.Empty;
            string legendNoattention = string.Empty;

            // The presence test uses only the region table, so the localization-service fallback
            // cannot override the font family.
            if (strLocal.ContainsKey("OptionalFontFamily") &&
                !string.IsNullOrEmpty(GetCultureValueByKey("OptionalFontFamily")))
            {
                this.fontFamily = GetCultureValueByKey("OptionalFontFamily");
            }
            // StringBuilder.Replace replaces every occurrence of a placeholder in the template.
            htmlText.Replace("$fontFamily$", fontFamily);

            // This local shadows the reportPath field; backslashes become forward slashes before
            // the path goes into the page.
            reportPath = VCPathManager.ReportFolderPath + reportFileName;
            reportPath = reportPath.Replace('\\', '/');
            htmlText.Replace("$reportFileName$", reportPath);
            htmlText.Replace("$currentregion$", currentregion);

            GetModeInformation();
            htmlText.Replace("$modelInformation$", modelInformation);

            // Each call swaps one $key$ placeholder for the text looked up under the same key.
            GetAndReplaceCulture("$BasicVirusScan$", "BasicVirusScan");
            GetAndReplaceCulture("$MiteVelTitle$", "MiteVelTitle");
            GetAndReplaceCulture("$ReportDate$", "ReportDate");

            GetAndReplaceCulture("$PerformanceTitle$", "PerformanceTitle");
            GetAndReplaceCulture("$CheckUpTitle$", "CheckUpTitle");

            GetAndReplaceCulture("$Startup$", "Startup");
            GetAndReplaceCulture("$Usage$", "Usage");
            GetAndReplaceCulture("$Security$", "Security");
            GetAndReplaceCulture("$Settings$", "Settings");
            GetAndReplaceCulture("$Updates$", "Updates");
            GetAndReplaceCulture("$Maintenance$", "Maintenance");
            GetAndReplaceCulture("$MiteVelReport$", "MiteVelReport");

            GetAndReplaceCulture("$immediateattention$", "immediateattention");
            GetAndReplaceCulture("$haveaproblem$", "haveaproblem");
            GetAndReplaceCulture("$Noattention$", "Noattention");
            GetAndReplaceCulture("$AdvanceBtn$", "AdvanceBtn");
            GetAndReplaceCulture("$BackBtn$", "BackBtn");
            GetAndReplaceCulture("$GoMaintenance$", "GoMaintenance");
            GetAndReplaceCulture("$HTMLEsupport$", "HTMLEsupport");
            GetAndReplaceCulture("$itemReviewed$", "itemReviewed");

            GetAndReplaceCulture("$Firewall$", "Firewall");
            GetAndReplaceCulture("$Antispyware$", "Antispyware");
            GetAndReplaceCulture("$Antivirus$", "Antivirus");
            GetAndReplaceCulture("$NetBooster$", "NetBooster");
            GetAndReplaceCulture("$ProgramAccelerator$", "ProgramAccelerator");
            GetAndReplaceCulture("$MemoryCompactor$", "MemoryCompactor");
            GetAndReplaceCulture("$Internetsecuritysettings$", "Internetsecuritysettings");
            GetAndReplaceCulture("$UserAccountControlsettings$", "UserAccountControlsettings");
            GetAndReplaceCulture("$InternetConnectivity$", "InternetConnectivity");
            GetAndReplaceCulture("$WindowsAutomaticUpdatesettings$", "WindowsAutomaticUpdatesettings");
            GetAndReplaceCulture("$DeviceManager$", "DeviceManager");
            GetAndReplaceCulture("$PELVOVANUpdate$", "PELVOVANUpdate");
            GetAndReplaceCulture("$WindowsUpdate$", "WindowsUpdate");
            GetAndReplaceCulture("$SelfHeal$", "SelfHeal");
            GetAndReplaceCulture("$MyMemoryCenter$", "MyMemoryCenter");
            GetAndReplaceCulture("$BackupFiles$", "BackupFiles");
            GetAndReplaceCulture("$Windowsrestorepoint$", "Windowsrestorepoint");
            GetAndReplaceCulture("$DiskDefrag$", "DiskDefrag");
            GetAndReplaceCulture("$DiskCleaner$", "DiskCleaner");
            GetAndReplaceCulture("$RegistryDefrag$", "RegistryDefrag");
            GetAndReplaceCulture("$RegistryCleaner$", "RegistryCleaner");
            GetAndReplaceCulture("$CreateRDVD$", "CreateRDVD");
            GetAndReplaceCulture("$legendimmediateattention$", "legendimmediateattention");
            GetAndReplaceCulture("$legendhaveaproblem$", "legendhaveaproblem");

            // Interactive pages call refresh() at start; export pages get an empty start function.
            if (!bExportFlg)
            {
                htmlText.Replace("$startFunction$", "refresh();");
            }
            else
            {
                htmlText.Replace("$startFunction$", "");
            }

            // The extra legend cell exists only for VOA; elsewhere the placeholder is replaced
            // with "".
            if (currentregion.Equals("VOA"))
            {
                legendNoattention = "<td class=\"infoparagraphsmall2\" style=\"vertical-align:middle; text-align:right;\"width=\"5%\"><img style=\"vertical-align:middle;\" src=\"images/yellow.png\" alt=\"\" /> = " + GetCultureValueByKey("legendNoattention") + "</td>";
            }
            htmlText.Replace("$legendNoattention$", legendNoattention);

            XMLWrapper xmlVC = reportXML.GetChildWithTag("VC");
            // The model name comes from the first child of the VC node and the date from VC's Date
            // attribute; both are empty when there is no VC node.
            htmlText.Replace("$modelValue$", xmlVC != null ? xmlVC.GetChild(0).GetAttrValue("Name") : string.Empty);
            htmlText.Replace("$dateValue$", xmlVC != null ? xmlVC.GetAttrValue("Date") : string.Empty);

            // The builders append to their fields and are substituted right away. GetHardDiskInfo
            // sets the monospaced-topic value that rows built after it, in GetPerformance and
            // ShowReport, are compared with.
            GetStartupInfo();
            htmlText.Replace("$startupInfor$", startupInfor);

            GetStartupAdvanceInfo();
            htmlText.Replace("$startupAdvanceInfo$", startupAdvanceInfor);

            this.GetHardDiskInfo();
            htmlText.Replace("$hardDiskInfo$", this.hardDiskInfo);

            this.GetPerformance();
            htmlText.Replace("$performance$", this.performance);

            // Security and settings keep error images; updates and maintenance pass suppressRed so
            // their errors show as warnings.
            this.securityInfor = this.ShowReport(security, false);
            htmlText.Replace("$securityInfor$", this.securityInfor);

            this.settingsInfo = this.ShowReport(settings, false);
            htmlText.Replace("$settingsInfo$", this.settingsInfo);

            this.updatesInfo = this.ShowReport(updates, true);
            htmlText.Replace("$updatesInfo$", this.updatesInfo);

            this.maintenanceInfo = this.ShowReport(maintenance, true);
            // The hardware diagnostics row is appended after the maintenance checks, in the same
            // section.
            this.maintenanceInfo += this.GetVHDInfo();
            htmlText.Replace("$maintenanceInfo$", this.maintenanceInfo);

            // Runs after the content so the colour fields are set before their placeholders are
            // replaced.
            this.ShowColor();
            htmlText.Replace("$securitycolor$", securitycolor);
            htmlText.Replace("$settingscolor$", settingscolor);
            htmlText.Replace("$updatescolor$", updatescolor);
            htmlText.Replace("$maintenancecolor$", maintenancecolor);

            // Scaled sizes are always computed but used only with the VC template; the other
            // template gets the fixed 7, 8 and 10pt sizes.
            SetFontSize();
            if (bUsingVCTemp)
            {
                htmlText.Replace("$fontsize$", fontsize);
                htmlText.Replace("$fontsize2$", fontsize2);
                htmlText.Replace("$fontsize3$", fontsize3);
            }
            else
            {
                htmlText.Replace("$fontsize$", fontsizeRes);
                htmlText.Replace("$fontsize2$", fontsize2Res);
                htmlText.Replace("$fontsize3$", fontsize3Res);
            }

            // Both support buttons appear only on interactive VOA pages; otherwise their
            // placeholders become empty.
            if (!bExportFlg && currentregion.Equals("VOA"))
            {
                esupport = "<div id=\"esupportdiv\" z-index:1000><a href=\"javascript:eSupportLink();\"><img onmouseout=\"javascript:this.src='images/esupport.png'\"" +
                    "onmouseover=\"javascript:this.src='images/esupport_over.png'\"" + "src=\"images/esupport.png\"/></a></div>";
            }
            htmlText.Replace("$esupport$", esupport);
            if (!bExportFlg && currentregion.Equals("VOA"))
            {
                esupport2 = "<div id=\"esupportdiv2\" z-index:1000><a href=\"javascript:eSupportLink();\"><img onmouseout=\"javascript:this.src='images/esupport.png'\"" +
                    "onmouseover=\"javascript:this.src='images/esupport_over.png'\"" + "src=\"images/esupport.png\"/></a></div>";
            }
            htmlText.Replace("$esupport2$", esupport2);
        }

        private void GetAndReplaceCulture(string code, string key)
        {
            string temp = GetCultureValueByKey(key);
            // The HTMLEsupport culture value is stored encrypted and is decrypted before
            // insertion; every other key is inserted as looked up.
            if (code.Equals("$HTMLEsupport$"))
            {
                string decryptString = string.Empty;
                Aes.DecryptString(temp, ref decryptString);
                htmlText.Replace(code, decryptString);
            }
            else
            {
                htmlText.Replace(code, temp);
            }
        }

        /// <summary>
        /// Copy Image Files
        /// </summary>
        private void CopyImageFiles()
        {
            // Source images are read from the relative "html\images" folder; only its top-level
            // files are copied.
            DirectoryInfo directory = new DirectoryInfo(IMAGES_PATH);
            FileInfo[] files = directory.GetFiles();

            // Any existing destination folder is deleted with its contents and recreated, so
            // File.Copy never meets an existing file and stale images are removed.
            if (Directory.Exists(imagesPath))
            {
                Directory.Delete(imagesPath, true);

                Directory.CreateDirectory(imagesPath);
            }
            else
            {
                Directory.CreateDirectory(imagesPath);
            }

            foreach (FileInfo imageFiles in files)
            {
                File.Copy("html\\images\\" + imageFiles.Name, imagesPath + "\\" + imageFiles.Name);
            }
        }

        /// <summary>
        /// Check Remaining Space
        /// </summary>
        /// <param name="requirementSize"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);
        public bool CheckRemainingSpace(ref ulong requirementSize)
        {
            bool bReturn = true;

            ulong availableSize = 0;
            ulong totalSize = 0;
            ulong totalFreeSize = 0;
            // The drive root is the text before the first colon plus ":\"; for example,
            // "D:\out\r.html" gives "D:\".
            string driverInfo = this.generationHTMLPath.Split(':')[0] + ":\\";
            XMLWrapper imagesConfig = new XMLWrapper();

            DirectoryInfo directory = new DirectoryInfo(IMAGES_PATH);
            FileInfo[] images = directory.GetFiles();
            GetDiskFreeSpaceEx(driverInfo, out availableSize, out totalSize, out totalFreeSize);



            foreach (FileInfo file in images)
            {
                // Each image adds its byte length plus 2 to the caller's figure. A 1000-character
                // page with images of 300 and 500 bytes gives 1000 + 302 + 502 = 1804.
                requirementSize = requirementSize + ((ulong)file.Length + 2);
            }

            // Only export mode can report too little space; interactive mode always returns true,
            // though requirementSize is still increased.
            if (bExportFlg && availableSize < requirementSize)
            {
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Generate HTML
        /// </summary>
        /// <param name="bUsingVCTemp"></param>
        /// <param name="spaceRequire"></param>
        /// <returns></returns>
        public bool GenerateHtml(bool bUsingVCTemp, ref ulong spaceRequire)
        {
            bool returnValue = true;
            // An unloaded report makes the result false, but the template is still filled and
            // written below.
            if (!bSourceFileLoaded)
            {
                returnValue = false;
            }

            ulong contentSize = 0;
            LoadReportTemp(bUsingVCTemp);
            ReplaceTemplate(bUsingVCTemp);

            // The page size is measured in characters and passed on as the starting space
            // requirement.
            contentSize = (ulong)htmlText.Length;

            if (!CheckRemainingSpace(ref contentSize))
            {
                // On a space shortage the total requirement is returned through spaceRequire, but
                // writing is still attempted.
                spaceRequire = contentSize;
                returnValue = false;
            }
            try
            {
                // Images are copied before the page is written; a failure in either step lands in
                // the catch, which reports the computed size and false.
                CopyImageFiles();

                StreamWriter streamWriter = new StreamWriter(generationHTMLPath);
                using (streamWriter)
                {
                    // StreamWriter with only a path writes UTF-8 and overwrites an existing file;
                    // the page is followed by a line break.
                    streamWriter.WriteLine(htmlText);

                    streamWriter.Flush();
                    streamWriter.Close();
                }

                // The parsed report is released only after a successful write.
                reportXML.Clear();
            }
            catch
            {
               spaceRequire = contentSize;
               returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Update HTML Index
        /// </summary>
        /// <param name="xmlFileName"></param>
        /// <param name="nodeFileName"></param>
        /// <param name="version"></param>
        /// <param name="language"></param>
        /// <param name="date"></param>
        /// <param name="xmlOCC"></param>
        /// <returns></returns>
        public bool UpdateHTMLIndex(string xmlFileName, string nodeFileName, string version, string language, string date, ref XMLWrapper xmlOCC)
        {
            bool bReplaced = false;

            try
            {
                XmlDocument xmlReport;
                xmlReport = new XmlDocument();
                // Setting XmlResolver to null stops XmlDocument from resolving external resources
                // while loading the index.
                xmlReport.XmlResolver = null;
                if (!string.IsNullOrEmpty(xmlFileName))
                {
                    // The same file is loaded twice: xmlReport is only read to find old IDs, while
                    // xmlOCC is edited and saved.
                    xmlOCC.LoadXmlFile(xmlFileName);
                    xmlReport.Load(xmlFileName);
                }

                XmlNode root = xmlReport.DocumentElement;

                int xmlNodesNum = root.ChildNodes.Count;
                int numDelete = 0;
                int id = 0;

                string attributeRead = string.Empty;

                for (int i = 0; i < xmlNodesNum; i++)
                {
                    // Looking up the ID attribute on a node without one throws, which the catch
                    // handles by deleting the index file.
                    attributeRead = root.ChildNodes.Item(i).Attributes["ID"].Value.ToString();
                    if ((!string.IsNullOrEmpty(attributeRead)) && (int.Parse(attributeRead) >= MAXHTMLREPNUM))
                    {
                        numDelete = 0;
                        xmlOCC.DeleteChild("ID", attributeRead, ref numDelete);
                    }
                }

                // Remaining IDs are shifted up by one to make room for the new entry at ID 1. For
                // example, with IDs 1 to 25, entry 25 is deleted above, 1 to 24 become 2 to 25,
                // and the new report becomes 1.
                for (int i = 0; i < xmlOCC.NumChildren; i++)
                {
                    attributeRead = xmlOCC.GetChild(i).GetAttrValue("ID");
                    if (!string.IsNullOrEmpty(attributeRead))
                    {
                        id = int.Parse(attributeRead) + 1;

                        xmlOCC.GetChild(i).UpdateAttribute("ID", id.ToString());
                    }
                }
                // The new entry is inserted as the first child and records version, file name,
                // language and date.
                XMLWrapper newChild = xmlOCC.NewChildToFirst("report", string.Empty);
                newChild.AddAttribute("ID", "1");
                newChild.NewChild("version", version);
                newChild.NewChild("file_name", nodeFileName);
                newChild.NewChild("language", language);
                newChild.NewChild("date", date);

                xmlOCC.SaveXmlForUpdate(xmlFileName);
                bReplaced = true;
            }
            catch
            {
               // On any failure the index file is deleted and false is returned, so the next call
               // starts from no index.
               if (File.Exists(xmlFileName))
                {
                    File.Delete(xmlFileName);
                }
            }
            return bReplaced;
        }
    }
}
