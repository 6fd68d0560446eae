/*
 * A view model, exported through MEF, that reads model details once from IExportReport and builds
 * a localized model-information line from them. It also turns '*'-separated command strings into
 * actions. The first field picks a target: disk defragmenter or disk cleaner, a hardware test
 * message, a support message, or a browser URL. The remaining fields are that target's arguments.
 * Matched targets other than URL are recorded back through UpdateReportCheck against
 * ReportFileName, and ReportNumber chooses the URL that GetReportUrl returns.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using HistoryAPI;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.PubSub;


namespace HistoryPL.ViewModel
{
    [Export]
    public class ReportViewerViewModel : BaseViewModel
    {
        readonly ILocalizationService _localizationService;
        readonly IExportReport _exportReport;
        readonly string _modelName;
        readonly string _serialNumber;
        readonly string _stagKey;
        readonly string _versionVC;

        public int ReportNumber { get; set; }

        public string ReportFileName { get; set; }

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private WelbeLio.APIs.ILaunchBrowser _launchBrowser;

        public ICommand BrowserNavigatingCommand { get; set; }

        public ICommand DiskDefragCommand { get; set; }

        public ICommand DiskCleanerCommand { get; set; }

        [ImportingConstructor]
        public ReportViewerViewModel(ILocalizationService localizationService, IExportReport exportReport)
        {
            _localizationService = localizationService;
            _exportReport = exportReport;
            // The readonly fields can be passed by ref here only because this is the constructor.
            // They are filled once and never refreshed afterwards.
            _exportReport.GetModelInformation(ref _modelName, ref _serialNumber, ref _stagKey, ref _versionVC);

            BrowserNavigatingCommand = new DelegateCommand< string>(ExecuteBrowserNavigation, CanExecuteBrowserNavigation);
            // The defrag and cleaner commands are built with the LockDebounceNoAdd lock type, and
            // the cleaner command takes no parameter or CanExecute check.
            DiskDefragCommand = new DelegateCommand<string>(ExecuteDiskDefrag, CanExecuteDiskDefrag,WelbeLio.StateManager.LockType.LockDebounceNoAdd);
            DiskCleanerCommand = new DelegateCommand(ExecuteDiskCleaner,WelbeLio.StateManager.LockType.LockDebounceNoAdd);
        }

        public string ModelInformation
        {
            get
            {
                string vaio_care = this._localizationService.GetLocalizedResource<string>("HistoryPL", "09.00_Item_6");
                string model_name = this._localizationService.GetLocalizedResource<string>("HistoryPL", "01.3.3_ListItem_3c");
                string service_tag = this._localizationService.GetLocalizedResource<string>("HistoryPL", "01.3.3_ListItem_3d");
                string stag_key = this._localizationService.GetLocalizedResource<string>("HistoryPL", "09.00_Item_4c");

                // Each localized label is followed directly by its value, and the four pairs are
                // separated by three spaces.
                var modelinfo = vaio_care + _versionVC + "   " + model_name + _modelName + "   " + service_tag + _serialNumber + "   " + stag_key + _stagKey;

                return modelinfo;
            }
        }


        public string GetReportUrl()
        {
            // The URL depends on ReportNumber, so ReportNumber must be set before this is called.
            return _exportReport.GetDalvetiaUrl(ReportNumber);
        }



        private void ExecuteDiskDefrag(string volumeLetter)
        {
            _exportReport.BeginDiskDefragmenter(volumeLetter);
        }



        private static bool CanExecuteDiskDefrag(string volumeLetter)
        {
            // A null or empty volume letter disables defragmentation, so a command without a third
            // field never starts it.
            return !string.IsNullOrEmpty(volumeLetter);
        }


        private void ExecuteDiskCleaner()
        {
            _exportReport.BeginDiskCleaner();
        }


        private void ExecuteBrowserNavigation(string executeCmd)
        {
            Boolean bActionMatched = false;
            string[] arrCommandString;
            string TargetKey = "";

            // "Auslogics*1*C" splits into "Auslogics", "1" and "C". That starts defragmentation of
            // C and then records "Auslogics", "1" and "C" against the report.
            arrCommandString = executeCmd.Split(new char[] { '*' });

            TargetKey = (arrCommandString.Length > 0) ? arrCommandString[0] : string.Empty;

            if (TargetKey == "Auslogics" || TargetKey == "DiskCleanup")
            {
                bActionMatched = true;

                // A missing or unknown second field matches no case, so nothing runs, yet the
                // target is still recorded because bActionMatched is already true.
                switch ((arrCommandString.Length > 1) ? arrCommandString[1] : string.Empty)
                {
                    case "1":
                        // A missing third field becomes an empty string, which CanExecute rejects,
                        // so no defragmentation starts.
                        if (this.DiskDefragCommand.CanExecute((arrCommandString.Length > 2) ? arrCommandString[2] : string.Empty))
                        {
                            this.DiskDefragCommand.Execute((arrCommandString.Length > 2) ? arrCommandString[2] : string.Empty);
                        }
                        break;
                    case "2":
                        this.DiskCleanerCommand.Execute(null);
                        break;
                }
            }
            else if (TargetKey == "LongTest")
            {
                bActionMatched = true;

                DalvetiaTestXME xme = new DalvetiaTestXME();
                xme.EventTarget = "HardwareDiagnostics";

                // Publishes a cross-module message addressed to "HardwareDiagnostics" instead of
                // acting directly.
                CrossModuleCommunication<DalvetiaTestXME>.Publish(xme);
            }
            else if(TargetKey == "Support")
            {
                bActionMatched = true;

                ContactSonyXME xme = new ContactSonyXME();
                xme.EventTarget = "ContactAndSupport";

                CrossModuleCommunication<ContactSonyXME>.Publish(xme);
            }
            else if (TargetKey == "URL")
            {
                // The URL case opens the browser but never sets bActionMatched, so it is not
                // recorded in the report.
                string strURL = arrCommandString[1];
                _launchBrowser.LaunchBrowser(strURL);
            }
            
            // Update database report 
            if (bActionMatched == true)
            {
                // Fields missing from the command are recorded as empty strings.
                _exportReport.UpdateReportCheck(ReportFileName, TargetKey, 
                    (arrCommandString.Length > 1) ? arrCommandString[1] : string.Empty, 
                    (arrCommandString.Length > 2) ? arrCommandString[2] : string.Empty);
            }
        }

        private static bool CanExecuteBrowserNavigation(string executeCmd)
        {
            // Null or empty command strings are rejected, so ExecuteBrowserNavigation only ever
            // splits a non-empty string.
            return !string.IsNullOrEmpty(executeCmd);
        }

    }
}
