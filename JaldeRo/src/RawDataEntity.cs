using System;
using System.Linq;

namespace JaldeRo
{
    /// <summary>
    /// Multi-process collection from single file, file will be named for example:
    /// 291247hwk11_00002.smi
    /// This represent the raw data from it
    /// </summary>
    public class RawDataEntity
    {
        /// <summary>
        /// Gets or sets the name of the process.
        /// </summary>
        /// <value>The name of the process.</value>
        public string ProcessName { get; set; }

        /// <summary>
        /// Gets or sets the process ver.
        /// </summary>
        /// <value>The process ver.</value>
        public string ProcessVer { get; set; }

        /// <summary>
        /// Gets or sets the type of the process.
        /// </summary>
        /// <value>The type of the process.</value>
        public string ProcessType { get; set; }

        /// <summary>
        /// Gets or sets the sid.
        /// </summary>
        /// <value>The sid.</value>
        public string Sid { get; set; }

        /// <summary>
        /// Gets or sets the first start time.
        /// </summary>
        /// <value>The first start time.</value>
        public DateTime FirstStartTime { get; set; }

        /// <summary>
        /// Gets or sets the CPU kernel sec.
        /// </summary>
        /// <value>The CPU kernel sec.</value>
        public double CpuKernelSec { get; set; }

        /// <summary>
        /// Gets or sets the CPU user sec.
        /// </summary>
        /// <value>The CPU user sec.</value>
        public double CpuUserSec { get; set; }

        /// <summary>
        /// Gets or sets the io bytes read.
        /// </summary>
        /// <value>The io bytes read.</value>
        public double IoBytesRead { get; set; }

        /// <summary>
        /// Gets or sets the io bytes write.
        /// </summary>
        /// <value>The io bytes write.</value>
        public double IoBytesWrite { get; set; }

        /// <summary>
        /// Gets or sets the io bytes other.
        /// </summary>
        /// <value>The io bytes other.</value>
        public double IoBytesOther { get; set; }

        /// <summary>
        /// Gets or sets the pagefaults.
        /// </summary>
        /// <value>The pagefaults.</value>
        public double Pagefaults { get; set; }

        /// <summary>
        /// Gets or sets the process desc.
        /// </summary>
        /// <value>The process desc.</value>
        public string ProcessDesc { get; set; }

        /// <summary>
        /// Gets or sets the process company.
        /// </summary>
        /// <value>The process company.</value>
        public string ProcessCompany { get; set; }

        /// <summary>
        /// Gets or sets the total time run.
        /// </summary>
        /// <value>The total time run.</value>
        public double TotalTimeRun { get; set; }
    }
}
