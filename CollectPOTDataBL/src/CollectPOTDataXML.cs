/*
 * Stores one record per power-on period in TimeRemain.xml under the program data folder, and later
 * replays those records as metrics items. The event-log collector calls SaveXMLFile for each
 * shutdown it pairs with a power-on, appending a TimeLength node that holds the period's start
 * date and its durations as hour:minute:second strings. WriteLogItem reads the root's first child
 * and turns each TimeLength into metric entries. Each entry spans from the record's start date to
 * an adjacent record's start date or the current time, and CultureTimeLength converts its duration
 * to seconds. The module's upload switch calls WriteLogItem and then DeleteXmlFile, so records are
 * cleared after each upload.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using WelbeLio.App;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio.APIs;
using WelbeLio.Metrics;
using MiteVel.Utilities.VCUtilities;
using System.Runtime.CompilerServices;
namespace CollectPOTDataBL
{
    public class CollectPOTDataXML
    {
        /// <summary>
        /// Held across calls. SaveXMLFile either reloads the existing file into it or rebuilds it,
        /// and replaces it with a fresh wrapper when the file fails to load.
        /// </summary>
        private XMLWrapper _xmlwrap = new XMLWrapper();

        /// <summary>
        /// Builds an empty document: a standalone utf-8 TimeNode root with a version attribute and
        /// one empty TimeInfo child, which is the first child WriteLogItem later reads. Returns
        /// false if any wrapper call throws.
        /// </summary>
        private bool CreateFile()
        {
            bool bResult = false;
            try
            {
                _xmlwrap.Clear();
                _xmlwrap.Tag = "TimeNode";
                _xmlwrap.Encoding = "utf-8";
                _xmlwrap.Standalone = true;
                _xmlwrap.AddAttribute("version", "1.0");
                _xmlwrap.NewChild("TimeInfo", "");
                _xmlwrap.FirstChild2();

                bResult = true;
            }
            catch
            {

            }
            return bResult;
        }

        /// <summary>
        /// Appends one power-on record and writes the whole document back. Durations arrive as
        /// hour:minute:second strings such as "02:05:09", and collectDate arrives as year/month/day
        /// hour:minute:second, which UploadList later parses. Returns true only when SaveXml
        /// reports success; any exception yields false.
        /// </summary>
        public bool SaveXMLFile(string collectDate, string awakeTime, string sleepTime, string csBy, string fastStartUpTime, string hibernateTime, string totalLength)
        {
            bool bResult = false;
            string pathFolder = VCPathManager.VCProgramDataPath;
            try
            {
                    if (!Directory.Exists(pathFolder))
                    {
                        Directory.CreateDirectory(pathFolder);
                    }
                    string filePath = Path.Combine(pathFolder, "TimeRemain.xml");
                    bool bCreateLog = true;
                    if (File.Exists(filePath))
                    {
                        // A file that exists but fails to load is deleted and its earlier records
                        // are lost. A new wrapper then gets the full CreateFile layout below.
                        if (!_xmlwrap.LoadXmlFile(filePath))
                        {
                            DeleteXmlFile();
                            _xmlwrap = new XMLWrapper();
                        }
                        else
                        {
                            bCreateLog = false;
                            // A loaded file without a TimeInfo node gets one added, so the new
                            // record goes under TimeInfo as it would in a freshly created file.
                            if (!_xmlwrap.FindChild2("TimeInfo"))
                            {
                                _xmlwrap.NewChild("TimeInfo", "");
                                _xmlwrap.FindChild2("TimeInfo");
                            }
                        }
                    }

                    if (bCreateLog)
                    {
                        this.CreateFile();
                    }

                    // The record is a TimeLength child added through NewChildToFirst, with
                    // StartUpDate on it and PowerOnTime and PowerOffTime children carrying the
                    // durations. UploadList reads these exact attribute names, so renaming one
                    // here breaks the upload.
                    _xmlwrap.NewChildToFirst("TimeLength", "");
                    _xmlwrap.FindChild2("TimeLength");
                    _xmlwrap.AddAttribute("StartUpDate", collectDate);
                    XMLWrapper xmWrap = _xmlwrap.NewChild("PowerOnTime", "");
                    xmWrap.FindChild2("PowerOnTime");
                    xmWrap.AddAttribute("AwakeTime", awakeTime);
                    xmWrap.AddAttribute("SleepTime", sleepTime);
                    xmWrap.AddAttribute("ConnectedStandBy", csBy);
                    xmWrap.AddAttribute("TotalLength", totalLength);

                    XMLWrapper xmWarpOff = _xmlwrap.NewChild("PowerOffTime", "");
                    xmWarpOff.FindChild2("PowerOffTime");
                    xmWarpOff.AddAttribute("FastStartUpTime", fastStartUpTime);
                    xmWarpOff.AddAttribute("HibernateTime", hibernateTime);

                    if (_xmlwrap.SaveXml(filePath))
                    {
                        bResult = true;
                    }
            }
            catch (Exception ex)
            {

            }
            return bResult;
        }

        /// <summary>
        /// Removes the shared file. A missing file or a failed delete is ignored, so callers get no
        /// signal either way.
        /// </summary>
        public void DeleteXmlFile()
        {
            try
            {
                string filename = Path.Combine(VCPathManager.VCProgramDataPath, "TimeRemain.xml");
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reads the file with XmlDocument rather than the wrapper and passes the root's first
        /// child to UploadList. Nothing happens when the file is absent or has no root, and load
        /// errors are swallowed.
        /// </summary>
        public void WriteLogItem()
        {
            try
            {
                string filename = Path.Combine(VCPathManager.VCProgramDataPath, "TimeRemain.xml");
                if (File.Exists(filename))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(filename);
                    XmlElement rootNode = xmlDoc.DocumentElement;
                    if (rootNode != null)
                    {
                        XmlNode xNode = rootNode.FirstChild;
                        UploadList(xNode);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logs the TimeLength records under TimeInfo, walking the children from last to first.
        /// Each record's period starts at its own StartUpDate and ends at the StartUpDate of the
        /// child just before it in document order. With children A, B and C: i = 0 pairs C with B,
        /// i = 1 pairs B with A, and i = 2 leaves A as the last node.
        /// </summary>
        private void UploadList(XmlNode node)
        {
            try
            {
                // Only a node named TimeInfo, in any letter case, is processed; any other first
                // child logs nothing.
                if (node.Name.ToUpperInvariant().Equals("TIMEINFO"))
                {
                    string oldNodeTime = string.Empty;
                    string newNodeTime = string.Empty;
                    // Every period is kept in local wall-clock ticks: the Utc copies below only
                    // relabel the local times that the file holds.
                    DateTime oldDt = DateTime.Now;
                    DateTime oldTime = DateTime.Now;
                    DateTime newDt = DateTime.Now;
                    DateTime newTime = DateTime.Now;
                    string buildVersion = MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.GetBuildVersion();
                    int childCount = node.ChildNodes.Count;
                    for (int i = 0; i < childCount; i++)
                    {
                        // A child without attributes keeps the previous iteration's start date. A
                        // child that has other attributes but no StartUpDate throws and ends the
                        // whole pass, while entries already logged stay logged.
                        XmlNode oldNode = node.ChildNodes[childCount - 1 - i];
                        if (oldNode.Attributes.Count != 0)
                        {
                             oldNodeTime = oldNode.Attributes["StartUpDate"].Value;
                             // Convert.ToDateTime parses with the current culture, so the stored
                             // year/month/day text must be readable in that culture or the pass
                             // ends in the catch.
                             oldDt = Convert.ToDateTime(oldNodeTime);
                            oldTime = new DateTime(oldDt.Year, oldDt.Month, oldDt.Day, oldDt.Hour, oldDt.Minute, oldDt.Second, DateTimeKind.Utc);
                        }

                        // The last node has no successor, so its period ends at the current local
                        // time.
                        if (i + 1 >= childCount)
                        {
                            newTime = DateTime.Now;
                        }
                        else
                        {
                            XmlNode newNode = node.ChildNodes[childCount - 2 - i];
                            if (newNode.Attributes.Count != 0)
                            {
                                 newNodeTime = newNode.Attributes["StartUpDate"].Value;
                                 newDt = Convert.ToDateTime(newNodeTime);
                                newTime = new DateTime(newDt.Year, newDt.Month, newDt.Day, newDt.Hour, newDt.Minute, newDt.Second, DateTimeKind.Utc);
                            }
                        }

                        // Walking stops at the first pair where the adjacent node's date is
                        // earlier than the current node's. On the final node newDt still holds the
                        // previous iteration's value, which is this node's own date, so the check
                        // passes. With a single child, the check compares against the Now taken
                        // before the loop.
                        if (newDt < oldDt)
                        {
                            break;
                        }

                        // The six entries share the application ID, the build version as area, the
                        // function, and the same start and end ticks. Only Action differs, and
                        // each Value is set below from the matching attribute.
                        BaseMetricEntry entryAwake =
                        new BaseMetricEntry
                        {
                            NewApplicationID = "VAIO Care",
                            Area = buildVersion,
                            Function = "CollectData",
                            Action = "AwakeTime",
                            AggregationType = AggregationType.None,
                            StartTicks = oldTime.Ticks,
                            EndTicks = newTime.Ticks,
                            ResolutionInSeconds = 2592000 //30 days
                        };
                        BaseMetricEntry entrySleep =
                        new BaseMetricEntry
                        {
                            NewApplicationID = "VAIO Care",
                            Area = buildVersion,
                            Function = "CollectData",
                            Action = "SleepTime",
                            AggregationType = AggregationType.None,
                            StartTicks = oldTime.Ticks,
                            EndTicks = newTime.Ticks,
                            ResolutionInSeconds = 2592000 //30 days
                        };
                        BaseMetricEntry entryCs =
                        new BaseMetricEntry
                        {
                            NewApplicationID = "VAIO Care",
                            Area = buildVersion,
                            Function = "CollectData",
                            Action = "ConnectedStandBy",
                            AggregationType = AggregationType.None,
                            StartTicks = oldTime.Ticks,
                            EndTicks = newTime.Ticks,
                            ResolutionInSeconds = 2592000 //30 days
                        };
                        BaseMetricEntry entryTotal =
                        new BaseMetricEntry
                        {
                            NewApplicationID = "VAIO Care",
                            Area = buildVersion,
                            Function = "CollectData",
                            Action = "TotalLength",
                            AggregationType = AggregationType.None,
                            StartTicks = oldTime.Ticks,
                            EndTicks = newTime.Ticks,
                            ResolutionInSeconds = 2592000 //30 days
                        };
                        BaseMetricEntry entryFast =
                        new BaseMetricEntry
                        {
                            NewApplicationID = "VAIO Care",
                            Area = buildVersion,
                            Function = "CollectData",
                            Action = "FastStartUpTime",
                            AggregationType = AggregationType.None,
                            StartTicks = oldTime.Ticks,
                            EndTicks = newTime.Ticks,
                            ResolutionInSeconds = 2592000 //30 days
                        };
                        BaseMetricEntry entryHibernate =
                        new BaseMetricEntry
                        {
                            NewApplicationID = "VAIO Care",
                            Area = buildVersion,
                            Function = "CollectData",
                            Action = "HibernateTime",
                            AggregationType = AggregationType.None,
                            StartTicks = oldTime.Ticks,
                            EndTicks = newTime.Ticks,
                            ResolutionInSeconds = 2592000 //30 days
                        };
                        bool needSkip = false;
                        foreach (XmlNode xn in oldNode.ChildNodes)
                        {
                            switch (xn.Name)
                            {
                                case "PowerOnTime":
                                    if (xn.Attributes.Count == 0)
                                    {
                                        continue;
                                    }
                                    // The skip flag is reset for each PowerOnTime node and checked
                                    // only after AwakeTime. A dash inside that value drops all
                                    // four power-on values for the node, while a dash in any of
                                    // the other three only logs that value as zero.
                                    needSkip = false;
                                    entryAwake.Value = CultureTimeLength(xn.Attributes["AwakeTime"].Value, ref needSkip);
                                    if (needSkip)
                                    {
                                        continue;
                                    }
                                    MetricsController.LogItem(entryAwake, false);
                                    entrySleep.Value = CultureTimeLength(xn.Attributes["SleepTime"].Value, ref needSkip);
                                    MetricsController.LogItem(entrySleep, false);
                                    entryCs.Value = CultureTimeLength(xn.Attributes["ConnectedStandBy"].Value, ref needSkip);
                                    MetricsController.LogItem(entryCs, false);
                                    entryTotal.Value = CultureTimeLength(xn.Attributes["TotalLength"].Value, ref needSkip);
                                    MetricsController.LogItem(entryTotal, false);
                                    break;
                                case "PowerOffTime":
                                    if (xn.Attributes.Count == 0)
                                    {
                                        break;
                                    }
                                    // PowerOffTime values are logged without consulting the skip
                                    // flag, so a dash in either one logs zero.
                                    entryFast.Value = CultureTimeLength(xn.Attributes["FastStartUpTime"].Value, ref needSkip);
                                    MetricsController.LogItem(entryFast, false);
                                    entryHibernate.Value = CultureTimeLength(xn.Attributes["HibernateTime"].Value, ref needSkip);
                                    MetricsController.LogItem(entryHibernate, false);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Converts an hour:minute:second string to total seconds, adding only the parts that parse
        /// as positive integers. "01:30:15" gives 3600 + 1800 + 15 = 5415, and "2:xx:05" gives 7200
        /// + 5 = 7205. Null or empty input gives 0 and leaves skip untouched.
        /// </summary>
        private int CultureTimeLength(string value, ref bool skip)
        {
            int iRes = 0;
            if (!string.IsNullOrEmpty(value))
            {
                // A dash after the first character sets skip and returns 0. A leading dash does
                // not set skip, and the resulting negative hour part is simply left out, so
                // "-01:30:00" gives 1800.
                if (value.IndexOf("-") > 0)
                {
                    skip = true;
                    return iRes;
                }

                string[] strTemp = value.Split(':');
                if (strTemp.Length != 0)
                {
                    int hour = 0;
                    int minute = 0;
                    int second = 0;

                    // Hours are not capped, so totals above a day convert as written: "30:00:00"
                    // gives 108000.
                    if (Int32.TryParse(strTemp[0], out hour))
                    {
                        if (hour > 0)
                        {
                            iRes = hour * 60 * 60;
                        }
                    }
                    if (strTemp.Length > 1 && Int32.TryParse(strTemp[1], out minute))
                    {
                        if (minute > 0)
                        {
                            iRes = iRes + minute * 60;
                        }
                    }
                    if (strTemp.Length > 2 && Int32.TryParse(strTemp[2], out second))
                    {
                        if (second > 0)
                        {
                            iRes = iRes + second;
                        }
                    }
                }
            }
            return iRes;
        }
    }
}
