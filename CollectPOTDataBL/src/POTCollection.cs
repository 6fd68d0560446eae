using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Management;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using System.Runtime.CompilerServices;


namespace CollectPOTDataBL
{
    /// <summary>
    /// Pairs shutdown (event 13) and startup (event 12) records from the System log, subtracts
    /// sleep, hibernate, fast startup and standby periods, and saves each session to XML.
    /// </summary>
    public class POTCollection
    {

        /// <summary>
        /// DetailsNumber is the sleep kind used by CalculateSleepTime: 4 sleep, 5 hibernate, 6 fast
        /// startup, 7 connected standby.
        /// </summary>
        public struct EventLogInfo
        {
            public string EventCode;
            public string DetailsNumber;
            public string CurRecordNumber;
            public DateTime InfoTime;
        }

        private List<EventLogInfo> _powerOnTimeList = new List<EventLogInfo>();
        private List<EventLogInfo> _shutDownTimeList = new List<EventLogInfo>();
        private CollectPOTDataXML _saveDataToXML=new CollectPOTDataXML();
        private Thread _potCollection;
        #region Private Func

        /// <summary>
        /// _lastNodeToCollected is the newest shutdown record number from this run.
        /// _lastNodeHasCollected is the number stored in the registry by the previous run.
        /// </summary>
        private string _lastNodeToCollected = string.Empty;
        private string _lastNodeHasCollected = string.Empty;
        /// <summary>
        /// Add Item To List
        /// </summary>
        /// <param name="recordNum">record number of event log</param>
        /// <param name="detailsNumber">characteristic number of event log</param>
        /// <param name="createTime">the time that the event log was writen</param>
        /// <param name="classification">divide informative type</param>
        private void AddItemToList(string recordNum, string detailsNumber, string createTime, int classification)
        {
            try
            {
                EventLogInfo itemInfo = new EventLogInfo();

                System.Globalization.CultureInfo usDtfi = new System.Globalization.CultureInfo("en-US");
                // The time comes from InsertMark in ISO form, and en-US parsing keeps it
                // independent of the machine culture.
                DateTime pt = DateTime.Parse(createTime, usDtfi);
                itemInfo.CurRecordNumber = recordNum;
                itemInfo.DetailsNumber = detailsNumber;
                itemInfo.InfoTime = pt;
                switch (classification)
                {
                    case 0:
                        _shutDownTimeList.Add(itemInfo);
                        break;
                    case 1:
                        _powerOnTimeList.Add(itemInfo);
                        break;
                    default:
                        break;

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// determine whether operation system is Win8 or later
        /// </summary>
        /// <returns></returns>
        static bool IsOSWin8()
        {
            // judege whether it is version of win8 or later
            Version Win81Version = new Version();
            Version Win8Version = new Version();

            try
            {
                OperatingSystem osInfo = Environment.OSVersion;
                string strVersion = osInfo.Version.Major.ToString() + "." + osInfo.Version.Minor.ToString();
                Win81Version = new Version(strVersion);
                Win8Version = new Version("6.2");
            }
            catch (Exception ex)
            {
            }

            // If reading the OS version fails, both values stay at the default Version, so the
            // check passes and Windows 8 or later is assumed.
            if (Win81Version >= Win8Version)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Calculate the time length between two different time
        /// </summary>
        /// <param name="sourseTime">DateTime</param>
        /// <param name="targetTime">DateTime</param>
        /// <returns>time length</returns>
        private TimeSpan CalculateLength(DateTime sourseTime, DateTime targetTime)
        {
            // The first argument is the later time, so the result is positive when arguments are
            // passed in that order.
            return sourseTime - targetTime;
        }

        /// <summary>
        /// Determine whether registry of "LastRecordNumber" value is exist
        /// </summary>
        /// <returns>exist:true; noExist:false</returns>
        private bool IsLastRecordNumberExistReg()
        {
            bool regResult = false;
            Microsoft.Win32.RegistryKey regSubKey = null;

            try
            {
                regSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Sony Corporation\\VAIO Care");
                if (regSubKey != null)
                {
                    // A missing value or a value that is not a string leaves the field null or
                    // empty and returns false.
                    _lastNodeHasCollected = regSubKey.GetValue("LastRecordNumber") as string;
                    if (!string.IsNullOrEmpty(_lastNodeHasCollected))
                    {
                        regResult = true;
                    }
                    regSubKey.Close();
                }
            }
            catch (Exception ex)
            {

            }

            return regResult;
        }

        /// <summary>
        /// SET the last record number to regedit.
        /// </summary>
        /// <param name="lastRecordNum"></param>
        private void SetRegForLastRecordNum(string lastRecordNum)
        {
            IHighPrivilegeCommonFunc iHighPrivC = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            if (iHighPrivC != null)
            {
                iHighPrivC.SetRegistryValue("LastRecordNumber", lastRecordNum);
            }
        }

        /// <summary>
        /// compare two sourse strings
        /// </summary>
        /// <param name="sourseA"></param>
        /// <param name="sourseB"></param>
        /// <returns>true:A,false:B</returns>
        private bool StringCMP(string sourseA, string sourseB)
        {
            bool returnValue = false;
            // Record numbers are compared as numbers. Values that are not numbers fall back to
            // string order, where only a CompareTo result of exactly 1 counts as greater.
            long numA, numB;
            if (long.TryParse(sourseA, out numA) && long.TryParse(sourseB, out numB))
            {
                returnValue = numA > numB;
            }
            else if (1 == sourseA.CompareTo(sourseB))
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// turn date time to the normal date format
        /// </summary>
        /// <param name="source">date time information</param>
        private void InsertMark(ref string source)
        {
            try
            {
                // Turns a WMI DMTF time such as "20130405123456.123456+540" into
                // "2013-04-05T12:34:56.1234560Z". The UTC offset is cut off and the time is marked
                // Z.
                source = source.Insert(4, "-");
                source = source.Insert(7, "-");
                source = source.Insert(10, "T");
                source = source.Insert(13, ":");
                source = source.Insert(16, ":");
                source = source.Insert(26, "0Z");
                source = source.Remove(28, 4);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// collect the record number and time from event log
        /// </summary>
        /// <param name="time"></param>
        /// <param name="createTime"></param>
        /// <param name="recordNum"></param>
        private void CollectEventDetailFromEventLog(ManagementBaseObject time, out string createTime, out string recordNum)
        {
            // Both properties are assumed to be present. A null value throws, and the caller's
            // catch stops the whole scan.
            createTime = time.GetPropertyValue("TimeWritten").ToString();
            recordNum = time.GetPropertyValue("RecordNumber").ToString();
            InsertMark(ref createTime);
        }

        /// <summary>
        /// change timespan class to normal string
        /// </summary>
        /// <param name="temp">timeSpan</param>
        /// <returns></returns>
        private string ChangeTimeSpanToString(TimeSpan temp)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}", (temp.Days * 24 + temp.Hours), temp.Minutes, temp.Seconds);
        }

		/// <summary>
		/// Get the latest power on time record number and save it as the starting point
		/// for the next collection.
		/// </summary>
		private void GetFisrtPowerOnTimeRecordNumber()
		{
			try
			{
				// The loop takes only the first Kernel-General event 12 it meets, so it relies on
				// WMI returning the newest record first.
				ManagementObjectSearcher evlogSearcher = new ManagementObjectSearcher(new SelectQuery("Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '12'"));
				foreach (ManagementObject evLogItem in evlogSearcher.Get())
				{
					string tempSourceName = evLogItem.GetPropertyValue("SourceName").ToString();
					if (tempSourceName.Equals("Microsoft-Windows-Kernel-General"))
					{
						string createTime = string.Empty;
						string recordNum = string.Empty;
						CollectEventDetailFromEventLog(evLogItem, out  createTime, out  recordNum);
						
						SetRegForLastRecordNum(recordNum);
						break;
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

        /// <summary>
        /// get powr on time from event log
        /// </summary>
        private void GetPowerOnTimeInfo()
        {
            try
            {
                ManagementObjectSearcher evlogSearcher = new ManagementObjectSearcher(new SelectQuery("Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '12'"));
                foreach (ManagementObject evLogItem in evlogSearcher.Get())
                {
                    string createTime = string.Empty;
                    string recordNum = string.Empty;
                    string tempSourceName = string.Empty;
                    CollectEventDetailFromEventLog(evLogItem, out  createTime, out  recordNum);
                    // Events are skipped while their record number is above the newest shutdown,
                    // which keeps startups that have no saved shutdown yet out of this run.
                    if (!StringCMP(recordNum, _lastNodeToCollected))
                    {
                        // The scan stops at the first record below the stored number, so it also
                        // assumes newest-first order.
                        if (StringCMP(_lastNodeHasCollected, recordNum))
                        {
                            break;
                        }
                        tempSourceName = evLogItem.GetPropertyValue("SourceName").ToString();

                        if (tempSourceName.Equals("Microsoft-Windows-Kernel-General"))
                        {
                            AddItemToList(recordNum, "12", createTime, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Get Shutdown time from event log.
        /// </summary>
        private void GetShutDownTimeInfo()
        {
            try
            {
                ManagementObjectSearcher evlogSearcher = new ManagementObjectSearcher(new SelectQuery("Select * From Win32_NTLogEvent Where Logfile = 'System' And EventCode = '13'"));
                int count = 0;
                foreach (ManagementObject evLogItem in evlogSearcher.Get())
                {
                    string createTime = string.Empty;
                    string recordNum = string.Empty;
                    string tempSourceName = string.Empty;
                    CollectEventDetailFromEventLog(evLogItem, out  createTime, out  recordNum);
                    
                    // if it is the first time, then save the record number for next collect
                    if (count == 0)
                    {
                        // The newest shutdown becomes the stored starting point before the scan
                        // finishes. If the scan fails later, those events are not collected again.
                        _lastNodeToCollected = recordNum;
                        SetRegForLastRecordNum(recordNum);
                        count++;
                    }

                    // if the number of current item is less than the last item which plugin has collected
                    // stop colllecting POT data
                    if (!StringCMP(recordNum, _lastNodeHasCollected))
                    {
                        break;
                    }

                    tempSourceName = evLogItem.GetPropertyValue("SourceName").ToString();

                    if (tempSourceName.Equals("Microsoft-Windows-Kernel-General"))
                    {
                        AddItemToList(recordNum, "13", createTime, 0);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Get resume and suspend information between two pair time gather
        /// </summary>
        private List<EventLogInfo> GetResumeAndSuspendInfoList(EventLogInfo shutdownInfo, EventLogInfo poweronInfo, List<EventLogInfo> eventInfoList)
        {
            List<EventLogInfo> itemList = new List<EventLogInfo>();
            try
            {
                if (eventInfoList == null || eventInfoList.Count == 0)
                {
                    return itemList;
                }
                itemList = eventInfoList.Where(item => (!string.IsNullOrEmpty(item.CurRecordNumber) && !string.IsNullOrEmpty(poweronInfo.CurRecordNumber) && !string.IsNullOrEmpty(shutdownInfo.CurRecordNumber) && StringCMP(item.CurRecordNumber, poweronInfo.CurRecordNumber) && !StringCMP(item.CurRecordNumber, shutdownInfo.CurRecordNumber) && DetectWrittenTime(shutdownInfo.InfoTime, poweronInfo.InfoTime, item.InfoTime))).ToList<EventLogInfo>();
            }
            catch
            {
            }
            return itemList;
        }

		/// <summary>
		/// Get information about sleeping and resume, and collect them as event log item
		/// </summary>
		private List<EventLogInfo> GetResumeAndSuspendInfo()
		{
			List<EventLogInfo> _eventInfoList = new List<EventLogInfo>();
			try
			{
				// itemInfo is declared outside the loop, so an event that matches no rule is added
				// again with the previous event's values.
				EventLogInfo itemInfo = new EventLogInfo();
				string sleepStatus = "Select EventCode,TimeWritten,RecordNumber,InsertionStrings From Win32_NTLogEvent Where Logfile = 'System' And ((EventCode = '1' And SourceName = 'Microsoft-Windows-Power-Troubleshooter') Or (EventCode = '42'))";
				if (IsOSWin8())
				{
					sleepStatus = "Select EventCode,TimeWritten,RecordNumber,InsertionStrings From Win32_NTLogEvent Where Logfile = 'System' And ((EventCode = '1' And SourceName = 'Microsoft-Windows-Power-Troubleshooter') Or (EventCode = '42') Or (EventCode = '507') Or (EventCode = '506'))";
				}
				ManagementObjectSearcher evlogSearcher = new ManagementObjectSearcher(new SelectQuery(sleepStatus));
				foreach (ManagementObject evLogItem in evlogSearcher.Get())
				{
					// collect record number and time that the item was written.
					string createTime = string.Empty;
					string recordNum = string.Empty;
					CollectEventDetailFromEventLog(evLogItem, out  createTime, out  recordNum);

					// if the number of current item is less than the last item which plugin has collected and
					// more than the last number of current PC power-on.
					if (!StringCMP(recordNum, _lastNodeToCollected))
					{
						if (!StringCMP(recordNum, _lastNodeHasCollected))
						{
							break;
						}

						string sEventCode = evLogItem.GetPropertyValue("EventCode").ToString();
						// handle event code 42( according to microsoft, it means the system is entering
						// sleep state)
						if (sEventCode.Equals("42"))
						{
							Object tempInsertionStrings = evLogItem.GetPropertyValue("InsertionStrings");
							string[] aryInsertionStrings = new string[5];
							aryInsertionStrings = (string[])tempInsertionStrings;
							// For event 42, only reasons 4, 5 and 6 are kept. These match the
							// sleep kinds used by CalculateSleepTime.
							if (aryInsertionStrings[0].Equals("4") || aryInsertionStrings[0].Equals("5")
								|| aryInsertionStrings[0].Equals("6"))
							{
								itemInfo = GetEventLogItem(sEventCode, recordNum, aryInsertionStrings[0], createTime);
							}
						}

						if (sEventCode.Equals("1"))
						{
							Object tempInsertionStrings = evLogItem.GetPropertyValue("InsertionStrings");
							string[] aryInsertionStrings = new string[20];
							aryInsertionStrings = (string[])tempInsertionStrings;
							string strEvent1StatusFlag = aryInsertionStrings[10];
							string strEvent1LastSysState = aryInsertionStrings[12];
							// InsertionStrings index 10 holds a status flag and index 12 the last
							// system state. Flag 0 with state 3 is counted as sleep, kind 4.
							if (strEvent1StatusFlag.Equals("4") || (strEvent1StatusFlag.Equals("0") && strEvent1LastSysState.Equals("3")))
							{
								itemInfo = GetEventLogItem(sEventCode, recordNum, "4", createTime);
							}
							if (strEvent1StatusFlag.Equals("5") || strEvent1StatusFlag.Equals("6"))
							{
								itemInfo = GetEventLogItem(sEventCode, recordNum, strEvent1StatusFlag, createTime);
							}
						}
						// Events 506 and 507 are only queried on Windows 8 and later, and they are
						// tagged as connected standby, kind 7.
						if (sEventCode.Equals("507") || sEventCode.Equals("506"))
						{
							itemInfo = GetEventLogItem(sEventCode, recordNum, "7", createTime);
						}

						if (!string.IsNullOrEmpty(itemInfo.EventCode) && !string.IsNullOrEmpty(itemInfo.CurRecordNumber)
							&& !string.IsNullOrEmpty(itemInfo.DetailsNumber) && !string.IsNullOrEmpty(createTime))
						{
							_eventInfoList.Add(itemInfo);
						}
					}
				}
			}
			catch
			{
			}
			return _eventInfoList;
		}

		/// <summary>
		/// Organize operation history collected from event log, the method will fill EventLogInfo
		/// </summary>
		private EventLogInfo GetEventLogItem(string eventCode, string recordNum, string detailsNumber, string createTime)
		{
			EventLogInfo itemInfo = new EventLogInfo();
			try
			{
				if (!string.IsNullOrEmpty(createTime))
				{
					System.Globalization.CultureInfo usDtfi = new System.Globalization.CultureInfo("en-US");
					DateTime pt = DateTime.Parse(createTime, usDtfi);
					itemInfo.InfoTime = pt;
				}
				itemInfo.CurRecordNumber = recordNum;
				itemInfo.DetailsNumber = detailsNumber;
				itemInfo.EventCode = eventCode;
			}
			catch
			{
			}
			return itemInfo;
		}

		/// <summary>
		/// compare time
		/// </summary>
		private bool DetectWrittenTime(DateTime showdownTime, DateTime poweronTime, DateTime writtenTime)
		{
			bool _result=false;
			if(DateTime.Compare(showdownTime, writtenTime)>0 && DateTime.Compare(poweronTime, writtenTime)<0)
			{
				_result=true;
			}
			return _result;
		}

		/// <summary>
		/// Calculate the difference time between two different type information,and save the result
		/// to xml file.
		/// </summary>
		private void CalculateAndSave()
		{
			// The first run only records a starting point and saves nothing. Sessions are computed
			// from the next run on.
			try
			{
				// check whether regedit has "LastRecordNumber" key
				if( !IsLastRecordNumberExistReg())
				{
					GetFisrtPowerOnTimeRecordNumber();
					return;
				}
                
				GetShutDownTimeInfo();
				GetPowerOnTimeInfo();
				List<EventLogInfo> eventInfoList = GetResumeAndSuspendInfo();
				foreach (EventLogInfo shutdownIteminfo in _shutDownTimeList)
				{
					EventLogInfo poweronItemInfo = new EventLogInfo();
					foreach (EventLogInfo poweronIteminfo in _powerOnTimeList)
					{
						// Lists are newest first, so the first startup below the shutdown record
						// is the startup of the same session.
						if (StringCMP(shutdownIteminfo.CurRecordNumber, poweronIteminfo.CurRecordNumber))
						{
                            #region variables
                            // parse reference for using later
						    // It will remove the same reference time that it was using after traversing the three
						    // lists
							poweronItemInfo = poweronIteminfo;
							// A shutdown earlier than its matched startup means the clock or log
							// is inconsistent, so that pair is dropped.
							if (DateTime.Compare(shutdownIteminfo.InfoTime, poweronIteminfo.InfoTime) < 0)
							{
								break;
							}
							List<EventLogInfo> inforList = GetResumeAndSuspendInfoList(shutdownIteminfo, poweronIteminfo, eventInfoList);
                            TimeSpan totalLength = CalculateLength( shutdownIteminfo.InfoTime, poweronIteminfo.InfoTime );
							TimeSpan fastStartUpTime = new TimeSpan();
							TimeSpan hibernateTime = new TimeSpan();
							TimeSpan sleepTime = new TimeSpan();
							TimeSpan csByTime = new TimeSpan();
							#endregion 

							// different powerinfo refer to different time
							CalculateSleepTimeLength(inforList, ref sleepTime, ref hibernateTime, ref csByTime, ref fastStartUpTime);

							// real time of awake
							TimeSpan awakeTime = totalLength - hibernateTime - fastStartUpTime - sleepTime - csByTime;
							// total time
							TimeSpan totalTime = totalLength - hibernateTime - fastStartUpTime; 
							
							string tempCollectDate = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
								poweronIteminfo.InfoTime.Year,
								poweronIteminfo.InfoTime.Month,
								poweronIteminfo.InfoTime.Day,
								poweronIteminfo.InfoTime.Hour,
								poweronIteminfo.InfoTime.Minute,
								poweronIteminfo.InfoTime.Second);
							string tempSleepTime = ChangeTimeSpanToString(sleepTime);
							string tmepfastStartUpTime = ChangeTimeSpanToString(fastStartUpTime);
							string tempHibernateTime = ChangeTimeSpanToString(hibernateTime);
							string tempCsByTime = ChangeTimeSpanToString(csByTime);
							string tempAwakeTime = ChangeTimeSpanToString(awakeTime);
							string tempTotalTime = ChangeTimeSpanToString(totalTime);
                            // data to the POT XML file
							_saveDataToXML.SaveXMLFile(tempCollectDate, tempAwakeTime, tempSleepTime,
                                tempCsByTime, tmepfastStartUpTime, tempHibernateTime, tempTotalTime);
							break;
						}
					}
					//remove reference time from list
					if (!string.IsNullOrEmpty(poweronItemInfo.CurRecordNumber))
					{
						// The matched startup is removed, so a later shutdown cannot pair with it
						// again.
						_powerOnTimeList.Remove(poweronItemInfo);
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Caluculate the time that was spend on each state during this power on circle.
		/// The different sleep state correspond to different event code in event log.
		/// </summary>
		/// <param name="eventInfoList"></param>
		/// <param name="sleepTime"></param>
		/// <param name="hibernateTime"></param>
		/// <param name="csByTime"></param>
		/// <param name="fastStartUpTime"></param>
		/// <returns></returns>
        private bool CalculateSleepTimeLength(List<EventLogInfo> eventInfoList, ref TimeSpan sleepTime, ref TimeSpan hibernateTime, ref TimeSpan csByTime, ref TimeSpan fastStartUpTime)
		{
			bool returnValue = true;
			try
			{
				if (eventInfoList == null || eventInfoList.Count == 0)
				{
					returnValue = false;
					return returnValue;
				}
				// Events are newest first, so a resume (1 or 507) followed by its next suspend (42
				// or 506) forms one sleep period. A resume reaching another event of its own code
				// first is not counted.
				for (int j = 0; j < eventInfoList.Count - 1; j++)
				{
					int i;
					for (i = j + 1; i < eventInfoList.Count; i++)
					{
						if (eventInfoList[j].EventCode == eventInfoList[i].EventCode)
						{
							break;
						}
						if (eventInfoList[j].EventCode == "1" && eventInfoList[i].EventCode != "42")
						{
							continue;
						}
						if (eventInfoList[j].EventCode == "507" && eventInfoList[i].EventCode != "506")
						{
							continue;
						}
						if ((eventInfoList[j].EventCode != "1" || eventInfoList[i].EventCode != "42")
							&& (eventInfoList[j].EventCode != "507" || eventInfoList[i].EventCode != "506"))
						{
							break;
						}
						if (eventInfoList[j].EventCode == "1" || eventInfoList[j].EventCode == "507")
						{
							CalculateSleepTime(eventInfoList[j], eventInfoList[i], ref sleepTime, ref hibernateTime, ref csByTime, ref fastStartUpTime);
						}
						break;
					}
				}
			}
			catch
			{
				returnValue = false;
			}
			return returnValue;
		}

        private void CalculateSleepTime(EventLogInfo resumeInfo, EventLogInfo sleepInfo, ref TimeSpan sleepTime, ref TimeSpan hibernateTime, ref TimeSpan csByTime, ref TimeSpan fastStartUpTime)
		{
			switch (resumeInfo.DetailsNumber)
			{
				case "4":
					{
						sleepTime = CalculateLength(resumeInfo.InfoTime, sleepInfo.InfoTime) + sleepTime;
						break;
					}
                case "5":
                    {
                        hibernateTime = CalculateLength(resumeInfo.InfoTime, sleepInfo.InfoTime) + hibernateTime;
                        break;
                    }
                case "6":
                    {
                        fastStartUpTime = CalculateLength(resumeInfo.InfoTime, sleepInfo.InfoTime) + fastStartUpTime;
                        break;
                    }
                case "7":
                    {
                        csByTime = CalculateLength(resumeInfo.InfoTime, sleepInfo.InfoTime) + csByTime;
                        break;
                    }
                default:
                    break;
            }
		}
		#endregion

		#region public method

		/// <summary>
		/// When Calcute item come to "Start", this function will be called!
		/// </summary>
		public void StartThreadForPOT()
		{
			try
			{
				// The thread is a background thread, so it does not keep the process alive. Any
				// exception inside it is caught silently.
				_potCollection = new Thread(CalculateAndSave)
				{
					IsBackground = true,
					Priority = ThreadPriority.BelowNormal,
					Name = "POTCollectionStart",
                    ApartmentState = ApartmentState.STA
				};
				_potCollection.Start();
			}
			catch
			{
			}
		}
		#endregion
	}
}
