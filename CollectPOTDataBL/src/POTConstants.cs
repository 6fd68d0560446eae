/*
 * Gathers shared string constants in one place: record field and node names, two event source
 * names, keys for collected time values, a file name, and four numeric codes held as strings.
 */
namespace CollectPOTDataBL
{
    /// <summary>
    /// Because these are const, their values are copied into any assembly that uses them, so
    /// changing one needs those assemblies rebuilt too.
    /// </summary>
    public class POTConstants
    {
        public const string TIMENODE = "TimeNode";
        public const string TIMEINFO = "TimeInfo";
        public const string TIMELENGTH = "TimeLength";
        public const string TIMEWRITTEN = "TimeWritten";
        public const string RECORDNUMBER = "RecordNumber";
        public const string LASTRECORDNUMBER = "LastRecordNumber";
        public const string INSERTIONSTRING = "InsertionStrings";
        public const string SOURCENAME = "SourceName";
        /// <summary>
        /// Both source names are written out in full.
        /// </summary>
        public const string MWPTROUBLESHOOTER = "Microsoft-Windows-Power-Troubleshooter";
        public const string KGENERAL = "Microsoft-Windows-Kernel-General";
        public const string MESSAGE = "Message";

        public const string STARTUP_DATE = "StartUpDate";
        public const string AWAKE_TIME = "AwakeTime";
        public const string POWERONTIME = "PowerOnTime";
        public const string POWEROFFTIME = "PowerOffTime";
        public const string SLEEP_TIME = "SleepTime";
        public const string CONNECTEDSTANDBY = "ConnectedStandBy";
        public const string FASTSTARTUPTIME = "FastStartUpTime";
        public const string HIBERNATETIME = "HibernateTime";
        public const string TOTALLENGTH = "TotalLength";

        /// <summary>
        /// The file name has no directory part.
        /// </summary>
        public const string FILE_NAME = "TimeRemain.xml";
        public const string COLLECT_DATA = "CollectData";

        /// <summary>
        /// These codes are strings, not integers, so comparing them with a number needs a
        /// conversion first.
        /// </summary>
        public const string DTSLEEPTIME = "4";
        public const string DTHEBERNATETIME = "5";
        public const string DTFASTSTARTUPTIME = "6";
        public const string DTCSBY = "7";
    }
}
