/*
 * Holds the program-wide constants, result and test enumerations, per-device record structures and
 * static state that other classes read and write directly. Device state lives in myDevices, a
 * fixed array of deviceStruct values, each nesting SCSI and ATA detail structs and holding its own
 * process, stream reader and link number. The shared link manager myLinks is created once, when
 * the class is first used, and its constructor already clears every slot. Both directory paths
 * default to the application directory, and UserAlert shows a modal message box.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using VB = Microsoft.VisualBasic;
using tempXMLWrapper = MiteVel.Utilities.KeyUtilities.XMLWrapper;
using Microsoft.VisualBasic.CompilerServices;
namespace DrasaRio
{
	internal static class PubDeclarations
	{
		/// <summary>
		/// PASS and FAIL as plain ints have the same values as ResultCodes.PASS and
		/// ResultCodes.FAIL, so either form compares equal after a cast.
		/// </summary>
		public const int PASS = 0;
		public const int FAIL = 1;
		public const int ForReading = 1;
		public const int ForWriting = 2;
		/// <summary>
		/// StxLinkManager.StartLink builds its launch command from its own lower-case path literal
		/// and does not read this constant.
		/// </summary>
		public const string STXFILENAME = "STXCON.EXE";

		/// <summary>
		/// The values run from 0 to 6 with no gaps, so a stored int outside that range has no named
		/// member.
		/// </summary>
		public enum ResultCodes : int
		{
			PASS = 0,
			FAIL = 1,
			ABORTED = 2,
			NO_DEVICES_FOUND = 3,
			PROGRAM_ERROR = 4,
			UNAVAILABLE = 5,
			IN_PROGRESS = 6
		}

		/// <summary>
		/// The values 0 to 24 are contiguous, so a test can be stored as a number or used as an int
		/// index; C# allows the trailing comma after the last member.
		/// </summary>
		public enum Tests : int
		{
			DEVICE_DISCOVERY = 0,
			DEVICE_PREFERENCES = 1,
			INQUIRY = 2,
			SHORT_DST = 3,
			LONG_DST = 4,
			SMART_CHECK = 5,
			RMA_CONFIRM = 6,
			SHORT_GENERIC = 7,
			LONG_GENERIC = 8,
			GET_LOG_SCSI = 9,
			GET_LOG_ATA = 10,
			LOW_FORMAT = 11,
			FIRMWARE_DOWNLOAD = 12,
			SCSI_FORMAT = 13,
			GET_MODE_PAGES = 14,
			SET_MODE_PAGES = 15,
			SET_CAPACITY = 16,
			SET_SECTOR_SIZE = 17,
			STRESS_TEST = 18,
			DRIVE_ERASE_RAPID = 19,
			DRIVE_ERASE_FULL = 20,
			DRIVE_ERASE_DOD = 21,
			Inoculate = 22,
			USB_ERASE_BOOT_TRACKS = 23,
			USB_FULL_DISC_ERASE = 24,
		}

		/// <summary>
		/// Every field except ssdPercent is a string, so numeric items such as capacity and
		/// blockSize are kept as text and must be parsed before any arithmetic.
		/// </summary>
		public struct deviceSCSIInformation
		{
			public string peripheralDeviceType;
			public string vendorId;
			public string productID;
			public string productRevLevel;
			public string copyright;
			public string capacity;
			public string ha;
			public string blockSize;
			public string scsifw;
			public string ramrelease;
			public string romrelease;
			public string ramdate;
			public string romdate;
			public string hoursSinceDST;
			public string wwn;
			public string unitModel;
			public string unitSerial;
			public string unitFW;
			public int ssdPercent;
		}

		/// <summary>
		/// The fields mix int, bool, uint, Int16 and string types; maxlba is a 32-bit uint, while
		/// deviceStruct.MaxLba is a 64-bit long.
		/// </summary>
		public struct deviceATAInformation
		{
			public int hpa;
			public int pm;
			public int sm;
			public int smart;
			public bool fortyeightbit;
			public int setmax;
			public int apm;
			public bool dm;
			public bool smartst;
			public bool smartel;
			public uint maxlba;
			public bool gpl;
			public bool sl;
			public int cachesize;
			public bool MasterPasswordCapabilty;
			public bool EnhancedSecurityErase;
			public bool SecurityCountExpired;
			public bool SecurityFrozen;
			public bool SecuirtyLocked;
			public bool SecurityEnabled;
			public bool SecuritySupported;
			public int SecurityStatus;
			public string fullFWVersion;
			public string servoFW;
			public bool segmentedDLSupported;
			public bool downloadDeferred;
			public Int16 criticalEventCnt;
			public bool safe;
			public int ssdPercent;
		}

		/// <summary>
		/// This is a value type, so reading myDevices[n] into a local copies the whole struct,
		/// nested SCSIdeviceInfo and ATAdeviceInfo included, and changes persist only when written
		/// back through the array element. The devProcess, StreamReader and xmlDeviceInfo fields
		/// are references, so copies share those objects.
		/// </summary>
		public struct deviceStruct
		{
			public int Device;
			public int DisplayRow;
			public string STXInterface;
			public string RealInterface;
			public string SubInterface;
			public string Model;
			public string Serial;
			public long MaxLba;
			public int DSTTimeout;
			public bool IsBootOrSystem;
			public int LongGenericTimeout;
			public int LongGenericEstimateTime;
			public int LongGenericTimeRemaining;
			public bool WarnedAboutLongTest;
			public string ModifiedMaxLba;
			public string FWRev;
			public System.Diagnostics.Process devProcess;
			public bool SafeToWrite;
			public bool IsSamsung;
			public bool IsMaxtor;
			public bool IsDalvetia;
			public string ReturnString;
			public System.IO.StreamReader StreamReader;
			public string CurrentTest;
			public DateTime TestStartTime;
			public TimeSpan TestElapsedTime;
			public string SubTest;
			public bool Idle;
			public bool LoggedProcess;
			public string DescriptiveLogEntry;
			/// <summary>
			/// This holds a StxLinkManager slot index. GetAvailableLink returns -1 when no slot is
			/// free, and FreeLink and GetRealSpawnCLRRef treat negative numbers as no link, while a
			/// default-initialised struct holds 0, which is a valid slot.
			/// </summary>
			public int LinkNumber;
			public string LinkText;
			public int LinkStep;
			public string LinkOverAll;
			public bool Selected;
			public string LastResult;
			public bool BootDrive;
			public string driveInfo;
			public deviceSCSIInformation SCSIdeviceInfo;
			public deviceATAInformation ATAdeviceInfo;
			public string firmwareFileName;
			public bool wce;
			public bool rcd;
			public bool pm;
			public bool awre;
			public bool arre;
			public bool dexcpt;
			public string status;
			public string bridge;
			public bool testAborted;
			public int temperature;
			public int poh;
			public bool fdeSupported;
			public bool sedSupported;
			public bool preBoot;
			public bool driveTrustSupported;
			public bool driveTrustEnabled;
			public int errorCnt;
			public bool isPlatform;
			public string PSID;
			public ResultCodes resultCode;
			public tempXMLWrapper xmlDeviceInfo;
		}

		public struct AVSoftware
		{
			public string companyName;
			public string displayName;
			public string versionNumber;
			public bool onAcessScanningEnable;
			public bool upToDate;
		}

		public struct DriveProperties
		{
			public string serialNumber;
			public string driveLetter;
			public double freeSpace;
			public double capacity;
			public string type;
			public string fileSystem;
			public string volumeName;
		}

		/// <summary>
		/// Both paths are evaluated once at type initialisation. stxEngDirectory can later be
		/// overwritten by StxLinkManager.StartLink through the copied-back Launch argument.
		/// </summary>
		public static string mainDirectory = My.MyProject.Application.Info.DirectoryPath;
		public static string stxEngDirectory = My.MyProject.Application.Info.DirectoryPath;
		public static bool logging = true;
		public static string myCulture = "en-EN";
		/// <summary>
		/// This captures the culture that is current when the class is first touched, and later
		/// culture changes do not update it.
		/// </summary>
		public static System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
		public static bool showPowerCycle = true;
		public static int drivesRun = 0;
		public static int pwAttemptCounter = 0;
		public static ArrayList runTimeFile = new ArrayList();
		public static ArrayList loaderFileGeneral = new ArrayList();
		public static ArrayList loaderFileATA = new ArrayList();
		public static ArrayList loaderFileSCSI = new ArrayList();
		public static ArrayList loaderFileUSB = new ArrayList();
		public static ArrayList loaderFileIScanATA = new ArrayList();
		/// <summary>
		/// The array has 513 elements, indices 0 to 512. All are default-initialised, with null
		/// strings, zero numbers and false flags until something fills them.
		/// </summary>
		public static deviceStruct[] myDevices = new deviceStruct[513];
		public static bool techOverRide = false;
		/// <summary>
		/// The manager is constructed during type initialisation and its constructor clears the
		/// link slots; engines start only later, when GetAvailableLink is called.
		/// </summary>
		public static StxLinkManager myLinks = new StxLinkManager();
		public static bool WVC = true;
		public static bool FORCEFAIL_X = false;
		public static bool DEVELOPER_WVC = false;
		public static bool WVCIsValid = false;
		/// <summary>
		/// The array has 46 entries, indices 0 to 45, each holding a zero byte and null characters
		/// until filled.
		/// </summary>
		public static ScanCodes[] KeyScanCodes = new ScanCodes[46];
		public static Object configFile;
		public static int deviceCount;
		public static string os_fullName;
		public static AVSoftware avdetection;
		public static string fdepassword;
		public static object fso;
		public static object f;
		public static object ts;
		public static object fc;
		public static object fld;
		public static object AdvancedMenuOpen;

		public struct ScanCodes
		{
			public byte ScanCode;
			public char KeysByte0;
			public char KeysByte1;
		}


		/// <summary>
		/// Shows a modal OK-only box built from Message and _Title, and execution waits until the
		/// user closes it.
		/// </summary>
		public static void UserAlert(int ErrorCode, int testFunction)
		{
			string Message = "";
			string _Title = "";
			VB.Interaction.MsgBox(Message, VB.MsgBoxStyle.OkOnly, _Title);
		}
	}
}
