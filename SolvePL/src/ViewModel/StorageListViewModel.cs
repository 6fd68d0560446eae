/*
 * Fills the storage section's list view with one TopicActionItem for each troubleshooter that the
 * back end files under the "Storage" category. The importing constructor stores its three
 * dependencies and sets Title and Description from the same resource keys as the hub's storage
 * tile. It then builds the list once. DTDCollection and ExternalSupportCollection are passed
 * straight through from the shared TroubleshootersBaseViewModel.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using SolveAPI;
using SolveAPI.Entities;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;


namespace SolvePL.ViewModel
{
    /// <summary>
    /// View Model for the View that displays all storage related items' troubleshooters
    /// </summary>
    /// Created for LBL: A5 Work Item 10
    /// <seealso cref="IViewModel"/>
    [Export]
    public class StorageListViewModel : BaseViewModel
    {
        #region Private Variables

        /// <summary>
        /// These imports are also assigned by the constructor, which reads them before MEF could
        /// fill the fields.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;
        [Import(typeof(ISolve))]
        private ISolve _solve;
        [Import]
        private TroubleshootersBaseViewModel _troubleshootersBaseViewModel;

        /// <summary>
        /// Collection of items in the View
        /// </summary>
        readonly ObservableCollection<TopicActionItem> _collection = new ObservableCollection<TopicActionItem>();
        private string _title;
        private string _description;

        #endregion

        #region Semantic Propities
        public string FilterPluginTitle {

            get { return Title; }
        }

        public string FilterPluginDescription {

            get { return Description; }
        }

        public ObservableCollection<TopicActionItem> Collection
        {
            get { return _collection; }
        }

        /// <summary>
        /// Each get returns whatever collection the shared view model holds at that moment; this
        /// class raises no change notification for it.
        /// </summary>
        public ObservableCollection<TopicActionItem> DTDCollection
        {
            get { return _troubleshootersBaseViewModel.DTDCollection; }
        }

        public ObservableCollection<TopicActionItem> ExternalSupportCollection
        {
            get { return _troubleshootersBaseViewModel.ExternalSupportCollection; }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// SetTroubleshooterCollection is private and called only here, so the list reflects the
        /// back end as it was when the view model was built.
        /// </summary>
        [ImportingConstructor]
        public StorageListViewModel(ISolve solve, ILocalizationService localizationService, TroubleshootersBaseViewModel troubleshootersBaseViewModel)
        {
            _solve = solve;
            _localizationService = localizationService;
            _troubleshootersBaseViewModel = troubleshootersBaseViewModel;

            this.Title = _localizationService.GetLocalizedResource<string>("Solve", "07.00_Section_6");
            this.Description = _localizationService.GetLocalizedResource<string>("Solve", "07.00_Tooltip_6t");
            // "Storage" is the same category name that the hub's worker checks before showing this
            // section.
            SetTroubleshooterCollection("Storage");
        }

        #endregion

        /// <summary>
        /// Sets the collection to contain all troubleshooters that are under the specified troubleshooterCategoryName.
        /// </summary>
        /// <param name="troubleshooterCategoryName">The unique key that is used to fetch the troubleshooters from the Solve back end database</param>
        /// <remarks>
        /// Created for LBL: A5 Work Item 10
        /// </remarks>
        private void SetTroubleshooterCollection(string troubleshooterCategoryName)
        {
            // Clearing keeps the same collection instance, so a bound view sees items removed and
            // added rather than a replaced collection.
            _collection.Clear();

            // The result is enumerated once, and an empty result leaves the list empty.
            var troubleshooters = _solve.GetEntitiesForCategory(new TroubleshooterCategory(troubleshooterCategoryName));

            foreach (TroubleshooterEntity troubleshooter in troubleshooters)
            {
                var item = AppCore.ApplicationService.GetInstanceOf<TopicActionItem>();
                item.TroubleshooterEntity = troubleshooter;
                // Items use the shared view model for Param and as the completion callback when
                // their command runs a troubleshooter.
                item.ViewModel = _troubleshootersBaseViewModel;
                _collection.Add(item);
            }
        }
    }
}
