namespace OneClickCareAPI.CrossProcessCommunication
{
    /// <summary>
    /// OCC Check Report Data Structure
    /// </summary>
    public class CheckReportField
    {
        /// <summary>
        /// Help topic
        /// </summary>
        private string rid;

        /// <summary>
        /// Help topic
        /// </summary>
        public string HelpTopic
        {
            // Each property maps one-to-one onto its private field. Renaming a field does not
            // change the public name.
            get { return this.rid; }
            set { this.rid = value; }
        }

        /// <summary>
        /// Task ID
        /// </summary>
        private string rtid;

        /// <summary>
        /// Task ID
        /// </summary>
        public string TaskId
        {
            // No uniqueness or format check is made. Duplicate or empty task IDs are stored as
            // given.
            get { return this.rtid; }
            set { this.rtid = value; }
        }

        /// <summary>
        /// Task Name
        /// </summary>
        private string rtaskName;

        /// <summary>
        /// Task Name
        /// </summary>
        public string TaskName
        {
            get { return this.rtaskName; }
            set { this.rtaskName = value; }
        }

        /// <summary>
        /// This task's description
        /// </summary>
        private string rdescription;

        /// <summary>
        /// This task's description
        /// </summary>
        public string Description
        {
            get { return this.rdescription; }
            set { this.rdescription = value; }
        }

        /// <summary>
        /// Fix this guidance
        /// </summary>
        private string rlink;

        /// <summary>
        /// Fix this guidance
        /// </summary>
        public string Link
        {
            // Link and LinkArgs are separate values. Setting one never clears or changes the
            // other.
            get { return this.rlink; }
            set { this.rlink = value; }
        }

        /// <summary>
        /// Fix this guidance param
        /// </summary>
        private string rlinkArgs;

        /// <summary>
        /// Fix this guidance param
        /// </summary>
        public string LinkArgs
        {
            get { return this.rlinkArgs; }
            set { this.rlinkArgs = value; }
        }

        /// <summary>
        /// Result of this task
        /// </summary>
        private string result;

        /// <summary>
        /// Result of this task
        /// </summary>
        public string Result
        {
            get { return this.result; }
            set { this.result = value; }
        }

        /// <summary>
        /// Construt function of occ report
        /// </summary>
        public CheckReportField()
        {
            // All seven fields start as empty strings, not null, so a fresh report can be compared
            // or concatenated without null checks.
            this.HelpTopic = string.Empty;
            this.TaskId = string.Empty;
            this.TaskName = string.Empty;
            this.Description = string.Empty;
            this.Link = string.Empty;
            this.LinkArgs = string.Empty;
            // The setters accept null, so the empty-string default holds only until a caller
            // assigns null.
            this.Result = string.Empty;
        }
    }
}
