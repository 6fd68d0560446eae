namespace MiteVel.Utilities.VCUtilities
{
    using System;


    /// <summary>
    /// Software Information
    /// </summary>
    public class SoftwareInformation
    {
        #region "Private Variable"
        /// <summary>
        /// Software management ID.
        /// </summary>
        private string _smid;

        /// <summary>
        /// Name
        /// </summary>
        private string _name;

        /// <summary>
        /// Vendor name
        /// </summary>
        private String _vendor;

        /// <summary>
        /// is recoverable flag
        /// </summary>
        private Boolean _recoverable;

        /// <summary>
        /// is Uninstallable flag
        /// </summary>
        private Boolean _uninstallable;

        /// <summary>
        /// Installed size value
        /// </summary>
        private string _installedSize;

        /// <summary>
        /// Reboot Shutdown Setting
        /// </summary>
        private string _uninstallRebootShutdown;

        /// <summary>
        /// Reboot Setting
        /// </summary>
        private string _rebootSetting;

        /// <summary>
        /// Reboot flag
        /// </summary>
        private Boolean _reboot;

        /// <summary>
        /// Path to application
        /// </summary>
        private string _pathToApplication;

        /// <summary>
        /// Path to release
        /// </summary>
        private string _pathToRelease;

        /// <summary>
        /// Command line arguments
        /// </summary>
        private string _commandLineArguments;

        /// <summary>
        /// Uninstall Application Command
        /// </summary>
        private string _uninstallAppCommamd;

        /// <summary>
        /// Category Information
        /// </summary>
        private SoftwareCategory[] _softwareCategory;

        /// <summary>
        /// Path to Help file
        /// </summary>
        private string _pathToHelpFile;

        /// <summary>
        /// Version check after install
        /// </summary>
        private string _versionCheckAfterInstallation;

        /// <summary>
        /// Total size
        /// </summary>
        private string _totalSize;

        /// <summary>
        /// Detection path
        /// </summary>
        private string _verificationPath;

        /// <summary>
        /// Release identifier
        /// </summary>
        private string _releaseID;

        /// <summary>
        /// Setup File
        /// </summary>
        private string _setupFile;

        /// <summary>
        /// Base plus flag
        /// </summary>
        private Boolean _basePlus;

        /// <summary>
        /// Installer type
        /// </summary>
        private string _installerType;

        /// <summary>
        /// Install Order Index
        /// </summary>
        private string _installOrderIndex;

        /// <summary>
        /// Module Type
        /// </summary>
        private string _moduleType;

        /// <summary>
        /// OS
        /// </summary>
        private string _os;

        /// <summary>
        /// Part ID
        /// </summary>
        private string _partId;

        /// <summary>
        /// Part Type string
        /// </summary>
        private string _partType;

        /// <summary>
        /// Is Temporary
        /// </summary>
        private Boolean _temporary;

        /// <summary>
        /// Summary string
        /// </summary>
        private string _summary;

        /// <summary>
        /// Original Release ID
        /// </summary>
        private string _originalreleaseID;

        /// <summary>
        /// Detailed version
        /// </summary>
        private string _detailVersion;

        /// <summary>
        /// Has Learn flag
        /// </summary>
        private Boolean _hasLearn;

        /// <summary>
        /// Path to Long description
        /// </summary>
        private string _pathLongDesCription;

        /// <summary>
        /// Path to Background image
        /// </summary>
        private string _pathBackgroundImage;

        /// <summary>
        /// Path to learn.xml
        /// </summary>
        private string _pathLearn;

        /// <summary>
        /// Path to movie
        /// </summary>
        private string _pathMovie;

        /// <summary>
        /// ReleaseType
        /// </summary>
        private string _releaseType;

        /// <summary>
        /// Main category
        /// </summary>
        private LearnCategory _mainCategory;

        /// <summary>
        /// Sub category
        /// </summary>
        private LearnCategory[] _subCategoryArray;

        /// <summary>
        /// Custom label
        /// </summary>
        private string _customerLabel;

        /// <summary>
        /// Hide for manage list
        /// </summary>
        private Boolean _hideForManageList;

        /// <summary>
        /// GUID of x86 Name
        /// </summary>
        private string _guidx86;

        /// <summary>
        /// GUID of x64 Name
        /// </summary>
        private string _guidx64;

        /// <summary>
        /// Display icon
        /// </summary>
        private string _icon;

        /// <summary>
        /// Display version
        /// </summary>
        private string _version;

        /// <summary>
        /// New arrival
        /// </summary>
        private Boolean _readFalg;

        /// <summary>
        /// Has update
        /// </summary>
        private Boolean _updateFlag;

        /// <summary>
        /// Update version
        /// </summary>
        private string _updateVersion;

        /// <summary>
        /// Original version
        /// </summary>
        private string _originalVersion;

        /// <summary>
        /// New version
        /// </summary>
        private string _newVersion;

        /// <summary>
        /// Learn more URL
        /// </summary>
        private string _learnMore;

        /// <summary>
        /// Perform address
        /// </summary>
        private string _open;

        /// <summary>
        /// Application type
        /// </summary>
        private string _type;

        /// <summary>
        /// Install option
        /// </summary>
        private string _installOn;

        /// <summary>
        /// Is installed
        /// </summary>
        private Boolean _isInstalled;

        /// <summary>
        /// Has update
        /// </summary>
        private Boolean _hasUpdate;

        /// <summary>
        /// Show update
        /// </summary>
        private Boolean _showUpdate;

        /// <summary>
        /// Show install
        /// </summary>
        private Boolean _showInstall;

        /// <summary>
        /// Show restore
        /// </summary>
        private Boolean _showRestore;

        /// <summary>
        /// Show uninstall
        /// </summary>
        private Boolean _showUninstall;

        /// <summary>
        /// Show open
        /// </summary>
        private Boolean _showOpen;

        /// <summary>
        /// Show learn more
        /// </summary>
        private Boolean _showLearnMore;
        #endregion

        #region Properties

        /// <summary>
        /// Path to Background image
        /// </summary>
        public string PathBackgroundImage
        {
            // Every property in this class is a plain pass-through to its field, with no
            // validation, trimming or change notification, so callers get back exactly what was
            // last assigned.
            get
            {
                return this._pathBackgroundImage;
            }

            set
            {
                this._pathBackgroundImage = value;
            }
        }

        /// <summary>
        /// Hide for manage list
        /// </summary>
        public Boolean HideForManageList
        {
            // When true, the package is meant to be left out of the manage list, independently of
            // the Show* flags further down.
            get
            {
                return this._hideForManageList;
            }

            set
            {
                this._hideForManageList = value;
            }
        }

        /// <summary>
        /// Detailed version
        /// </summary>
        public string DetailVersion
        {
            // Held as free text next to Version, OriginalVersion, UpdateVersion and NewVersion;
            // none of these are parsed or compared here.
            get
            {
                return this._detailVersion;
            }

            set
            {
                this._detailVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets ReleaseType
        /// </summary>
        public string ReleaseType
        {
            get
            {
                return this._releaseType;
            }
            set
            {
                this._releaseType = value;
            }
        }

        /// <summary>
        /// Gets or sets custom label
        /// </summary>
        public string CustomerLabel
        {
            get
            {
                return this._customerLabel;
            }
            set
            {
                this._customerLabel = value;
            }
        }

        /// <summary>
        /// Gets or sets main category
        /// </summary>
        public LearnCategory MainCategory
        {
            // No default is assigned in the constructor, so this stays null until set; check for
            // null before reading any of its members.
            get
            {
                return this._mainCategory;
            }
            set
            {
                this._mainCategory = value;
            }
        }

        /// <summary>
        /// Gets or sets sub category
        /// </summary>
        public LearnCategory[] SubCategoryArray
        {
            // Also left null by the constructor. The getter hands back the same array instance, so
            // changing an element changes this object's data.
            get
            {
                return this._subCategoryArray;
            }
            set
            {
                this._subCategoryArray = value;
            }
        }

        /// <summary>
        /// Gets or sets path to movie
        /// </summary>
        public string PathMovie
        {
            get
            {
                return this._pathMovie;
            }
            set
            {
                this._pathMovie = value;
            }
        }

        /// <summary>
        /// Gets or sets path to learn.xml
        /// </summary>
        public string PathLearnXML
        {
            // Holds a path to learn.xml as given. Nothing here checks that the file exists or that
            // HasLearn agrees with it.
            get
            {
                return this._pathLearn;
            }
            set
            {
                this._pathLearn = value;
            }
        }

        /// <summary>
        /// Gets or sets path to long description
        /// </summary>
        public string PathLongDesCription
        {
            get
            {
                return this._pathLongDesCription;
            }
            set
            {
                this._pathLongDesCription = value;
            }
        }

        /// <summary>
        /// Has learn
        /// </summary>
        public Boolean HasLearn
        {
            get
            {
                return this._hasLearn;
            }
            set
            {
                this._hasLearn = value;
            }
        }

        /// <summary>
        /// Gets or Sets Vendor name
        /// </summary>
        public String Vendor
        {
            get
            {
                return this._vendor;
            }
            set
            {
                this._vendor = value;
            }
        }

        /// <summary>
        /// Gets or sets release id
        /// </summary>
        public string ReleaseID
        {
            // ReleaseID and OriginalReleaseID are separate fields. Setting one never updates the
            // other.
            get
            {
                return this._releaseID;
            }
            set
            {
                this._releaseID = value;
            }
        }

        /// <summary>
        /// Gets or sets original release id
        /// </summary>
        public string OriginalReleaseID
        {
            get
            {
                return this._originalreleaseID;
            }
            set
            {
                this._originalreleaseID = value;
            }
        }

        /// <summary>
        /// Gets or sets software management ID.
        /// </summary>
        public string SMID
        {
            // Starts as an empty string rather than null, so string operations on an unset SMID do
            // not throw.
            get
            {
                return this._smid;
            }
            set
            {
                this._smid = value;
            }
        }

        /// <summary>
        /// Gets or Sets Installed size
        /// </summary>
        public string InstalledSize
        {
            // Sizes are kept as strings exactly as supplied, with no unit or number format
            // applied. Convert them before doing any arithmetic.
            get
            {
                return this._installedSize;
            }
            set
            {
                this._installedSize = value;
            }
        }

        /// <summary>
        /// Gets or Sets name
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// Gets or Sets is recoverable flag
        /// </summary>
        public Boolean Recoverable
        {
            get
            {
                return this._recoverable;
            }
            set
            {
                this._recoverable = value;
            }
        }

        /// <summary>
        /// Gets or Sets is Uninstallable flag
        /// </summary>
        public Boolean Uninstallable
        {
            get
            {
                return this._uninstallable;
            }
            set
            {
                this._uninstallable = value;
            }
        }

        /// <summary>
        /// Gets or sets path to application
        /// </summary>
        public string PathToApplication
        {
            get
            {
                return this._pathToApplication;
            }
            set
            {
                this._pathToApplication = value;
            }
        }

        /// <summary>
        /// Gets or sets path to release
        /// </summary>
        public string PathToRelease
        {
            get
            {
                return this._pathToRelease;
            }
            set
            {
                this._pathToRelease = value;
            }
        }

        /// <summary>
        /// Gets or sets command Line Arguments
        /// </summary>
        public string CommandLineArguments
        {
            // Stored verbatim, with no quoting or escaping added. Whatever launches the setup
            // receives this text exactly as set.
            get
            {
                return this._commandLineArguments;
            }
            set
            {
                this._commandLineArguments = value;
            }
        }

        /// <summary>
        /// Gets or sets un installation command
        /// </summary>
        public string UninstallAppCommand
        {
            // The backing field is named _uninstallAppCommamd. Any search for the field has to use
            // that spelling.
            get
            {
                return this._uninstallAppCommamd;
            }
            set
            {
                this._uninstallAppCommamd = value;
            }
        }

        /// <summary>
        /// Gets or sets path To Help File
        /// </summary>
        public string PathToHelpFile
        {
            get
            {
                return this._pathToHelpFile;
            }
            set
            {
                this._pathToHelpFile = value;
            }
        }

        /// <summary>
        /// Gets or sets uninstall Reboot ShutDown
        /// </summary>
        public string UninstallRebootShutdown
        {
            // This and RebootSetting are strings that sit beside the boolean Reboot. No shown code
            // keeps the three consistent with one another.
            get
            {
                return this._uninstallRebootShutdown;
            }
            set
            {
                this._uninstallRebootShutdown = value;
            }
        }

        /// <summary>
        /// Gets or sets version Check After Installation
        /// </summary>
        public string VersionCheckAfterInstallation
        {
            get
            {
                return this._versionCheckAfterInstallation;
            }
            set
            {
                this._versionCheckAfterInstallation = value;
            }
        }

        /// <summary>
        /// Gets or sets total Size
        /// </summary>
        public string TotalSize
        {
            get
            {
                return this._totalSize;
            }
            set
            {
                this._totalSize = value;
            }
        }

        /// <summary>
        /// Gets or sets verification Path
        /// </summary>
        public string VerificationPath
        {
            get
            {
                return this._verificationPath;
            }
            set
            {
                this._verificationPath = value;
            }
        }

        /// <summary>
        /// Gets or sets Setup File
        /// </summary>
        public string SetupFile
        {
            get
            {
                return this._setupFile;
            }
            set
            {
                this._setupFile = value;
            }
        }

        /// <summary>
        /// Gets or sets base plus flag
        /// </summary>
        public Boolean BasePlus
        {
            get
            {
                return this._basePlus;
            }
            set
            {
                this._basePlus = value;
            }
        }

        /// <summary>
        /// Gets or sets installer Type
        /// </summary>
        public string InstallerType
        {
            get
            {
                return this._installerType;
            }
            set
            {
                this._installerType = value;
            }
        }

        /// <summary>
        /// Gets or sets install Order Index
        /// </summary>
        public string InstallOrderIndex
        {
            // The install order is a string, so sorting on it directly puts "10" before "9". Parse
            // it to a number before ordering packages by it.
            get
            {
                return this._installOrderIndex;
            }
            set
            {
                this._installOrderIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets module Type
        /// </summary>
        public string ModuleType
        {
            get
            {
                return this._moduleType;
            }
            set
            {
                this._moduleType = value;
            }
        }

        /// <summary>
        /// Gets or sets os
        /// </summary>
        public string Os
        {
            get
            {
                return this._os;
            }
            set
            {
                this._os = value;
            }
        }

        /// <summary>
        /// Gets or sets install option
        /// </summary>
        public string InstallOn
        {
            get
            {
                return this._installOn;
            }
            set
            {
                this._installOn = value;
            }
        }

        /// <summary>
        /// Gets or sets part Id
        /// </summary>
        public string PartId
        {
            get
            {
                return this._partId;
            }
            set
            {
                this._partId = value;
            }
        }

        /// <summary>
        /// Gets or sets part type
        /// </summary>
        public string PartType
        {
            get
            {
                return this._partType;
            }
            set
            {
                this._partType = value;
            }
        }

        /// <summary>
        /// Gets or sets is Temporary
        /// </summary>
        public Boolean Temporary
        {
            get
            {
                return this._temporary;
            }
            set
            {
                this._temporary = value;
            }
        }

        /// <summary>
        /// Gets or sets summary
        /// </summary>
        public string Summary
        {
            get
            {
                return this._summary;
            }
            set
            {
                this._summary = value;
            }
        }

        /// <summary>
        /// Gets or sets reboot Setting
        /// </summary>
        public string RebootSetting
        {
            get
            {
                return this._rebootSetting;
            }
            set
            {
                this._rebootSetting = value;
            }
        }

        /// <summary>
        /// Gets or sets reboot
        /// </summary>
        public Boolean Reboot
        {
            get
            {
                return this._reboot;
            }
            set
            {
                this._reboot = value;
            }
        }

        /// <summary>
        /// Gets or sets category information
        /// </summary>
        public SoftwareCategory[] CategoryInfo
        {
            // Defaults to null, not to an empty array. Test for null before iterating or reading
            // Length.
            get
            {
                return this._softwareCategory;
            }
            set
            {
                this._softwareCategory = value;
            }
        }

        /// <summary>
        /// Gets or sets application type
        /// </summary>
        public string Type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        /// <summary>
        /// Gets or sets display icon
        /// </summary>
        public string Icon
        {
            get
            {
                return this._icon;
            }
            set
            {
                this._icon = value;
            }
        }

        /// <summary>
        /// Gets or sets display version
        /// </summary>
        public string Version
        {
            get
            {
                return this._version;
            }
            set
            {
                this._version = value;
            }
        }

        /// <summary>
        /// Gets or sets new arrival
        /// </summary>
        public Boolean READFlag
        {
            // The backing field is spelled _readFalg. The original comment on the field calls it
            // the new-arrival marker.
            get
            {
                return this._readFalg;
            }
            set
            {
                this._readFalg = value;
            }
        }

        /// <summary>
        /// Gets or sets has update
        /// </summary>
        public Boolean UpdateFlag
        {
            // UpdateFlag and HasUpdate are two independent booleans. Setting one leaves the other
            // unchanged.
            get
            {
                return this._updateFlag;
            }
            set
            {
                this._updateFlag = value;
            }
        }

        /// <summary>
        /// Gets or sets a update version
        /// </summary>
        public string UpdateVersion
        {
            get
            {
                return this._updateVersion;
            }
            set
            {
                this._updateVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets original Version
        /// </summary>
        public string OriginalVersion
        {
            get
            {
                return this._originalVersion;
            }
            set
            {
                this._originalVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets new Version
        /// </summary>
        public string NewVersion
        {
            get
            {
                return this._newVersion;
            }
            set
            {
                this._newVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets learn More
        /// </summary>
        public string LearnMore
        {
            get
            {
                return this._learnMore;
            }
            set
            {
                this._learnMore = value;
            }
        }

        /// <summary>
        /// Gets or sets open
        /// </summary>
        public string Open
        {
            get
            {
                return this._open;
            }
            set
            {
                this._open = value;
            }
        }

        /// <summary>
        /// Gets or sets is installed
        /// </summary>
        public Boolean IsInstalled
        {
            get
            {
                return this._isInstalled;
            }
            set
            {
                this._isInstalled = value;
            }
        }

        /// <summary>
        /// Gets or sets has update
        /// </summary>
        public Boolean HasUpdate
        {
            get
            {
                return this._hasUpdate;
            }
            set
            {
                this._hasUpdate = value;
            }
        }

        /// <summary>
        /// Gets or sets show install
        /// </summary>
        public Boolean ShowInstall
        {
            // All six Show* flags start false, so a freshly built object displays no actions until
            // a caller turns them on.
            get
            {
                return this._showInstall;
            }
            set
            {
                this._showInstall = value;
            }
        }

        /// <summary>
        /// Gets or sets show restore
        /// </summary>
        public Boolean ShowRestore
        {
            get
            {
                return this._showRestore;
            }
            set
            {
                this._showRestore = value;
            }
        }

        /// <summary>
        /// Gets or sets show uninstall
        /// </summary>
        public Boolean ShowUninstall
        {
            get
            {
                return this._showUninstall;
            }
            set
            {
                this._showUninstall = value;
            }
        }

        /// <summary>
        /// Gets or sets show update
        /// </summary>
        public Boolean ShowUpdate
        {
            get
            {
                return this._showUpdate;
            }
            set
            {
                this._showUpdate = value;
            }
        }

        /// <summary>
        /// Gets or sets show open
        /// </summary>
        public Boolean ShowOpen
        {
            get
            {
                return this._showOpen;
            }
            set
            {
                this._showOpen = value;
            }
        }

        /// <summary>
        /// Gets or sets show learn more
        /// </summary>
        public Boolean ShowLearnMore
        {
            get
            {
                return this._showLearnMore;
            }
            set
            {
                this._showLearnMore = value;
            }
        }

        /// <summary>
        /// Gets or Sets GUIDx86
        /// </summary>
        public string GUIDx86
        {
            // The x86 and x64 GUIDs are separate strings that both start empty. No format check is
            // made on either one.
            get
            {
                return this._guidx86;
            }
            set
            {
                this._guidx86 = value;
            }
        }

        /// <summary>
        /// Gets or Sets GUIDx64
        /// </summary>
        public string GUIDx64
        {
            get
            {
                return this._guidx64;
            }
            set
            {
                this._guidx64 = value;
            }
        }
            #endregion

        #region Constructor

        /// <summary>
        /// Software Information  
        /// </summary>
        public SoftwareInformation()
        {
            ///// <summary>
            ///// Software management ID.
            ///// </summary>
            this._smid = string.Empty;

            ///// <summary>
            ///// Name
            ///// </summary>
            this._name = string.Empty;

            ///// <summary>
            ///// Vendor name
            ///// </summary>
            this._vendor = string.Empty;

            ///// <summary>
            ///// custom label
            ///// </summary>
            this._customerLabel = string.Empty;

            ///// <summary>
            ///// is recoverable flag
            ///// </summary>
            this._recoverable = false;

            ///// <summary>
            ///// is Uninstallable flag
            ///// </summary>
            this._uninstallable = false;

            ///// <summary>
            ///// Installed size value
            ///// </summary>
            this._installedSize = string.Empty;

            ///// <summary>
            ///// Reboot Shutdown Setting
            ///// </summary>
            this._uninstallRebootShutdown = string.Empty;

            ///// <summary>
            ///// Reboot flag
            ///// </summary>
            this._reboot = false;

            ///// <summary>
            ///// Reboot Setting
            ///// </summary>
            this._rebootSetting = string.Empty;

            ///// <summary>
            ///// Path to application
            ///// </summary>
            this._pathToApplication = string.Empty;

            ///// <summary>
            ///// Path to release
            ///// </summary>
            this._pathToRelease = string.Empty;

            ///// <summary>
            ///// Command line arguments
            ///// </summary>
            this._commandLineArguments = string.Empty;

            ///// <summary>
            ///// Uninstall Application Command
            ///// </summary>
            this._uninstallAppCommamd = string.Empty;

            ///// <summary>
            ///// Category Information
            ///// </summary>
            this._softwareCategory = null;

            ///// <summary>
            ///// Path to Help file
            ///// </summary>
            this._pathToHelpFile = string.Empty;

            ///// <summary>
            ///// Version check after install
            ///// </summary>
            this._versionCheckAfterInstallation = string.Empty;

            ///// <summary>
            ///// Total size
            ///// </summary>
            this._totalSize = string.Empty;

            ///// <summary>
            ///// Detection path
            ///// </summary>
            this._verificationPath = string.Empty;

            ///// <summary>
            ///// Release identifier
            ///// </summary>
            this._releaseID = string.Empty;

            // The fields from here through _summary keep the empty-string or false defaults and
            // have no comments of their own. The pattern is the same throughout: strings start
            // empty, booleans start false.
            this._setupFile = string.Empty;

            this._basePlus = false;

            this._installerType = string.Empty;

            this._installOrderIndex = string.Empty;

            this._moduleType = string.Empty;

            this._os = string.Empty;

            this._partId = string.Empty;

            this._partType = string.Empty;

            // Assigning false to a bool field matches the CLR default. It is written out only to
            // make the defaults explicit.
            this._temporary = false;

            this._summary = string.Empty;
            #region "Private Variable"

            ///// <summary>
            ///// Hide for manage list
            ///// </summary>
            this._hideForManageList = false;

            ///// <summary>
            ///// Display icon
            ///// </summary>
            this._icon = string.Empty;

            ///// <summary>
            ///// Display version
            ///// </summary>
            this._version = string.Empty;

            ///// <summary>
            ///// Detail version
            ///// </summary>
            this._detailVersion = string.Empty;

            ///// <summary>
            ///// New arrival
            ///// </summary>
            this._readFalg = false;

            ///// <summary>
            ///// Update version
            ///// </summary>
            this._updateVersion = string.Empty;

            ///// <summary>
            ///// Original version
            ///// </summary>
            this._originalVersion = string.Empty;

            ///// <summary>
            ///// New version
            ///// </summary>
            this._newVersion = string.Empty;

            ///// <summary>
            ///// Learn more URL
            ///// </summary>
            this._learnMore = string.Empty;

            ///// <summary>
            ///// Perform address
            ///// </summary>
            this._open = string.Empty;

            ///// <summary>
            ///// Application type
            ///// </summary>
            this._type = string.Empty;

            ///// <summary>
            ///// Install option
            ///// </summary>
            this._installOn = string.Empty;
            #endregion

            ///// <summary>
            ///// ReleaseType
            ///// </summary>
            this._releaseType = string.Empty;

            ///// <summary>
            ///// Has learn flag
            ///// </summary>
            this._hasLearn = false;

            ///// <summary>
            ///// Path to long Description
            ///// </summary>
            this._pathLongDesCription = string.Empty;

            ///// <summary>
            ///// Path to background image
            ///// </summary>
            this._pathBackgroundImage = string.Empty;

            ///// <summary>
            ///// Path learn.xml
            ///// </summary>
            this._pathLearn = string.Empty;

            ///// <summary>
            ///// Path to Movie
            ///// </summary>
            this._pathMovie = string.Empty;

            // GUIDx86
            this._guidx86 = string.Empty;

            // GUIDx64
            this._guidx64 = string.Empty;

            #region "Property Information"

            ///// <summary>
            ///// Is installed
            ///// </summary>
            this._isInstalled = false;

            ///// <summary>
            ///// Has update
            ///// </summary>
            this._hasUpdate = false;

            ///// <summary>
            ///// Show update
            ///// </summary>
            this._showUpdate = false;

            ///// <summary>
            ///// Show install
            ///// </summary>
            this._showInstall = false;

            ///// <summary>
            ///// Show restore
            ///// </summary>
            this._showRestore = false;

            ///// <summary>
            ///// Show uninstall
            ///// </summary>
            this._showUninstall = false;

            ///// <summary>
            ///// Show open
            ///// </summary>
            this._showOpen = false;

            ///// <summary>
            ///// Show learn more
            ///// </summary>
            this._showLearnMore = false;
            #endregion
        }
        #endregion
    }
}
