using System;

namespace OneClickCareAPI
{
    /// <summary>
    /// CheckRetry class
    /// </summary>
    public class CheckRetryEventArgs : EventArgs
    {
        /// <summary>
        /// All strings here start as null, unlike CheckReportField, which starts every string as
        /// empty.
        /// </summary>
        private string taskId;

        /// <summary>
        /// Indicates task ID.
        /// </summary>
        public string TaskId
        {
            get { return this.taskId; }
            set { this.taskId = value; }
        }

        private string taskName;

        /// <summary>
        /// Indicates task name.
        /// </summary>
        public string TaskName
        {
            get { return this.taskName; }
            set { this.taskName = value; }
        }

        private string linkDescription;

        /// <summary>
        /// Indicates the link description.
        /// </summary>
        public string LinkDescription
        {
            get { return this.linkDescription; }
            set { this.linkDescription = value; }
        }

        /// <summary>
        /// Indicates the Link command for UI task
        /// </summary>
        private string linkCommand;

        /// <summary>
        /// Indicates the Link command for UI task
        /// </summary>
        public string LinkCommand
        {
            // LinkCommand and LinkArg are set and read as a pair, but nothing here ties one to the
            // other.
            get { return this.linkCommand; }
            set { this.linkCommand = value; }
        }

        /// <summary>
        /// Indiacte the Link parameter for UI Task
        /// </summary>
        private string linkArg;

        /// <summary>
        /// Indicate the Link parameter for UI Task
        /// </summary>
        public string LinkArg
        {
            get { return this.linkArg; }
            set { this.linkArg = value; }
        }

        /// <summary>
        /// Defaults to false, so a receiver treats an event as not the last one unless the sender
        /// sets this.
        /// </summary>
        private bool lastCheck;

        /// <summary>
        /// Indicates if this is the last check.
        /// </summary>
        public bool LastCheck
        {
            get { return this.lastCheck; }
            set { this.lastCheck = value; }
        }

        /// <summary>
        /// Indicates the care tool's help topic.
        /// </summary>
        private string helpTopic;

        /// <summary>
        /// Indicates the care tool's help topic.
        /// </summary>
        public string HelpTopic
        {
            get { return this.helpTopic; }
            set { this.helpTopic = value; }
        }
    }
}
