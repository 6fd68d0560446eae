/*
 * View model for the touch troubleshooter list. The constructor loads the localized title and
 * description, then fills Collection with the troubleshooters ISolve returns for the "Touch"
 * category. Each entry is a TopicActionItem from the service locator, linked to the injected
 * TroubleshootersBaseViewModel. That shared view model also provides the DTD and external support
 * collections, which are exposed here unchanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using omc=WelbeLio.Metrics.MetricsController;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using SolveAPI;
using WelbeLio.Logger;
using WelbeLio.UserAccessControl;
using System.Windows;

namespace SolvePL.ViewModel
{
    [Export]
    public class TouchListViewModel : BaseViewModel
    {
        /// <summary>
        /// Readonly, so bindings keep the same instance; it is refilled in place rather than
        /// replaced.
        /// </summary>
        private readonly ObservableCollection<TopicActionItem> _collection = new ObservableCollection<TopicActionItem>();

        private string _title;
        private string _description;

        [Import]
        private ILocalizationService _localizationService;

        [Import(typeof(ISolve))]
        private ISolve _solve;

        [Import]
        private TroubleshootersBaseViewModel _troubleshootersBaseViewModel;

        /// <summary>
        /// Dependencies arrive through constructor parameters because the field imports are not set
        /// until after construction, and the constructor uses them straight away.
        /// </summary>
        [ImportingConstructor]
        public TouchListViewModel(ISolve solve,
                                  ILocalizationService localizationService,
                                  TroubleshootersBaseViewModel troubleshootersBaseViewModel)
        {
            _solve = solve;
            _localizationService = localizationService;
            _troubleshootersBaseViewModel = troubleshootersBaseViewModel;
                        
            Title = (string)_localizationService.GetLocalizedResource(string.Empty, "7.0_Title_11");
            Description = (string)_localizationService.GetLocalizedResource(string.Empty, "7.0_Description_21");
            
            SetTroubleshooterCollection("Touch");
        }

        /// <summary>
        /// Returns Title, but raises no notification of its own, so a binding to it does not
        /// refresh when Title changes.
        /// </summary>
        public string FilterPluginTitle
        {
            get
            {
                return Title;
            }
        }

        public string FilterPluginDescription
        {
            get
            {
                return Description;
            }
        }


        public ObservableCollection<TopicActionItem> Collection
        {
            get
            {
                return _collection;
            }
        }


        /// <summary>
        /// Forwards to the base view model's collection, so items added there appear here without
        /// copying.
        /// </summary>
        public ObservableCollection<TopicActionItem> DTDCollection
        {
            get
            {
                return _troubleshootersBaseViewModel.DTDCollection;
            }
        }


        public ObservableCollection<TopicActionItem> ExternalSupportCollection
        {
            get
            {
                return _troubleshootersBaseViewModel.ExternalSupportCollection;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Clears first so repeated calls never duplicate entries; an empty result from ISolve
        /// leaves the list empty.
        /// </summary>
        private void SetTroubleshooterCollection(string troubleshooterCategoryName)
        {
            _collection.Clear();
            var troubleshooterListFromBL = _solve.GetEntitiesForCategory(new SolveAPI.Entities.TroubleshooterCategory(troubleshooterCategoryName));

            foreach (var troubleshooter in troubleshooterListFromBL)
            {
                // Each item comes from the service locator and gets the troubleshooter entity
                // together with the shared base view model.
                var itemInfo = AppCore.ApplicationService.GetInstanceOf<TopicActionItem>();
                itemInfo.TroubleshooterEntity = troubleshooter;
                itemInfo.ViewModel = this._troubleshootersBaseViewModel;
                _collection.Add(itemInfo);
            }
        }
    }
}
