/*
 * Coordinates troubleshooter results with the two shared windows through published UI events.
 * Completion handlers inspect the SolveEventArgs result and Param, store any post-run options in
 * Entities and publish an event. ShowDTDWindow, subscribed in the constructor, receives it,
 * rebuilds the matching collection from Entities and shows, hides or closes DTDAdvisorsBox or
 * ExternalSupportDialog. AskIfIssueWasFixed asks the user, logs a Fixed or NotFixed metric and can
 * publish a close event. Param must be assigned before a completion handler runs, because it is
 * read with StartsWith and Replace without a null check.
 */
namespace SolvePL.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Collections.ObjectModel;
    using SolvePL.ViewModel;
    using SolveAPI;
    using WelbeLio.Localization;
    using WelbeLio.BaseClasses;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using WelbeLio.Metrics;
    using WelbeLio.App;
    using SolveAPI.Entities;
    using SolvePL.View;
    using WelbeLio.PubSub;
    using WelbeLio.APIs;

    [Export]
    public class TroubleshootersBaseViewModel : BaseViewModel
    {
        [Import]
        private WelbeLio.Localization.ILocalizationService _localizationService;
        [Import(typeof(SolveAPI.ISolve))]
        private SolveAPI.ISolve _solve;
        private string _title;
        /// <summary>
        /// Both collections are readonly and refilled in place with Clear and Add, so bindings keep
        /// the same ObservableCollection and receive change notifications.
        /// </summary>
        private readonly ObservableCollection<TopicActionItem> _dtdAdvisorCollection = new ObservableCollection<TopicActionItem>();
        private readonly ObservableCollection<TopicActionItem> _externalSupportCollection = new ObservableCollection<TopicActionItem>();
        /// <summary>
        /// Run identifier whose prefix selects the branch in the completion handlers and whose text
        /// becomes the metric label.
        /// </summary>
        public string Param { get; set; }
        /// <summary>
        /// Replaced wholesale by OnCompleted when a run returns post-run options; both collection
        /// builders read whatever list it holds at the time, and OnCompleted2 never assigns it.
        /// </summary>
        public List<TroubleshooterEntity> Entities = new List<TroubleshooterEntity>();

        /// <summary>
        /// The Constructor (Controller).
        /// </summary>
        [ImportingConstructor]
        public TroubleshootersBaseViewModel( SolveAPI.ISolve solve, WelbeLio.App.IPluginExtensionManager extensionManager)
        {
            _solve = solve;
            // Delivery is requested on the UI thread, so ShowDTDWindow can show and hide windows
            // even when the event was published from a completion handler.
            WelbeLio.App.CrossModuleCommunication<UIEvent>.Subscribe(ShowDTDWindow, DispatchThread.UIThread);
        }
        
        public ObservableCollection<TopicActionItem> DTDCollection { get { return _dtdAdvisorCollection; } }
        public ObservableCollection<TopicActionItem> ExternalSupportCollection { get { return _externalSupportCollection; } }

        /// <summary>
        /// Dispatches on EventTarget: any value beginning with "NotListed" targets
        /// ExternalSupportDialog, and the rest go to DTDAdvisorsBox. Targets matching none of the
        /// checked strings do nothing, and an argument that is not a UIEvent is ignored.
        /// </summary>
        void ShowDTDWindow(object o)
        {
            UIEvent e = o as UIEvent;
            if (e != null)
            {
                //----------------------------------------------------------
                //-- External Support Dialog Windows
                //----------------------------------------------------------
                if (e.EventTarget.StartsWith("NotListed"))
                {
                    ExternalSupportDialog dialog = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ExternalSupportDialog>();
                    if (dialog != null)
                    {
                        // Only the exact "NotListed" refills the list and shows the dialog;
                        // "NotListed_Close" just closes it, and another suffix such as
                        // "NotListed_X" does nothing but still returns before the DTD section.
                        if (e.EventTarget.Equals("NotListed"))
                        {
                            SetExternalSupportCollection();

                            // An already visible dialog is hidden and shown again after its list
                            // is refilled.
                            if (dialog.IsVisible)
                            {
                                dialog.Hide();
                                dialog.Show();
                            }
                            else
                                dialog.Show();
                        }
                        else
                            if (e.EventTarget.Equals("NotListed_Close"))
                                dialog.Close();
                    }
                    return;
                }
                //----------------------------------------------------------
                //-- DTD Advisor Window
                //----------------------------------------------------------
                DTDAdvisorsBox DtdAdvisorsBox = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<DTDAdvisorsBox>();
                if (DtdAdvisorsBox != null)
                {
                    // The window's Closing handler turns this into a hide plus lock release,
                    // keeping the shared instance. Because the next check is a separate if,
                    // "close" then runs through the else chain without matching anything.
                    if (e.EventTarget.Equals("close"))
                        DtdAdvisorsBox.Close();

                    if (e.EventTarget.Equals("hide"))
                        DtdAdvisorsBox.Hide();
                    else
                        if (e.EventTarget.Equals("UpdateTroubleshooters"))
                        {
                            // Unlike "DTDAdvisorBox", this shows without the hide-and-show cycle,
                            // so a visible window stays on screen while its list is refilled.
                            SetTroubleshooterAdvisorCollection();
                            DtdAdvisorsBox.Show();
                        }
                        else
                            if (e.EventTarget.Equals("DTDAdvisorBox"))
                            {
                                SetTroubleshooterAdvisorCollection();

                                if (DtdAdvisorsBox.IsVisible)
                                {
                                    DtdAdvisorsBox.Hide();
                                    DtdAdvisorsBox.Show();
                                }
                                else
                                    DtdAdvisorsBox.Show();
                            }
                }
                return;
            }
        }

        void SetTroubleshooterAdvisorCollection()
        {
            // Builds one TopicActionItem per entity, each fetched from the application service and
            // given a back-reference to this view model; an empty Entities list leaves the
            // collection empty.
            _dtdAdvisorCollection.Clear();
            foreach (TroubleshooterEntity entity in Entities)
            {
                TopicActionItem Item = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<TopicActionItem>();
                Item.TroubleshooterEntity = (TroubleshooterEntity)entity;
                Item.ViewModel = this;
                _dtdAdvisorCollection.Add(Item);
            }
        }

        void SetExternalSupportCollection()
        {
            // Same steps as SetTroubleshooterAdvisorCollection, but fills the external-support
            // collection from the same Entities list.
            _externalSupportCollection.Clear();
            foreach(TroubleshooterEntity entity in Entities)
            {
                TopicActionItem Item = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<TopicActionItem>();
                Item.TroubleshooterEntity = (TroubleshooterEntity)entity;
                Item.ViewModel = this;
                _externalSupportCollection.Add(Item);
            }
        }

        /// <summary>
        /// Handles a finished run by Param prefix and result code. A success branch that returns
        /// ends the method; every other path reaches the result-code checks below and then
        /// AskIfIssueWasFixed(true). That includes a success whose Param starts with "WD" or
        /// "ExtraExe", and a success with no post-run options.
        /// </summary>
        public void OnCompleted(Object obj, SolveAPI.Entities.SolveEventArgs eventArgs)
        {
            // Boot Check
            if ( eventArgs.SolveResult == SolveEventArgs.SOLVE_SUCESS && Param.StartsWith("LandingPage"))
            {
                ILaunchBrowser _browser = AppCore.ApplicationService.GetInstanceOf<ILaunchBrowser>();
                // For a "LandingPage" success the question is asked only when the browser service
                // allows a connection; otherwise the method returns without asking or logging.
                if (_browser.IsConnectionAllowed(false, false))
                {
                    //
                    // Wait about 5 seconds before asking the user about the result.
                    //
                    System.Threading.Thread.Sleep(5000);

                    Action action = () =>
                        {
                            //
                            // Ask user if the issue was fixed.
                            //
                            if (MessageBoxResult.Yes == System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, _localizationService.GetLocalizedResource<string>("Solve", "07.14_Message_1"), _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A"), MessageBoxButton.YesNo))
                                WelbeLio.Metrics.MetricsController.LogItem("Troubleshooter", Param.Replace("|", " "), "Fixed", null);
                            else
                                WelbeLio.Metrics.MetricsController.LogItem("Troubleshooter", Param.Replace("|", " "), "NotFixed", null);
                        };
                    // Invoke is synchronous, so the calling thread waits until the user has
                    // answered the message box.
                    WelbeLio.App.AppCore.UIDispatcher.Invoke(action, DispatcherPriority.DataBind);
                }
                return;
            }
            else
                if (eventArgs.SolveResult == SolveEventArgs.SOLVE_SUCESS && !Param.StartsWith("WD") && !Param.StartsWith("ExtraExe") && !Param.StartsWith("OCA"))
                {
                    //
                    // Bulk of Troubleshooters
                    // Some have PostRunOptions, others may not.
                    // Some are to correct a problem. 
                    // Those for correction are marked as  "Not List".  
                    // Either starts with NoList or NotList
                    //
                    if (eventArgs.PostRunOptions.Count != 0)
                    {
                        // Both prefixes "NotList" and "NoList" route the options to
                        // ExternalSupportDialog through "NotListed"; any other Param goes to
                        // DTDAdvisorsBox through "DTDAdvisorBox". ShowDTDWindow then rebuilds that
                        // window's list from the Entities assigned here.
                        if (Param.StartsWith("NotList") || Param.StartsWith("NoList"))
                        {
                            Entities = eventArgs.PostRunOptions;
                            WelbeLio.App.CrossModuleCommunication<WelbeLio.PubSub.UIEvent>.Publish(new WelbeLio.PubSub.UIEvent() { EventTarget = "NotListed" });
                        }
                        else
                        {
                            Entities = eventArgs.PostRunOptions;
                            WelbeLio.App.CrossModuleCommunication<WelbeLio.PubSub.UIEvent>.Publish(new WelbeLio.PubSub.UIEvent() { EventTarget = "DTDAdvisorBox" });
                        }
                        return;
                    }
                }               
                else
                    if (eventArgs.SolveResult == SolveEventArgs.SOLVE_SUCESS && Param.StartsWith("OCA"))
                    {
                        //
                        // This is for OCA Solution.
                        //
                        AskIfIssueWasFixed(false);                            
                        // The OCA success path asks without publishing "close", so DTDAdvisorsBox
                        // is left as it is.
                        return;
                    }

            //
            // Exception Events / Report Outcome.
            //
            if (eventArgs.SolveResult == SolveEventArgs.SOLVE_WEB_NO_INTERNET)
            {
                // A Yes answer publishes a SolveXME "NetworkDiagnostics" request for another
                // module to act on.
                if (MessageBoxResult.Yes == System.Windows.MessageBox.Show(_localizationService.GetLocalizedResource<string>("Solve", "01.6.02_Message_1"), _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A"), MessageBoxButton.YesNo))
                    WelbeLio.App.CrossModuleCommunication<WelbeLio.PubSub.SolveXME>.Publish(new WelbeLio.PubSub.SolveXME { EventTarget = "NetworkDiagnostics" });
            }
            else if (eventArgs.SolveResult == SolveEventArgs.SOLVE_WEB_HASE_DOWNLOADED)
            {
                // No message / action
            }
            else if (eventArgs.SolveResult == SolveEventArgs.SOLVE_WEB_SPACE_NOT_ENOUGH)
                System.Windows.MessageBox.Show(_localizationService.GetLocalizedResource<string>("Solve", "14.01_Notification_10"), _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A"), MessageBoxButton.OK);

            else if (eventArgs.SolveResult == SolveEventArgs.SOLVE_WEB_FAILURE_TRY_LATER)
                System.Windows.MessageBox.Show(_localizationService.GetLocalizedResource<string>("Solve", "UnableToDownloadUpdatesTryLater"), _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A"), MessageBoxButton.OK);

            else if (eventArgs.SolveResult == SolveEventArgs.SOLVE_WEB_ON_A_PAY_CONNECTION)
            {
                System.Windows.MessageBox.Show(_localizationService.GetLocalizedResource<string>("Solve", "01.7.03_Message_1"), _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A"), MessageBoxButton.YesNo);
            }
            else if (eventArgs.SolveResult == SolveEventArgs.SOLVE_WEB_POWER_NOT_PLUGIN)
                System.Windows.MessageBox.Show(_localizationService.GetLocalizedResource<string>("Solve", "01.6.03_Message_1"), _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A"), MessageBoxButton.OK);
            else if (eventArgs.SolveResult == SolveEventArgs.SOLVE_NEED_UAC_OPENNED)
            {
                // 3.4.8	Solve Notification – Issues related to needing to change the UAC settings
                string msgToshow = _localizationService.GetLocalizedResource<string>(null, "NoticeForUACSetting");
                string msgCaptain = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");
                System.Windows.MessageBox.Show(msgToshow, msgCaptain);
            }
           
            AskIfIssueWasFixed(true);
        }

        /// <summary>
        /// Acts only on SOLVE_SUCESS and SOLVE_SUCESS_SHOW_MESSAGE; other results are ignored. A
        /// Yes from AskIfIssueWasFixed ends it after the close event. A No, or a plain success with
        /// no post-run options, publishes "UpdateTroubleshooters", so the DTD box is rebuilt from
        /// the current Entities and shown.
        /// </summary>
        public void OnCompleted2(Object obj, SolveAPI.Entities.SolveEventArgs eventArgs)
        {
            if (eventArgs.SolveResult == SolveEventArgs.SOLVE_SUCESS || eventArgs.SolveResult == SolveEventArgs.SOLVE_SUCESS_SHOW_MESSAGE)
            {
                if (eventArgs.SolveResult == SolveEventArgs.SOLVE_SUCESS_SHOW_MESSAGE)
                {                   
                    System.Windows.MessageBox.Show(eventArgs.MessageToShow);
                    if (AskIfIssueWasFixed(true) == true)
                        return;
                }
                else
                {                    
                    if (eventArgs.PostRunOptions.Count != 0)
                    {
                        // For "NotList" or "NoList" runs with options, nothing is asked and no
                        // event is published.
                        if (Param.StartsWith("NotList") || Param.StartsWith("NoList"))                            
                            return;                        

                        foreach (TroubleshooterEntity entity in eventArgs.PostRunOptions)
                        {
                        }
                        if (AskIfIssueWasFixed(true) == true)
                                return;
                    }
                }

                // provide updated Troubleshooter page
                WelbeLio.App.CrossModuleCommunication<WelbeLio.PubSub.UIEvent>.Publish(new WelbeLio.PubSub.UIEvent() { EventTarget = "UpdateTroubleshooters" });

            }
        }

        /// <summary>
        /// Shows the question with no owner window; the metric label is Param with each '|' turned
        /// into a space, so "Net|Wifi" logs as "Net Wifi". Returns true for Yes, after publishing
        /// "close" when bCloseDTDWindow is set, and false for any other answer.
        /// </summary>
        bool AskIfIssueWasFixed(bool bCloseDTDWindow = true)
        {
            if (MessageBoxResult.Yes == System.Windows.MessageBox.Show(_localizationService.GetLocalizedResource<string>("Solve", "07.14_Message_1"), _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A"), MessageBoxButton.YesNo))
            {
                WelbeLio.Metrics.MetricsController.LogItem("Troubleshooter", Param.Replace("|", " "), "Fixed", null);

                if (bCloseDTDWindow)
                    // Close the Windows.
                    WelbeLio.App.CrossModuleCommunication<WelbeLio.PubSub.UIEvent>.Publish(new WelbeLio.PubSub.UIEvent() { EventTarget = "close" });
                return true;
            }
            else
            {
                WelbeLio.Metrics.MetricsController.LogItem("Troubleshooter", Param.Replace("|", " "), "NotFixed", null);
                return false;
            }
        }
    }
}
