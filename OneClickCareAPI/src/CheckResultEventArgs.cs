using System;

namespace OneClickCareAPI
{
    /// <summary>
    /// CheckResult class
    /// </summary>
    public class CheckResultEventArgs : EventArgs
    {
        /// <summary>
        /// Continue
        /// </summary>
        public const int S_OK = 0;

        /// <summary>
        /// Abort
        /// </summary>
        public const int S_ABORT = 1;

        /// <summary>
        /// Space not enough
        /// </summary>
        public const int E_SPACE_NOT_ENOUGH = -1;

        /// <summary>
        /// Operation failed
        /// </summary>
        public const int E_FAILED = -2;

        /// <summary>
        /// Holds one of the codes above. A new instance starts at 0, which is S_OK, so a handler
        /// that sets nothing leaves the check set to continue.
        /// </summary>
        private int m_checkResult;

        /// <summary>
        /// Indicates if to continue.
        /// </summary>
        public int CheckResult
        {
            get { return m_checkResult; }

            set { m_checkResult = value; }
        }

        /// <summary>
        /// Zero until set. The field is unsigned, so it cannot carry a negative size.
        /// </summary>
        private ulong m_requiredSpace;

        /// <summary>
        /// Required space
        /// </summary>
        public ulong RequiredSpace
        {
            get { return m_requiredSpace; }

            set { m_requiredSpace = value; }
        }

        /// <summary>
        /// Report file full path
        /// </summary>
        private string m_reportFullName;

        /// <summary>
        /// Report file full path
        /// </summary>
        public string ReportFullName
        {
            // Null until a sender assigns it. No default path is supplied here.
            get { return m_reportFullName; }
            set { m_reportFullName = value; }
        }
    }
}
