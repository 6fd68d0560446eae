namespace OneClickCareAPI
{
    /// <summary>
    /// Registry settings
    /// </summary>
    public class RegistryConfigSettings
    {
        /// <summary>
        /// Applications Folders
        /// </summary>
        private bool appFolders;

        /// <summary>
        /// Applications Folders
        /// </summary>
        public bool AppFolders
        {
            // Every flag defaults to false. A new instance selects no registry area until each
            // flag is set.
            get { return this.appFolders; }
            // Setters store the value only and raise no change notification for bound views.
            set { this.appFolders = value; }
        }

        /// <summary>
        /// Help Files
        /// </summary>
        private bool helpFiles;

        /// <summary>
        /// Help Files
        /// </summary>
        public bool HelpFiles
        {
            get { return this.helpFiles; }
            set { this.helpFiles = value; }
        }

        /// <summary>
        /// Shared Dlls
        /// </summary>
        private bool sharedDll;

        /// <summary>
        /// Shared Dlls
        /// </summary>
        public bool SharedDll
        {
            // SharedDll is independent of COMReferences and FileReferences. Each area is switched
            // on its own.
            get { return this.sharedDll; }
            set { this.sharedDll = value; }
        }

        /// <summary>
        /// Fonts
        /// </summary>
        private bool fonts;

        /// <summary>
        /// Fonts
        /// </summary>
        public bool Fonts
        {
            get { return this.fonts; }
            set { this.fonts = value; }
        }

        /// <summary>
        /// Sounds
        /// </summary>
        private bool sounds;

        /// <summary>
        /// Sounds
        /// </summary>
        public bool Sounds
        {
            get { return this.sounds; }
            set { this.sounds = value; }
        }

        /// <summary>
        /// Auto-Run Applications
        /// </summary>
        private bool autoRun;

        /// <summary>
        /// Auto-Run Applications
        /// </summary>
        public bool AutoRun
        {
            // AutoRun and Services are separate flags. Clearing one does not affect the other.
            get { return this.autoRun; }
            set { this.autoRun = value; }
        }

        /// <summary>
        /// Services Applications
        /// </summary>
        private bool services;

        /// <summary>
        /// Services Applications
        /// </summary>
        public bool Services
        {
            get { return this.services; }
            set { this.services = value; }
        }

        /// <summary>
        /// Software
        /// </summary>
        private bool software;

        /// <summary>
        /// Software
        /// </summary>
        public bool Software
        {
            get { return this.software; }
            set { this.software = value; }
        }

        /// <summary>
        /// FileTypeAssoc
        /// </summary>
        private bool fileTypeAssoc;

        /// <summary>
        /// FileTypeAssoc
        /// </summary>
        public bool FileTypeAssoc
        {
            // FileTypeAssoc is stored as a single switch with no link to Software.
            get { return this.fileTypeAssoc; }
            set { this.fileTypeAssoc = value; }
        }

        /// <summary>
        /// COM References
        /// </summary>
        private bool cOMReferences;

        /// <summary>
        /// COM References
        /// </summary>
        public bool COMReferences
        {
            get { return this.cOMReferences; }
            set { this.cOMReferences = value; }
        }

        /// <summary>
        /// File References
        /// </summary>
        private bool fileReferences;

        /// <summary>
        /// File References
        /// </summary>
        public bool FileReferences
        {
            get { return this.fileReferences; }
            set { this.fileReferences = value; }
        }

        /// <summary>
        /// Uninstallers
        /// </summary>
        private bool uninstallers;

        /// <summary>
        /// Uninstallers
        /// </summary>
        public bool Uninstallers
        {
            // Uninstallers is independent of Software. Setting one never changes the other.
            get { return this.uninstallers; }
            set { this.uninstallers = value; }
        }
    }
}
