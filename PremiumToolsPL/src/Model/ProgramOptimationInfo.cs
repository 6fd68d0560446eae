/*
 * Holds the per-drive results of a disk optimization as a bindable model: counters, sizes,
 * fragmentation and entropy figures, and a list of fragmented files. Each settable property goes
 * through ObservableObject.Set under its own name. EntropyProblem, FragProblem and DriveInfo are
 * computed from other values, and the Entropy and Fragmentation setters raise their change
 * notices. DriveInfo joins a localized drive-letter text with one of two localized status texts
 * chosen by those problem flags. FragmentedFileInfo describes one file in that list, with size and
 * percentage already held as text.
 */
using System;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.App;

namespace PremiumToolsPL.Model
{
	public class ProgramOptimationInfo : ObservableObject
	{
        #region Data Members
        /// <summary>
        /// Resolved from the application service locator in the field initializer, so each instance
        /// gets it at construction, before any property is read.
        /// </summary>
        private WelbeLio.Localization.ILocalizationService _localizationService = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
        private bool _beingActedOn = false;
		private bool _isSelected=false;
		private float _percentComplete;
		private bool _isCancelled;
        private bool _entropyProblem;
        private bool _fragProblem;
        private int _filesDefragmented;
        private int _fileFragmentsEliminated;
        private int _filesMoved;
        private int _misalignedFiles;
        private float _entropy;
        private float _percentFree;
        private float _freeSpace;
        private float _totalSize;
        private float _fragmentation;
        private BitmapImage _entropyImage;
        private float _misalignedFilesSize;
        private List<FragmentedFileInfo> _fragmentedFilesInfo;
        private int _fragmentedFileCount;
        private double _fragmentedFileSize;
		#endregion

        #region Properties
        /// <summary>
        /// Drive is a plain auto-property; DriveInfo reads it each time it is evaluated.
        /// </summary>
        public char Drive
        {
            get;
            set;
        }

        /// <summary>
        /// Formats the 08.53_driveLetter_1 resource with Drive as the argument and appends
        /// 08.53_driveStatus_1b when either FragProblem or EntropyProblem is true, otherwise
        /// 08.53_driveStatus_1a. Worked: Drive 'C', Fragmentation 0.05 and Entropy 0.12 give the
        /// drive text for C followed by the 1b text, because EntropyProblem is true.
        /// </summary>
        public string DriveInfo
        {
            get
            {
                string localRes = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.53_driveLetter_1");
                string localRes2 =  (FragProblem || EntropyProblem) ? _localizationService.GetLocalizedResource<string>("PremiumTools", "08.53_driveStatus_1b")
                                                                : _localizationService.GetLocalizedResource<string>("PremiumTools", "08.53_driveStatus_1a");
                return string.Format(localRes, Drive) + localRes2;
            }
        }
        
        public bool BeingActedOn
        {
			get { return _beingActedOn; }
			set { Set("BeingActedOn", ref _beingActedOn, value); }
        }

        public bool IsSelected
        {
			get { return _isSelected; }
			set { Set("IsSelected", ref _isSelected, value); }
        }

        public float PercentComplete
        {
			get { return _percentComplete; }
			set { Set("PercentComplete", ref _percentComplete, value); }
		}

		public bool IsCancelled
		{
			get { return _isCancelled; }
			set {
                Set("IsCancelled", ref _isCancelled, value);
			}
		}


        /// <summary>
        /// True at 0.1 and above: an Entropy of 0.1 gives true, 0.099 gives false.
        /// </summary>
        public bool EntropyProblem
        {
            get { return Entropy >= 0.1f; }
        }

        /// <summary>
        /// True at 0.08 and above: a Fragmentation of 0.08 gives true, 0.079 gives false.
        /// </summary>
        public bool FragProblem
        {
            get {return Fragmentation >= 0.08f; }
        }
        public Int32 FilesDefragmented
        {
            get { return _filesDefragmented; }
            set { Set("FilesDefragmented", ref _filesDefragmented, value); }
        }
        public Int32 FileFragmentsEliminated
        {
            get { return _fileFragmentsEliminated; }
            set { Set("FileFragmentsEliminated", ref _fileFragmentsEliminated, value); }
        }
        public Int32 FilesMoved
        {
            get { return _filesMoved; }
            set { Set("FilesMoved", ref _filesMoved, value); }
        }
        public Int32 MisalignedFiles
        {
            get { return _misalignedFiles; }
            set { Set("MisalignedFiles", ref _misalignedFiles, value); }
        }

