/*
 * A plain set of text properties describing the processor, memory, model, firmware, operating
 * system and suite version, as returned by ISystemInfomation.
 */
namespace WelbeLio.APIs
{
    public class SystemInfomation
    {
        public string CPU { get; set; }

        /// <summary>
        /// Every value is kept as a string, including clock frequency and memory sizes.
        /// </summary>
        public string CPUClockFrequency { get; set; }

        public string SystemMemory { get; set; }

        public string CacheMemory { get; set; }

        public string Manufacturer { get; set; }

        public string ModelName { get; set; }

        public string ServiceTagNumber { get; set; }

        public string SerialNumber { get; set; }

        public string BIOSVersion { get; set; }

        public string OSVersion { get; set; }

        public string MEVersion { get; set; }

        public string SystemType { get; set; }

        public string VersionVC { get; set; }

        public string Copyright { get; set; }
    }
}
