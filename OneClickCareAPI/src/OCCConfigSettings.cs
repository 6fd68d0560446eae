namespace OneClickCareAPI
{
    /// <summary>
    /// OCC settings
    /// </summary>
    public class OCCConfigSettings
    {
        /// <summary>
        /// Enable Run Status Check
        /// </summary>
        private bool enableRunStatusCheck;

        /// <summary>
        /// Enable Run Status Check
        /// </summary>
        public bool EnableRunStatusCheck
        {
            // Both switches default to false until loaded or set.
            get { return this.enableRunStatusCheck; }
            set { this.enableRunStatusCheck = value; }
        }

        /// <summary>
        /// Enable Perf Monitor
        /// </summary>
        private bool enablePerfMonitor;

        /// <summary>
        /// Enable Perf Monitor
        /// </summary>
        public bool EnablePerfMonitor
        {
            get { return this.enablePerfMonitor; }
            set { this.enablePerfMonitor = value; }
        }

        /// <summary>
        /// BL option one day to run
        /// </summary>
        private int optionOneRunDay;

        /// <summary>
        /// BL option one day to run
        /// </summary>
        public int OptionOneRunDay
        {
            // Any int is stored. No range check on day or time is made here, so validation belongs
            // to whoever builds or reads these values.
            get { return this.optionOneRunDay; }
            set { this.optionOneRunDay = value; }
        }

        /// <summary>
        /// BL option one time to run
        /// </summary>
        private int optionOneRunTime;

        /// <summary>
        /// BL option one time to run
        /// </summary>
        public int OptionOneRunTime
        {
            get { return this.optionOneRunTime; }
            set { this.optionOneRunTime = value; }
        }

        /// <summary>
        /// BL option two time to run
        /// </summary>
        private ScheduleInterval optionInterval;

        /// <summary>
        /// BL option two time to run
        /// </summary>
        public ScheduleInterval OptionInterval
        {
            // Starts at the default value of ScheduleInterval until assigned.
            get { return this.optionInterval; }
            set { this.optionInterval = value; }
        }

        /// <summary>
        /// Last run Occ
        /// </summary>
        private string lastRunOCC;

        /// <summary>
        /// Last run Occ
        /// </summary>
        public string LastRunOCC
        {
            // LastRunOCC and NextRunOCC are plain strings and are null until set. Nothing here
            // parses them or keeps them in order.
            get { return this.lastRunOCC; }
            set { this.lastRunOCC = value; }
        }

        /// <summary>
        /// Next run occ
        /// </summary>
        private string nextRunOCC;

        /// <summary>
        /// Next run occ
        /// </summary>
        public string NextRunOCC
        {
            get { return this.nextRunOCC; }
            set { this.nextRunOCC = value; }
        }
    }
}
