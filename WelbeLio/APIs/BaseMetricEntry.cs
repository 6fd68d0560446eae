using System;
using System.Collections.Generic;

namespace WelbeLio.APIs
{
    /// <summary>
    /// Metric entry with settable keys. ApplicationID is NewApplicationID unless set itself.
    /// StartTicks defaults to the time the entry is created.
    /// </summary>
    public class BaseMetricEntry : IMetricEntry
    {
        private string _applicationID;

        public BaseMetricEntry()
        {
            ExtensionKeys = new List<string>();
            StartTicks = DateTime.Now.Ticks;
        }

        public virtual string ApplicationID
        {
            get { return _applicationID ?? NewApplicationID; }
            set { _applicationID = value; }
        }

        public string NewApplicationID { get; set; }

        public string Area { get; set; }

        public string Function { get; set; }

        public string Action { get; set; }

        public string Result { get; set; }

        public Exception Exception { get; set; }

        public List<string> ExtensionKeys { get; set; }

        public AggregationType AggregationType { get; set; }

        public long StartTicks { get; set; }

        public long? EndTicks { get; set; }

        public int? Value { get; set; }

        public int ResolutionInSeconds { get; set; }
    }
}