        /// <summary>
        /// Besides its own notification, the setter raises EntropyProblem and DriveInfo, since
        /// those getters read Entropy and bound views would not otherwise refresh them. Both are
        /// raised on every assignment, even when Set finds the value unchanged.
        /// </summary>
        public float Entropy
        {
            get { return _entropy; }
            set { 
                Set("Entropy", ref _entropy, value);
                OnPropertyChanged("EntropyProblem");
                OnPropertyChanged("DriveInfo");
            }
        }
        public float PercentFree
        {
            get { return _percentFree; }
            set { Set("PercentFree", ref _percentFree, value); }
        }
        public float FreeSpace
        {
            get { return _freeSpace; }
            set { Set("FreeSpace", ref _freeSpace, value); }
        }
        public float TotalSize
        {
            get { return _totalSize; }
            set { Set("TotalSize", ref _totalSize, value); }
        }
        /// <summary>
        /// Same pattern as Entropy: FragProblem and DriveInfo are raised after every assignment.
        /// </summary>
        public float Fragmentation
        {
            get { return _fragmentation; }
            set { 
                Set("Fragmentation", ref _fragmentation, value);
                OnPropertyChanged("FragProblem");
                OnPropertyChanged("DriveInfo");
            }
        }
        public BitmapImage EntropyImage
        {
            get { return _entropyImage; }
            set { Set("EntropyImage", ref _entropyImage, value); }
        }

        /// <summary>
        /// Notification fires only when the list reference is replaced; adding to or removing from
        /// the existing List raises nothing, because List&lt;T&gt; has no change events.
        /// </summary>
        public List<FragmentedFileInfo> FragmentedFilesInfo
        {
            get { return _fragmentedFilesInfo; }
            set { Set("FragmentedFilesInfo", ref _fragmentedFilesInfo, value); }
        }

        public float MisalignedFilesSize
        {
            get { return _misalignedFilesSize; }
            set { Set("MisalignedFilesSize", ref _misalignedFilesSize, value); }
        }

        public int FragmentedFileCount
        {
            get { return _fragmentedFileCount; }
            set { Set("FragmentedFileCount", ref _fragmentedFileCount, value); }
        }
        public double FragmentedFileSize
        {
            get { return _fragmentedFileSize; }
            set { Set("FragmentedFileSize", ref _fragmentedFileSize, value); }
        }
        #endregion


    }

    public class FragmentedFileInfo : ObservableObject
    {
        #region Data Members
        private string _filename;
        private string _folder;
        private string _type;
        /// <summary>
        /// Size is stored as text, so any formatting or units are chosen by the code that fills it.
        /// </summary>
        private string _size;
        private int _fragments;
        private string _fragmentPercentage;
        #endregion

        #region Properties
        public string Filename
        {
            get { return _filename; }
            set { Set("Filename", ref _filename, value); }
        }
        public string Folder
        {
            get { return _folder; }
            set { Set("Folder", ref _folder, value); }
        }
        public string Type
        {
            get { return _type; }
            set { Set("Type", ref _type, value); }
        }
        public string Size
        {
            get { return _size; }
            set { Set("Size", ref _size, value); }
        }
        public Int32 Fragments
        {
            get { return _fragments; }
            set { Set("Fragments", ref _fragments, value); }
        }
        public string FragmentPercentage
        {
            get { return _fragmentPercentage; }
            set { Set("FragmentPercentage", ref _fragmentPercentage, value); }
        }
        /// <summary>
        /// A NumberFormatInfo built with the parameterless constructor is culture-independent, so
        /// this always returns the invariant percent symbol, whatever the current culture.
        /// </summary>
        public string PercentString
        {
            get
            {
                System.Globalization.NumberFormatInfo numberformat = new System.Globalization.NumberFormatInfo();
                return numberformat.PercentSymbol;
            }
        }
        #endregion
    }
}
