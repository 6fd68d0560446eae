/*
 * Keeps the next scheduled update time in an XML file in the data folder, holding a single
 * Download element with NextDownloadTime and Times attributes. IsDatetimeToUpdate decides whether
 * an update is due. When the file is missing it seeds a random time within the next 24 hours, and
 * when the file cannot be read it deletes it. SaveNextUpdateTimeAfterDownloaded moves the time
 * forward after each attempt: 7 days after success, 1 day after failure, plus a random 0 to 6
 * extra days while Times is not yet positive. It also wraps the cab signature check used by
 * SolutionUpdater.
 */
using System;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Text;
using Solution.ServiceCore.Helpers;
using Solution.ServiceCore.Verify;
using Solution.Types.Logger;

namespace Solution.Updater
{
    /// <summary>
    /// when the PELVOVAN Care Service starts, check if need to update Knowledge
    /// If the update is scheduled for tomorrow, the next update will be between tomorrow and 7 days.
    /// i noted the time that the last update happened and add 7 days to it ( arbitrary number ) Please feel free to change as needed.       
    /// </summary>
    
    public class UpdateConfigMgr
    {
        /// <summary>
        /// Every error path calls this without a null check, so it must be assigned before a
        /// failure occurs.
        /// </summary>
        public LoggerEx Logger { get; set; }

        /// <summary>
        /// The file lives in ConfigHelper.DataFolder. Its only content is a root element holding
        /// one Download element.
        /// </summary>
        private const string CONFIGURATION_FILE_NAME = "SolutionUpdateConfig.xml";
        
        /// <summary>
        /// Days added after a successful attempt.
        /// </summary>
        private const int UPDDATE_INTERVAL = 7;

        /// <summary>
        /// Days added after a failed attempt. With the random spread this becomes 1 to 7 days.
        /// </summary>
        private const int FAILED_UPDDATE_INTERVAL = 1;
        
