/*
 * Records battery charge readings into an XML log and turns them into hourly series and summary
 * figures. SaveRSOC writes one timestamped record per battery at the front of its RsocInternal or
 * RsocExternal node, so each node runs newest first and is trimmed once it passes a cap.
 * GetRSOCDataInfo reads a node back in two steps: GetRSOCInfo keeps up to seven calendar days of
 * records, then ConvertPoint fills gaps with -1, pads back to midnight of the oldest day, reverses
 * to oldest first and keeps one point per hour. The ratio and status methods count values in that
 * hourly series. All methods share the xmlwrap cursor and the two list fields, and each
 * GetRSOCDataInfo call clears and refills those lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;
using MiteVel.Utilities.KeyUtilities;

namespace BatteryCheckBL
{
    public class RsocDataCollect
    {
        private const int RSOCNum = 1008;
        /// <summary>
        /// Source of live charge readings, the battery count and the BCF flags; ConvertPoint also
        /// asks it for the current charge when the newest hourly point is missing.
        /// </summary>
        private BatteryStatus batteryStatue = new BatteryStatus();
        /// <summary>
        /// Records parsed from the log by GetRSOCInfo, newest first; cleared at the start of each
        /// GetRSOCDataInfo call.
        /// </summary>
        private List<RSOCInfo> rsocInfoList = new List<RSOCInfo>();
        /// <summary>
        /// Charge series built by ConvertPoint, where -1 marks an hour with no reading.
        /// ConvertPoint points this field at a new list and GetRSOCDataInfo returns the field
        /// itself, so a list handed to a caller is cleared by the next GetRSOCDataInfo call.
        /// </summary>
        private List<double> rsocList = new List<double>();
        /// <summary>
        /// Fixed en-US culture used both to write and to parse dates, times and charges, so the log
        /// reads back the same whatever the machine's regional settings.
        /// </summary>
        private CultureInfo culture = new CultureInfo("en-US");
        /// <summary>
        /// Shared cursor over the log XML; each reader reloads the file into it, moves it down to a
        /// node and back with GetParent, so its position depends on the last method that used it.
        /// </summary>
        private XMLWrapper xmlwrap = new XMLWrapper();
        /// <summary>
        /// Record cap per battery node for SaveXMLFile; 2880 equals 4 readings per hour over 30
        /// days, which is what the constructor formula gives for 15 minutes.
        /// </summary>
        private int iMaxRSOCVluNum = 2880;
        /// <summary>
        /// Collection interval in minutes; the gap thresholds in IsInvalid and IsInShutdownPoint
        /// and the midnight padding are all measured in these units.
        /// </summary>
        private int collectIntervalMins = 15;     //default
        /// <summary>
        /// Readings per hour; ConvertPoint keeps every n-th point of the series to get one value
        /// per hour.
        /// </summary>
        private int collectNumInOneHour = 4;      //default

        public RsocDataCollect()
        {
            // The interval comes in milliseconds from the value attribute of the
            // RSOCCollectTimeInterval element in Configuration.xml. GetIntervalTime returns 0 when
            // that file is missing, and the 15-minute defaults above then stay; 600000 is used
            // only when the file exists but the element is absent or its value fails to convert.
            int intervalTime = GetIntervalTime("RSOCCollectTimeInterval", 600000);
            if (0 != intervalTime)
            {
                // Example: 600000 ms gives 6 readings per hour, a cap of 6 * 24 * 30 = 4320
                // records and a 10-minute interval. Integer division truncates, so an interval
                // over one hour gives 0 readings per hour.
                collectNumInOneHour = 3600000 / intervalTime;
                iMaxRSOCVluNum = collectNumInOneHour * 24 * 30;     //30days
                collectIntervalMins = (intervalTime / 60 / 1000);
            }
        }

        /// <summary>
        /// Get Battery User Mode
        /// </summary>
        /// <returns>
        /// BatteryUserType obj
        /// </returns>
        public BatteryUserType GetBatteryUserMode()
        {
            // Mobile mode is the result whenever the file is missing, no matching setting is
            // found, or any step throws.
            BatteryUserType batteryUser = BatteryUserType.MobileModeUser;
            try
            {
                string settingData = string.Empty;
                int findData = 0;
                // Settings profile file at a fixed path under ProgramData; if it is absent the
                // default is returned.
                if (File.Exists("C:\\ProgramData\\Sony Corporation\\PELVOVAN Control Center\\CurrentSettingProfileData.xml"))
                {
                    XMLWrapper xmlObj = new XMLWrapper();

                    xmlObj.LoadXmlFile("C:\\ProgramData\\Sony Corporation\\PELVOVAN Control Center\\CurrentSettingProfileData.xml");
                    for (int i = 0; i < xmlObj.NumChildren; i++)
                    {
                        XMLWrapper child = xmlObj.GetChild(i);

                        // Only children carrying this fixed ClassID are searched; the break below
                        // leaves only the inner loop, so a later matching child can overwrite
                        // settingData.
                        if (child.GetAttrValue("ClassID").Equals("F6C9FEA9-EAEB-492e-B2D0-6FB840C97866"))
                        {
                            for (int j = 0; j < child.NumChildren; j++)
                            {
                                XMLWrapper grandChild = child.GetChild(j);

                                if (grandChild.GetAttrValue("SettingID").Equals("1"))
                                {
                                    // Text of the SettingData child of the first grandchild whose
                                    // SettingID is 1.
                                    settingData = grandChild.GetChildContent("SettingData");
                                    break;
                                }
                            }
                        }

                    }

                    if (!string.IsNullOrEmpty(settingData))
                    {
                        // A non-numeric value throws here and the catch returns the mobile
                        // default.
                        findData = (int)int.Parse(settingData);

                    }

                    // Setting codes 32 and 16 map to AC mode; every other value, including 0 when
                    // nothing was found, maps to mobile mode.
                    if (findData == (int)32 || findData == (int)16)
                    {
                        batteryUser = BatteryUserType.ACModeUser;
                    }
                    else
                    {
                        batteryUser = BatteryUserType.MobileModeUser;
                    }


                }
            }
            catch (Exception)
            {
            }

            return batteryUser;
        }

        /// <summary>
        /// Get RSOC data info
        /// </summary>
        /// <param name="battType"></param>
        /// <returns></returns>
        public List<double> GetRSOCDataInfo(BatteryType battType)
        {
            // Both lists are cleared first, so a type that is neither Internal nor External
            // returns an empty list.
            rsocInfoList.Clear();
            rsocList.Clear();

            /* get data from log file*/
            if (battType == BatteryType.Internal)
            {
                // GetRSOCInfo fills rsocInfoList from the log; ConvertPoint then builds the hourly
                // series into rsocList.
                GetRSOCInfo("RsocInternal");
                ConvertPoint(battType);
            }
            else if (battType == BatteryType.External)
            {
                GetRSOCInfo("RsocExternal");
                ConvertPoint(battType);
            }

            return rsocList;
        }

        /// <summary>
        /// Get The First Node Date
        /// </summary>
        /// <param name="battType">Battery type</param>
        /// <returns>The value</returns>
        public string GetFirstNodeDate(BatteryType battType)
        {
            DateTime dt = DateTime.Now;
            // Today's date in the log's yyyy/MM/dd form is returned when the file or node is
            // missing.
            string tempLastDate = string.Format(culture, "{0:D4}/{1:D2}/{2:D2}", dt.Year, dt.Month, dt.Day);
            string rsocNode = string.Empty;
            string xmlFile = VCPathManager.RSOCLogFile;

            // Any type other than Internal reads the external node.
            if (battType == BatteryType.Internal)
            {
                rsocNode = "RsocInternal";
            }
            else
            {
                rsocNode = "RsocExternal";
            }

            if (File.Exists(xmlFile))
            {
                xmlwrap.Clear();
                xmlwrap.LoadXmlFile(xmlFile);
                // Both FindChild2 calls must succeed, moving the cursor from the root to RSOC and
                // then to the battery node.
                if (xmlwrap.FindChild2("RSOC") && xmlwrap.FindChild2(rsocNode))   //RootNode->RSOC
                {
                    // Child 0 is the newest record, because SaveXMLFile inserts each reading at
                    // the front.
                    xmlwrap.GetChild2(0);       //RootNode->RSOC->RsocInternal->RsocInfo(first Node)
                    tempLastDate = xmlwrap.GetAttrValue("Date");
                }

            }

            return tempLastDate;
        }

        /// <summary>
        /// Get the last node date.
        /// </summary>
        /// <returns></returns>
        public string GetLastNodeDate(BatteryType battType)
        {
            string tempLastDate = string.Empty;
            string rsocNode = string.Empty;
            string xmlFile = VCPathManager.RSOCLogFile;
            DateTime dt = DateTime.Now;
            tempLastDate = string.Format(culture, "{0:D4}/{1:D2}/{2:D2}", dt.Year, dt.Month, dt.Day);

            if (battType == BatteryType.Internal)
            {
                rsocNode = "RsocInternal";
            }
            else
            {
                rsocNode = "RsocExternal";
            }

            if (File.Exists(xmlFile))
            {
                xmlwrap.Clear();
                xmlwrap.LoadXmlFile(xmlFile);
                if (xmlwrap.FindChild2("RSOC") && xmlwrap.FindChild2(rsocNode))   //RootNode->RSOC
                {
                    // Scans every record; as records run newest first, each one still within seven
                    // days of the newest overwrites tempLastDate, so the result is the oldest date
                    // inside that window.
                    int rsocNumChd = xmlwrap.NumChildren;
                    RSOCInfo rsocInfoObj = null;
                    string firDate = string.Empty;
                    string firTime = string.Empty;

                    for (int i = 0; i < rsocNumChd; i++)
                    {
                        rsocInfoObj = new RSOCInfo();
                        xmlwrap.GetChild2(i);   //RootNode->RSOC->RsocInternal->RsocInfo
                        rsocInfoObj.Date = xmlwrap.GetAttrValue("Date");
                        rsocInfoObj.Time = xmlwrap.GetAttrValue("Time");
                        // The first record read, the newest, is the reference for the seven-day
                        // window.
                        if (0 == i)
                        {
                            firDate = rsocInfoObj.Date;
                            firTime = rsocInfoObj.Time;
                        }

                        if (IsInOneWeekNode(firDate, firTime, rsocInfoObj.Date, rsocInfoObj.Time))
                        {
                            tempLastDate = rsocInfoObj.Date;
                        }
                        // Returns the cursor to the battery node so the next GetChild2(i) picks a
                        // sibling.
                        xmlwrap = xmlwrap.GetParent();
                    }
                }

            }

            return tempLastDate;
        }
        #region private function

        /// <summary>
        /// Get RSOC info from log file
        /// </summary>
        /// <param name="parentNode">RsocInternal or RsocExternal</param>
        /// <returns></returns>
        private bool GetRSOCInfo(string parentNode)
        {
            // Stays false unless at least one record after the first is processed inside the
            // window; GetRSOCDataInfo does not read this value.
            bool bflag = false;

            try
            {
                string firstNodeDate = string.Empty;
                string firstNodeTime = string.Empty;
                string rsocStr = string.Empty;
                string xmlFile = VCPathManager.RSOCLogFile;

                RSOCInfo tempRsocInfo = null;
                RSOCInfo tempPreRsocInfo = new RSOCInfo();
                if (File.Exists(xmlFile))
                {
                    xmlwrap.Clear();
                    xmlwrap.LoadXmlFile(xmlFile);
                }

                if (xmlwrap.FindChild2("RSOC") && xmlwrap.FindChild2(parentNode))   //RootNode->RSOC
                {
                    //first node
                    if (0 < xmlwrap.NumChildren)
                    {
                        xmlwrap.GetChild2(0);       //RootNode->RSOC->RsocInternal->RsocInfo(first Node)
                        firstNodeDate = xmlwrap.GetAttrValue("Date");
                        firstNodeTime = xmlwrap.GetAttrValue("Time");
                        tempPreRsocInfo.Date = xmlwrap.GetAttrValue("Date");
                        tempPreRsocInfo.Time = xmlwrap.GetAttrValue("Time");
                        rsocStr = xmlwrap.GetAttrValue("Charge");

                        double charge = 0;
                        if (!string.IsNullOrEmpty(rsocStr))
                        {
                            // Parsed with the en-US culture to match how SaveRSOC wrote it; a
                            // malformed value throws and the outer catch ends the read with
                            // whatever records were collected so far.
                            charge = double.Parse(rsocStr, culture);
                        }
                        tempPreRsocInfo.RSOC = charge;

                        RSOCInfo tempinfo = new RSOCInfo();
                        tempinfo.Date = xmlwrap.GetAttrValue("Date");
                        tempinfo.Time = xmlwrap.GetAttrValue("Time");
                        tempinfo.RSOC = charge;

                        // Charges above 100 are dropped.
                        if (100 >= tempinfo.RSOC)
                        {
                            rsocInfoList.Add(tempinfo);
                        }
                        xmlwrap = xmlwrap.GetParent();
                    }

                    // Walks older records until the first one dated seven or more days before the
                    // newest.
                    for (int i = 1; i < xmlwrap.NumChildren; i++)
                    {
                        tempRsocInfo = new RSOCInfo();
                        xmlwrap.GetChild2(i);       //RootNode->RSOC->RsocInternal->RsocInfo
                        tempRsocInfo.Date = xmlwrap.GetAttrValue("Date");
                        tempRsocInfo.Time = xmlwrap.GetAttrValue("Time");
                        rsocStr = xmlwrap.GetAttrValue("Charge");

                        // A record without a Charge attribute keeps RSOC 0.
                        if (!string.IsNullOrEmpty(rsocStr))
                        {
                            tempRsocInfo.RSOC = double.Parse(rsocStr, culture);
                        }

                        if (!IsInOneWeekNode(firstNodeDate, firstNodeTime, tempRsocInfo.Date, tempRsocInfo.Time))
                        {
                            break;
                        }

                        // A record is kept only if it lies more than collectIntervalMins - 1
                        // minutes before the last kept record and its charge is at most 100;
                        // tempPreRsocInfo moves only when a record is kept, so gaps are measured
                        // from the last kept record, not the last one read.
                        if (!IsInvalid(tempPreRsocInfo.Date, tempPreRsocInfo.Time, tempRsocInfo.Date, tempRsocInfo.Time) && 100 >= tempRsocInfo.RSOC)
                        {
                            rsocInfoList.Add(tempRsocInfo);

                            tempPreRsocInfo.Date = tempRsocInfo.Date;
                            tempPreRsocInfo.Time = tempRsocInfo.Time;
                            tempPreRsocInfo.RSOC = tempRsocInfo.RSOC;
                        }

                        xmlwrap = xmlwrap.GetParent();
                        bflag = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return bflag;
        }

        /// <summary>
        /// Check whether in the first range.
        /// </summary>
        /// <param name="firstDate">First node date</param>
        /// <param name="firstTime">First node time</param>
        /// <param name="currentDate">Current node date</param>
        /// <param name="currentTime">Current node time</param>
        /// <returns>
        /// True: in the first range
        /// False:not
        /// </returns>
        private bool IsInOneWeekNode(string firstDate, string firstTime, string currentDate, string currentTime)
        {
            bool bselect = false;

            try
            {
                // Only the dates are compared; the time arguments are not read. A record dated 6
                // days before the newest passes, 7 days fails, and a later date passes too. A
                // parse failure returns false, which ends the caller's loop.
                if ((DateTime.ParseExact(firstDate, "yyyy/MM/dd", culture) - DateTime.ParseExact(currentDate, "yyyy/MM/dd", culture)).Days < 7)
                {
                    bselect = true;
                }
            }
            catch { }


            return bselect;
        }

        private bool IsInOneDayNode(string firstDate, string firstTime, string currentDate, string currentTime)
        {
            bool bselect = false;

            try
            {
                // Same test with a one-day limit, so only records on the same date as the first,
                // or a later one, pass.
                if ((DateTime.ParseExact(firstDate, "yyyy/MM/dd", culture) - DateTime.ParseExact(currentDate, "yyyy/MM/dd", culture)).Days < 1)
                {
                    bselect = true;
                }
            }
            catch { }


            return bselect;
        }

        /// <summary>
        /// Convert rsocInfoList to rsocList by time interval 
        /// </summary>
        /// <returns>True if success</returns>
        private bool ConvertPoint(BatteryType battType)
        {
            bool flag = false;
            // An empty record list leaves rsocList empty and returns false.
            if (rsocInfoList.Count > 0)
            {
                //get last node
                string lastNodeDate = rsocInfoList[rsocInfoList.Count - 1].Date;
                string lastNodeTime = rsocInfoList[rsocInfoList.Count - 1].Time;

                // Newest reading first; the series is built backwards in time until the reverse
                // below.
                rsocList.Add(rsocInfoList[0].RSOC);
                int shutDownPoint = 0;
                int j;
                for (j = 1; j < rsocInfoList.Count; j++)
                {
                    // IsInShutdownPoint gives how many intervals separate the pair: 1 adds the
                    // reading directly, n above 1 adds n - 1 placeholders of -1 and then the
                    // reading, and 0 adds nothing for that record. Example with 15 minutes: a
                    // 45-minute gap gives 3, so -1, -1, value.
                    shutDownPoint = IsInShutdownPoint(rsocInfoList[j - 1].Date, rsocInfoList[j - 1].Time, rsocInfoList[j].Date, rsocInfoList[j].Time);
                    if (1 == shutDownPoint)
                    {
                        rsocList.Add(rsocInfoList[j].RSOC);
                    }
                    else
                    {
                        // interval is 15mins then shutdown point counts = timeInterval min/15
                        for (int count = 0; count < shutDownPoint; count++)
                        {
                            if (count == (shutDownPoint - 1))
                            {
                                rsocList.Add(rsocInfoList[j].RSOC);
                            }
                            else
                            {
                                rsocList.Add(-1);
                            }
                        }
                    }

                }

                int cnt = 0;
                // Counts intervals from midnight of the oldest record's day up to that record.
                // Example with 15 minutes: a record at 01:00 gives 60 / 15 + 1 = 5 placeholders; a
                // record at exactly 00:00:00 gives 0.
                cnt = GetIntervalCountOfLastDay(lastNodeDate, lastNodeTime, lastNodeDate, "00:00:00");
                for (int i = 0; i < cnt; i++)
                {
                    rsocList.Add(-1);
                }

                //uesd to draw GUI
                rsocList.Reverse();
                List<double> tempList = new List<double>();
                int k;
                for (k = 0; k < rsocList.Count; k++)
                {
                    // Keeps indices 0, n, 2n and so on, where n is readings per hour, giving one
                    // point per hour; with 15 minutes that is indices 0, 4, 8.
                    if (collectNumInOneHour >= 1 && k % collectNumInOneHour == 0)
                    {
                        tempList.Add(rsocList[k]);
                    }
                }

                int len = tempList.Count;
                // tempList is empty here when the interval is over one hour, because then no
                // point is kept.
                if (tempList.Count > 0 && tempList.Last() == -1)
                {
                    // Reached only when the newest hourly point is -1; it is then replaced by a
                    // live reading for battType or by the latest real value.
                    Dictionary<BatteryType, double> rsocDict = new Dictionary<BatteryType, double>();
                    rsocDict = batteryStatue.GetEstimatedChargeRemaining();
                    if(rsocDict.Count>0)
                    {
                        foreach (KeyValuePair<BatteryType, double> kvp in rsocDict)
                        {
                            // Each dictionary entry replaces the last element in turn, so with
                            // several entries the value written by the last one enumerated
                            // remains. For another battery type the replacement is the last value
                            // that is not -1, which may be one just written by an earlier entry.
                            if(kvp.Key==battType)
                            {
                                tempList.RemoveAt(len - 1);
                                tempList.Add(kvp.Value);
                            }
                            else
                            {
                                List<double> tempList2 = tempList.Where(e => e != -1).ToList();
                                if (tempList2.Count>0)
                                {
                                    tempList.RemoveAt(len - 1);
                                    tempList.Add(tempList2.Last());
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without live readings the latest real value fills the slot; if every
                        // point is -1 the slot stays -1.
                        List<double> tempList2 = tempList.Where(e => e != -1).ToList();
                        if (tempList2.Count > 0)
                        {
                            tempList.RemoveAt(len - 1);
                            tempList.Add(tempList2.Last());
                        }
                    }
                }

                rsocList.Clear();
                // The field now refers to the downsampled list, which GetRSOCDataInfo returns.
                rsocList = tempList;
                flag = true;

                return flag;
            }

            return flag;
        }

        /// <summary>
        /// Returns how many placeholder intervals lie between cmpDate cmpTime and the last node's
        /// timestamp.
        /// </summary>
        private int GetIntervalCountOfLastDay(string lastNodeDate, string lastNodeTime, string cmpDate, string cmpTime)
        {
            int cnt = 0;

            try
            {
                string strlastNode = string.Format("{0} {1}", lastNodeDate, lastNodeTime);
                string strcmpNode = string.Format("{0} {1}", cmpDate, cmpTime);

                // Parsed with the en-US culture, matching the yyyy/MM/dd HH:mm:ss text written by
                // SaveRSOC.
                DateTime dtlastNode = DateTime.Parse(strlastNode, culture);
                DateTime dtcmpNode = DateTime.Parse(strcmpNode, culture);

                double timeSp = (dtlastNode - dtcmpNode).TotalMinutes;
                // A reading exactly at midnight needs no padding; otherwise the count is the
                // truncated number of intervals plus one. A parse failure returns 0.
                if (timeSp == 0)
                {
                    cnt = 0;
                }
                else
                {
                    cnt = (int)(timeSp / collectIntervalMins) + 1;
                }



            }
            catch
            {
            }


            return cnt;
        }

        /// <summary>
        /// Check whether the second record lies too close to the first one.
        /// </summary>
        /// <param name="firDate">first time Date</param>
        /// <param name="firTime">first time Time</param>
        /// <param name="secDate">secend time Date</param>
        /// <param name="secTime">secend time Time</param>
        /// <returns>
        ///       true: invalid
        ///       false: valid;
        /// </returns>
        private bool IsInvalid(string firDate, string firTime, string secDate, string secTime)
        {
            bool bflag = false;

            try
            {
                string tempfirDate = string.Format("{0} {1}", firDate, firTime);
                string tempsecDate = string.Format("{0} {1}", secDate, secTime);
                DateTime tempfir = DateTime.Parse(tempfirDate, culture);
                DateTime tempsec = DateTime.Parse(tempsecDate, culture);

                // Positive when the second record is older, as records are read newest first.
                double timeSp = (tempfir - tempsec).TotalMinutes;

                // Example with 15 minutes: a gap of 14 minutes or less, including any negative
                // gap, is too close; 14.5 minutes passes. A parse failure counts as valid.
                if ((collectIntervalMins - 1) >= timeSp)
                {
                    bflag = true;
                }

            }
            catch
            {
            }


            return bflag;
        }

        /// <summary>
        /// Judge whether is in shutdown point.
        /// </summary>
        /// <param name="firDate">前一个时间result Date</param>
        /// <param name="firTime">前一个时间result Time</param>
        /// <param name="secDate">后一个时间result Date</param>
        /// <param name="secTime">后一个时间result Time</param>
        /// <returns>
        /// 0:error
        /// 1:normal
        /// n:shutdown point number.
        /// </returns>
        private int IsInShutdownPoint(string firDate, string firTime, string secDate, string secTime)
        {
            int timeCount = 0;
            try
            {
                string tempfirDate = string.Format("{0} {1}", firDate, firTime);
                string tempsecDate = string.Format("{0} {1}", secDate, secTime);
                DateTime tempfir = DateTime.Parse(tempfirDate, culture);
                DateTime tempsec = DateTime.Parse(tempsecDate, culture);

                // Gap in minutes from the older record to the newer one.
                double timeSp = (tempfir - tempsec).TotalMinutes;
                // Example with 15 minutes: gaps above 28 give the interval count rounded up, so 30
                // gives 2 and 50 gives 3.33 truncated to 3 plus 1 = 4; gaps above 14 up to 28 give
                // 1; 14 or less, or a parse failure, give 0.
                if (((2 * collectIntervalMins) - 2) < timeSp)
                {
                    if (0 == timeSp % collectIntervalMins)
                    {
                        timeCount = (int)(timeSp / collectIntervalMins);

                    }
                    else
                    {
                        timeCount = (int)(timeSp / collectIntervalMins) + 1;
                    }
                }
                else if ((collectIntervalMins - 1) < timeSp)
                {
                    timeCount = 1;
                }



            }
            catch (Exception)
            {
            }


            return timeCount;
        }
        #endregion

        /// <summary>
        /// Calculate high rsoc ratio of battery type
        /// </summary>
        /// <param name="battType">battery type</param>
        /// <returns>high ratio</returns>
        public int GetHighRSOCRatio(BatteryType battType)
        {
            int mulResult = 0;
            int highRSOCNum = 0;
            int totalRSOCNum = 0;
            // Rebuilds rsocList for this battery type before counting.
            GetRSOCDataInfo(battType);
            // Placeholders of -1 never exceed 80, so both counts cover real readings only.
            List<double> tempList = rsocList.Where(e => e > 80).ToList();
            highRSOCNum = tempList.Count;
            tempList.Clear();
            tempList = rsocList.Where(e => e != -1).ToList();
            totalRSOCNum = tempList.Count;
            if (totalRSOCNum != 0)
            {
                // Integer percentage, truncated. Example: 18 of 24 readings above 80 gives 1800 /
                // 24 = 75; no real readings gives 0.
                mulResult = ((100 * highRSOCNum / totalRSOCNum));
            }
            return mulResult;
        }

        /// <summary>
        /// Calculate high rsoc status of battery type.
        /// </summary>
        /// <param name="battType">battery type</param>
        /// <returns>high status</returns>
        private int GetHighRSOCStatus(BatteryType battType)
        {
            int statusResult = 0;
            GetRSOCDataInfo(battType);
            int highNum = 0;
            int chargeNum = 0;
            int totalNum = 0;
            List<double> tempList = rsocList.Where(e => e != -1).ToList();
            totalNum = tempList.Count;
            // IsEnableBCF takes precedence and gives 1 regardless of the readings.
            if (batteryStatue.IsEnableBCF())
            {
                statusResult = 1;               
            }
            else if (0 < totalNum)
            {
                List<double> tempList2 = tempList.Where(e => e > 80).ToList();
                highNum = tempList2.Count;

                tempList2.Clear();
                tempList2 = tempList.Where(e => e == 100).ToList();
                chargeNum = tempList2.Count;

                // Gives 2 when every real reading is exactly 100, checked before the majority
                // test; 3 when more than half exceed 80, with integer halving so 5 readings need
                // at least 3; 0 otherwise.
                if (chargeNum == totalNum)
                {
                    statusResult = 2;
                }
                else if (highNum > totalNum / 2)
                {
                    statusResult = 3;
                }
            }          

            return statusResult;
        }

        /// <summary>
        /// Get And Save RSOC
        /// </summary>
        /// <returns></returns>
        public bool SaveRSOC()
        {
            bool collectFlag = false;
            Dictionary<BatteryType, double> tempRSOC = new Dictionary<BatteryType, double>();
            try
            {
                /*BCF support*/
                if (batteryStatue.IsSupportBCF())
                {
                    // Reached only when IsSupportBCF is true; otherwise nothing is saved and false
                    // is returned.
                    tempRSOC = batteryStatue.GetEstimatedChargeRemaining();
                    int batteryDriverNum = 0;
                    batteryStatue.GetBatteryDriverNum(ref batteryDriverNum);
                    DateTime dt = DateTime.Now;
                    // Date and time use the same yyyy/MM/dd and HH:mm:ss forms that the readers
                    // parse.
                    string time = string.Format(culture, "{0:D4}/{1:D2}/{2:D2}", dt.Year, dt.Month, dt.Day);
                    string hor = string.Format(culture, "{0:D2}:{1:D2}:{2:D2}", dt.Hour, dt.Minute, dt.Second);

                    if (batteryStatue.IsBatteryExist() && tempRSOC.Count > 0)
                    {          
                        // With one battery every reading goes to the internal node whatever its
                        // key, each through its own SaveXMLFile call.
                        if (1 == batteryDriverNum)
                        {
                            foreach (KeyValuePair<BatteryType, double> kvp in tempRSOC)
                            {
                                SaveXMLFile("RsocInternal", time, hor, kvp.Value.ToString(culture));
                                collectFlag = true;
                            }
                        }                           

                        // With two batteries, readings go to the node matching their key; any
                        // other battery count saves nothing. The flag reports that a save was
                        // attempted, as SaveXMLFile's result is not read.
                        if (2 == batteryDriverNum)
                        {
                            foreach (KeyValuePair<BatteryType, double> kvp in tempRSOC)
                            {
                                if (kvp.Key == BatteryType.Internal)
                                {
                                    SaveXMLFile("RsocInternal", time, hor, kvp.Value.ToString(culture));
                                }
                                if (kvp.Key == BatteryType.External)
                                {
                                    SaveXMLFile("RsocExternal", time, hor, kvp.Value.ToString(culture));
                                }
                            }

                            collectFlag = true;
                        }
                    }
                }
            }
            catch
            {
            }

            return collectFlag;
        }

        /// <summary>
        /// Save Rsoc information to log file.
        /// </summary>
        /// <param name="nodeName">RsocInternal or RsocExternal</param>
        /// <param name="collectDate">collect date</param>
        /// <param name="collectTime">collect time</param>
        /// <param name="rsoc">charge vlaue</param>
        /// <returns>
        /// True if the file was saved
        /// </returns>
        private bool SaveXMLFile(string nodeName, string collectDate, string collectTime, string rsoc)
        {
            bool bflag = false;

            string xmlFile = VCPathManager.RSOCLogFile;
            if (File.Exists(xmlFile))
            {
                xmlwrap.LoadXmlFile(xmlFile);
                // Creates the RSOC node with app name and version attributes if the file lacks it,
                // then the battery node; FindChild2 after each NewChild moves the cursor into the
                // new node.
                if (!xmlwrap.FindChild2("RSOC"))          //RsocInternal RSOC
                {
                    xmlwrap.NewChild("RSOC", "");
                    xmlwrap.FindChild2("RSOC");

                    string strVer = VCPathManager.GetVersion();
                    xmlwrap.AddAttribute("appName", "PELVOVAN Care");
                    xmlwrap.AddAttribute("version", strVer);
                }

                if (!xmlwrap.FindChild2(nodeName))          //RsocInternal RSOC
                {
                    xmlwrap.NewChild(nodeName, "");
                    xmlwrap.FindChild2(nodeName);
                }

                // Deletes the last child, the oldest record, when the node holds more than the
                // cap; one deletion per save, so once full the node holds cap + 1 records after
                // the new one is added. Example with 2880: 2881 before a save becomes 2880, then
                // 2881.
                if (iMaxRSOCVluNum < xmlwrap.NumChildren)
                {
                    xmlwrap.DeleteCurrentNodeLastChild();
                }


            }
            else
            {
                // For a new file, CreateFile leaves the cursor on RSOC, so the battery node is
                // created beneath it.
                if (CreateFile())
                {
                    xmlwrap.NewChild(nodeName, "");
                    xmlwrap.FindChild2(nodeName);
                }
            }

            // Inserting at the front keeps each node newest first, which the readers rely on for
            // child 0 and which makes the trimmed last child the oldest.
            xmlwrap.NewChildToFirst("RsocInfo", "");
            xmlwrap.FindChild2("RsocInfo");        //RsocInternal RSOC date time rsoc
            xmlwrap.AddAttribute("Date", collectDate);
            xmlwrap.AddAttribute("Time", collectTime);
            xmlwrap.AddAttribute("Charge", rsoc);

            // Returns true only if SaveXml reports success; exceptions are not caught here and
            // reach SaveRSOC's catch.
            if (xmlwrap.SaveXml(xmlFile))
            {
                bflag = true;
            }

            return bflag;
        }

        /// <summary>
        /// Craete new file
        /// </summary>
        /// <returns></returns>
        private bool CreateFile()
        {
            bool bflag = false;
            try
            {
                string strVer = VCPathManager.GetVersion();
                xmlwrap.Clear();
                // Builds an empty document with a RootNode root carrying version 1.0, then an RSOC
                // child with app name and application version attributes.
                xmlwrap.Tag = "RootNode";
                xmlwrap.Encoding = "utf-8";
                xmlwrap.Standalone = true;
                xmlwrap.AddAttribute("version", "1.0");

                xmlwrap.NewChild("RSOC", "");
                // Moves the cursor onto RSOC so the attributes and the caller's next child go
                // there.
                xmlwrap.FirstChild2();
                xmlwrap.AddAttribute("appName", "PELVOVAN Care");
                xmlwrap.AddAttribute("version", strVer);
                bflag = true;
            }
            catch { }
            return bflag;
        }

        /// <summary>
        /// Update OCC Report.
        /// </summary>
        /// <returns>true:success
        ///          false:fail
        /// </returns>
        private bool UpdateOCCReport()
        {
            bool bflag = false;

            return bflag;

        }


        /// <summary>
        /// Returns the configured interval in milliseconds; any exception gives defaultValue.
        /// </summary>
        private int GetIntervalTime(string nodeName, int defaultValue)
        {
            int timeInterval = 0;
            try
            {

                // Configuration.xml is looked up in the application's base directory.
                string strFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Configuration.xml";

                if (!string.IsNullOrEmpty(strFile) && File.Exists(strFile) && !string.IsNullOrEmpty(nodeName))
                {
                    // Without the file the result is 0, not defaultValue; the constructor then
                    // keeps its built-in defaults.
                    timeInterval = ParseXML(strFile, nodeName, defaultValue);
                }
            }
            catch
            {
                timeInterval = defaultValue;
            }

            return timeInterval;
        }

        private int ParseXML(string fileName, string nodeName, int defaultValue)
        {
            int timeInterval = 0;

            try
            {
                XmlDocument doc = new XmlDocument();
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    try
                    {
                        XmlNode curNode = null;
                        XmlNode parentNode = null;

                        doc.Load(fileName);
                        parentNode = doc.DocumentElement;
                        curNode = parentNode.FirstChild;
                        bool isFind = false;

                        // Steps through the root element's direct children looking for one named
                        // nodeName; names are compared case-sensitively.
                        for (int i = 0; i < parentNode.ChildNodes.Count; i++)
                        {
                            if (curNode != null)
                            {
                                if (curNode.Name.Equals(nodeName))
                                {
                                    isFind = true;
                                    break;
                                }
                                else if (curNode.NextSibling != null)
                                {
                                   curNode = curNode.NextSibling;
                                }
                            }
                        }

                        // Returns the integer in the value attribute; a matching element without
                        // that attribute gives 0, and a value that fails to convert gives
                        // defaultValue through the catch.
                        if (isFind && curNode != null && null != curNode.Attributes)
                        {
                            XmlAttribute tempAtribute = curNode.Attributes["value"];
                            if (tempAtribute != null)
                            {
                                string strTime = tempAtribute.Value;
                                timeInterval = Convert.ToInt32(strTime);
                            }
                        }
                        else
                        {
                            timeInterval = defaultValue;
                        }
                    }
                    catch (Exception)
                    {
                        timeInterval = defaultValue;
                    }
                }
            }
            catch 
            {
                timeInterval = defaultValue;
            }

            return timeInterval;
        }


    }

    /// <summary>
    /// One log record as read back from the XML: Date and Time hold the strings SaveRSOC writes,
    /// and RSOC holds the charge, 0 when the Charge attribute is missing.
    /// </summary>
    public class RSOCInfo
    {
        public string Date { get; set; }
        public string Time { get; set; }
        public double RSOC { get; set; }
    }

}
