using OneClickCareAPI.CrossProcessCommunication;
using System;

namespace OneClickCareAPI
{
    /// <summary>
    /// OCC System info
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// Model Name
        /// </summary>
        private string modelName;

        /// <summary>
        /// Model Name
        /// </summary>
        public string ModelName
        {
            // All three SystemInfo strings are null until set. No format check is made on model
            // name, serial number or service tag.
            get { return this.modelName; }
            set { this.modelName = value; }
        }

        /// <summary>
        /// Serial Number
        /// </summary>
        private string serialNumber;

        /// <summary>
        /// Serial Number
        /// </summary>
        public string SerialNumber
        {
            get { return this.serialNumber; }
            set { this.serialNumber = value; }
        }

        /// <summary>
        /// Service Tag
        /// </summary>
        private string serviceTag;

        /// <summary>
        /// Service Tag
        /// </summary>
        public string ServiceTag
        {
            get { return this.serviceTag; }
            set { this.serviceTag = value; }
        }
    }

    /// <summary>
    /// OCC Check Report Data Structure
    /// </summary>
    public class OCCReport
    {
        /// <summary>
        /// Time
        /// </summary>
        private DateTime timeStamp;

        /// <summary>
        /// Time
        /// </summary>
        public DateTime TimeStamp
        {
            // Unset, this is DateTime.MinValue. The Kind is whatever the assigned value carries.
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        /// <summary>
        /// Esupport URL
        /// </summary>
        private string eSupport;

        /// <summary>
        /// Esupport URL
        /// </summary>
        public string ESupport
        {
            // Stored as given. No URL validation is made here.
            get { return this.eSupport; }
            set { this.eSupport = value; }
        }

        /// <summary>
        /// System info
        /// </summary>
        private SystemInfo system;

        /// <summary>
        /// System info
        /// </summary>
        public SystemInfo System
        {
            // Null until assigned. Inside OCCReport the simple name System resolves to this
            // property, so framework types need global::System or a using directive.
            get { return this.system; }
            set { this.system = value; }
        }
    }
}
