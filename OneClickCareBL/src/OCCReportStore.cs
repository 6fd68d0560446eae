/*
 * Keeps numbered status-check reports as encrypted XML files in one folder and maps checked items
 * to and from XML. Save writes the XML text and then encrypts the file at the same path. Load
 * decrypts and parses a report, returning null when the number has no readable report.
 * ExportToHtml loads a report and writes it out as one HTML table per category.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using MiteVel.Utilities.KeyUtilities;
using OneClickCareAPI;

namespace OneClickCareBL
{
    /// <summary>
    /// The status-check reports: encrypted Report&lt;number&gt;.xml files in the report folder,
    /// each holding the time of the check, the machine and one element per checked item.
    /// </summary>
    public class OCCReportStore
    {
        private readonly string _folder;

        public OCCReportStore(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// Digits use the invariant culture, so number 7 gives Report7.xml in the folder.
        /// </summary>
        public string PathOf(int number)
        {
            return Path.Combine(_folder, "Report" + number.ToString(CultureInfo.InvariantCulture) + ".xml");
        }

        /// <summary>
        /// Returns 0 when the folder is missing or no file name parses as a number. Example:
        /// Report3.xml, Report12.xml and ReportOld.xml give 12; ReportOld fails the parse and is
        /// skipped.
        /// </summary>
        public int LatestNumber()
        {
            if (!Directory.Exists(_folder))
                return 0;
            int latest = 0;
            foreach (string file in Directory.GetFiles(_folder, "Report*.xml"))
            {
                int number;
                if (int.TryParse(Path.GetFileNameWithoutExtension(file).Substring("Report".Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number > latest)
                    latest = number;
            }
            return latest;
        }

        public XDocument Load(int number)
        {
            string content = string.Empty;
            // The conditions short-circuit, so decryption is tried only for a positive number
            // whose file exists. A false return from DecryptFileToString also gives null.
            if (number <= 0 || !File.Exists(PathOf(number)) || !Aes.DecryptFileToString(PathOf(number), ref content, Encoding.UTF8))
                return null;
            // XDocument.Parse throws if the decrypted text is not well-formed XML.
            return XDocument.Parse(content);
        }

        public void Save(int number, XDocument report)
        {
            Directory.CreateDirectory(_folder);
            string path = PathOf(number);
            // The plain XML is written first, and Aes.EncryptFile is then given the same path as
            // both input and output, matching the decryption that Load applies.
            File.WriteAllText(path, report.ToString(), Encoding.UTF8);
            Aes.EncryptFile(path, path, Encoding.UTF8);
        }

        public bool Delete(int number)
        {
            if (!File.Exists(PathOf(number)))
                return false;
            File.Delete(PathOf(number));
            return true;
        }

        public bool ExportToHtml(int number, string fileName)
        {
            XDocument report = Load(number);
            if (report == null)
                return false;

            StringBuilder html = new StringBuilder();
            html.Append("<html><head><meta charset=\"utf-8\"/><title>Report ").Append(number).Append("</title></head><body>");
            // A missing TimeStamp encodes to null, so the heading is left empty.
            html.Append("<h1>").Append(WebUtility.HtmlEncode((string)report.Root.Attribute("TimeStamp"))).Append("</h1>");
            // Categories appear in this fixed order and are matched as text against the Category
            // attribute, which ToElement writes from the FixType name. Items of any other category
            // are left out of the page.
            foreach (string category in new[] { "Performance", "SystemSettings", "Security" })
            {
                html.Append("<h2>").Append(category).Append("</h2><table>");
                foreach (XElement item in report.Root.Elements("Item").Where(i => (string)i.Attribute("Category") == category))
                {
                    html.Append("<tr><td>").Append(WebUtility.HtmlEncode((string)item.Attribute("TaskName")))
                        .Append("</td><td>").Append(WebUtility.HtmlEncode((string)item.Attribute("Result"))).Append("</td></tr>");
                }
                html.Append("</table>");
            }
            html.Append("</body></html>");

            // WriteAllText does not create folders, so the target folder is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            File.WriteAllText(fileName, html.ToString(), Encoding.UTF8);
            return true;
        }

        /// <summary>
        /// Each new item starts with Clicked set to false, and a null Link or LinkParam is stored
        /// as an empty string.
        /// </summary>
        public static XElement ToElement(OCCCheck check, CheckResult result)
        {
            return new XElement("Item",
                new XAttribute("Category", check.Category.ToString()),
                new XAttribute("TaskId", check.TaskId),
                new XAttribute("TaskName", check.TaskName),
                new XAttribute("HelpTopic", check.HelpTopic),
                new XAttribute("Link", check.Link ?? string.Empty),
                new XAttribute("LinkParam", check.LinkParam ?? string.Empty),
                new XAttribute("SortIndex", check.SortIndex),
                new XAttribute("Result", result.ToString()),
                new XAttribute("Clicked", false));
        }

        /// <summary>
        /// Reverses ToElement for the fields OCCItem takes; Category and Clicked are not copied.
        /// The int cast throws when SortIndex is missing, and Enum.Parse throws on a Result that is
        /// not a CheckResult name.
        /// </summary>
        public static OCCItem ToItem(XElement element)
        {
            return new OCCItem
            {
                TaskId = (string)element.Attribute("TaskId"),
                TaskName = (string)element.Attribute("TaskName"),
                HelpTopic = (string)element.Attribute("HelpTopic"),
                Link = (string)element.Attribute("Link"),
                LinkParam = (string)element.Attribute("LinkParam"),
                SortIndex = (int)element.Attribute("SortIndex"),
                Result = (CheckResult)Enum.Parse(typeof(CheckResult), (string)element.Attribute("Result")),
            };
        }
    }
}
