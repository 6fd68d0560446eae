/*
 * Fills the system section's list view with one TopicActionItem for each troubleshooter that the
 * back end files under the "System" category. The importing constructor stores its dependencies,
 * takes Title and Description from the same resource keys as the hub's system tile, and builds the
 * list once. DTDCollection and ExternalSupportCollection read through to the shared
 * TroubleshootersBaseViewModel on every get.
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
    /// View Model for the View that displays all system related items' troubleshooters
    /// </summary>
    /// Created for LBL: A5 Work Item 10
    /// <seealso cref="IViewModel"/>
    [Export]
    public class SystemListViewModel : BaseViewModel
    {
        #region Private Variables
        /// <summary>
        /// These imports are also assigned by the constructor, because they are needed there before
        /// MEF would set the fields.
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

        #region Public Semantic Variables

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
        /// Whatever collection the shared view model holds is returned on each get, with no
        /// notification raised by this class.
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

        #region Constructors
        /// <summary>
        /// The collection is built only here, so troubleshooters the back end adds later do not
        /// appear until a new view model is created.
        /// </summary>
        [ImportingConstructor]
        public SystemListViewModel(ISolve solve, ILocalizationService localizationService, TroubleshootersBaseViewModel troubleshootersBaseViewModel)
        {
            _solve = solve;
            _localizationService = localizationService;
            _troubleshootersBaseViewModel = troubleshootersBaseViewModel;

            this.Title = _localizationService.GetLocalizedResource<string>("Solve", "07.00_Section_4");
            this.Description = _localizationService.GetLocalizedResource<string>("Solve", "07.00_Tooltip_4t");

            // "System" matches the category name the hub's worker checks before showing this
            // section.
            SetTroubleshooterCollection("System");
        }

        #endregion


        /// <summary>
        /// Sets the collection to conatin all troubleshooters that are under the specified troubleshooterCategoryName.
        /// </summary>
        /// <param name="troubleshooterCategoryName">The unique key thta is used to fetch the troubleshooters from the Solve back end database</param>
        /// <remarks>
        /// Created for LBL: A5 Work Item 10
        /// </remarks>
        private void SetTroubleshooterCollection(string troubleshooterCategoryName)
        {
            // Clearing instead of replacing keeps bindings attached to the same collection
            // instance.
            _collection.Clear();

            // Each entity returned becomes one item, in the back end's order; an empty result
            // leaves the list empty.
            var troubleshooters = _solve.GetEntitiesForCategory(new TroubleshooterCategory(troubleshooterCategoryName));

            foreach (TroubleshooterEntity troubleshooter in troubleshooters)
            {
                var item = AppCore.ApplicationService.GetInstanceOf<TopicActionItem>();
                item.TroubleshooterEntity = troubleshooter;
                // This link lets each item's commands store Param on the shared view model and
                // pass its completion callbacks to the back end.
                item.ViewModel = _troubleshootersBaseViewModel;
                _collection.Add(item);
            }
        }
        }
}
