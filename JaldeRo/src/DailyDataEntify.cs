using System;
using System.Collections.Generic;

namespace JaldeRo
{
    /// <summary>
    /// Acc_Process Daily log file data structure
    /// </summary>
    public class DailyDataEntify
    {
        /// <summary>
        /// Gets or sets the file date.
        /// </summary>
        /// <value>The file date.</value>
        public DateTime FileDate { get; set; }

        /// <summary>
        /// List file of today. When user call the Acc_Process and 
        /// named logFileNamePres = certain prefix, every time log file 
        /// will be created as smi-PELVOVAN-2018-12-19-00003.smi. The FileNameList
        /// will include all of them for today. The calculation result should also 
        /// be aggregated into single result 
        /// </summary>
        public List<string> FileNameList = new List<string>();
    }
}
