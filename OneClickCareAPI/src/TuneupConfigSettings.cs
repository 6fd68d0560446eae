namespace OneClickCareAPI
{
    /// <summary>
    /// Tuneup settings
    /// </summary>
    public class TuneupConfigSettings
    {
        /// <summary>
        /// Hard Disk Cleaner
        /// </summary>
        private bool hardDiskCleaner;

        /// <summary>
        /// Hard Disk Cleaner
        /// </summary>
        public bool HardDiskCleaner
        {
            get { return this.hardDiskCleaner; }
            set { this.hardDiskCleaner = value; }
        }

        /// <summary>
        /// Registry Cleaner
        /// </summary>
        private bool registryCleaner;

        /// <summary>
        /// Registry Cleaner
        /// </summary>
        public bool RegistryCleaner
        {
            get { return this.registryCleaner; }
            set { this.registryCleaner = value; }
        }

        /// <summary>
        /// Hard Disk Defragmenter
        /// </summary>
        private bool? hardDiskDefragmenter;

        /// <summary>
        /// Hard Disk Defragmenter
        /// </summary>
        public bool? HardDiskDefragmenter
        {
            // Nullable, so this has three states. It starts as null, which is distinct from false,
            // and readers must check HasValue before using Value.
            get { return this.hardDiskDefragmenter; }
            set { this.hardDiskDefragmenter = value; }
        }

        /// <summary>
        /// Registry Defragmenter
        /// </summary>
        private bool registryDefragmenter;

        /// <summary>
        /// Registry Defragmenter
        /// </summary>
        public bool RegistryDefragmenter
        {
            // The other three flags are plain bools and default to false.
            get { return this.registryDefragmenter; }
            set { this.registryDefragmenter = value; }
        }
    }
}
