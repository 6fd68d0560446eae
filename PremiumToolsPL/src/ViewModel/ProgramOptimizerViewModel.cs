/*
 * Runs a three-stage wizard that analyses the fixed drives and then optimizes the selected ones
 * through an optimizer engine taken from the application service. The engine reports back through
 * this class's callback methods (progress, analysis and optimization results, drive images), which
 * update the per-drive ProgramOptimationInfo list the view binds to. Both runs happen on a
 * background task holding the Modal lock and handle one drive at a time: each start is followed by
 * a wait on a shared AutoResetEvent that the completion callback, or a failed start, sets. Setting
 * Stage to 3 starts optimization, and the cancel handlers set a shared flag that the worker checks
 * after each drive.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.WindowsAPICodePack.Dialogs;
using PremiumToolsPL.Model;
using MiteVel.Utilities;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Common;
using WelbeLio.APIs;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.ProgressBar;
using WelbeLio.StateManager;
using PELVOVANIntegrations.Tools;
using IIoloCommon = PELVOVANIntegrations.Tools.ITalneniaCommon;
using IoloLicenseStatus = PELVOVANIntegrations.Tools.TalneniaLicenseStatus;
using IoloLicenseSource = PELVOVANIntegrations.Tools.TalneniaLicenseSource;
using ILogger = WelbeLio.Logger.ILogger;
using System.Windows;

namespace PremiumToolsPL.ViewModel
{
    /// <summary>
    /// Shared creation policy makes MEF hand out a single instance, so every importer sees the same
    /// drive list and the same registration as the engine's local callback.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProgramOptimizerViewModel: BaseViewModel, IProgramOptimizerCallBack
    {
        #region Member Data
        /// <summary>
        /// Bytes per gigabyte, used to turn engine byte counts into GB: 2147483648 bytes /
        /// 1073741824 gives 2.0. The value 1073741824 still fits in an int.
        /// </summary>
        private const int Gigabytes = 1024*1024*1024;
        private readonly WelbeLio.Localization.ILocalizationService _localizationService;
        /// <summary>
        /// Starts unsignalled; each Set releases exactly one WaitOne in a worker loop and then
        /// resets itself, which is what keeps drives in step with their completion callbacks.
        /// </summary>
        private readonly AutoResetEvent _completionEvent = new AutoResetEvent(false);
        private IProgramOptimizer _programOptimizer;
        /// <summary>
        /// Written by the cancel handlers and by a failed optimize start, and read by the worker
        /// loop after each drive's wait returns.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// The drive being processed. The worker sets it before starting that drive, and OnProgress
        /// reads it to update that drive's fraction complete.
        /// </summary>
        private ProgramOptimationInfo _currDrive;
        private readonly IProgressData _progress = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.ProgressBar.IProgressData>();
        private ILogger _logger = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILogger>();
        private string _filterPluginDescription;
        private List<ProgramOptimationInfo> _localDriveInfo;
        private bool _isOptimizing;
        private bool _isAnalyzing;
        private string _optStatus;
        private int _stage;
        /// <summary>
        /// Defaults to true, so junk deletion is requested unless the view clears it.
        /// </summary>
        private bool _deleteJunk = true;

        [Import]
        private IIoloCommon _ioloCommon;

        [Import]
        private ILaunchBrowser _launchBrowser;

        TaskDialog _taskDialog;

        #endregion
        #region Process
        [ImportingConstructor]
        public ProgramOptimizerViewModel(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
            // Set here so the description text exists even when the engine turns out to be idle;
            // the branches below may set Stage again.
            Stage = 1;
            FilterPluginTitle = GetString("08.53_NavBar_A");

            // Every command predicate reads LocalDriveInfo, which is only assigned further down,
            // so the commands depend on LocalDriveInfo being filled before they are first
            // evaluated.
            RefreshCmd = new DelegateCommand(AnalyzeAllDrives, _ => LocalDriveInfo.Count(di => di.BeingActedOn) == 0, WelbeLio.StateManager.LockType.None);
            // Next is enabled only when no drive is busy, no modal lock is held and at least one
            // drive is selected; moving from stage 2 to 3 through this command starts optimization
            // in the Stage setter.
            NextCmd = new DelegateCommand(() => Stage++, _ => (LocalDriveInfo.Count(di => di.BeingActedOn) == 0
                                                               && !WelbeLio.App.AppCore.StateManager.IsLocked(LockType.Modal)
                                                               && LocalDriveInfo.Count(di => di.IsSelected) > 0
                                                               ),
                                                               WelbeLio.StateManager.LockType.None);
            BackCmd = new DelegateCommand(() => Stage--, _ => LocalDriveInfo.Count(di => di.BeingActedOn) == 0, WelbeLio.StateManager.LockType.None);

            _programOptimizer = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<IProgramOptimizer>();
            // Registers this instance as the receiver of OnProgress, OnAnalyzeComplete,
            // OnOptimizeComplete and the other callbacks.
            _programOptimizer.LocalCallback = this;
            LocalDriveInfo = GetLocalDrives();
            _isOptimizing = _programOptimizer.IsOptimizing();
            _isAnalyzing = _programOptimizer.IsAnalyzing();

            // Re-attaches to an optimization the engine is already running, for example after the
            // view was recreated, instead of starting a new one.
            if (_isOptimizing)
            {
                string drive = _programOptimizer.GetCurrentDrive();
                // Matches on the first character of the engine's drive string, so "C:\" selects
                // drive 'C'; First throws InvalidOperationException if no fixed drive has that
                // letter.
                _currDrive = LocalDriveInfo.First(d => d.Drive == drive[0]);
                _currDrive.BeingActedOn = true;
                _currDrive.IsSelected = true;
                InitOptimizeProgressBar();
                _progress.IsVisible = true;
                // _isOptimizing is still true here, so the Stage setter skips starting a new run
                // and then clears the flag.
                Stage = 3;
                OptStatus = GetString("05.58_ProcessName_2a");
            }
            else
            {
                Stage = 1;
                if (_isAnalyzing)
                {
                    InitAnalysisProgressBar();
                    _progress.IsVisible = true;
                }
            }
        }

        #endregion

        public event EventHandler RefreshCommandsRequested;

        /// <summary>
        /// Copies the delegate first so a handler removed on another thread between the check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void OnRefreshCommandsRequested()
        {
            EventHandler handler = RefreshCommandsRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region Properties

        /// <summary>
        /// A string with title caption info.
        /// </summary>
        public string FilterPluginTitle { get; set; }

        /// <summary>
        /// True while any drive is still flagged as being analysed or optimized.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return LocalDriveInfo.Any(d => d.BeingActedOn);
            }            
        }
        
        public string OptStatus
        {
            get
            {
                return _optStatus;
            }
            set
            {
                Set<string>("OptStatus", ref _optStatus, value);
            }
        }

        /// <summary>
        /// A string with instructional text.
        /// </summary>
        public string FilterPluginDescription
        {
            get
            {
                return _filterPluginDescription;
            }
            set
            {
                Set<string>("FilterPluginDescription", ref _filterPluginDescription, value);
            }
        }
        public bool Shutdown { get; set; }
        public bool DeepOption { get; set; }
        public bool DeleteJunk 
        { 
            get 
            {
                return _deleteJunk;            
            } 
            set
            {                
               _deleteJunk = value;
            }
        }


        /// <summary>
        /// The switch runs before the value is stored, so the description, and for stage 3 the
        /// optimization start, happen before the Stage change notification; values other than 1 to
        /// 3 are stored without any other effect.
        /// </summary>
        public int Stage
        {
            get { return _stage; }
            set
            {
                switch(value)
                {
                    case 1:
                        FilterPluginDescription = GetString("08.53_InstructionalText_C1");
                        break;                    
                    case 2:
                        FilterPluginDescription = GetString("08.54_InstructionalText_C1");
                        break;
                    case 3:
                        // Skipped only when the constructor attached to a running optimization;
                        // clearing the flag afterwards makes any later move to stage 3 start a
                        // fresh run.
                        if (!_isOptimizing)
                        {
                            OptimizeSelectedDrives();
                        }
                        _isOptimizing = false;
                        FilterPluginDescription = GetString("08.55_InstructionalText_C1");
                        break;
                }
                Set<int>("Stage", ref _stage, value);
            }
        }

        public List<ProgramOptimationInfo> LocalDriveInfo
        {
            get { return _localDriveInfo; }
            set
            {
                Set<List<ProgramOptimationInfo>>("LocalDriveInfo", ref _localDriveInfo, value);
            }
        }
        
        public DelegateCommand RefreshCmd { get; set; }
        public DelegateCommand NextCmd { get; set; }
        public DelegateCommand BackCmd { get; set; }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Clamps at 100 so the bar never overflows: percent 150 is stored as 100 and the current
        /// drive gets 1.0, while percent 45 gives 0.45. The 100f divisor makes this a
        /// floating-point division.
        /// </summary>
        public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate)
        {
            _progress.Progress = Math.Min(100, percent);
            if (_currDrive != null)
                _currDrive.PercentComplete = (_progress.Progress  / 100f);
        }

        public void OnAnalyzeComplete(string result)
        {
            // Signalled before parsing so the worker waiting in AnalyzeAllDrives resumes even when
            // the result cannot be parsed and the drive's figures are left as they were. An empty
            // result comes only after a failed start, which AnalyzeDrive has already signalled.
            if (!string.IsNullOrEmpty(result))
                _completionEvent.Set();
            // Any exception from parsing, including null input or XML that is not well formed,
            // ends the callback with the drive's figures untouched.
            XElement el;
            try
            {
                el = XElement.Parse(result).Element("summary");
            }
            catch (Exception)
            {
                return;
            }
            // Single throws if the volume letter matches no drive or more than one, and el is null
            // if the result has no summary element; either case throws out of the callback.
            ProgramOptimationInfo di = LocalDriveInfo.Where(d => d.Drive == el.Attribute("volume_letter").Value[0]).Single();
            di.BeingActedOn = false;
            di.MisalignedFiles = Int32.Parse(el.Attribute("misaligned_files_count").Value);
            di.MisalignedFilesSize = float.Parse(el.Attribute("misaligned_files_size").Value, CultureInfo.InvariantCulture) / Gigabytes;
            // Engine percentages become fractions: entropy_pct "37.5" gives 0.375.
            di.Entropy = float.Parse(el.Attribute("entropy_pct").Value, CultureInfo.InvariantCulture) / 100f;
            di.Fragmentation = float.Parse(el.Attribute("fragmentation_pct").Value, CultureInfo.InvariantCulture) / 100f;
            di.FreeSpace = float.Parse(el.Attribute("volume_free_space").Value, CultureInfo.InvariantCulture) / Gigabytes;
            // Recomputed from the reported free space against the size captured by GetLocalDrives:
            // 50 GB free of 200 GB gives 0.25.
            di.PercentFree = di.FreeSpace / di.TotalSize;
            di.FragmentedFileCount = Int32.Parse(el.Attribute("fragmented_files_count").Value);
            di.FragmentedFileSize = double.Parse(el.Attribute("fragmented_files_size").Value, CultureInfo.InvariantCulture) / Gigabytes;
            OnRefreshCommandsRequested();
        }
        
        public void OnToolStart(ToolTypes tool, ToolOperations operation)
        {                     
        }
        public void OnToolEnd(ToolTypes tool, ToolOperations operation)
        {            
            // Whichever tool ended, the shared progress bar is hidden and marked InOCC, the same
            // state the cancel handlers leave it in.
            _progress.IsVisible = false;
            _progress.InOCC = true;
        }

        /// <summary>
        /// Returns true unless the dialog closed with Ok, so the browser button, which closes with
        /// Yes, also gives true.
        /// </summary>
        private bool IsPopupContactIoloDialog()
        {
            bool isPopup = false;
            TaskDialogResult result = TaskDialogResult.None;
            var action = new Action(() =>
            {
                _taskDialog = new TaskDialog();
                var btnOpenInBrowser = new TaskDialogButton("btnOpenInBrowser", _localizationService.GetLocalizedResource<string>("", "09.02_URLbar_B1"));
                btnOpenInBrowser.Click += btnOpenInBrowser_click;
                _taskDialog.Controls.Add(btnOpenInBrowser);

                var btnOk = new TaskDialogButton("btnOk", _localizationService.GetLocalizedResource<string>("", "01.6.02_Button_3"));
                btnOk.Click += btnOk_click;
                _taskDialog.Controls.Add(btnOk);

                _taskDialog.OwnerWindowHandle = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
                _taskDialog.InstructionText = string.Empty;
                _taskDialog.Caption = _localizationService.GetLocalizedResource<string>("", "02.00_Logo_A");
                _taskDialog.Icon = TaskDialogStandardIcon.Information;
                _taskDialog.Text = _localizationService.GetLocalizedResource<string>("", "01.5.11_OptimizationFailed_10");
                _taskDialog.StartupLocation = TaskDialogStartupLocation.CenterScreen;
                result = _taskDialog.Show();
            });
            // Invoke is synchronous, so the dialog is shown on the UI thread and result has been
            // assigned by the time this call returns.
            WelbeLio.App.AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.Normal);

            if (result != TaskDialogResult.Ok)
            {
                isPopup = true;
            }
            return isPopup;
        }

        /// <summary>
        /// Closes the dialog before any browser work, and resolves the browser service from the
        /// application service when the import did not supply it.
        /// </summary>
        private void btnOpenInBrowser_click(object sender, EventArgs e)
        {
            if (_taskDialog != null)
            {
                _taskDialog.Close(TaskDialogResult.Yes);
            }
            if (_launchBrowser == null)
            {
                _launchBrowser = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();
            }
            if (_launchBrowser.IsConnectionAllowed(true, true))
            {
                // Falls back to "en" only when there is no localization service.
                string locale = "en";
                if (_localizationService != null)
                {
                    locale = _localizationService.UICulture;
                }

                var viewLicenseProcesses = System.Diagnostics.Process.GetProcessesByName("NorlaLia");
                // A parent window handle is set only when exactly one process with that name is
                // running; with none or several the browser keeps its default parent.
                if (viewLicenseProcesses.Length == 1)
                {
                    var viewLicenseProcess = viewLicenseProcesses[0];
                    _launchBrowser.ParentWindowHandel = viewLicenseProcess.MainWindowHandle;
                }
                _ioloCommon.DisplayUpsellOrLicenseMaintenancePage(_ioloCommon.IoloStatus, IoloLicenseSource.VTR, locale);
            }
        }

        private void btnOk_click(object sender, EventArgs e)
        {
            if (_taskDialog != null)
            {
                _taskDialog.Close(TaskDialogResult.Ok);
            }
        }  
        /// <summary>
        /// The result is taken from a file written to the program data folder rather than from the
        /// argument whenever that file exists; without the file, the run is cancelled and the
        /// license status checked.
        /// </summary>
        public void OnOptimizeComplete(string result)
        {
            XmlDocument doc = new XmlDocument();
            // Path.Combine with one argument returns that argument unchanged, so the data path
            // must already end with a separator for the file to sit inside that folder.
            string path = Path.Combine(VCPathManager.VCProgramDataPath + "OptimizeResult.xml").ToString();
            try
            {
                if (File.Exists(path))
                {
                    // Signalled before loading, so the waiting worker resumes even if Load or
                    // Delete throws into the empty catch below.
                    _completionEvent.Set();
                    doc.Load(path);
                    result = doc.InnerXml;
                    File.Delete(path);
                }
                else
                {
                    // A missing result file ends the whole run: CancelOptimize sets _cancelled and
                    // hides the progress bar, and the event set below lets the worker see the flag
                    // and stop.
                    CancelOptimize(null, null);
                    IoloLicenseStatus IoloStatus;
                    int CurrentDay;
                    string ExpirationDate, LicenseSource;
                    // The final true argument is passed through to the license refresh; only the
                    // returned status is used here, to decide whether to show the dialog.
                    _ioloCommon.RefreshLicenseStatus(out IoloStatus, out CurrentDay, out ExpirationDate, out LicenseSource, true);

                    if (IoloStatus == IoloLicenseStatus.Expired)
                        IsPopupContactIoloDialog();
                    _completionEvent.Set();
                }
            }
            catch (Exception)
            {
                
            }
            // Here result is either the file contents or, when no file existed, the string the
            // engine passed in; an empty value is only logged.
            if (!string.IsNullOrEmpty(result))
            {
                // Parsing here is outside the try block, so malformed XML or a missing summary
                // element throws out of the callback and the commands are not refreshed.
                XElement el = XElement.Parse(result).Element("summary");
                ProgramOptimationInfo di = LocalDriveInfo.Where(d => d.Drive == el.Attribute("volume_letter").Value[0]).Single();
                di.BeingActedOn = false;
                di.FilesDefragmented = Int32.Parse(el.Attribute("files_defragmented").Value);
                di.FilesMoved = Int32.Parse(el.Attribute("files_moved").Value);
                di.FileFragmentsEliminated = Int32.Parse(el.Attribute("file_fragments_eliminated").Value);
                // Same fraction as the analysis path: 50 GB free of 200 GB gives 0.25.
                di.PercentFree = di.FreeSpace / di.TotalSize;
                List<FragmentedFileInfo> fragFileInfo = null;

                // The document is parsed a second time to reach the fragmented_files element,
                // which sits beside summary.
                var fragmentedFilesInfo = XElement.Parse(result).Element("fragmented_files");
                if (fragmentedFilesInfo != null && fragmentedFilesInfo.HasElements)                
                {
                    fragFileInfo = new List<FragmentedFileInfo>();

                    foreach (XElement xmlFileInfo in fragmentedFilesInfo.Elements())
                    {
                        FragmentedFileInfo info = new FragmentedFileInfo();
                        // The size attribute is divided by 100 before choosing a unit: "51200"
                        // gives 512, shown as "512.00 KB", and "204800000" gives 2048000, which is
                        // at least 1024 squared and is shown as "1.95 MB". This parse uses the
                        // current culture, unlike the summary figures.
                        double sizeinDouble = double.Parse(xmlFileInfo.Attribute("size").Value) / 100f;
                        if (sizeinDouble < Math.Pow(1024, 1)  )
                        {
                            info.Size = String.Format("{0:f2}", sizeinDouble) + " KB";
                        }
                        else if (sizeinDouble < Math.Pow(1024, 2))
                        {
                            info.Size = String.Format("{0:f2}", (sizeinDouble / 1024)) + " KB";
                        }
                        else if (sizeinDouble >= Math.Pow(1024, 2) )
                        {
                            info.Size = String.Format("{0:f2}", (sizeinDouble / Math.Pow(1024, 2))) + " MB";
                        }
                        
                        info.Fragments = int.Parse(xmlFileInfo.Attribute("fragments").Value);
                        info.FragmentPercentage = xmlFileInfo.Attribute("frag_pct").Value + "%";

                        // Child elements other than folder, file_name and file_type are ignored,
                        // and a missing one leaves that property at its default.
                        if (xmlFileInfo.Elements().Count() > 0)
                        {
                            foreach (var element in xmlFileInfo.Elements().ToArray())
                            {
                                if (element.Name.ToString().Equals("folder"))
                                {
                                    info.Folder = element.Value;
                                }
                                else if (element.Name.ToString().Equals("file_name"))
                                {
                                    info.Filename = element.Value;
                                }
                                else if (element.Name.ToString().Equals("file_type"))
                                {
                                    info.Type = element.Value;
                                }
                            }
                        }
                        fragFileInfo.Add(info);
                    }
                }
               // The drive's earlier list is replaced only when the result held at least one
               // fragmented file entry.
               if (fragFileInfo!=null)
                 di.FragmentedFilesInfo = fragFileInfo;                

            }
            else
            {
                _logger.Log("Iolo returned empty response xml on optimize complete", Category.Debug, Priority.Low);
            }
            OnRefreshCommandsRequested();
        }

        /// <summary>
        /// The byte is compared with the char drive letter by its code, so volume 67 matches drive
        /// 'C'.
        /// </summary>
        public void OnImageChanged(Byte volume, Byte[] bitmap)
        {
            ProgramOptimationInfo di = LocalDriveInfo.Where(d => d.Drive == volume).Single();
            //get BMP bits into BitmapImage
            System.Windows.Media.Imaging.BitmapImage bmpImage = new System.Windows.Media.Imaging.BitmapImage();
            using (MemoryStream ms = new MemoryStream(bitmap, false))
            {
                bmpImage.BeginInit();
                bmpImage.StreamSource = ms;
                bmpImage.EndInit();
                // Freezing makes the image read-only and usable from the UI thread, since this
                // callback may arrive on another thread.
                bmpImage.Freeze();

                di.EntropyImage = bmpImage;
            }
        }

        public void OnImageComplete(Byte volume, String data)
        {
        }
        #endregion

        #region Methods
        private string GetString(string id)
        {
            // Every lookup here goes to the "PremiumTools" resource set.
            return _localizationService.GetLocalizedResource("PremiumTools", id).ToString();
        }

        /// <summary>
        /// Returns an empty list if the drives cannot be listed at all, and skips, after logging,
        /// any single drive whose figures cannot be read.
        /// </summary>
        private List<ProgramOptimationInfo> GetLocalDrives()
        {
            List<ProgramOptimationInfo> localDrives = new List<ProgramOptimationInfo>();
            ProgramOptimationInfo di = null;
            string[] drives;
            
            try
            {
                drives = Directory.GetLogicalDrives();
            }
            catch (UnauthorizedAccessException ue)
            {
                _logger.Log(ue.Message, Category.Exception, Priority.High);
                return localDrives;
            }
            catch (IOException io)
            {
                _logger.Log(io.Message, Category.Exception, Priority.High);
                return localDrives;
            }
            catch (Exception ex)
            {
                _logger.Log(ex.Message, Category.Exception, Priority.High);
                return localDrives;
            }

            foreach (string drive in drives)
            {
                DriveInfo di2 = new DriveInfo(drive);
                // Only fixed drives that are ready are listed; removable, network and optical
                // drives never appear in the wizard.
                if (di2.DriveType == DriveType.Fixed && di2.IsReady)
                {
                    try 
                    {
                        // Sizes are in GB and PercentFree is a fraction: 53687091200 bytes free of
                        // 214748364800 gives 50 GB, 200 GB and 0.25.
                        di = new ProgramOptimationInfo() 
                        { 
                            Drive = di2.Name[0], 
                            FreeSpace  = (float)di2.AvailableFreeSpace / Gigabytes, 
                            TotalSize = (float)di2.TotalSize / Gigabytes, 
                            PercentFree = (float)di2.AvailableFreeSpace / (float)di2.TotalSize 
                        };
                        localDrives.Add(di);
                    } 
                    catch (UnauthorizedAccessException ue)
                    {
                        _logger.Log(ue.Message, Category.Exception, Priority.High);
                    }
                    catch (IOException io)
                    {
                        _logger.Log(io.Message, Category.Exception, Priority.High);
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
            return localDrives;
        }

        /// <summary>
        /// Runs on the worker thread inside AnalyzeAllDrives, between setting _currDrive and
        /// waiting on the completion event.
        /// </summary>
        public void AnalyzeDrive(char drive)
        {
            InitAnalysisProgressBar();
            bool success = _programOptimizer.StartAnalyze(drive, null);
            if (!success)
            {
                NotifyUserOfError();
                // No completion callback may follow a failed start, so the worker is released here.
                LocalDriveInfo.Where(d => d.Drive == drive).ToList().ForEach(d => d.BeingActedOn = false);
                OnRefreshCommandsRequested();
                _completionEvent.Set();
            }

        }
        private void InitAnalysisProgressBar()
        {
            string title = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.59_Heading_1");
            string msg = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.59_ProcessName_2a");            
            _progress.EnableCancelButton = true;
            _progress.Title = title;
            _progress.IsIndeterminateProgress = true; // proper UI state available, go to indeterminate progress visual     
            _progress.ToolBranding = _localizationService.GetLocalizedResource<string>("", "5.20_LinkedText_6");
            _progress.IsVisible = true;
            _progress.Description = msg;

            _progress.InOCC = false;
            // Removing before adding keeps exactly one CancelAnalyze subscription although this
            // runs once for every drive.
            _progress.CancelRequested -= CancelAnalyze;
            _progress.CancelRequested += CancelAnalyze;
        }

        /// <summary>
        /// Does nothing outside stage 1. It marks every drive busy and clears its previous figures
        /// on the calling thread, so the commands disable at once, before the worker starts.
        /// </summary>
        public void AnalyzeAllDrives()
        {
            if (Stage != 1)
                return;
            
            // Clears the cancelled mark left on each drive by an earlier CancelAnalyze.
            this.LocalDriveInfo.ForEach(p => p.IsCancelled = false);
            _cancelled = false;
            foreach(var fi in LocalDriveInfo)
            {
                fi.BeingActedOn = true;
                fi.PercentComplete = 0;
                fi.EntropyImage = null;
                fi.Entropy = fi.Fragmentation = 0;
            }
            Task.Factory.StartNew(() =>
                {
                    try
                    {                        
                        // The Modal lock is taken on the worker thread; if it cannot be taken, the
                        // drives are released again.
                        if (WelbeLio.App.AppCore.StateManager.RequestLock(this, WelbeLio.StateManager.LockType.Modal))
                        {
                            try
                            {
                                foreach (var fi in LocalDriveInfo)
                                {
                                    _currDrive = fi;
                                    this.AnalyzeDrive(fi.Drive);
                                    // Blocks the worker until OnAnalyzeComplete, or AnalyzeDrive on
                                    // a failed start, signals, so drives are analysed one at a time;
                                    // if no completion callback arrives after a successful start,
                                    // the loop waits forever and the Modal lock is never released.
                                    _completionEvent.WaitOne();
                                    // A cancel only takes effect after the current drive's wait
                                    // returns, so the drive in progress is not abandoned mid-wait.
                                    if (_cancelled)
                                    {
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                _logger.Log("Catch an exception while performing program optimize.", Category.Exception, Priority.Low);
                            }
                            finally
                            {
                                // Runs whether the loop finished, broke on cancel or threw, so the
                                // Modal lock is not left held by this run.
                                if (WelbeLio.App.AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.Modal))
                                {
                                    WelbeLio.App.AppCore.StateManager.ReleaseLock(LockType.Modal);
                                }
                            }
                        }
                        else
                        {
                            _logger.Log("Unable to acquire exclusive lock during drive analysis.", Category.Debug, Priority.Low);
                            ReleaseDrives();
                        }                        
                    }
                    catch (Exception)
                    {
                        _logger.Log("Catch an exception while requesting exclusive lock.", Category.Exception, Priority.Low);
                        ReleaseDrives();
                    }
                }
            );
        }
        /// <summary>
        /// Clears BeingActedOn on every drive and re-evaluates the commands that check it.
        /// </summary>
        private void ReleaseDrives()
        {
            LocalDriveInfo.ForEach(p => p.BeingActedOn = false);
            OnRefreshCommandsRequested();
        }

        /// <summary>
        /// Runs from the Stage setter on the calling thread. Only selected drives are marked busy
        /// and processed, in list order.
        /// </summary>
        private void OptimizeSelectedDrives()
        {
            _cancelled = false;
            // Drops a signal left by a completion callback that came after a failed start had
            // already released the worker.
            _completionEvent.Reset();
            OptStatus = GetString("05.58_ProcessName_2a");
            
            foreach(var fi in LocalDriveInfo.Where(di => di.IsSelected))
            {
                fi.BeingActedOn = true;
                fi.PercentComplete = 0;
                fi.EntropyImage = null;
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // There is no catch here, so an exception on this worker ends the task, and
                    // the finally block below still releases the lock.
                    if (WelbeLio.App.AppCore.StateManager.RequestLock(this, WelbeLio.StateManager.LockType.Modal))
                    {
                        foreach (var fi in LocalDriveInfo.Where(di => di.IsSelected))
                        {
                            _currDrive = fi;
                            this.OptimizeDrive(fi.Drive);
                            // Same one-drive-at-a-time handshake as analysis; OnOptimizeComplete,
                            // or OptimizeDrive on a failed start, must set the event or this
                            // worker hangs holding the Modal lock.
                            _completionEvent.WaitOne();

                            if (_cancelled)
                            {
                                // Status shown when the run was cancelled; the status for normal
                                // completion is set after the loop.
                                OptStatus = GetString("08.55_Section_1");
                                break;
                            }                            
                        }
                        if (!_cancelled)
                        {
                            OptStatus = GetString("08.55_Section_1a");
                            // The shutdown option applies only when every selected drive finished
                            // without a cancel; engine objects are released first, then the system
                            // is shut down or restarted with a false argument.
                            if (Shutdown)
                            {
                                _ioloCommon.ReleaseIoloObjects();
                                SysUtils.ShutdownOrRestart(false);                               
                            }
                        }
                    }
                    else
                    {
                        _logger.Log("Unable to acquire exclusive lock to optimize drive.", Category.Debug, Priority.Low);
                        ReleaseDrives();
                    }
                }
                finally
                {
                    if (WelbeLio.App.AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.Modal))
                    {
                        WelbeLio.App.AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.Modal);
                    }
                }
            });
        }

        /// <summary>
        /// Also called with null arguments from OnOptimizeComplete when the result file is missing.
        /// Unlike CancelAnalyze, it leaves each drive's IsCancelled unchanged.
        /// </summary>
        private void CancelOptimize(object sender, EventArgs e)
        {            
            _progress.Description = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_ProcressName_2b");           
            _progress.InOCC = true;
            _cancelled = true;
            _progress.IsVisible = false;
            _programOptimizer.Cancel();
            LocalDriveInfo.ForEach(p => p.BeingActedOn = false);            
        }

        private void CancelAnalyze(object sender, EventArgs e)
        {
            _progress.Description = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_ProcressName_2b");
            _cancelled = true;
            _progress.IsVisible = false;
            _progress.InOCC = true;
            // The engine is asked to stop, but the worker still waits for the completion event
            // before it reads _cancelled.
            _programOptimizer.Cancel();
            LocalDriveInfo.ForEach(p => p.BeingActedOn = false);
            LocalDriveInfo.ForEach(p => p.IsCancelled = true);
        }

        public void OptimizeDrive(char drive)
        {
            InitOptimizeProgressBar();
            StringDictionary options = new StringDictionary();
            // Option values are the bool strings "True" or "False". StringDictionary stores keys
            // in lower case, so the engine receives "deep" and "deletejunkfiles".
            options.Add("deep", this.DeepOption.ToString());
            options.Add("DeleteJunkFiles", this.DeleteJunk.ToString());            
            
            bool success = _programOptimizer.StartOptimize(drive, options);
            if (!success)
            {
                NotifyUserOfError();
                // A failed start ends the run, as a missing result does; no completion callback
                // may follow, so the worker is released here.
                _cancelled = true;
                ReleaseDrives();
                _completionEvent.Set();
            }
        }

        private void InitOptimizeProgressBar()
        {
            string title = _localizationService.GetLocalizedResource<string>("PremiumTools", "08.59_Heading_1");
            // The description names the deep mode only when DeepOption is set; otherwise it shows
            // the standard optimization text.
            string msg = (DeepOption) ? _localizationService.GetLocalizedResource<string>("PremiumTools", "08.59_ProcessName_2b") : _localizationService.GetLocalizedResource<string>("PremiumTools", "08.60_ProcressName_2a");
            _progress.EnableCancelButton = true;
            _progress.Title = title;
            _progress.IsIndeterminateProgress = true; // proper UI state available, go to indeterminate progress visual      
            _progress.ToolBranding = _localizationService.GetLocalizedResource<string>("", "5.20_LinkedText_6");
            _progress.IsVisible = true;
            _progress.InOCC = false;
            _progress.Description = msg;
            // Removing before adding keeps a single CancelOptimize subscription when this runs for
            // each selected drive.
            _progress.CancelRequested -= CancelOptimize;
            _progress.CancelRequested += CancelOptimize;
        }
        private void NotifyUserOfError()
        {
            // The warning is shown as a long-lasting toast through the notification service,
            // without waiting for the user.
            INotification notification = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<INotification>();
            string msg = _localizationService.GetLocalizedResource<string>("", "01.5.11_OptimizationFailed_10");            
            notification.NotifyUserAsync(false, msg, "", WelbeLio.APIs.NotificationType.Warning, ToastDuration.Long, "", WelbeLio.APIs.Notification.NotifyType.Error);
        }
        #endregion
    }
}
