/*
 * Turns per-process usage records into daily and then weekly summaries, ranks processes by a CPU
 * and I/O score, writes the results to data files and, when enabled, submits the weekly rows.
 * AggregateData does all of this on one background thread. It first sets _utcToday to UTC midnight
 * and fills the three folder fields. It then groups raw files by day, aggregates each day before
 * today into a ProDay file, prunes weekly files of unfinished weeks, aggregates each finished week
 * of ProDay files into ProAggr files, and removes expired or oversized .dat1 files. The daily and
 * weekly passes share one pipeline: parse tab-separated lines, group per run, group per process,
 * score with GetMaxIORate and AnalyzeTempList, sort, and export the top 200 rows. Source files are
 * deleted only after their export succeeds.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using GalveVik;
using GalveVik.Utilities;
using System.ComponentModel.Composition;

#endregion

namespace JaldeRo
{
    /// <summary>
    /// Exported to the composition container as an IKTPlugin with a shared creation policy, so
    /// importers receive a single instance per container and the fields below are reused across
    /// calls to AggregateData.
    /// </summary>
    [Export(typeof(IKTPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SystemPro : IKTPlugin
    {
        #region Constants

        private const string ASSEMBLYNAME = "JaldeRo";
        /// <summary>
        /// Search patterns for Directory.GetFiles. The date the code reads is the last eight
        /// characters of the name before the extension, in yyyyMMdd form.
        /// </summary>
        private const string RAWDATA_FILENAME = "P*.dat";
        private const string AGGRDATA_FILENAME = "ProAggr*.dat";
        private const string COMPLEX_AGGRDATA_FILENAME = "ProAggr*.dat1";
        private const string DAILYDATA_FILENAME = "ProDay*.dat";
        /// <summary>
        /// Passed with each submitted record to RecordToVI.RecordDataToVI. VERSION and SUBMITTYPE
        /// are the first two entries of every submitted value array.
        /// </summary>
        private const string APPLICATIONID = "PELVOVAN Care K";
        private const string VERSION = "1.0.0";
        private const string SUBMITTYPE = "systemProcessUsage";

        #endregion

        #region Fields

        /// <summary>
        /// Folder fields stay empty until AggregateData's thread assigns them, and the helper
        /// methods read them, so the helpers depend on being called after that assignment.
        /// </summary>
        private string _rawDataFolder = string.Empty;
        private string _aggrDataFolder = string.Empty;
        private string _aggrDailyDataFolder = string.Empty;

        /// <summary>
        /// Starts as the current UTC time including its clock part. Each run replaces it with UTC
        /// midnight, and the date checks on file names compare against that value.
        /// </summary>
        private DateTime _utcToday = DateTime.UtcNow;

        #endregion

        #region Public Methods

        /// <summary>
        /// Reports whether this plugin handles the requested parameter. For ParameterEnum.SystemPro
        /// it writes the assembly name into the ref argument and returns true; for any other value
        /// it returns false and leaves the argument as it was.
        /// </summary>
        public bool IsSupport(ParameterEnum parameter, ref string assebmlyName)
        {
            bool isSupport = false;
            if (parameter == ParameterEnum.SystemPro)
            {
                assebmlyName = SystemPro.ASSEMBLYNAME;
                isSupport = true;
            }
            return isSupport;
        }

        /// <summary>
        /// Starts the aggregation on a background thread and returns at once. Any exception inside
        /// the work is swallowed, and the callback is handed to CommonFunc.PublishExecutedCommand
        /// in the finally block, so it is passed on whether the work completes or throws.
        /// </summary>
        public void AggregateData(Action<string> callbackFunction)
        {
            Thread saveDBThread = null;
            saveDBThread = new Thread(new ThreadStart(
                () =>
                {
                    try
                    {
                        // Truncating to midnight makes a file stamped today compare equal to
                        // _utcToday, and the daily pass treats such a day as not yet finished.
                        DateTime utcNow = DateTime.UtcNow;
                        this._utcToday = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, 0, 0, 0);
                        // The folders must be set before GetDailyFileList, which reads
                        // _aggrDataFolder through GetlatestWeeklyFileEndDate and scans
                        // _aggrDailyDataFolder.
                        this._rawDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\VTData");
                        this._aggrDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\KTData");
                        this._aggrDailyDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\KTData\ProData");
                        List<DailyDataEntify> dailyRawDataList = new List<DailyDataEntify>();
                        this.GetDailyFileList(this._rawDataFolder, SystemPro.RAWDATA_FILENAME, ref dailyRawDataList);
                        // Daily aggregation runs before the weekly pass because the weekly pass
                        // reads the ProDay files it writes.
                        this.AggrDailyData(dailyRawDataList);
                        // Weekly files of a week that has not ended are removed here, for both the
                        // .dat and .dat1 outputs, before any weekly export runs.
                        this.DeleteInconsistentWeeklyFiles(this._aggrDataFolder, SystemPro.AGGRDATA_FILENAME);
                        this.DeleteInconsistentWeeklyFiles(this._aggrDataFolder, SystemPro.COMPLEX_AGGRDATA_FILENAME);
                        List<WeeklyFileInfo> weeklyDailyList = new List<WeeklyFileInfo>();
                        // CommonFunc.GetWeekFileList fills the list with WeeklyFileInfo entries,
                        // whose BeginAggrDateTime and FileNameList drive AggrWeeklyData.
                        CommonFunc.GetWeekFileList(this._aggrDailyDataFolder, SystemPro.DAILYDATA_FILENAME, ref weeklyDailyList);
                        this.AggrWeeklyData(weeklyDailyList);
                        // The retention cutoff is six calendar months before today's midnight. The
                        // .dat1 files are passed with it to RemoveLocalFileExpire, then to
                        // RemoveLocalFileLarger with a limit of 10 * 1024 * 1024 = 10,485,760
                        // bytes.
                        DateTime latestFileDate = this._utcToday.AddMonths(-6);
                        long halfMB = 10 * 1024 * 1024;
                        CommonFunc.RemoveLocalFileExpire(this._aggrDataFolder,
                            SystemPro.COMPLEX_AGGRDATA_FILENAME,
                            latestFileDate);
                        CommonFunc.RemoveLocalFileLarger(this._aggrDataFolder,
                            SystemPro.COMPLEX_AGGRDATA_FILENAME,
                            halfMB);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        CommonFunc.PublishExecutedCommand(SystemPro.ASSEMBLYNAME, callbackFunction);
                    }
                }));

            // A background thread does not keep the process alive when the foreground threads end.
            saveDBThread.IsBackground = true;
            saveDBThread.Name = "JaldeRo aggr thread";
            saveDBThread.Priority = ThreadPriority.Normal;
            saveDBThread.Start();

            // The thread is registered with PluginThreadWatcher under the assembly name, with a
            // timeout of 1000 * 60 * 60 = 3,600,000 ms (one hour) and WaitForTimeout set.
            PluginThreadEntity pluginThreadEntiry = new PluginThreadEntity()
            {
                AggrThread = saveDBThread,
                MillisecondsTimeout = 1000 * 60 * 60,
                WaitForTimeout = true
            };
            PluginThreadWatcher.SetPluginThreadDic(ASSEMBLYNAME, pluginThreadEntiry);
        }

        #endregion

        #region Private Methods

        #region Aggr Daily Data

        /// <summary>
        /// Aggregates each collected day strictly before today into one ProDay file. Every raw file
        /// of the day is decoded by ReadVTRawData and parsed into rawDataList. An empty file is
        /// deleted and skipped, while a file that throws sets readFailed, which blocks the export
        /// and keeps that day's raw files in place. The raw files of a day are deleted only when
        /// ExportFile reports success.
        /// </summary>
        private void AggrDailyData(List<DailyDataEntify> dailyDataList)
        {
            if (dailyDataList.Count == 0) return;

            List<RawDataEntity> rawDataList = new List<RawDataEntity>();
            List<RawDataEntity> firstGroupResultList = new List<RawDataEntity>();
            List<AggrDataEntity> secondGroupResultList = new List<AggrDataEntity>();
            Dictionary<string, double> maxIORateDic = new Dictionary<string, double>();
            for (int i = 0; i < dailyDataList.Count; i++)
            {
                // The working lists are reused for every day, so they are cleared at the top of
                // each iteration; without this, a day with no parsed rows would export the
                // previous day's results.
                firstGroupResultList.Clear();
                secondGroupResultList.Clear();
                maxIORateDic.Clear();

                try
                {
                    DateTime endDatetimeInFileName = dailyDataList[i].FileDate;
                    // Example: with _utcToday at midnight of day D, a day stamped D-1 is
                    // aggregated, while one stamped D is skipped and its files stay in place.
                    if (DateTime.Compare(endDatetimeInFileName, this._utcToday) < 0)
                    {
                        // Get raw data from raw data list
                        rawDataList.Clear();
                        bool readFailed = false;
                        foreach (String filefullPathName in dailyDataList[i].FileNameList)
                        {
                            try
                            {
                                string fileContentData = string.Empty;
                                // Read data from file
                                ReadVTRawData.ReadRawData(filefullPathName, ref fileContentData);
                                // An empty decoded file carries no rows, so it is deleted and
                                // skipped without marking the read as failed.
                                if (string.IsNullOrEmpty(fileContentData))
                                {
                                    // delete file
                                    CommonFunc.DeleteFile(filefullPathName);
                                    continue;
                                }
                                // Lines are split on CRLF. GetDataToDailyList skips the first line
                                // of each file as a header.
                                string[] splitContentStringArray = fileContentData.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                                GetDataToDailyList(splitContentStringArray, ref rawDataList);
                            }
                            catch
                            {
                                readFailed = true;
                            }
                        }

                        // rawDataList collects rows from all files of the day, so runs recorded in
                        // several files of the same day are merged by the grouping below.
                        if (rawDataList != null && rawDataList.Count > 0)
                        {
                            // Group by 1
                            firstGroupResultList = AggrDailyFirstGroup(rawDataList);
                        }

                        // Export needs every file of the day to have been read without an
                        // exception and at least one grouped row.
                        if (!readFailed && firstGroupResultList.Count > 0)
                        {
                            // Group by 2
                            secondGroupResultList = AggrDailySecondGroup(firstGroupResultList);

                            // GetMaxIORate must run first, because AnalyzeTempList divides each
                            // row's I/O rate by the per-Sid maximum it collects.
                            this.GetMaxIORate(secondGroupResultList, ref maxIORateDic);
                            this.AnalyzeTempList(maxIORateDic, ref secondGroupResultList);

                            // Sorting by Pct in descending order puts the highest-scoring
                            // processes first, and those are the rows kept by the 200-row cap in
                            // ExportFile.
                            var orderList = secondGroupResultList.OrderByDescending(item => item.Pct).ToList();
                            // Export Daily Data
                            string weeklyFilename = "ProDay" + endDatetimeInFileName.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                            // Raw files are removed only after ExportFile confirms the output
                            // exists. A failed export leaves them on disk, so a later run can
                            // collect them again.
                            if (ExportFile(false, orderList, weeklyFilename))
                            {
                                foreach (String rawfilefullPathName in dailyDataList[i].FileNameList)
                                {
                                    // Delete Processed raw data files
                                    CommonFunc.DeleteFile(rawfilefullPathName);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 2nd aggr
        /// </summary>
        /// <param name="rawDataList">raw data</param>
        /// <returns>Aggr Data</returns>
        private List<RawDataEntity> AggrDailyFirstGroup(List<RawDataEntity> rawDataList)
        {
            // A null or empty input returns an empty list rather than null.
            List<RawDataEntity> firstGroupResultList = new List<RawDataEntity>();
            if (rawDataList == null || rawDataList.Count == 0)
            {
                return firstGroupResultList;
            }
            // Collapses rows that share process identity, Sid and FirstStartTime, so each run
            // becomes one row with each counter at its largest reported value. Example: two rows
            // of one run with CpuUserSec 3 and 5 and TotalTimeRun 40 and 60 give one row with 5
            // and 60.
            var d3 = from entity in rawDataList
                     group entity by new
                     {
                         entity.ProcessName,
                         entity.ProcessVer,
                         entity.Sid,
                         entity.ProcessType,
                         entity.FirstStartTime,
                         entity.ProcessDesc,
                         entity.ProcessCompany
                     } into g
                     select new RawDataEntity
                     {
                         ProcessName = g.Key.ProcessName,
                         ProcessVer = g.Key.ProcessVer,
                         Sid = g.Key.Sid,
                         ProcessType = g.Key.ProcessType,
                         FirstStartTime = g.Key.FirstStartTime,
                         ProcessDesc = g.Key.ProcessDesc,
                         ProcessCompany = g.Key.ProcessCompany,
                         TotalTimeRun = g.Max(item => item.TotalTimeRun),
                         CpuKernelSec = g.Max(item => item.CpuKernelSec),
                         CpuUserSec = g.Max(item => item.CpuUserSec),
                         IoBytesRead = g.Max(item => item.IoBytesRead),
                         IoBytesWrite = g.Max(item => item.IoBytesWrite),
                         IoBytesOther = g.Max(item => item.IoBytesOther),
                         Pagefaults = g.Max(item => item.Pagefaults),
                     };

            // The query is deferred; the grouping actually runs when ToList materializes it.
            if (d3 != null)
            {
                firstGroupResultList = d3.ToList();
            }
            return firstGroupResultList;
        }

        /// <summary>
        /// 3rd aggr
        /// </summary>
        /// <param name="firstAggrDataList">first group result</param>
        /// <returns>Aggr Data</returns>
        private List<AggrDataEntity> AggrDailySecondGroup(List<RawDataEntity> firstAggrDataList)
        {
            List<AggrDataEntity> secondGroupResultList = new List<AggrDataEntity>();
            if (firstAggrDataList == null || firstAggrDataList.Count == 0)
            {
                return secondGroupResultList;
            }
            // Groups the per-run rows by process identity and Sid without the start time and sums
            // them, so NumRuns counts the runs and FirstStartTime is the earliest. Example: runs
            // with TotalTimeRun 60 and 30 and CpuKernelSec 2 and 1 give TotalTimeRun 90,
            // CpuKernelSec 3 and NumRuns 2. Pct is not set here.
            var d2 = from entity in firstAggrDataList
                     group entity by new
                     {
                         entity.ProcessName,
                         entity.ProcessVer,
                         entity.Sid,
                         entity.ProcessType,
                         entity.ProcessDesc,
                         entity.ProcessCompany
                     } into g
                     select new AggrDataEntity
                     {
                         ProcessName = g.Key.ProcessName,
                         ProcessVer = g.Key.ProcessVer,
                         Sid = g.Key.Sid,
                         ProcessType = g.Key.ProcessType,
                         ProcessDesc = g.Key.ProcessDesc,
                         ProcessCompany = g.Key.ProcessCompany,
                         FirstStartTime = g.Min(item => item.FirstStartTime),
                         TotalTimeRun = g.Sum(item => item.TotalTimeRun),
                         NumRuns = g.Count(),
                         CpuKernelSec = g.Sum(item => item.CpuKernelSec),
                         CpuUserSec = g.Sum(item => item.CpuUserSec),
                         IoBytesRead = g.Sum(item => item.IoBytesRead),
                         IoBytesWrite = g.Sum(item => item.IoBytesWrite),
                         IoBytesOther = g.Sum(item => item.IoBytesOther),
                         Pagefaults = g.Sum(item => item.Pagefaults)
                     };
            if (d2 != null)
            {
                secondGroupResultList = d2.ToList();
            }
            return secondGroupResultList;
        }

        private void GetDataToDailyList(string[] dailyDataList, ref List<RawDataEntity> rawDataList)
        {
            // Sid carries forward: a line with an empty field 1 takes the last non-empty Sid seen
            // earlier in the same call, and stays empty if none was seen yet. lastSid restarts
            // with every call, and the caller calls once per file.
            string lastSid = string.Empty;
            for (int i = 1; i < dailyDataList.Length; i++)
            {
                if (!string.IsNullOrEmpty(dailyDataList[i]))
                {
                    try
                    {
                        string[] itemArray = dailyDataList[i].Split('\t');
                        if (itemArray.Length == 15)
                        {
                            if (!string.IsNullOrEmpty(itemArray[1]) && !string.Equals(itemArray[1], lastSid))
                            {
                                lastSid = itemArray[1];
                            }
                            // A line without a start time still updates lastSid above but adds no
                            // row.
                            if (!string.IsNullOrEmpty(itemArray[5]))
                            {
                                RawDataEntity rawDataEntity = new RawDataEntity();
                                rawDataEntity.Sid = lastSid;
                                rawDataEntity.ProcessName = itemArray[2];
                                rawDataEntity.ProcessVer = itemArray[3];
                                rawDataEntity.ProcessType = itemArray[4];
                                // The seed value is replaced on a successful parse; on failure the
                                // row is skipped, so the seed never reaches a stored row.
                                DateTime tempB = this._utcToday;
                                if (!CommonFunc.StringToDateTime(itemArray[5], @"yyyy/MM/dd HH:mm:ss", ref tempB))
                                {
                                    continue;
                                }
                                rawDataEntity.FirstStartTime = tempB;
                                double tempD = 0;
                                if (!CommonFunc.StringToDouble(itemArray[6], ref tempD))
                                {
                                    continue;
                                }
                                rawDataEntity.CpuKernelSec = tempD;
                                tempD = 0;
                                if (!CommonFunc.StringToDouble(itemArray[7], ref tempD))
                                {
                                    continue;
                                }
                                rawDataEntity.CpuUserSec = tempD;
                                tempD = 0;
                                if (!CommonFunc.StringToDouble(itemArray[8], ref tempD))
                                {
                                    continue;
                                }
                                rawDataEntity.IoBytesRead = tempD;
                                tempD = 0;
                                if (!CommonFunc.StringToDouble(itemArray[9], ref tempD))
                                {
                                    continue;
                                }
                                rawDataEntity.IoBytesWrite = tempD;
                                tempD = 0;
                                if (!CommonFunc.StringToDouble(itemArray[10], ref tempD))
                                {
                                    continue;
                                }
                                rawDataEntity.IoBytesOther = tempD;
                                tempD = 0;
                                if (!CommonFunc.StringToDouble(itemArray[11], ref tempD))
                                {
                                    continue;
                                }
                                rawDataEntity.Pagefaults = tempD;
                                tempD = 0;
                                if (!CommonFunc.StringToDouble(itemArray[14], ref tempD))
                                {
                                    continue;
                                }
                                rawDataEntity.TotalTimeRun = tempD;
                                rawDataEntity.ProcessDesc = itemArray[12];
                                rawDataEntity.ProcessCompany = itemArray[13];
                                rawDataList.Add(rawDataEntity);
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
        /// Builds the per-day lists of raw files to aggregate and deletes files that must not be
        /// processed. A raw .dat file whose name ends in a valid yyyyMMdd stamp is deleted if it is
        /// dated after today. It is also deleted if a completed weekly file already covers its
        /// date. Otherwise it is added to the entry for its date. Existing ProDay files then get
        /// the same future and covered checks.
        /// </summary>
        private void GetDailyFileList(string srcFilePath, string fileNameFilter, ref List<DailyDataEntify> dailyDataList)
        {
            // hasRawData stays true when the folder is missing, but filenameList is then null, so
            // the loop below is skipped anyway.
            bool hasRawData = true;
            string[] filenameList = null;
            if (Directory.Exists(srcFilePath))
            {
                try
                {
                    filenameList = Directory.GetFiles(srcFilePath, fileNameFilter, SearchOption.TopDirectoryOnly);
                    if (filenameList == null || filenameList.Length == 0)
                    {
                        hasRawData = false;
                    }
                }
                catch
                {
                    hasRawData = false;
                }
            }

            // latestEndDate is read only when GetlatestWeeklyFileEndDate returns true, which is
            // when it has been set.
            DateTime latestEndDate = DateTime.UtcNow;
            bool hasAggrData = this.GetlatestWeeklyFileEndDate(ref latestEndDate);

            if (hasRawData && filenameList != null)
            {
                foreach (string filefullPathName in filenameList)
                {
                    if (!string.IsNullOrEmpty(filefullPathName))
                    {
                        try
                        {
                            // Directory.GetFiles with a three-letter extension in the pattern also
                            // returns longer extensions such as .dat1, so a file is kept only when
                            // its extension is exactly .dat.
                            if (Path.GetExtension(filefullPathName) != ".dat")
                            {
                                continue;
                            }

                            string filename = Path.GetFileNameWithoutExtension(filefullPathName);
                            // The date is the last eight characters of the base name. A name
                            // shorter than eight characters throws in Substring, and the catch
                            // turns that into a skip.
                            string endDatetimeString = filename.Substring(filename.Length - 8, 8);
                            DateTime endDatetime = DateTime.UtcNow;
                            bool convertSucess = CommonFunc.StringToDateTime(endDatetimeString, @"yyyyMMdd", ref endDatetime);
                            if (!convertSucess)
                            {
                                continue;
                            }
                            // Example: with today at midnight D, a file stamped D+1 is deleted
                            // here and one stamped D passes.
                            if (endDatetime > this._utcToday)
                            {
                                // Remove future file
                                CommonFunc.DeleteFile(filefullPathName);
                                continue;
                            }

                            // Example: if the newest completed weekly file begins on day B,
                            // latestEndDate is B+7, so a raw file stamped B+6 is deleted as
                            // already covered and one stamped B+7 is kept.
                            if (hasAggrData && endDatetime < latestEndDate)
                            {
                                CommonFunc.DeleteFile(filefullPathName);
                                continue;
                            }

                            bool isAddNew = true;
                            int index = -1;
                            // Files with the same date share one DailyDataEntify, so a day with
                            // several raw files is aggregated together.
                            if (this.IsAddFileToDailyList(endDatetime, dailyDataList, ref index))
                            {
                                dailyDataList[index].FileNameList.Add(filefullPathName);
                                isAddNew = false;
                            }
                            if (isAddNew)
                            {
                                DailyDataEntify entity = new DailyDataEntify();
                                entity.FileDate = endDatetime;
                                entity.FileNameList.Add(filefullPathName);
                                dailyDataList.Add(entity);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Existing ProDay files in the daily folder get the same date cleanup but are not
            // added to any list; GetWeekFileList reads them later.
            if (Directory.Exists(this._aggrDailyDataFolder))
            {
                string[] aggrFilenameList = null;
                try
                {
                    aggrFilenameList = Directory.GetFiles(this._aggrDailyDataFolder, SystemPro.DAILYDATA_FILENAME, SearchOption.TopDirectoryOnly);
                }
                catch
                {
                    aggrFilenameList = null;
                }

                if (aggrFilenameList != null && aggrFilenameList.Length > 0)
                {
                    foreach (string rawFilefullPathName in aggrFilenameList)
                    {
                        if (!string.IsNullOrEmpty(rawFilefullPathName))
                        {
                            try
                            {
                                string rawfilename = Path.GetFileNameWithoutExtension(rawFilefullPathName);
                                string rawendDatetimeString = rawfilename.Substring(rawfilename.Length - 8, 8);
                                DateTime rawendDatetime = DateTime.UtcNow;
                                bool rawconvertSucess = CommonFunc.StringToDateTime(rawendDatetimeString, @"yyyyMMdd", ref rawendDatetime);
                                if (!rawconvertSucess)
                                {
                                    continue;
                                }
                                if (rawendDatetime > this._utcToday)
                                {
                                    // Remove future file
                                    CommonFunc.DeleteFile(rawFilefullPathName);
                                }

                                if (hasAggrData && rawendDatetime < latestEndDate)
                                {
                                    CommonFunc.DeleteFile(rawFilefullPathName);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the latest begin date among weekly ProAggr files whose week (begin to begin+6)
        /// ended before today. On success it sets latestEndDate to begin+7, the day after that
        /// week. It returns false and leaves the argument untouched when the folder is missing or
        /// no file qualifies.
        /// </summary>
        private bool GetlatestWeeklyFileEndDate(ref DateTime latestEndDate)
        {
            bool hasAggrData = false;
            if (Directory.Exists(this._aggrDataFolder))
            {
                string[] aggrFilenameList = Directory.GetFiles(this._aggrDataFolder, SystemPro.AGGRDATA_FILENAME, SearchOption.TopDirectoryOnly);
                DateTime dateTime = DateTime.MinValue;
                if (aggrFilenameList.Length > 0)
                {
                    foreach (string aggrFilefullPathName in aggrFilenameList)
                    {
                        if (!string.IsNullOrEmpty(aggrFilefullPathName))
                        {
                            try
                            {
                                string aggrfilename = Path.GetFileNameWithoutExtension(aggrFilefullPathName);
                                string aggrendDatetimeString = aggrfilename.Substring(aggrfilename.Length - 8, 8);
                                DateTime tempBeginDatetime = DateTime.UtcNow;
                                bool aggrconvertSucess = CommonFunc.StringToDateTime(aggrendDatetimeString, @"yyyyMMdd", ref tempBeginDatetime);
                                if (!aggrconvertSucess)
                                {
                                    continue;
                                }
                                DateTime tempEndDatetime = tempBeginDatetime.AddDays(6);
                                // Example: with today at D, a file beginning on D-7 ends on D-1
                                // and counts; one beginning on D-6 ends on D and is ignored.
                                if (tempEndDatetime < this._utcToday && tempBeginDatetime > dateTime)
                                {
                                    dateTime = tempBeginDatetime;
                                    hasAggrData = true;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                if (hasAggrData)
                {
                    latestEndDate = dateTime.AddDays(7);
                }
            }
            return hasAggrData;
        }

        /// <summary>
        /// Linear search for an entry with exactly the same FileDate. On a match it sets index and
        /// returns true; otherwise it returns false and leaves index unchanged.
        /// </summary>
        private bool IsAddFileToDailyList(DateTime fileDate, List<DailyDataEntify> dataList, ref int index)
        {
            bool isExist = false;
            for (int i = 0; i < dataList.Count; i++)
            {
                if (DateTime.Compare(dataList[i].FileDate, fileDate) == 0)
                {
                    index = i;
                    isExist = true;
                    break;
                }
            }
            return isExist;
        }
        #endregion

        #region Aggr Weekly Data

        /// <summary>
        /// Aggregates each week that began before the current week's start into one ProAggr file
        /// pair and submits it. The pass mirrors AggrDailyData: ProDay files are read through
        /// VKDataWrapper, empty ones are deleted, and a read that throws blocks the export. Source
        /// files are deleted only after ExportFile succeeds. LoadAndSubmittOutputData is called
        /// after grouping whether or not the export succeeded.
        /// </summary>
        private void AggrWeeklyData(List<WeeklyFileInfo> weeklyFileList)
        {
            // There is no Aggr Data
            if (weeklyFileList.Count == 0) return;

            List<AggrDataEntity> rawDataList = new List<AggrDataEntity>();
            List<AggrDataEntity> firstGroupResultList = new List<AggrDataEntity>();
            List<AggrDataEntity> secondGroupResultList = new List<AggrDataEntity>();
            Dictionary<string, double> maxIORateDic = new Dictionary<string, double>();
            // currentBeginDate is the value CommonFunc.GetTheWeekSunday returns for today; weeks
            // beginning on or after it are skipped.
            DateTime currentBeginDate = CommonFunc.GetTheWeekSunday(this._utcToday);
            for (int i = 0; i < weeklyFileList.Count; i++)
            {
                DateTime tempBeginDateTime = weeklyFileList[i].BeginAggrDateTime;
                firstGroupResultList.Clear();
                secondGroupResultList.Clear();
                maxIORateDic.Clear();
                if (DateTime.Compare(tempBeginDateTime, currentBeginDate) < 0)
                {
                    // Get raw data from raw data list
                    rawDataList.Clear();
                    bool readFailed = false;
                    foreach (String filefullPathName in weeklyFileList[i].FileNameList)
                    {
                        try
                        {
                            string fileContentData = string.Empty;
                            // Read data from file
                            VKDataWrapper.ReadDataFile(filefullPathName, ref fileContentData);
                            if (string.IsNullOrEmpty(fileContentData))
                            {
                                // delete file
                                CommonFunc.DeleteFile(filefullPathName);
                                continue;
                            }
                            string[] splitContentStringArray = fileContentData.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                            GetDailyDataToList(splitContentStringArray, ref rawDataList);
                        }
                        catch
                        {
                            readFailed = true;
                        }
                    }

                    // The first grouping runs only when rows were parsed. Otherwise the cleared
                    // list stays empty, and the week is neither exported nor submitted.
                    if (rawDataList.Count != 0)
                    {
                        // Group by 1
                        firstGroupResultList = AggrWeeklyFirstGroup(rawDataList);
                    }

                    if (!readFailed && firstGroupResultList.Count > 0)
                    {
                        // Group by 2
                        secondGroupResultList = AggrWeeklySecondGroup(firstGroupResultList);

                        this.GetMaxIORate(secondGroupResultList, ref maxIORateDic);
                        this.AnalyzeTempList(maxIORateDic, ref secondGroupResultList);

                        var orderList = secondGroupResultList.OrderByDescending(item => item.Pct).ToList();
                        // Export Weekly Data
                        string weeklyFilename = "ProAggr" + tempBeginDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                        if (ExportFile(true, orderList, weeklyFilename))
                        {
                            foreach (String rawfilefullPathName in weeklyFileList[i].FileNameList)
                            {
                                // Delete Processed raw data files
                                CommonFunc.DeleteFile(rawfilefullPathName);
                            }
                        }

                        // Upload
                        this.LoadAndSubmittOutputData(tempBeginDateTime, orderList);
                    }
                }
            }
        }

        /// <summary>
        /// 2nd aggr
        /// </summary>
        /// <param name="dailyDataList">daily data</param>
        /// <returns>Aggr Data</returns>
        private List<AggrDataEntity> AggrWeeklyFirstGroup(List<AggrDataEntity> dailyDataList)
        {
            List<AggrDataEntity> firstGroupResultList = new List<AggrDataEntity>();
            if (dailyDataList == null || dailyDataList.Count == 0)
            {
                return firstGroupResultList;
            }
            // Rows from different daily files that share identity, Sid and FirstStartTime collapse
            // into one row: NumRuns is summed, while each counter keeps its largest value.
            // Example: daily rows with NumRuns 1 and 1 and TotalTimeRun 50 and 80 give NumRuns 2
            // and TotalTimeRun 80.
            var d5 = from entity in dailyDataList
                     group entity by new
                     {
                         entity.ProcessName,
                         entity.ProcessVer,
                         entity.Sid,
                         entity.ProcessType,
                         entity.FirstStartTime,
                         entity.ProcessDesc,
                         entity.ProcessCompany
                     } into g
                     select new AggrDataEntity
                     {
                         ProcessName = g.Key.ProcessName,
                         ProcessVer = g.Key.ProcessVer,
                         Sid = g.Key.Sid,
                         ProcessType = g.Key.ProcessType,
                         FirstStartTime = g.Key.FirstStartTime,
                         ProcessDesc = g.Key.ProcessDesc,
                         ProcessCompany = g.Key.ProcessCompany,
                         NumRuns = g.Sum(item => item.NumRuns),
                         TotalTimeRun = g.Max(item => item.TotalTimeRun),
                         CpuKernelSec = g.Max(item => item.CpuKernelSec),
                         CpuUserSec = g.Max(item => item.CpuUserSec),
                         IoBytesRead = g.Max(item => item.IoBytesRead),
                         IoBytesWrite = g.Max(item => item.IoBytesWrite),
                         IoBytesOther = g.Max(item => item.IoBytesOther),
                         Pagefaults = g.Max(item => item.Pagefaults)
                     };

            if (d5 != null)
            {
                firstGroupResultList = d5.ToList();
            }
            return firstGroupResultList;
        }

        /// <summary>
        /// 3rd aggr
        /// </summary>
        /// <param name="firstGroupDataList">first group result</param>
        /// <returns>Aggr Data</returns>
        private List<AggrDataEntity> AggrWeeklySecondGroup(List<AggrDataEntity> firstGroupDataList)
        {
            List<AggrDataEntity> secondGroupResultList = new List<AggrDataEntity>();
            if (firstGroupDataList == null || firstGroupDataList.Count == 0)
            {
                return secondGroupResultList;
            }
            // Drops the start time from the key and sums every counter and NumRuns, giving one row
            // per process identity and Sid with the earliest FirstStartTime.
            var d4 = from entity in firstGroupDataList
                     group entity by new
                     {
                         entity.ProcessName,
                         entity.ProcessVer,
                         entity.Sid,
                         entity.ProcessType,
                         entity.ProcessDesc,
                         entity.ProcessCompany
                     } into g
                     select new AggrDataEntity
                     {
                         ProcessName = g.Key.ProcessName,
                         ProcessVer = g.Key.ProcessVer,
                         Sid = g.Key.Sid,
                         ProcessType = g.Key.ProcessType,
                         ProcessDesc = g.Key.ProcessDesc,
                         ProcessCompany = g.Key.ProcessCompany,
                         FirstStartTime = g.Min(item => item.FirstStartTime),
                         TotalTimeRun = g.Sum(item => item.TotalTimeRun),
                         NumRuns = g.Sum(item => item.NumRuns),
                         CpuKernelSec = g.Sum(item => item.CpuKernelSec),
                         CpuUserSec = g.Sum(item => item.CpuUserSec),
                         IoBytesRead = g.Sum(item => item.IoBytesRead),
                         IoBytesWrite = g.Sum(item => item.IoBytesWrite),
                         IoBytesOther = g.Sum(item => item.IoBytesOther),
                         Pagefaults = g.Sum(item => item.Pagefaults)
                     };
            if (d4 != null)
            {
                secondGroupResultList = d4.ToList();
            }
            return secondGroupResultList;
        }

        private void GetDailyDataToList(string[] dailydataContent, ref List<AggrDataEntity> dailyDataList)
        {
            for (int i = 1; i < dailydataContent.Length; i++)
            {
                if (!string.IsNullOrEmpty(dailydataContent[i]))
                {
                    try
                    {
                        string[] itemArray = dailydataContent[i].Split('\t');
                        if (itemArray.Length == 15 && !string.IsNullOrEmpty(itemArray[4]))
                        {
                            AggrDataEntity aggrDataEntity = new AggrDataEntity();
                            aggrDataEntity.Sid = itemArray[0];
                            aggrDataEntity.ProcessName = itemArray[1];
                            aggrDataEntity.ProcessVer = itemArray[2];
                            aggrDataEntity.ProcessType = itemArray[3];
                            DateTime tempB = this._utcToday;
                            if (!CommonFunc.StringToDateTime(itemArray[4], @"yyyy/MM/dd HH:mm:ss", ref tempB))
                            {
                                continue;
                            }
                            aggrDataEntity.FirstStartTime = tempB;
                            double tempD = 0;
                            if (!CommonFunc.StringToDouble(itemArray[5], ref tempD))
                            {
                                continue;
                            }
                            aggrDataEntity.TotalTimeRun = tempD;
                            int tempI = 0;
                            if (!CommonFunc.StringToInt(itemArray[6], ref tempI))
                            {
                                continue;
                            }
                            aggrDataEntity.NumRuns = tempI;
                            tempD = 0;
                            if (!CommonFunc.StringToDouble(itemArray[7], ref tempD))
                            {
                                continue;
                            }
                            aggrDataEntity.CpuKernelSec = tempD;
                            tempD = 0;
                            if (!CommonFunc.StringToDouble(itemArray[8], ref tempD))
                            {
                                continue;
                            }
                            aggrDataEntity.CpuUserSec = tempD;
                            tempD = 0;
                            if (!CommonFunc.StringToDouble(itemArray[9], ref tempD))
                            {
                                continue;
                            }
                            aggrDataEntity.IoBytesRead = tempD;
                            tempD = 0;
                            if (!CommonFunc.StringToDouble(itemArray[10], ref tempD))
                            {
                                continue;
                            }
                            aggrDataEntity.IoBytesWrite = tempD;
                            tempD = 0;
                            if (!CommonFunc.StringToDouble(itemArray[11], ref tempD))
                            {
                                continue;
                            }
                            aggrDataEntity.IoBytesOther = tempD;
                            tempD = 0;
                            if (!CommonFunc.StringToDouble(itemArray[12], ref tempD))
                            {
                                continue;
                            }
                            aggrDataEntity.Pagefaults = tempD;
                            aggrDataEntity.ProcessDesc = itemArray[13];
                            aggrDataEntity.ProcessCompany = itemArray[14];
                            dailyDataList.Add(aggrDataEntity);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Deletes weekly files matching the pattern in the given folder when their week has not
        /// finished. A file beginning on day B covers B to B+6 and is deleted when B+6 is today or
        /// later. Example: with today at D, a file beginning on D-6 is deleted and one beginning on
        /// D-7 is kept. Files whose stamp does not parse are left alone.
        /// </summary>
        private void DeleteInconsistentWeeklyFiles(string filefullPathName, string fileNameFilter)
        {
            if (Directory.Exists(filefullPathName))
            {
                string[] filenameList = null;
                try
                {
                    filenameList = Directory.GetFiles(filefullPathName, fileNameFilter, SearchOption.TopDirectoryOnly);
                }
                catch
                {
                    filenameList = null;
                }
                if (filenameList != null && filenameList.Length > 0)
                {
                    // Check file Date Time
                    // All old weekly file 
                    foreach (String rawfilefullPathName in filenameList)
                    {
                        if (!string.IsNullOrEmpty(rawfilefullPathName))
                        {
                            try
                            {
                                string filename = Path.GetFileNameWithoutExtension(rawfilefullPathName);
                                string endDatetimeString = filename.Substring(filename.Length - 8, 8);
                                DateTime beginDatetime = DateTime.UtcNow;
                                bool convertSucess = CommonFunc.StringToDateTime(endDatetimeString, @"yyyyMMdd", ref beginDatetime);
                                if (!convertSucess)
                                {
                                    continue;
                                }
                                DateTime endDatetime = beginDatetime.AddDays(6);
                                if (endDatetime >= this._utcToday)
                                {
                                    CommonFunc.DeleteFile(rawfilefullPathName);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records, for each Sid, the largest I/O rate, computed as (IoBytesRead + IoBytesWrite) /
        /// TotalTimeRun, over the rows that have a process name. A row with zero run time counts as
        /// rate 0. Rows with the same Sid share one entry.
        /// </summary>
        private void GetMaxIORate(List<AggrDataEntity> aggrSecondList, ref Dictionary<string, double> maxIORateDic)
        {
            if (aggrSecondList == null || aggrSecondList.Count == 0)
            {
                return;
            }
            for (int i = 0; i < aggrSecondList.Count; i++)
            {
                if (!string.IsNullOrEmpty(aggrSecondList[i].ProcessName))
                {
                    try
                    {
                        string key = aggrSecondList[i].Sid;
                        double IORate = 0;
                        if (aggrSecondList[i].TotalTimeRun != 0)
                        {
                            IORate = (aggrSecondList[i].IoBytesRead + aggrSecondList[i].IoBytesWrite) / aggrSecondList[i].TotalTimeRun;
                        }
                        if (!maxIORateDic.ContainsKey(key))
                        {
                            maxIORateDic.Add(key, IORate);
                        }
                        else if (IORate > maxIORateDic[key])
                        {
                            maxIORateDic[key] = IORate;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Scores each named row as its I/O rate divided by its Sid's maximum, which is at most 1,
        /// plus CPU seconds per second of run time. Example: read 600 and write 400 over
        /// TotalTimeRun 10 give a rate of 100; with a Sid maximum of 200 that is 0.5; kernel 2 plus
        /// user 3 over 10 give 0.5; so Pct is 1.0. Rows with zero run time or a zero maximum keep
        /// their existing Pct.
        /// </summary>
        private void AnalyzeTempList(Dictionary<string, double> maxIORateDic, ref List<AggrDataEntity> aggrSecondList)
        {
            if (aggrSecondList == null || aggrSecondList.Count == 0)
            {
                return;
            }
            if (maxIORateDic == null || maxIORateDic.Keys.Count == 0)
            {
                return;
            }
            for (int i = 0; i < aggrSecondList.Count; i++)
            {
                if (!string.IsNullOrEmpty(aggrSecondList[i].ProcessName))
                {
                    string key = aggrSecondList[i].Sid;
                    // The dictionary lookup depends on the same list having been passed to
                    // GetMaxIORate, which added the Sid of every named row.
                    if (aggrSecondList[i].TotalTimeRun != 0 && maxIORateDic[key] != 0)
                    {
                        double IORate = (aggrSecondList[i].IoBytesRead + aggrSecondList[i].IoBytesWrite) / aggrSecondList[i].TotalTimeRun / maxIORateDic[key];
                        double CPURate = (aggrSecondList[i].CpuKernelSec + aggrSecondList[i].CpuUserSec) / aggrSecondList[i].TotalTimeRun;
                        aggrSecondList[i].Pct = IORate + CPURate;
                    }
                }
            }
        }

        /// <summary>
        /// Export Exportfile
        /// </summary>
        /// <param name="aggrSecondList">final list</param>
        /// <param name="filename">the filename</param>
        /// <returns>whether export success</returns>
        private bool ExportFile(bool weeklyFile, List<AggrDataEntity> aggrSecondList, string filename)
        {
            // Writes up to the first 200 rows as a header line followed by CRLF-separated,
            // tab-separated rows. A daily export writes only filename.dat in the ProData folder
            // through VKDataWrapper.WriteDataFile. A weekly export writes filename.dat1 as plain
            // text and filename.dat through the wrapper, both in the KTData folder. Existing
            // targets are deleted first, and success means the expected files exist afterwards.
            bool isExportSucess = false;
            if (aggrSecondList == null || aggrSecondList.Count == 0)
            {
                return isExportSucess;
            }
            // The cap counts list positions, so rows skipped for an empty ProcessName still use up
            // places among the first 200.
            int exportCount = aggrSecondList.Count;
            if (exportCount > 200)
            {
                exportCount = 200;
            }
            if (!string.IsNullOrEmpty(filename))
            {
                try
                {
                    StringBuilder outputContent = new StringBuilder();
                    // The header names the fifteen columns in the order GetDailyDataToList reads
                    // them back.
                    outputContent.Append("sid\tprocessName\tprocessVer\tprocessType\tfirstStartTime\ttotalTimeRun\tnumRuns\tcpuKernelSec\tcpuUserSec\tioBytesRead\tioBytesWrite\tioBytesOther\tpagefaults\tprocessDesc\tprocessCompany");
                    for (int i = 0; i < exportCount; i++)
                    {
                        if (!string.IsNullOrEmpty(aggrSecondList[i].ProcessName))
                        {
                            // Each row begins with CRLF, so the text has no trailing line break
                            // and splitting on CRLF puts the header at index 0.
                            outputContent.Append("\r\n");
                            outputContent.Append(aggrSecondList[i].Sid).Append("\t");
                            outputContent.Append(aggrSecondList[i].ProcessName).Append("\t");
                            outputContent.Append(aggrSecondList[i].ProcessVer).Append("\t");
                            outputContent.Append(aggrSecondList[i].ProcessType).Append("\t");
                            // Escaped slashes and colons keep the separators literal in any
                            // culture, matching the yyyy/MM/dd HH:mm:ss format both readers parse.
                            outputContent.Append(aggrSecondList[i].FirstStartTime.ToString(@"yyyy\/MM\/dd HH\:mm\:ss", CultureInfo.InvariantCulture)).Append("\t");
                            outputContent.Append(aggrSecondList[i].TotalTimeRun.ToString()).Append("\t");
                            outputContent.Append(aggrSecondList[i].NumRuns.ToString()).Append("\t");
                            outputContent.Append(aggrSecondList[i].CpuKernelSec.ToString()).Append("\t");
                            outputContent.Append(aggrSecondList[i].CpuUserSec.ToString()).Append("\t");
                            outputContent.Append(aggrSecondList[i].IoBytesRead.ToString()).Append("\t");
                            outputContent.Append(aggrSecondList[i].IoBytesWrite.ToString()).Append("\t");
                            outputContent.Append(aggrSecondList[i].IoBytesOther.ToString()).Append("\t");
                            outputContent.Append(aggrSecondList[i].Pagefaults.ToString()).Append("\t");
                            outputContent.Append(aggrSecondList[i].ProcessDesc.ToString()).Append("\t");
                            outputContent.Append(aggrSecondList[i].ProcessCompany.ToString());
                        }
                    }
                    // Both paths start in the KTData folder so that a weekly export has its .dat1
                    // path; the daily branch replaces only the .dat path with one in ProData.
                    string folder = CommonFunc.GetDataFolder(@"Sony Corporation\PELVOVAN Care", @"KTData");
                    string weeklyAggrFilenamefullPathName = Path.Combine(folder, filename + ".dat");
                    string weeklyRawFilenamefullPathName = Path.Combine(folder, filename + ".dat1");
                    if (!weeklyFile)
                    {
                        // Daily file
                        folder = CommonFunc.GetDataFolder(@"Sony Corporation\PELVOVAN Care\KTData", @"ProData");
                        weeklyAggrFilenamefullPathName = Path.Combine(folder, filename + ".dat");
                    }
                    else
                    {
                        // Weekly file
                        // Remove the file
                        if (File.Exists(weeklyRawFilenamefullPathName))
                        {
                            CommonFunc.DeleteFile(weeklyRawFilenamefullPathName);
                        }
                        // Create a new file
                        CommonFunc.GeneratePlainTextFile(weeklyRawFilenamefullPathName, outputContent.ToString());
                    }
                    // Remove the file
                    if (File.Exists(weeklyAggrFilenamefullPathName))
                    {
                        CommonFunc.DeleteFile(weeklyAggrFilenamefullPathName);
                    }
                    // Create a new file
                    VKDataWrapper.WriteDataFile(weeklyAggrFilenamefullPathName, outputContent.ToString());

                    // Success is judged by file presence: a daily export needs the .dat file, and
                    // a weekly export needs both the .dat and the .dat1 file.
                    if ((!weeklyFile && File.Exists(weeklyAggrFilenamefullPathName)) ||
                        (weeklyFile && File.Exists(weeklyAggrFilenamefullPathName) && File.Exists(weeklyRawFilenamefullPathName)))
                    {
                        isExportSucess = true;
                    }
                }
                catch
                {
                    isExportSucess = false;
                }
            }
            return isExportSucess;
        }

        /// <summary>
        /// Load and Submitt Output Data
        /// </summary>
        /// <param name="beginDate">the begin date of the week</param>
        /// <param name="aggrSecondList">final list</param>
        private void LoadAndSubmittOutputData(DateTime beginDate, List<AggrDataEntity> aggrSecondList)
        {
            // Submits nothing unless RecordToVI.IsEnable returns true. Each of the first 200 rows
            // that has a process name is sent as a value array of VERSION, SUBMITTYPE and the
            // fifteen exported columns. Each is tagged with the key from GenerateKey and the UTC
            // range from the week's begin date to seven days later. A row that throws is skipped,
            // and the remaining rows are still sent.
            bool isEnable = RecordToVI.IsEnable();
            if (isEnable)
            {
                if (aggrSecondList == null || aggrSecondList.Count == 0)
                {
                    return;
                }
                int exportCount = aggrSecondList.Count;
                if (exportCount > 200)
                {
                    exportCount = 200;
                }
                DateTime endDate = beginDate.AddDays(7);
                DateTimeKind dateType = DateTimeKind.Utc;
                for (int i = 0; i < exportCount; i++)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(aggrSecondList[i].ProcessName))
                        {
                            string[] itemValue = new string[]
                            {
                                SystemPro.VERSION,
                                SystemPro.SUBMITTYPE,
                                aggrSecondList[i].Sid,
                                aggrSecondList[i].ProcessName,
                                aggrSecondList[i].ProcessVer,
                                aggrSecondList[i].ProcessType,
                                aggrSecondList[i].FirstStartTime.ToString(@"yyyy\/MM\/dd HH\:mm\:ss", CultureInfo.InvariantCulture),
                                aggrSecondList[i].TotalTimeRun.ToString(),
                                aggrSecondList[i].NumRuns.ToString(),
                                aggrSecondList[i].CpuKernelSec.ToString(),
                                aggrSecondList[i].CpuUserSec.ToString(),
                                aggrSecondList[i].IoBytesRead.ToString(),
                                aggrSecondList[i].IoBytesWrite.ToString(),
                                aggrSecondList[i].IoBytesOther.ToString(),
                                aggrSecondList[i].Pagefaults.ToString(),
                                aggrSecondList[i].ProcessDesc,
                                aggrSecondList[i].ProcessCompany
                            };
                            RecordToVI.RecordDataToVI(this.GenerateKey(), APPLICATIONID, itemValue, beginDate, endDate, dateType);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds a key as the MD5 hash, in lowercase hex, of the Name, UUID and IdentifyingNumber
        /// values from CommonFunc, each uppercased and filtered, joined in that order. MD5 yields
        /// 16 bytes, so a successful result has 32 characters; any exception returns an empty
        /// string.
        /// </summary>
        private string GenerateKey()
        {
            string mixString = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder();
                CommonFunc commonFun = new CommonFunc();
                string UUIDName = commonFun.Name;
                string IdentifyingNumber = commonFun.IdentifyingNumber;
                string UUID = commonFun.UUID;

                // Each value is uppercased before GetUpperString filters it with its
                // character-class pattern; the identifying number's pattern has no letter range.
                UUIDName = CommonFunc.GetUpperString(UUIDName.ToUpperInvariant(), @"[A-Z|0-9|\-]");
                IdentifyingNumber = CommonFunc.GetUpperString(IdentifyingNumber.ToUpperInvariant(), @"[0-9|\-]");
                UUID = CommonFunc.GetUpperString(UUID.ToUpperInvariant(), @"[A-Z|0-9|\-]");

                byte[] targetBytes = new byte[1];

                // The join order is Name, UUID, IdentifyingNumber, and changing the order or the
                // filtering changes the hash for the same inputs.
                sb.Append(UUIDName).Append(UUID).Append(IdentifyingNumber);
                targetBytes = Encoding.ASCII.GetBytes(sb.ToString());

                MD5CryptoServiceProvider md5hasher = new MD5CryptoServiceProvider();

                targetBytes = md5hasher.ComputeHash(targetBytes);
                
                StringBuilder getString = new StringBuilder();

                for (int index = 0; index < targetBytes.Length; index++)
                {
                    // The format {0:x2} writes each byte as two lowercase hex digits, padding
                    // values below 16 with a leading zero.
                    getString.AppendFormat("{0:x2}", targetBytes[index]);
                }
                mixString = getString.ToString();
                // Clear releases the resources held by the hash provider.
                md5hasher.Clear();
                targetBytes = null;
            }
            catch
            {
                mixString = string.Empty;
            }
            return mixString;
        }

        #endregion
   }
}
