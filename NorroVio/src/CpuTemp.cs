/*
 * Runs a plugin that turns weekly raw CPU temperature logs into summary statistics. AggregateData
 * starts a background thread that fixes today's UTC midnight and the two data folders in shared
 * fields, groups raw files by calendar week, and passes the groups to AnalyzeWeekData. For each
 * completed week, raw rows are parsed into a list of readings and reduced to a count, an average,
 * a sample standard deviation and sixteen 8-wide bins. That summary is written as a two-line
 * tab-separated file and handed to RecordToVI when it is enabled, and the raw files are deleted
 * once the output file exists. Afterwards, old and oversized output files are pruned and the
 * callback is published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Globalization;

using GalveVik;
using GalveVik.Utilities;

namespace NorroVio
{
    /// <summary>
    /// Exported to the composition container as an IKTPlugin with a shared creation policy, so one
    /// instance serves every import and its fields carry over from one aggregation run to the next.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IKTPlugin))]
    internal class CpuTemp : IKTPlugin
    {
        /// <summary>
        /// Returned by IsSupport, used as the key when registering with PluginThreadWatcher, and
        /// passed when publishing the finished callback.
        /// </summary>
        public const string ASSEMBLYNAME = "VAIOKTCpuTempApp";
        /// <summary>
        /// Wildcard pattern for the raw log files that GetWeekFileList groups by week in the raw
        /// data folder.
        /// </summary>
        private const string RAWDATA_FILENAME = @"Them*.dat";
        private const string AGGRDATA_FILENAME = @"ThemAggr*.dat";
        /// <summary>
        /// Matches the names ExportFile produces, ThemAggr plus the yyyyMMdd week date plus .dat1,
        /// so pruning works on exactly those output files.
        /// </summary>
        private const string COMPLEX_AGGRDATA_FILENAME = @"ThemAggr*.dat1";

        /// <summary>
        /// Application identifier passed with every record submitted by LoadAndSubmittOutputData.
        /// </summary>
        private const string APPLICATIONID = "PELVOVAN Care K";

        /// <summary>
        /// Size limit handed to RemoveLocalFileLarger: 10 × 1024 × 1024 = 10485760 bytes.
        /// </summary>
        private const int MAXSIZE_AGGRFILE = 10485760; //10 MB (1 MB = 1024x1024 byte) = 1048576 byte

        private string _rawDataFolder = string.Empty;
        private string _aggrDataFolder = string.Empty;
        /// <summary>
        /// Replaced at the start of each run by midnight of the current UTC day; AnalyzeWeekData
        /// reads it to find the cutoff week, and AggregateData uses it to compute the expiry date.
        /// </summary>
        private DateTime _utcToday = DateTime.UtcNow;

        /// <summary>
        /// Claims only ParameterEnum.CPUTEMP; for any other value it returns false and leaves
        /// assebmlyName as the caller passed it.
        /// </summary>
        public bool IsSupport(ParameterEnum parameter, ref string assebmlyName)
        {
            bool bSupport = false;
            if (parameter == ParameterEnum.CPUTEMP)
            {
                assebmlyName = ASSEMBLYNAME;
                bSupport = true;
            }
            return bSupport;
        }

        /// <summary>
        /// Returns as soon as the worker thread is started and registered. Exceptions inside the
        /// run are swallowed, and the callback is published from the thread's finally block, so it
        /// fires once per run whether aggregation succeeds or throws.
        /// </summary>
        public void AggregateData(Action<string> callbackFunction)
        {
            System.Threading.Thread mainAggrThread = null;
            PluginThreadEntity pluginData = null;

            mainAggrThread = new System.Threading.Thread(() => 
            {
                try
                {
                    DateTime aggrstartDate = DateTime.UtcNow;
                    // Truncating to midnight keeps the week cutoff and the six-month expiry
                    // independent of the time of day the run starts.
                    _utcToday = new DateTime(aggrstartDate.Year, aggrstartDate.Month, aggrstartDate.Day, 0, 0, 0);

                    // Both folders sit under the common application data folder: raw logs are read
                    // from the first, and aggregated files are pruned in the second.
                    _rawDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\VTData");
                    _aggrDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\KTData");

                    List<WeeklyFileInfo> weekFileList = new List<WeeklyFileInfo>();

                    //create the weekly file list by calendar week (=7 days)
                    CommonFunc.GetWeekFileList(_rawDataFolder, RAWDATA_FILENAME, ref weekFileList);

                    //if exist the weekly groups then aggregating task
                    this.AnalyzeWeekData(weekFileList);

                    //After finishing the aggregation, clear all expired and large aggregated data files
                    DateTime onMonthAgoDate = _utcToday.AddMonths(-6);
                    // Pruning uses a cutoff six months before today's UTC midnight and runs only
                    // after AnalyzeWeekData has written this run's weekly files; size-based
                    // pruning follows.
                    CommonFunc.RemoveLocalFileExpire(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, onMonthAgoDate);
                    CommonFunc.RemoveLocalFileLarger(_aggrDataFolder, COMPLEX_AGGRDATA_FILENAME, MAXSIZE_AGGRFILE);
                }
                catch
                {
                }
                finally
                {
                    CommonFunc.PublishExecutedCommand(ASSEMBLYNAME, callbackFunction);
                }
            });

            // A background thread does not keep the process alive, so a run still in progress ends
            // when the process exits.
            mainAggrThread.IsBackground = true;
            mainAggrThread.Name = "VAIOKTCpuTempApp aggr thread";
            mainAggrThread.Priority = System.Threading.ThreadPriority.Normal;

            mainAggrThread.Start();

            // The thread is registered with PluginThreadWatcher under the assembly name with a
            // timeout of 3600000 ms, one hour. Registration happens after Start, so the thread may
            // already be running or even finished at that point.
            pluginData = new PluginThreadEntity 
            { 
                AggrThread = mainAggrThread, 
                MillisecondsTimeout = 3600000, 
                WaitForTimeout = true 
            };

            PluginThreadWatcher.SetPluginThreadDic(ASSEMBLYNAME, pluginData);
        }

        /// <summary>
        /// Aggregates each calendar-week group whose start date lies before the date
        /// GetTheWeekSunday gives for today, which leaves the week still in progress for a later
        /// run. Groups are handled in list order, each inside its own try/catch, so an exception
        /// skips only that week and leaves its raw files in place.
        /// </summary>
        private void AnalyzeWeekData(List<WeeklyFileInfo> weeklyFileList)
        {
            if (weeklyFileList != null)
            {
                DateTime theDateHad7Day = CommonFunc.GetTheWeekSunday(_utcToday);

                // Reused for every week and cleared before each one, so readings never mix between
                // weeks.
                List<double> rawDataList = new List<double>();
                CpuTempAggrEntiry cpuTempAggrData = new CpuTempAggrEntiry();

                for (int fileIndex = 0; fileIndex < weeklyFileList.Count; fileIndex++)
                {
                    try
                    {
                        // The comparison below is strict: a group starting exactly on the cutoff
                        // date is not aggregated yet.
                        DateTime aggregateDate = weeklyFileList[fileIndex].BeginAggrDateTime;

                        //just only aggregate the date what is befor the sunday of the calendar week (7 days)
                        if (DateTime.Compare(aggregateDate, theDateHad7Day) < 0)
                        {
                            rawDataList.Clear();
                            foreach (string fileName in weeklyFileList[fileIndex].FileNameList)
                            {
                                string rawDataFilePath = fileName;
                                string fileContent = string.Empty;

                                // A file that reads as null or empty is deleted at once and
                                // skipped, regardless of whether the rest of the week succeeds.
                                ReadVTRawData.ReadRawData(rawDataFilePath, ref fileContent);
                                if (string.IsNullOrEmpty(fileContent))
                                {
                                    CommonFunc.DeleteFile(rawDataFilePath);
                                    continue;
                                }

                                // Lines are split only on CRLF; content that uses bare LF becomes
                                // one header line and yields no readings.
                                string[] fileContentList = fileContent.Split(new string[] { "\r\n" }, StringSplitOptions.None); //raw data, each date file
                                GetRawDataToList(fileContentList, ref rawDataList);
                            }

                            bool aggregateCompleteFlag = false;
                            // When no reading in the week passes parsing, nothing is written or
                            // submitted and the flag stays false, so the week's non-empty raw
                            // files stay on disk to be read again on the next run.
                            if (rawDataList.Count > 0)
                            {
                                cpuTempAggrData = this.AggregatingCPUTempData(rawDataList);

                                // The output name carries the week's start date in invariant
                                // yyyyMMdd form, so a rerun for the same week overwrites the same
                                // file.
                                string aggrFilename = @"ThemAggr" + aggregateDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                                // Submission below runs whether or not the export succeeded; only
                                // the export result decides whether raw files are deleted.
                                aggregateCompleteFlag = this.ExportFile(cpuTempAggrData, aggrFilename);

                                //Load and submit aggregated data to KH-VI
                                this.LoadAndSubmittOutputData(cpuTempAggrData, aggregateDate);
                            }

                            //If done aggregation procress then delete the raw data files
                            if (aggregateCompleteFlag)
                            {
                                // Raw files are removed only after the output file for the week
                                // has been confirmed to exist.
                                foreach (string fileName in weeklyFileList[fileIndex].FileNameList)
                                {
                                    string rawDataFilePath = fileName;
                                    CommonFunc.DeleteFile(rawDataFilePath);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Makes a single pass that sums the readings and counts each into one of sixteen half-open
        /// ranges [k, k+8) for k = 0, 8, …, 120. GetRawDataToList admits only values with 0 ≤ value
        /// &lt; 128, so every reading lands in exactly one bin and the bins add up to NrSamples.
        /// For readings 45.5, 50 and 52: Total 147.5, NrSamples 3, Average about 49.17, Bin40_48 =
        /// 1 and Bin48_56 = 2. The caller passes only non-empty lists, which keeps the division for
        /// Average away from zero samples.
        /// </summary>
        private CpuTempAggrEntiry AggregatingCPUTempData(List<double> rawDataList)
        {
            CpuTempAggrEntiry cpuTempAggrDataEnity = new CpuTempAggrEntiry();

            cpuTempAggrDataEnity.NrSamples = rawDataList.Count();
            for (int i = 0; i < cpuTempAggrDataEnity.NrSamples; i++)
            {
                cpuTempAggrDataEnity.Total += rawDataList[i];

                if (0 <= rawDataList[i] && rawDataList[i] < 8)
                {
                    cpuTempAggrDataEnity.Bin00_08++;
                }
                else if (8 <= rawDataList[i] && rawDataList[i] < 16)
                {
                    cpuTempAggrDataEnity.Bin08_16++;
                }
                else if (16 <= rawDataList[i] && rawDataList[i] < 24)
                {
                    cpuTempAggrDataEnity.Bin16_24++;
                }
                else if (24 <= rawDataList[i] && rawDataList[i] < 32)
                {
                    cpuTempAggrDataEnity.Bin24_32++;
                }
                else if (32 <= rawDataList[i] && rawDataList[i] < 40)
                {
                    cpuTempAggrDataEnity.Bin32_40++;

                }
                else if (40 <= rawDataList[i] && rawDataList[i] < 48)
                {
                    cpuTempAggrDataEnity.Bin40_48++;
                }
                else if (48 <= rawDataList[i] && rawDataList[i] < 56)
                {
                    cpuTempAggrDataEnity.Bin48_56++;
                }
                else if (56 <= rawDataList[i] && rawDataList[i] < 64)
                {
                    cpuTempAggrDataEnity.Bin56_64++;

                }
                else if (64 <= rawDataList[i] && rawDataList[i] < 72)
                {
                    cpuTempAggrDataEnity.Bin64_72++;
                }
                else if (72 <= rawDataList[i] && rawDataList[i] < 80)
                {
                    cpuTempAggrDataEnity.Bin72_80++;
                }
                else if (80 <= rawDataList[i] && rawDataList[i] < 88)
                {
                    cpuTempAggrDataEnity.Bin80_88++;

                }
                else if (88 <= rawDataList[i] && rawDataList[i] < 96)
                {
                    cpuTempAggrDataEnity.Bin88_96++;
                }
                else if (96 <= rawDataList[i] && rawDataList[i] < 104)
                {
                    cpuTempAggrDataEnity.Bin96_104++;
                }
                else if (104 <= rawDataList[i] && rawDataList[i] < 112)
                {
                    cpuTempAggrDataEnity.Bin104_112++;

                }
                else if (112 <= rawDataList[i] && rawDataList[i] < 120)
                {
                    cpuTempAggrDataEnity.Bin112_120++;
                }
                else if (120 <= rawDataList[i] && rawDataList[i] < 128)
                {
                    cpuTempAggrDataEnity.Bin120_128++;
                }
            }

            //avg temperature calculating function
            cpuTempAggrDataEnity.Average = cpuTempAggrDataEnity.Total / cpuTempAggrDataEnity.NrSamples;

            // With the readings above, the squared deviations sum to about 22.17; dividing by 2
            // and taking the square root gives about 3.33.
            cpuTempAggrDataEnity.StdDev = GetStandardDeviation(cpuTempAggrDataEnity.Average, rawDataList);

            return cpuTempAggrDataEnity;
        }

        /// <summary>
        /// Appends to the list the caller passes, so readings from several files of one week
        /// accumulate. Row 0 is skipped as a header, and empty rows are ignored. Every other row
        /// must hold exactly two tab-separated columns, and the second must parse through
        /// CommonFunc.StringToDouble to a value in [0, 128). For example, a row with value 47.5 is
        /// kept, while rows with 130, -1, three columns or an unparsable value are dropped
        /// silently.
        /// </summary>
        private void GetRawDataToList(string[] fileContentList, ref List<double> rawDataList)
        {
            if (fileContentList != null)
            {
                int maxRow = fileContentList.Count();
                //0 was header
                for (int row = 1; row < maxRow; row++)
                {
                    if (!string.IsNullOrEmpty(fileContentList[row]))
                    {
                        string[] columnEntities = fileContentList[row].Split(new char[] { '\t' });
                        if (columnEntities.Count() == 2)
                        {
                            double cpuTemp = 0;
                            bool IsConvertSuccess = CommonFunc.StringToDouble(columnEntities[1], ref cpuTemp);
                            if (!IsConvertSuccess)
                                continue;

                            //Avoid incorrect log info is written: 
                            //NOTE: minus is for avoid the error info
                            if (cpuTemp < 0 || 128 <= cpuTemp)
                                continue;

                            rawDataList.Add(cpuTemp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a header row of nineteen tab-separated column names and one value row in the same
        /// order; when adding a field, keep both rows in step with each other and with
        /// LoadAndSubmittOutputData. Returns false for null data or an empty name, and otherwise
        /// true only if the file exists after writing.
        /// </summary>
        private bool ExportFile(CpuTempAggrEntiry aggrData, string filename)
        {
            bool bResult = false;
            if (aggrData != null)
            {
                if (!string.IsNullOrEmpty(filename))
                {
                    StringBuilder strExportFile = new StringBuilder();
                    strExportFile.Append("nrSample\taverage\tstdDev\tBin00_08\tBin08_16\tBin16_24\tBin24_32\tBin32_40\tBin40_48\tBin48_56\tBin56_64\tBin64_72\tBin72_80\tBin80_88\tBin88_96\tBin96_104\tBin104_112\tBin112_120\tBin120_128");
                    strExportFile.Append("\r\n");
                    // Values are formatted with ToString under the current culture, so Average and
                    // StdDev use that culture's decimal separator.
                    strExportFile.Append(aggrData.NrSamples.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Average.ToString()).Append("\t");
                    strExportFile.Append(aggrData.StdDev.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin00_08.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin08_16.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin16_24.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin24_32.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin32_40.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin40_48.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin48_56.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin56_64.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin64_72.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin72_80.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin80_88.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin88_96.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin96_104.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin104_112.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin112_120.ToString()).Append("\t");
                    strExportFile.Append(aggrData.Bin120_128.ToString());

                    // The target folder comes from GetDataFolder, not from _aggrDataFolder, which
                    // is used only for pruning.
                    string userDataPath = CommonFunc.GetDataFolder(@"Sony Corporation\PELVOVAN Care", "KTData");
                    string exportPath = Path.Combine(userDataPath, filename + ".dat1");

                    //TO AVOID FILE LOCK, SO BEFORE GENERATE NEW FILE MUST BE DELETE IT.
                    if (File.Exists(exportPath))
                    {
                        // An existing file for the same week is deleted first and then generated
                        // again.
                        CommonFunc.DeleteFile(exportPath);
                    }

                    CommonFunc.GeneratePlainTextFile(exportPath, strExportFile.ToString());
                    // Success is judged only by the file existing afterwards.
                    if (File.Exists(exportPath))
                    {
                        bResult = true;
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Returns the sample standard deviation: the square root of the summed squared deviations
        /// from average, divided by count − 1. A list of zero or one readings returns 0.
        /// </summary>
        private double GetStandardDeviation(double average, List<double> rpmList)
        {
            double total = 0;
            foreach (double rpm in rpmList)
            {
                var tmpRpm = (double)rpm;
                total += Math.Pow((tmpRpm - average), 2);
            }

            double result = 0;

            if (rpmList.Count > 1)
            {
                result = Math.Sqrt(total / (rpmList.Count - 1));
            }
            return result;
        }

        /// <summary>
        /// Submit output data (avg file like as ThemAggrYYYYMMDD.dat1) to the KH-VI
        /// </summary>
        /// <param name="aggrData">The avg file data like as ThemAggrYYYYMMDD.dat1</param>
        /// <param name="fileDate">week name</param>
        /// <remarks>Single response for KH-VI</remarks>
        private void LoadAndSubmittOutputData(CpuTempAggrEntiry aggrData, DateTime fileDate)
        {
            // Nothing is submitted unless RecordToVI.IsEnable() returns true. The record is keyed
            // by GenerateKey and covers fileDate to fileDate plus seven days, marked as UTC.
            bool bResult = RecordToVI.IsEnable();
            if (bResult)
            {
                // The record holds these version and type strings followed by the same nineteen
                // values, in the same order, as the exported file.
                const string dataVersion = @"1.0.0";
                const string dataType = @"cpuTemperature";

                // Define an array value
                string[] recordArray = new string[] { dataVersion, dataType, 
                                    aggrData.NrSamples.ToString(), aggrData.Average.ToString(),	aggrData.StdDev.ToString(),
                                    aggrData.Bin00_08.ToString(), aggrData.Bin08_16.ToString(), aggrData.Bin16_24.ToString(), 
                                    aggrData.Bin24_32.ToString(), aggrData.Bin32_40.ToString(), aggrData.Bin40_48.ToString(),
                                    aggrData.Bin48_56.ToString(), aggrData.Bin56_64.ToString(), aggrData.Bin64_72.ToString(), 
                                    aggrData.Bin72_80.ToString(), aggrData.Bin80_88.ToString(), aggrData.Bin88_96.ToString(), 
                                    aggrData.Bin96_104.ToString(), aggrData.Bin104_112.ToString(), aggrData.Bin112_120.ToString(), 
                                    aggrData.Bin120_128.ToString()
                                };

                //Get the file date    
                DateTime recordStartTime = fileDate;
                //Get the end date (Weekly Report: endtime = starttime + 7)
                DateTime recordEndTime = fileDate.AddDays(7);
                //Assign the UTC kind for the startime and endtime for UKM requirement
                DateTimeKind kind = DateTimeKind.Utc;

                //record to UKM info
                RecordToVI.RecordDataToVI(GenerateKey(),
                                          APPLICATIONID,
                                          recordArray,
                                          recordStartTime,
                                          recordEndTime,
                                          kind);
            }
        }

        /// <summary>
        /// Builds a device key from the Name, UUID and IdentifyingNumber values read through
        /// CommonFunc, each uppercased invariantly and passed through GetUpperString with a
        /// character-class pattern. They are concatenated in name, UUID, serial order, encoded as
        /// ASCII and hashed with MD5, and the 16-byte hash becomes 32 lowercase hex digits.
        /// Changing the order or the filtering changes every key. Any exception yields an empty
        /// string.
        /// </summary>
        private string GenerateKey()
        {
            string key = string.Empty;
            try
            {
                StringBuilder co = new StringBuilder();
                CommonFunc cf = new CommonFunc();

                string pruductName = cf.Name;
                string pruductSerial = cf.IdentifyingNumber;
                string monitorSerial = cf.UUID;

                pruductName = CommonFunc.GetUpperString(pruductName.ToUpperInvariant(), @"[A-Z|0-9|\-]");
                pruductSerial = CommonFunc.GetUpperString(pruductSerial.ToUpperInvariant(), @"[0-9|\-]");
                monitorSerial = CommonFunc.GetUpperString(monitorSerial.ToUpperInvariant(), @"[A-Z|0-9|\-]");


                byte[] hash = { 0x00 };
                co.Append(pruductName).Append(monitorSerial).Append(pruductSerial);
                // ASCII encoding replaces any character outside 7-bit ASCII with '?' before
                // hashing.
                hash = ASCIIEncoding.ASCII.GetBytes(co.ToString());

                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                hash = md5.ComputeHash(hash);

                StringBuilder hashStr = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // The x2 format writes each byte as two lowercase hex digits, zero-padded.
                    hashStr.AppendFormat("{0:x2}", hash[i]);
                }

                key = hashStr.ToString();
                md5.Clear();
                hash = null;
            }
            catch
            {
                key = string.Empty;
            }

            return key;
        }
    }
}
