/*
 * Turns weekly raw process records into ranked per-category lists, writes them to files and
 * submits them. AggregateData starts a background thread and registers it with
 * PluginThreadWatcher. That thread runs AggregateAndAnalyseRawData and then prunes old or
 * oversized output files. For each finished week's raw file, GetMaxIORate builds a per-SID peak
 * I/O rate. AnalyzeTempList uses those peaks to filter, classify and sort the records. ExportFile
 * and LoadAndSubmittOutputData then consume the three lists, which are cleared before the next
 * file.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.ComponentModel.Composition;

using GalveVik;
using GalveVik.Utilities;

namespace IxtaRo
{
    /// <summary>
    /// One shared instance serves every importer, so _utcToday and _dataFolder are overwritten by
    /// each AggregateData run.
    /// </summary>
    [Export(typeof(IKTPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SystemProAnlye : IKTPlugin
    {
        #region Private Members

        #region Constant

        public const string ASSEMBLYNAME = "VAIOKTProAnalyseApp";
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes, the size limit applied to each output file pattern
        /// during cleanup.
        /// </summary>
        private const int MAXSIZE_AGGRFILE = 10 * 1024 * 1024;     //Bytes
        /// <summary>
        /// Raw input is named "ProAggr" followed by an eight-character yyyyMMdd stamp, 15
        /// characters before the extension.
        /// </summary>
        private const string RAWDATA_FILENAME = "ProAggr*.dat";
        /// <summary>
        /// The three output patterns match the "FrqPro", "BusyPro" and "BackPro" names that
        /// ExportFile builds, so cleanup reaches every file it writes.
        /// </summary>
        private const string COMPLEX_APP_AGGRDATA_FILENAME = "FrqPro*.dat1";
        private const string COMPLEX_USER_AGGRDATA_FILENAME = "BusyPro*.dat1";
        private const string COMPLEX_SYS_AGGRDATA_FILENAME = "BackPro*.dat1";
        private const string APPLICATIONID = @"VAIO Care K";
        #endregion

        #region Data Members

        string _dataFolder = string.Empty;

        /// <summary>
        /// This starts as the current time with a time of day; the worker thread replaces it with a
        /// midnight value before any date math.
        /// </summary>
        DateTime _utcToday = DateTime.UtcNow;
        #endregion

        #endregion

        #region IKTPlugin members

        /// <summary>
        /// Only ParameterEnum.ProAnalyseApp is claimed. For any other value, assebmlyName is left
        /// as the caller passed it.
        /// </summary>
        public bool IsSupport(ParameterEnum parameter, ref string assebmlyName)
        {
            bool isSupport = false;
            if (parameter == ParameterEnum.ProAnalyseApp)
            {
                assebmlyName = SystemProAnlye.ASSEMBLYNAME;
                isSupport = true;
            }
            return isSupport;
        }

        public void AggregateData(Action<string> callbackFunction)
        {
            Thread spusAnlyzThread = null;
            // All work runs on this thread, so AggregateData returns as soon as the thread is
            // started and registered.
            spusAnlyzThread = new Thread(
                () =>
                {
                    try
                    {
                        DateTime todayLocalTime = DateTime.UtcNow;
                        // Truncates the current UTC time to midnight. The week cutoff and the
                        // six-month expiry both count from this date.
                        this._utcToday = new DateTime(todayLocalTime.Year, todayLocalTime.Month, todayLocalTime.Day, 0, 0, 0);
                        this._dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Sony Corporation\PELVOVAN Care\KTData");
                        long maxSize = SystemProAnlye.MAXSIZE_AGGRFILE;

                        #region Read raw data file, analyze and aggregate it, then export complex aggregation data file

                        // Aggregation runs before cleanup, so files exported on this run are also
                        // subject to the age and size pruning below.
                        AggregateAndAnalyseRawData(_dataFolder, RAWDATA_FILENAME);

                        #endregion

                        #region Remove complex aggregation data file

                        // Output files older than six months before today are removed. Each
                        // pattern is pruned by age first, then by the MAXSIZE_AGGRFILE size limit.
                        DateTime expireTime = _utcToday.AddMonths(-6);
                        CommonFunc.RemoveLocalFileExpire(_dataFolder, COMPLEX_APP_AGGRDATA_FILENAME, expireTime);
                        CommonFunc.RemoveLocalFileLarger(_dataFolder, COMPLEX_APP_AGGRDATA_FILENAME, maxSize);

                        CommonFunc.RemoveLocalFileExpire(_dataFolder, COMPLEX_USER_AGGRDATA_FILENAME, expireTime);
                        CommonFunc.RemoveLocalFileLarger(_dataFolder, COMPLEX_USER_AGGRDATA_FILENAME, maxSize);

                        CommonFunc.RemoveLocalFileExpire(_dataFolder, COMPLEX_SYS_AGGRDATA_FILENAME, expireTime);
                        CommonFunc.RemoveLocalFileLarger(_dataFolder, COMPLEX_SYS_AGGRDATA_FILENAME, maxSize);

                        #endregion

                    }
                    catch { }
                    finally
                    {
                        //Publish the executed command.
                        CommonFunc.PublishExecutedCommand(ASSEMBLYNAME, callbackFunction);
                    }
                });

            // As a background thread, it does not keep the process alive if the host exits
            // mid-run.
            spusAnlyzThread.IsBackground = true;
            spusAnlyzThread.Name = this.GetType().Namespace + " aggr thread";
            spusAnlyzThread.Priority = ThreadPriority.Normal;
            spusAnlyzThread.Start();

            PluginThreadEntity spusAnlyzData = new PluginThreadEntity();
            spusAnlyzData.AggrThread = spusAnlyzThread;
            // 1 * 60 * 60 * 1000 = 3,600,000 ms, a one-hour limit handed to the watcher together
            // with WaitForTimeout.
            spusAnlyzData.MillisecondsTimeout = 1 * 60 * 60 * 1000;
            spusAnlyzData.WaitForTimeout = true;
            PluginThreadWatcher.SetPluginThreadDic(ASSEMBLYNAME, spusAnlyzData);

        }
        #endregion

        #region Private Functions

        #region Analyse data

        /// <summary>
        /// Read the raw data files of past weeks, analyze them, export and submit the results
        /// </summary>
        /// <param name="srcFilePath"></param>
        /// <param name="fileName"></param>
        private void AggregateAndAnalyseRawData(string srcFilePath, string fileName)
        {
            try
            {
                // Maps each SID to its peak I/O rate. It is refilled and cleared per file, so
                // peaks never carry over between weeks.
                System.Collections.Hashtable maxData = new System.Collections.Hashtable();

                List<ProAnalyseAppAgrEntity> tempAppSysList = new List<ProAnalyseAppAgrEntity>();
                List<ProAnalyseAppAgrEntity> tempAppUserList = new List<ProAnalyseAppAgrEntity>();
                List<ProAnalyseAppAgrEntity> tempAppTargetList = new List<ProAnalyseAppAgrEntity>();
                if (Directory.Exists(srcFilePath))
                {
                    string[] files = Directory.GetFiles(srcFilePath, fileName, SearchOption.TopDirectoryOnly);
                    if (files.Length > 0)
                    {
                        // Round-tripping the Sunday through a yyyyMMdd string yields a date-only
                        // value comparable to the dates parsed from file names. If parsing fails,
                        // the cutoff stays at the current UTC time.
                        DateTime thisWeekSunday = CommonFunc.GetTheWeekSunday(_utcToday);
                        string strThisWeekSunday = thisWeekSunday.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                        DateTime utcThisWeekSunday = DateTime.UtcNow;
                        CommonFunc.StringToDateTime(strThisWeekSunday, "yyyyMMdd", ref utcThisWeekSunday);

                        foreach (string file in files)
                        {
                           
                            // A three-character extension in a search pattern can also match
                            // longer extensions such as ".dat1". This exact check keeps only true
                            // ".dat" raw files.
                            if (Path.GetExtension(file) != ".dat")
                                continue;
                            string onlyFileName = Path.GetFileNameWithoutExtension(file);
                            if (onlyFileName.Length != 15)
                                continue;

                            // The last eight characters carry the file's yyyyMMdd date. Names
                            // whose stamp does not parse are skipped without touching any list.
                            string fileDate = onlyFileName.Substring(onlyFileName.Length - 8, 8);
                            DateTime fileDateInFormat = DateTime.UtcNow;
                            bool isDateTime = CommonFunc.StringToDateTime(fileDate, "yyyyMMdd", ref fileDateInFormat);

                            if (isDateTime)
                            {
                               
                                // Only files dated before this week's Sunday are processed, so a
                                // week still being recorded is left for a later run.
                                if (fileDateInFormat < utcThisWeekSunday)
                                {
                                    string content = string.Empty;
                                    VKDataWrapper.ReadDataFile(file, ref content);
                                    if (string.IsNullOrEmpty(content))
                                        continue;
                                    string[] dateList = content.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                                    // The peaks must be computed before AnalyzeTempList, which
                                    // reads a peak for every row it accepts.
                                    GetMaxIORate(dateList, maxData);
                                    AnalyzeTempList(dateList, maxData, tempAppSysList, tempAppUserList, tempAppTargetList);
                                    // The raw file is deleted only when every non-empty category
                                    // was written. Submission happens whether or not the export
                                    // succeeded.
                                    if (ExportFile(fileDate, tempAppSysList, tempAppUserList, tempAppTargetList))
                                    {
                                        CommonFunc.DeleteFile(file);
                                    }
                                    LoadAndSubmittOutputData(fileDateInFormat, tempAppSysList, tempAppUserList, tempAppTargetList);
                                }

                                // Clearing here keeps each file's results separate, since the same
                                // lists and table are reused across the loop.
                                maxData.Clear();
                                tempAppSysList.Clear();
                                tempAppUserList.Clear();
                                tempAppTargetList.Clear();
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
        /// Get MaxIORate for each SID
        /// </summary>
        /// <param name="dateList"></param>
        /// <param name="hashTable"></param>
        private void GetMaxIORate(string[] dateList, Hashtable hashTable)
        {
            for (int i = 1; i < dateList.Count(); i++)
            {
                string[] rawData = dateList[i].Split('\t');
                if (rawData.Count() == 15)
                {
                    string SID = rawData[0];
                    double procDuration = 0;
                    double numOfRead = 0;
                    double numOfWrite = 0;
                    bool convert = CommonFunc.StringToDouble(rawData[5], ref procDuration);
                    // A zero or unparsable duration (column 5) skips the row, which prevents
                    // division by zero below.
                    if (convert && procDuration != 0)
                    {
                        convert = CommonFunc.StringToDouble(rawData[9], ref numOfRead);
                        if (convert)
                        {
                            convert = CommonFunc.StringToDouble(rawData[10], ref numOfWrite);
                            if (convert)
                            {
                                // Columns 9 and 10 are read and write counts. For example, 300
                                // reads plus 100 writes over a duration of 200 gives a rate of
                                // 2.0. The table keeps the largest rate seen per SID in column 0.
                                double iORate = (numOfRead + numOfWrite) / procDuration;
                                if (!hashTable.ContainsKey(SID))
                                {
                                    hashTable.Add(SID, iORate);
                                }
                                else
                                {
                                    if (iORate > (double)hashTable[SID])
                                        hashTable[SID] = iORate;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Analyze Key Data:
        /// MaxIORate=MAX((NumOfReadSector+NumOfWriteSector)/ProcDuration) in any record
        /// ProcEffRate=(UserTmExCreate+SysTmExCreate)/ProcDuration
        /// ProcIORate=(NumOfReadSector+NumOfWriteSector)/MaxIORate
        /// If(ProcEffRate<0.3 && ProcIORate<0.3)
        /// goto next line
        /// End If
        /// add SID, processId, value, Duration to tempList
        /// </summary>
        /// <param name="dateList"></param>
        /// <param name="hashTable"></param>
        /// <param name="sysDataList"></param>
        /// <param name="userDataList"></param>
        /// <param name="appDataList"></param>
        private void AnalyzeTempList(
            string[] dateList,
            Hashtable hashTable,
            List<ProAnalyseAppAgrEntity> sysDataList,
            List<ProAnalyseAppAgrEntity> userDataList,
            List<ProAnalyseAppAgrEntity> appDataList)
        {
            // Column 3 holds the category code. "s" rows go to the system list, "u" rows to the
            // user list and "a" rows to the app list; any other code drops the row.
            string systemStaffType = "s";
            string userStaffType = "u";
            string appStaffType = "a";

            double iORate = 0;
            double procEffRate = 0;
            // Begin with Line1.
            for (int i = 1; i < dateList.Count(); i++)
            {
                string[] rawData = dateList[i].Split('\t');
                if (rawData.Count() == 15)
                {
                    double procDuration = 0;
                    double userTmEx = 0;
                    double sysTmEx = 0;
                    double numOfRead = 0;
                    double numOfWrite = 0;
                    bool convert = CommonFunc.StringToDouble(rawData[5], ref procDuration);
                    // The checks on columns 5, 9 and 10 are the same ones GetMaxIORate applies, so
                    // any row reaching the lookup below already has a table entry for its SID.
                    if (convert && procDuration != 0)
                    {
                        convert = CommonFunc.StringToDouble(rawData[7], ref userTmEx);
                        if (convert)
                        {
                            convert = CommonFunc.StringToDouble(rawData[8], ref sysTmEx);
                            if (convert)
                            {
                                convert = CommonFunc.StringToDouble(rawData[9], ref numOfRead);
                                if (convert)
                                {
                                    convert = CommonFunc.StringToDouble(rawData[10], ref numOfWrite);
                                    if (convert)
                                    {

                                        double maxIORate = (double)hashTable[rawData[0]];
                                        // Normalises the row's I/O rate by its SID's peak, giving
                                        // a value between 0 and 1. For example, (300 + 100) / 200
                                        // = 2.0 against a peak of 4.0 gives 0.5. A zero peak
                                        // yields 0.
                                        iORate = maxIORate != 0 ? ((numOfRead + numOfWrite) / procDuration) / maxIORate : 0;
                                        // Columns 7 and 8 are user and system CPU time. For
                                        // example, (30 + 20) / 200 gives 0.25.
                                        procEffRate = (userTmEx + sysTmEx) / procDuration;
                                        // A row is dropped only when both ratios are below 0.3.
                                        // With the examples above, 0.5 and 0.25, the row is kept.
                                        if (!(iORate < 0.3 && procEffRate < 0.3))
                                        {
                                            ProAnalyseAppAgrEntity tempData = new ProAnalyseAppAgrEntity();
                                            tempData.sid = rawData[0];
                                            tempData.processId = rawData[1];
                                            double value = 0;
                                            // Column 6 must parse as a number, or the row is
                                            // dropped even though it passed the rate filter.
                                            // Duration is stored as the raw column 5 text.
                                            bool isValue = CommonFunc.StringToDouble(rawData[6], ref value);
                                            if (isValue)
                                            {
                                                tempData.value = value;
                                                tempData.duration = rawData[5];
                                                // The sort key is the sum of the two ratios, 0.75 in
                                                // the example. It is not written to files or
                                                // submitted.
                                                tempData.orderValue = iORate + procEffRate;

                                                if (rawData[3] == systemStaffType)
                                                {
                                                    sysDataList.Add(tempData);
                                                }
                                                else if (rawData[3] == userStaffType)
                                                {
                                                    userDataList.Add(tempData);
                                                }
                                                else if (rawData[3] == appStaffType)
                                                {
                                                    appDataList.Add(tempData);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Each list is sorted after all rows are added, so files and submissions list the
            // busiest records first.
            SortFucntion(sysDataList);
            SortFucntion(userDataList);
            SortFucntion(appDataList);
        }

        /// <summary>
        /// Sort Function By Order Value
        /// </summary>
        /// <param name="TempDataList"></param>
        private void SortFucntion(List<ProAnalyseAppAgrEntity> TempDataList)
        {
            // A bubble sort in descending orderValue order. It swaps only on a strict less-than,
            // so rows with equal keys keep their file order.
            for (int i = 0; i < TempDataList.Count - 1; i++)
            {
                for (int j = 0; j < TempDataList.Count - 1 - i; j++)
                {
                    if (TempDataList[j].orderValue < TempDataList[j + 1].orderValue)
                    {
                        ProAnalyseAppAgrEntity temp = TempDataList[j];
                        TempDataList[j] = TempDataList[j + 1];
                        TempDataList[j + 1] = temp;
                    }
                }
            }
        }
        #endregion

        #region Export Data File and Submit data

        /// <summary>
        /// Export Data File
        /// </summary>
        /// <param name="fileDate"></param>
        /// <param name="sysDataList"></param>
        /// <param name="userDataList"></param>
        /// <param name="appDataList"></param>
        /// <returns></returns>
        private bool ExportFile(
            string fileDate,
            List<ProAnalyseAppAgrEntity> sysDataList,
            List<ProAnalyseAppAgrEntity> userDataList,
            List<ProAnalyseAppAgrEntity> appDataList)
        {
            bool exportSuccess = true;
            
            // The output folder comes from CommonFunc.GetDataFolder, not from the _dataFolder
            // field that cleanup uses.
            string dataFolder = CommonFunc.GetDataFolder(@"Sony Corporation\PELVOVAN Care", "KTData");

            // An empty or null list writes no file and leaves exportSuccess unchanged, so a week
            // with no qualifying rows still counts as success.
            if (sysDataList != null && sysDataList.Count > 0)
            {
                StringBuilder sysSb = new StringBuilder();
                // The first line is a header. Every record then starts on a new CRLF line, and
                // each field, including the last, is followed by a tab.
                sysSb.Append("sid\tprocessId\tvalue\tduration");
                foreach (ProAnalyseAppAgrEntity item in sysDataList)
                {
                    sysSb.Append("\r\n");
                    sysSb.Append(item.sid).Append("\t");
                    sysSb.Append(item.processId).Append("\t");
                    // Appending a double formats it with the current culture, so the decimal
                    // separator follows the machine's settings.
                    sysSb.Append(item.value).Append("\t");
                    sysSb.Append(item.duration).Append("\t");
                }
                // System-category rows go to "BackPro<date>.dat1", user rows to "BusyPro" and app
                // rows to "FrqPro", each keyed by the raw file's date stamp.
                string sysFileFullName = dataFolder + "\\BackPro" + fileDate + ".dat1";
                // the old file delete
                if (File.Exists(sysFileFullName))
                {
                    // Deleting first means a rerun for the same week replaces the file rather than
                    // leaving the earlier content.
                    CommonFunc.DeleteFile(sysFileFullName);
                }
                CommonFunc.GeneratePlainTextFile(sysFileFullName, sysSb.ToString());
                // Success is judged only by whether the file exists after writing.
                if (!File.Exists(sysFileFullName))
                {
                    exportSuccess = false;
                }
            }

            if (userDataList != null && userDataList.Count > 0)
            {
                StringBuilder userSb = new StringBuilder();
                userSb.Append("sid\tprocessId\tvalue\tduration");
                foreach (ProAnalyseAppAgrEntity item in userDataList)
                {
                    userSb.Append("\r\n");
                    userSb.Append(item.sid).Append("\t");
                    userSb.Append(item.processId).Append("\t");
                    userSb.Append(item.value).Append("\t");
                    userSb.Append(item.duration).Append("\t");
                }
                string userFileFullName = dataFolder + "\\BusyPro" + fileDate + ".dat1";
                // the old file delete
                if (File.Exists(userFileFullName))
                {
                    CommonFunc.DeleteFile(userFileFullName);
                }
                CommonFunc.GeneratePlainTextFile(userFileFullName, userSb.ToString());
                if (!File.Exists(userFileFullName))
                {
                    exportSuccess = false;
                }
            }
            if (appDataList != null && appDataList.Count > 0)
            {
                StringBuilder appSb = new StringBuilder();
                appSb.Append("sid\tprocessId\tvalue\tduration");
                foreach (ProAnalyseAppAgrEntity item in appDataList)
                {
                    appSb.Append("\r\n");
                    appSb.Append(item.sid).Append("\t");
                    appSb.Append(item.processId).Append("\t");
                    appSb.Append(item.value).Append("\t");
                    appSb.Append(item.duration).Append("\t");
                }
                string appFileFullName = dataFolder + "\\FrqPro" + fileDate + ".dat1";
                // the old file delete
                if (File.Exists(appFileFullName))
                {
                    CommonFunc.DeleteFile(appFileFullName);
                }
                CommonFunc.GeneratePlainTextFile(appFileFullName, appSb.ToString());
                if (!File.Exists(appFileFullName))
                {
                    exportSuccess = false;
                }
            }
            return exportSuccess;
        }

        /// <summary>
        /// Load and Submit Output Data to VI
        /// </summary>
        /// <param name="fileDate"></param>
        /// <param name="sysDataList"></param>
        /// <param name="userDataList"></param>
        /// <param name="appDataList"></param>
        private void LoadAndSubmittOutputData(DateTime fileDate, List<ProAnalyseAppAgrEntity> sysDataList, List<ProAnalyseAppAgrEntity> userDataList, List<ProAnalyseAppAgrEntity> appDataList)
        {
            // Nothing is submitted unless RecordToVI.IsEnable reports true. The lists are still
            // cleared by the caller afterwards.
            bool isEnable = RecordToVI.IsEnable();
            if (isEnable)
            {
                string frequentlyUsedAppsValueToVI = "frequentlyUsedApps";
                string busyProcValueToVI = "busyProc";
                string mostBusyBackValueToVI = "mostBusyBack";

                // App rows are sent as "frequentlyUsedApps", user rows as "busyProc" and system
                // rows as "mostBusyBack".
                RecordDataToVI(fileDate, frequentlyUsedAppsValueToVI, appDataList);
                RecordDataToVI(fileDate, busyProcValueToVI, userDataList);
                RecordDataToVI(fileDate, mostBusyBackValueToVI, sysDataList);
            }
        }
        #endregion

        /// <summary>
        /// Generate User ID
        /// </summary>
        /// <returns>UserID</returns>
        private string GenerateKey()
        {
            String key = String.Empty;
            try
            {
                StringBuilder KeyBuiler = new StringBuilder();
                CommonFunc sysInfo = new CommonFunc();
                string name = sysInfo.Name;
                string identifyingNumber = sysInfo.IdentifyingNumber;
                string uUID = sysInfo.UUID;

                // Each identity value is uppercased and passed through GetUpperString with a
                // character-class pattern before being concatenated.
                name = CommonFunc.GetUpperString(name.ToUpperInvariant(), "[A-Z|0-9|\\-]");
                identifyingNumber = CommonFunc.GetUpperString(identifyingNumber.ToUpperInvariant(), "[0-9|\\-]");
                uUID = CommonFunc.GetUpperString(uUID.ToUpperInvariant(), "[A-Z|0-9|\\-]");

                byte[] byteData = new byte[1];

                // The order name, then UUID, then identifying number determines the hash, so
                // changing it changes the key for every machine.
                KeyBuiler.Append(name).Append(uUID).Append(identifyingNumber);

                byteData = System.Text.Encoding.ASCII.GetBytes(KeyBuiler.ToString());

                //get MD5 from SystemInfo

                MD5CryptoServiceProvider oMD5CryptoServiceProvider = new MD5CryptoServiceProvider();
                byteData = oMD5CryptoServiceProvider.ComputeHash(byteData);

                StringBuilder tempBuilder = new StringBuilder();
                for (int i = 0; i < byteData.Length; i++)
                {
                    // The 16-byte MD5 digest is written as lowercase two-digit hex, giving a
                    // 32-character key.
                    tempBuilder.AppendFormat("{0:x2}", byteData[i]);
                }

                key = tempBuilder.ToString();
                oMD5CryptoServiceProvider.Clear();
                byteData = null;
            }
            catch
            {
                // Any failure, such as a null identity value, yields an empty key instead of an
                // exception.
                key = string.Empty;
            }
            return key;
        }

        /// <summary>
        /// Record Data to VI
        /// </summary>
        private void RecordDataToVI(DateTime fileDate, string strType, List<ProAnalyseAppAgrEntity> submitList)
        {
            if (submitList != null && submitList.Count > 0)
            {
                string version = "1.0.0";
                // The record is passed the file's date and that date plus seven days, spanning the
                // week the raw file covers.
                DateTime beginTime = fileDate.AddDays(7);
                DateTimeKind dtKind = DateTimeKind.Utc;
                for (int i = 0; i < submitList.Count(); i++)
                {
                    // Each row is sent as version, category name, SID, process id, value and
                    // duration text. The value is formatted with the current culture.
                    string[] valueList = { version, strType, submitList[i].sid, submitList[i].processId, submitList[i].value.ToString(), submitList[i].duration };

                    // GenerateKey runs once per submitted row, recomputing the same
                    // machine-derived hash each time.
                    RecordToVI.RecordDataToVI(GenerateKey(), APPLICATIONID, valueList, fileDate, beginTime, dtKind);
                }
            }
        }

        #endregion


    }

    /// <summary>
    /// Holds one kept raw record: SID, process id, the parsed column 6 value, the raw duration text
    /// and the sort key used only for ordering.
    /// </summary>
    class ProAnalyseAppAgrEntity
    {
        public string sid { get; set; }
        public string processId { get; set; }
        public double value { get; set; }
        public string duration { get; set; }
        public double orderValue { get; set; }

    }
}