        /// <summary>
        /// Returns true only when an update server URL exists, the file reads cleanly and
        /// NextDownloadTime is not in the future. A missing file is seeded and returns false, so
        /// the very first check never starts an update. An empty stored time also returns false.
        /// </summary>
        public bool IsDatetimeToUpdate()
        {
            bool result = false;

            string filePathName=string.Empty;
            try
            {
                filePathName = Path.Combine(ConfigHelper.DataFolder, UpdateConfigMgr.CONFIGURATION_FILE_NAME);

                // there's no update service URL, skip the update check
                if(!this.GetUpdateURL())
                {
                    return result;
                }

                if (File.Exists(filePathName))
                {
                    string nextUpdateTimeStr = string.Empty;
                    string downloadTimes = string.Empty;

                    if (GetUpdateTime(ref nextUpdateTimeStr, ref downloadTimes))
                    {
                        var dt = DateTime.Now;
                        if (!String.IsNullOrEmpty(nextUpdateTimeStr))
                        {
                            var cultureInfo = new CultureInfo("en-US");
                            // Parsing with en-US reads back the yyyy/MM/dd HH:mm:ss text that this
                            // class writes, whatever the machine's culture is.
                            dt = Convert.ToDateTime(nextUpdateTimeStr, cultureInfo);

                            if (DateTime.Now >= dt)
                            {
                                this.Logger.Trace("The time is for update files");
                                result = true;
                            }
                        }
                    }
                    else
                    {
                        // Deleted xml file when it cannot be read, so it is recreated on the next check
                        ExceptionFunction(filePathName);
                    }
                }
                else
                {
                    this.Logger.Trace("The URL in the contact xml, and save the next download time to file");
                    // Seeds the schedule with Times 0 and a random offset of 0 to 23 hours from
                    // now.
                    SaveNextUpdateTimeByHour(0, 0);
                }
            }
            catch (Exception ex)
            {
                // Deleted xml file when exception happens
                this.Logger.ErrorException("Failed to get download time form file", ex);
                // Once the file is deleted, the next call takes the missing-file path and seeds it
                // again.
                ExceptionFunction(filePathName);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// If the stored Times parses to a positive number, the next time is now plus the plain
        /// interval. Otherwise a random 0 to 6 extra days is added, and on success the counter is
        /// incremented first. For example, success with Times 0 gives a time 7 to 13 days out and
        /// stores Times 1; later successes store now plus 7 days and keep Times 1.
        /// </summary>
        public bool SaveNextUpdateTimeAfterDownloaded(bool succeed = true)
        {
            bool result = true;

            try
            {
                int updateInterval = UpdateConfigMgr.UPDDATE_INTERVAL;
                if (!succeed)
                {
                    updateInterval = UpdateConfigMgr.FAILED_UPDDATE_INTERVAL;
                }
                var nextUpdateTimeStr = string.Empty;
                var downloadTimes = string.Empty;
                var times = 1;

                // The return value is ignored. A missing file leaves both strings empty, TryParse
                // is never reached, and times keeps its initial 1, so a success stores Times 2.
                GetUpdateTime(ref nextUpdateTimeStr, ref downloadTimes);
                var nextUpdateTime = DateTime.Now;

                if (!string.IsNullOrEmpty(downloadTimes) && int.TryParse(downloadTimes, out times) && times > 0)
                {
                    result = true;
                    nextUpdateTime = nextUpdateTime.AddDays(updateInterval);
                }
                else
                {
                    if (succeed)
                    {
                        ++times;
                        result = CalculateNextUpdateTimeByDay(updateInterval, ref nextUpdateTime);
                    }
                    else
                    {
                        result = CalculateNextUpdateTimeByDay(updateInterval, ref nextUpdateTime);
                    }
                }

                if (result)
                {
                    // Writes a zero-padded yyyy/MM/dd HH:mm:ss layout that IsDatetimeToUpdate
                    // parses back with the en-US culture.
                    string strNextUpdateTime = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
                        nextUpdateTime.Year,
                        nextUpdateTime.Month,
                        nextUpdateTime.Day,
                        nextUpdateTime.Hour,
                        nextUpdateTime.Minute,
                        nextUpdateTime.Second);
                    SaveToFile(strNextUpdateTime, times.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Logger.ErrorException("Failed to save the next download time to file after download file", ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Passes false as the second argument to ExtractHelper. SolutionUpdater's script check
        /// calls the same helper with true.
        /// </summary>
        public bool VarifySignature(string fileName)
        {
            bool result = false;
            result = ExtractHelper.VerifyDigitalSignature(fileName, false);

            return result;
        }

        /// <summary>
        /// Stores now plus interval days and a random hour, together with the given counter. Its
        /// single caller passes 0 days, so the first check falls within 24 hours.
        /// </summary>
        private bool SaveNextUpdateTimeByHour(int interval, int downloadTimes = 0)
        {
            bool result = true;

            try
            {
                DateTime nextUpdateTime = DateTime.Now;

                result = CalculateNextUpdateTimeByHour(interval, ref nextUpdateTime);
                if (result)
                {
                    string strNextUpdateTime = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}",
                        nextUpdateTime.Year,
                        nextUpdateTime.Month,
                        nextUpdateTime.Day,
                        nextUpdateTime.Hour,
                        nextUpdateTime.Minute,
                        nextUpdateTime.Second);
                    SaveToFile(strNextUpdateTime, downloadTimes.ToString());
                }
            }
            catch (Exception ex)
            {
                this.Logger.ErrorException("Failed to save the first download time to file", ex);
                result = false;
            }

            return result;
        }

        private bool CalculateNextUpdateTimeByHour(int updateInterval, ref DateTime nextUpdateTime)
        {
            bool result = true;

            try
            {
                nextUpdateTime = DateTime.Now;

                Random ran = new Random();
                // Next(24) returns 0 through 23, so the hour part never rolls over into an extra
                // day.
                int randNumByHour = ran.Next(24);
                TimeSpan updatetimeSpan = new TimeSpan(updateInterval, randNumByHour, 0, 0);
                nextUpdateTime = nextUpdateTime.Add(updatetimeSpan);
            }
            catch (Exception ex)
            {
                this.Logger.ErrorException("Failed to calculate the next download time by random", ex);
                result = false;
            }
            return result;
        }

        private bool CalculateNextUpdateTimeByDay(int updateInterval, ref DateTime nextUpdateTime)
        {
            bool result = true;

            try
            {
                nextUpdateTime = DateTime.Now;

                Random ran = new Random();
                // Next(7) returns 0 through 6. For example, interval 7 with a draw of 3 gives a
                // time 10 days from now.
                int randNumByDay = ran.Next(7);
                TimeSpan updatetimeSpan = new TimeSpan(updateInterval + randNumByDay, 0, 0, 0);
                nextUpdateTime = nextUpdateTime.Add(updatetimeSpan);
            }
            catch (Exception ex)
            {
                this.Logger.ErrorException("Failed to calculate the next download time by random", ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Scans the whole file and keeps the attributes of the last Download element; a missing
        /// attribute yields null. Returns true whenever the file exists and reads without an
        /// exception, even if no Download element was found, in which case the ref values stay as
        /// they were.
        /// </summary>
        private bool GetUpdateTime(ref string nextUpdateTime, ref string downloadTimes)
        {
            bool result = false;

            try
            {
                string path = Path.Combine(ConfigHelper.DataFolder, UpdateConfigMgr.CONFIGURATION_FILE_NAME);
                if (File.Exists(path))
                {
                    using (XmlReader reader = XmlReader.Create(path))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                string name = reader.Name;
                                if (name == "Download")
                                {
                                    nextUpdateTime = reader["NextDownloadTime"];
                                    downloadTimes = reader["Times"];
                                }
                            }
                        }
                        reader.Close();
                    }

                    result = true;
                }
            }
            catch (Exception ex)
            {
                this.Logger.ErrorException("Failed to get download time from file", ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// XmlWriter.Create overwrites the whole file with a single Download element. No XML
        /// declaration is written and there is no UTF-8 byte order mark.
        /// </summary>
        private bool SaveToFile(string downtime, string times)
        {
            bool result = true;

            try
            {
                string filePath = Path.Combine(ConfigHelper.DataFolder, UpdateConfigMgr.CONFIGURATION_FILE_NAME);

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.Encoding = new UTF8Encoding(false);

                using (XmlWriter writer = XmlWriter.Create(filePath, settings))
                {

                    writer.WriteStartDocument(false);
                    writer.WriteStartElement("root");

                    writer.WriteStartElement("Download");

                    writer.WriteAttributeString("NextDownloadTime", downtime);
                    writer.WriteAttributeString("Times", times);

                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                this.Logger.ErrorException("Failed to save download time to file", ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// to know if there's a server that we can send update request. return false if there's no proper URL.
        /// </summary>
        /// <returns></returns>
        private bool GetUpdateURL()
        {
            var contactReader = new ContactsReader
            {
                Logger = this.Logger
            };
            var url = contactReader.GetUpdateServerUrl();
            var result = !String.IsNullOrEmpty(url);
            return result;
        }


        /// <summary>
        /// Deletes the schedule file if it exists. A failed delete is logged, not rethrown, so
        /// IsDatetimeToUpdate can call this safely from inside its own catch block.
        /// </summary>
        private void ExceptionFunction(string filePathName)
        {
            try
            {
                if (!String.IsNullOrEmpty(filePathName) && File.Exists(filePathName))
                {
                    FileInfo fileInfo = new FileInfo(filePathName);
                    fileInfo.Delete();
                }
            }
            catch (Exception ex)
            {
                this.Logger.ErrorException("Failed to delete file", ex);
            }
        }
    }
}
