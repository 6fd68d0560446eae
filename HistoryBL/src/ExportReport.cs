/*
 * Supplies the history screen's report actions: device details for a report header, a file URL
 * that opens a saved disk diagnostics report in the app's HTML viewer, marking a link inside such
 * a report as clicked, and tune-up requests published to another module. The methods share no
 * state beyond the two imports. Null checks on those imports fall back to empty device fields or a
 * US English region folder.
 */
using System;
using System.ComponentModel.Composition;

using HistoryAPI;

using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.Metrics;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.PubSub;

using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;


using System.Windows.Media;


namespace HistoryBL
{
    [Export(typeof(IExportReport))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExportReport : IExportReport
    {
        [Import(typeof(ILocalizationSupport))]
        ILocalizationSupport _LocalizationSupport;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        public IHighPrivilegeCommonFunc _highCommonFunc;

        /// <summary>
        /// When the privileged helper is absent, the three device fields become empty and versionVC
        /// keeps whatever the caller passed in.
        /// </summary>
        public void GetModelInformation(ref string modelName, ref string serialNumber, ref string stag, ref string versionVC)
        {
            if (_highCommonFunc != null)
            {
                _highCommonFunc.GetModelName(ref modelName);
                _highCommonFunc.GetSerialNumber(ref serialNumber);
                _highCommonFunc.GetServiceTag(ref stag);
                versionVC = VCCommonFunc.Instance.GetVersion();
            }
            else
            {
                modelName = string.Empty;
                serialNumber = string.Empty;
                stag = string.Empty;
            }
        }

        public string GetDalvetiaUrl(int reportNumber)
        {
            string pathBase = AppDomain.CurrentDomain.BaseDirectory.ToString();
            // For report 42 this gives HDDReport00042.xml, and with the default region the URL
            // ends html\dalvetia.html?VC=HDDReport00042.xml&langRegion=US\en-US. PadLeft never
            // truncates, so 123456 stays six digits.
            string vcParam = "HDDReport" + reportNumber.ToString().PadLeft(5, '0') + ".xml";
            string region = @"US\en-US";

            if (_LocalizationSupport != null)
            {
                region = _LocalizationSupport.GetRegionFolder();
            }

            // A click metric is logged on every call.
            MetricsController.LogItem("History", "DalvetiaExportToHtml", "Click", null);

            string FileName = @"html\dalvetia.html?";

            Color color = Color.FromArgb(255, 255, 255, 255);
            // High contrast with a white desktop color keeps the default page; high contrast with
            // any other desktop color picks the white high-contrast page.
            if (System.Windows.Forms.SystemInformation.HighContrast &&
                System.Windows.SystemColors.DesktopColor == color)
            {
                FileName = @"html\dalvetia.html?";
            }
            else if (System.Windows.Forms.SystemInformation.HighContrast)
            {
                FileName = @"html\DalvetiaHighContrastStylesWhite.html?";
            }

            string URL = "file:///" + pathBase + FileName + "VC=" + vcParam + "&langRegion=" + region;
            return URL;
        }

        /// <summary>
        /// Marks the first matching check element of a saved disk report as clicked and saves the
        /// file. Only the last backslash segment of reportFileName is kept, joined to the disk
        /// diagnostics folder. Any exception, such as a missing file or an empty disk string, is
        /// swallowed and nothing is saved.
        /// </summary>
        public void UpdateReportCheck(string reportFileName, string link, string arg, string disk)
        {
            try
            {
                string[] split = reportFileName.Split('\\');
                string fileName = split[split.Length - 1];

                string reportPath = VCPathManager.HddDiagnosticsReportFolderPath + fileName;
                XMLWrapper doc = new XMLWrapper();
                doc.LoadXmlFile(reportPath);
                doc.FirstChild2();
                doc.FindChild2("check");
                bool isFinded = false;

                // A disk value whose first character sorts below 'A', such as a digit, is matched
                // on Link and the Hdd attribute; other values must match Link, Arg and Disk.
                if (disk[0] < 65)
                {
                    do
                    {
                        if (link == doc.GetAttrValue("Link") && disk == doc.GetAttrValue("Hdd"))
                        {
                            doc.UpdateAttribute("Clicked", "1");
                            isFinded = true;
                        }
                        if (isFinded)
                        {
                            break;
                        }
                    }
                    while (doc.NextSibling2());
                }
                else
                {
                    do
                    {
                        if (link == doc.GetAttrValue("Link") && arg == doc.GetAttrValue("Arg") && disk == doc.GetAttrValue("Disk"))
                        {
                            doc.UpdateAttribute("Clicked", "1");
                            isFinded = true;
                        }
                    }
                    while (!isFinded && doc.NextSibling2());
                }
                // The document is saved from the root even when no element matched.
                doc.GetRoot2();
                doc.SaveXml(reportPath);
            }
            catch
            { }
        }

        /// <summary>
        /// Both tune-up methods publish the same event to oneclickcare and differ only in Options:
        /// 1 here and 2 for the cleaner.
        /// </summary>
        public void BeginDiskDefragmenter(string volumeLetter)
        {
            CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME()
            {
                EventTarget = "oneclickcare",
                Options = 1
            });
        }

        public void BeginDiskCleaner()
        {
            CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME()
            {
                EventTarget = "oneclickcare",
                Options = 2
            });
        }
    }
}
