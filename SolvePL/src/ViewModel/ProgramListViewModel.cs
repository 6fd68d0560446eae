/*
 * Builds the data that a troubleshooter list view binds to: a localized title and description,
 * plus one item for each troubleshooter entity the business layer returns for the Applications
 * category. MEF creates the view model through the importing constructor. That constructor stores
 * the services, sets the texts and then fills the collection, so everything is ready once
 * construction ends. The DTD and external-support collections are not held here; each read goes
 * through to the shared base view model.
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
    /// <summary>
    /// Lists troubleshooters of the Applications category.
    /// </summary>
    [Export]
    public class ProgramListViewModel : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// MEF can also fill these Import fields after construction, replacing the values the
        /// constructor assigned. Until then, the constructor's assignments are what make them
        /// usable.
        /// </summary>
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
        /// Every argument must be non-null. The localization service is used at once, and the solve
        /// service is used inside SetTroubleshooterCollection before the constructor returns.
        /// </summary>
        [ImportingConstructor]
        public ProgramListViewModel(ISolve solve, ILocalizationService localizationService, TroubleshootersBaseViewModel troubleshootersBaseViewModel)
        {
            _solve = solve;
            _localizationService = localizationService;
            _troubleshootersBaseViewModel = troubleshootersBaseViewModel;

            // Set the values in the view
            Title = (string)_localizationService.GetLocalizedResource("Solve", "07.00_Section_2");
            // The direct cast throws if the resource is not a string, while a null resource passes
            // through as null.
            Description = (string)_localizationService.GetLocalizedResource("Solve", "07.00_Tooltip_2t");

            // Mease the Applications collection
            SetTroubleshooterCollection("Applications");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This alias raises no change notification of its own, so a binding to it does not refresh
        /// when Title changes later.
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

        public ObservableCollection<TopicActionItem> DTDCollection
        {
            // The collection is read from the base view model on every get, so no copy is kept in
            // this class.
            get { return _troubleshootersBaseViewModel.DTDCollection; }
        }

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
                // The notification is raised after the field is set, so listeners read the new
                // value. It is raised even when the value has not changed.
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
        /// Clears first so a repeat call does not duplicate entries; each item shares the base view
        /// model.
        /// </summary>
        private void SetTroubleshooterCollection(string troubleshooterCategoryName)
        {
            _collection.Clear();
            var entities = _solve.GetEntitiesForCategory(new TroubleshooterCategory(troubleshooterCategoryName));
            foreach (TroubleshooterEntity e in entities)
            {
                // The item is taken from the application service instead of being constructed
                // here.
                TopicActionItem t = AppCore.ApplicationService.GetInstanceOf<TopicActionItem>();
                t.TroubleshooterEntity = e;
                t.ViewModel = _troubleshootersBaseViewModel;
                _collection.Add(t);
            }
        }

        #endregion
    }
}
