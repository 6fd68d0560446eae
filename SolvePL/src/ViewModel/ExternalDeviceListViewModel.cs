/*
 * Builds the data for a list of troubleshooters in the "Input" category. The importing constructor
 * receives the solve service, the localization service and a shared TroubleshootersBaseViewModel.
 * It sets Title and Description from localized resources, then fills Collection by asking the
 * solve service for the category's entities and wrapping each one. DTDCollection and
 * ExternalSupportCollection hold nothing of their own and read straight through to the shared base
 * view model.
 */
using SolveAPI;
using SolveAPI.Entities;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using System.Collections.ObjectModel;

namespace SolvePL.ViewModel
{
    [Export]
    public class ExternalDeviceListViewModel : BaseViewModel
    {
        #region Private Fields

        [Import]
        private ILocalizationService _localizationService;

        [Import(typeof(ISolve))]
        private ISolve _solve;

        [Import]
        private TroubleshootersBaseViewModel _troubleshootersBaseViewModel;

        private readonly ObservableCollection<TopicActionItem> _collection = new ObservableCollection<TopicActionItem>();
        private string _title;
        private string _description;

        #endregion

        #region Constructor

        /// <summary>
        /// The fields are assigned first so the constructor body can use them at once. The
        /// localization lookups and the collection fill both depend on them, so these assignments
        /// must stay ahead of those calls.
        /// </summary>
        [ImportingConstructor]
        public ExternalDeviceListViewModel(ISolve solve, ILocalizationService localizationService, TroubleshootersBaseViewModel troubleshootersBaseViewModel)
        {
            _solve = solve;
            _localizationService = localizationService;
            _troubleshootersBaseViewModel = troubleshootersBaseViewModel;

            // Set the values in the view
            Title = (string)_localizationService.GetLocalizedResource("Solve", "07.00_Section_5");
            Description = (string)_localizationService.GetLocalizedResource("Solve", "07.00_Tooltip_5t");

            // Mease the Input collection
            SetTroubleshooterCollection("Input");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns Title but raises no change notification under its own name, so a binding to it
        /// keeps whatever value it first read.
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
        /// Returns the base view model's collection object itself, so changes made there show up
        /// here and in any other view sharing it.
        /// </summary>
        public ObservableCollection<TopicActionItem> DTDCollection
        {
            get { return _troubleshootersBaseViewModel.DTDCollection; }
        }

        // Used to create rightmost call to action panel
        public ObservableCollection<TopicActionItem> ExternalSupportCollection
        {
            get { return _troubleshootersBaseViewModel.ExternalSupportCollection; }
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

        #endregion

        #region Helper Methods

        /// <summary>
        /// Clears first, so a repeat call replaces the items rather than appending to them, and a
        /// category with no entities leaves the list empty. Each entity gets a TopicActionItem from
        /// the application service, tied to the shared base view model.
        /// </summary>
        private void SetTroubleshooterCollection(string troubleshooterCategoryName)
        {
            _collection.Clear();
            var entities = _solve.GetEntitiesForCategory(new TroubleshooterCategory(troubleshooterCategoryName));
            foreach (TroubleshooterEntity e in entities)
            {
                TopicActionItem t = AppCore.ApplicationService.GetInstanceOf<TopicActionItem>();
                t.TroubleshooterEntity = e;
                t.ViewModel = _troubleshootersBaseViewModel;
                _collection.Add(t);
            }
        }

        #endregion
    }
}
