/*
 * Holds one week's CPU temperature summary: a sample count, a running total, an average, a sample
 * standard deviation, and sixteen counters for consecutive 8-wide ranges from 0 to 128.
 */
namespace NorroVio
{
    public class CpuTempAggrEntiry
    {
        public int NrSamples { get; set; }
        /// <summary>
        /// Sum of the accepted readings; it is used only to derive Average and is neither exported
        /// nor submitted.
        /// </summary>
        public double Total { get; set; }
        public double Average { get; set; }
        public double StdDev { get; set; }

        /// <summary>
        /// Counts readings with 0 ≤ value &lt; 8; each following bin covers the next 8-wide range,
        /// up to Bin120_128 for 120 ≤ value &lt; 128.
        /// </summary>
        public int Bin00_08 { get; set; }
        public int Bin08_16 { get; set; }
        public int Bin16_24 { get; set; }
        public int Bin24_32 { get; set; }
        public int Bin32_40 { get; set; }
        public int Bin40_48 { get; set; }
        public int Bin48_56 { get; set; }
        public int Bin56_64 { get; set; }
        public int Bin64_72 { get; set; }
        public int Bin72_80 { get; set; }
        public int Bin80_88 { get; set; }
        public int Bin88_96 { get; set; }
        public int Bin96_104 { get; set; }
        public int Bin104_112 { get; set; }
        public int Bin112_120 { get; set; }
        public int Bin120_128 { get; set; }

        /// <summary>
        /// Sets every member to zero, so a fresh instance starts as an empty summary before counts
        /// are added.
        /// </summary>
        public CpuTempAggrEntiry()
        {
            this.NrSamples = 0;
            this.Total = 0;
            this.Average = 0;
            this.StdDev = 0;

            this.Bin00_08 = 0;
            this.Bin08_16 = 0;
            this.Bin16_24 = 0;
            this.Bin24_32 = 0;
            this.Bin32_40 = 0;
            this.Bin40_48 = 0;
            this.Bin48_56 = 0;
            this.Bin56_64 = 0;

            this.Bin64_72 = 0;
            this.Bin72_80 = 0;
            this.Bin80_88 = 0;
            this.Bin88_96 = 0;
            this.Bin96_104 = 0;
            this.Bin104_112 = 0;
            this.Bin112_120 = 0;
            this.Bin120_128 = 0;
        }
    }
}
