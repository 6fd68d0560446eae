/*
 * Builds the model for the history screen. It loads SoftwareData entries through IUpdateHistory on
 * a background thread, then on the UI dispatcher it fills the category dropdown, hooks list
 * changes and refreshes a grouped, filtered, sorted default view over the list. The filter pages
 * each category in blocks and bumps per-category counters while WPF evaluates items, so every
 * refresh must go through RefreshCollectionView, which zeroes those counters first. Column clicks
 * swap in a comparer from the Comparer namespace, More and Fewer change per-category limits, and
 * link actions publish cross-module messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows;
using System.Linq;

using System.ComponentModel.Composition;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.PubSub;
using WelbeLio.APIs;

using System.Threading;
using HistoryAPI;
namespace HistoryPL.ViewModel
{
    /// <summary>
    /// Exported for composition; the importing constructor receives the history and localization
    /// services.
    /// </summary>
    [Export]
    public class HistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Page size per category: each display limit starts at this value, and More or Fewer moves
        /// it by this much.
        /// </summary>
        const int COUNT_BLOCK = 4;

        private readonly ILocalizationService _localizationService = null;

        private readonly IUpdateHistory _updateHistory = null;
        private ObservableCollection<SoftwareData> _historyList;
        /// <summary>
        /// Backing list for SearchCriteria, which holds the dropdown entries: the FilterAllText
        /// entry first, then one localized name for each category present in the list.
        /// </summary>
        public ObservableCollection<string> _searchItems = new ObservableCollection<string>();

        private Visibility _progressVisibility;

        /// <summary>
        /// Number of Software entries with a non-success status that the paging filter skipped
        /// during the last refresh; read through UpdateFilteredCnt.
        /// </summary>
        private int _arrUpdateFilteredTotal = 0;
        /// <summary>
        /// Cached category names; GetCategory uses one when it is non-empty and otherwise asks the
        /// localization service on each call.
        /// </summary>
        private string _softwareCategory = string.Empty;
        private string _statusCategory = string.Empty;
        private string _hardDriveCategory = string.Empty;
        private string _cleanerCategory = string.Empty;

        /// <summary>
        /// Column sort state, written by ApplyColumnSort and read by GetSoftwareComparer; while the
        /// direction is null, the category comparer is used.
        /// </summary>
        private string _sortMemberPath = null;
        private ListSortDirection? _sortDirection = null;

        private PropertyGroupDescription _group = new PropertyGroupDescription("Category");

        private bool _fullHistoryView = true;
        private bool _viewHistory = false;

        /// <summary>
        /// Per-category arrays indexed by (int)HistoryCategory, four slots each. They hold the
        /// display limit, the items admitted in the current refresh, two counters that are only
        /// zeroed and exposed, and the total for each category.
        /// </summary>
        private int[] _arrDisplayCount = new int[] { COUNT_BLOCK, COUNT_BLOCK, COUNT_BLOCK, COUNT_BLOCK };
        private int[] _arrDisplayCurrent = new int[4];
        private int[] _arrMoreCurrent = new int[4];
        private int[] _arrFewerCurrent = new int[4];
        private int[] _arrDisplayTotal = new int[4];

        /// <summary>
        /// Serializes counter updates inside FilterOutByBlock.
        /// </summary>
        private object _threadLock = new object();
        /// <summary>
        /// The view is configured before the loader thread starts, so the thread's UI callback
        /// finds the grouping, filter and sort already in place. The constructor returns without
        /// waiting for the load.
        /// </summary>
        [ImportingConstructor]
        public HistoryViewModel(IUpdateHistory updateHistory, ILocalizationService localizationService)
        {
            _updateHistory = updateHistory;
            _localizationService = localizationService;
            FilterAllText = _localizationService.GetLocalizedResource<string>("HistoryPL", "08.00_Filterdropdown_B1");
            _historyList = _updateHistory.GetHistoryList();
            // The default view is shared by every binding to this list, so the grouping, filter
            // and sort set here apply to all of them.
            GroupedHistory = CollectionViewSource.GetDefaultView(_historyList);
            GroupedHistory.GroupDescriptions.Add(_group);
            GroupedHistory.Filter = HistoryCategoryFilter;

            SortDescription sort = new SortDescription("Installed", ListSortDirection.Descending);
            GroupedHistory.SortDescriptions.Add(sort);

            Thread theThread = new Thread(GetHistoryInThread);
            // A background thread does not keep the process alive if the window closes during the
            // load.
            theThread.IsBackground = true;
            theThread.Name = "History thread";
            theThread.Priority = ThreadPriority.Normal;
            theThread.Start();
        }

        /// <summary>
        /// CollectionChanged
        /// </summary>
        private void _historyList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove update the dropdown; every action still reapplies the current
            // comparer and refreshes, so the paging counters are recomputed.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (SoftwareData newSoftwareData in e.NewItems)
                    {
                        CheckAddCategoryToFilter(newSoftwareData.Category);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (SoftwareData oldSoftwareData in e.OldItems)
                    {
                        CheckRemoveCategoryToFilter(oldSoftwareData.Category);
                    }
                    break;
            }

            // Asking for the default view of a view returns that same view, and it is a
            // ListCollectionView because the source is an IList.
            ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(GroupedHistory);
            lcv.CustomSort = GetSoftwareComparer();

            RefreshCollectionView();
        }

        /// <summary>
        /// CheckAddCategoryToFilter
        /// </summary>
        private void CheckAddCategoryToFilter(HistoryCategory category)
        {
            string categoryItem = GetCategory(category);
            // Duplicates are skipped, so the dropdown holds one entry per category name.
            if (!_searchItems.Contains(categoryItem))
            {
                _searchItems.Add(categoryItem);
            }
        }

        /// <summary>
        /// CheckRemoveCategoryToFilter
        /// </summary>
        private void CheckRemoveCategoryToFilter(HistoryCategory category)
        {
            // Scans the underlying list, so a category with items that are only hidden by paging
            // or the filter still counts as present.
            bool categoryExist = false;

            // The removed item is already gone from the list here, so this loop tells whether any
            // entry of the same category remains; the dropdown entry is dropped only if none does.
            foreach (SoftwareData sd in _historyList)
            {
                if (sd.Category == category)
                {
                    categoryExist = true;
                    break;
                }
            }
            if (!categoryExist)
            {
                string categoryItem = GetCategory(category);
                if (_searchItems.Contains(categoryItem))
                {
                    _searchItems.Remove(categoryItem);
                }
            }
        }

        /// <summary>
        /// UI ProgressVisibility
        /// </summary>
        public Visibility ProgressVisibility
        {
            get
            {
                return _progressVisibility;
            }
            set
            {
                _progressVisibility = value;
                OnPropertyChanged("ProgressVisibility");
            }
        }

        /// <summary>
        /// FullHistoryView
        /// </summary>
        public bool FullHistoryView
        {
            get
            {
                return _fullHistoryView;
            }
            set
            {
                _fullHistoryView = value;
                OnPropertyChanged("FullHistoryView");
                // SoftwareView is derived from this flag, so its change is announced too.
                OnPropertyChanged("SoftwareView");
            }
        }

        public bool SoftwareView
        {
            get
            {
                return !FullHistoryView;
            }
        }

        /// <summary>
        /// ToggleFullHistoryView
        /// </summary>
        public void ToggleFullHistoryView()
        {
            // Leaving the full view removes one TEMP placeholder from Software and lowers the
            // Software total. Entering the full view first adds a placeholder if
            // CreatEmptyHistoryItem finds one is needed.
            if (FullHistoryView)
            {
                SoftwareData itemTemp = _historyList.Where(s => s.Category == HistoryCategory.Software && s.InstalledMethod == SoftwareDataMethod.TEMP).FirstOrDefault();
                
                if (itemTemp != null)
                {
                    _historyList.Remove(itemTemp);
                    HistoryIsChanged(false, HistoryCategory.Software);
                }
            }
            else
            {
                CreatEmptyHistoryItem();
            }

            // Any refresh that the list change triggered ran with the old mode; the flag flips
            // afterwards, and the final refresh applies the new mode.
            FullHistoryView = !FullHistoryView;

            RefreshCollectionView();
        }

        /// <summary>
        /// DeleteTempItemFromHistory
        /// </summary>
        public void DeleteTempItemFromHistory()
        {
            // Removes at most one TEMP Software entry, and only while the software view is shown.
            if (_historyList != null && !FullHistoryView)
            {
                SoftwareData itemTemp = _historyList.Where(s => s.Category == HistoryCategory.Software && s.InstalledMethod == SoftwareDataMethod.TEMP).FirstOrDefault();

                if (itemTemp != null)
                {
                    _historyList.Remove(itemTemp);
                    HistoryIsChanged(false, HistoryCategory.Software);
                }
            }
        }

        /// <summary>
        /// Adds a placeholder Software row only when Software entries exist and none has Status "0"
        /// or an empty status. Example: with statuses "1" and "3" there is no success, so a TEMP
        /// row with Status "0" is added and kept. If a real entry has "0", no row is added and the
        /// second check removes any earlier placeholder.
        /// </summary>
        private void CreatEmptyHistoryItem()
        {
            if (_historyList.Where(s => s.Category == HistoryCategory.Software).Any())
            {
                bool continueRun = _historyList.Where(s => s.Category == HistoryCategory.Software && (s.Status == "0" || string.IsNullOrEmpty(s.Status))).Any();

                if (!continueRun)
                {
                    SoftwareData sdTemp = new SoftwareData()
                    {
                        Category = WelbeLio.APIs.HistoryCategory.Software,
                        Group = SoftwareDataGroup.Other,
                        Name = " ",
                        InstalledMethod = SoftwareDataMethod.TEMP,
                        Size = "",
                        Status = "0",
                        ErrorCode = "",
                        Description = null,
                        LinkText = null,
                        LinkUrl = null
                    };
                    _historyList.Add(sdTemp);

                    // Recounts the Software total, which now includes the placeholder, and
                    // refreshes.
                    HistoryIsChanged(true, HistoryCategory.Software);
                }

                // TEMP entries are excluded here, so the placeholder just added does not count as
                // a real success.
                if (_historyList.Where(s => s.Category == HistoryCategory.Software && (s.Status == "0" || string.IsNullOrEmpty(s.Status)) && s.InstalledMethod != SoftwareDataMethod.TEMP).Any())
                {
                    SoftwareData itemTemp = _historyList.Where(s => s.Category == HistoryCategory.Software && s.InstalledMethod == SoftwareDataMethod.TEMP).FirstOrDefault();

                    if (itemTemp != null)
                    {
                        _historyList.Remove(itemTemp);
                    }
                }
            }
        }
        
        /// <summary>
        /// UI GroupedHistory
        /// </summary>
        public ICollectionView GroupedHistory
        { get; private set; }

        /// <summary>
        /// UI SearchCriteria
        /// </summary>
        public ObservableCollection<string> SearchCriteria
        {
            get
            {
                return _searchItems;
            }
        }

        /// <summary>
        /// UI FilterText
        /// </summary>
        public string FilterText
        {
            // Plain auto-property with no change notification. HistoryCategoryFilter reads it for
            // each item, so a new value takes effect only at the next refresh.
            get; set;
        }

        /// <summary>
        /// UI CategoryMaxCount
        /// </summary>
        public int[] CategoryMaxCount
        {
            // Returns the array itself, so callers see later changes, but no property change is
            // raised for them.
            get
            {
                return _arrDisplayCount;
            }
        }

        /// <summary>
        /// UI CategoryCurrentCount
        /// </summary>
        public int[] CategoryCurrentCount
        {
            get
            {
                return _arrDisplayCurrent;
            }
        }

        /// <summary>
        /// UI CategoryMoreCount
        /// </summary>
        public int[] CategoryMoreCount
        {
            get
            {
                return _arrMoreCurrent;
            }
        }

        /// <summary>
        /// UI CategoryFewerCount
        /// </summary>
        public int[] CategoryFewerCount
        {
            get
            {
                return _arrFewerCurrent;
            }
        }

        /// <summary>
        /// UI CategoryTotalCount
        /// </summary>
        public int[] CategoryTotalCount
        {
            get
            {
                return _arrDisplayTotal;
            }
        }

        /// <summary>
        /// UI FilterAllText
        /// </summary>
        private string FilterAllText
        {
            // Localized text of the first dropdown entry; when FilterText equals it, no category
            // filter applies.
            get; set;
        }

        /// <summary>
        /// UI FilterPluginTitle
        /// </summary>
        public string FilterPluginTitle
        {
            get
            {
                // Looked up on every read; nothing is cached.
                return _localizationService.GetLocalizedResource<string>("HistoryPL", "08.00_PageTitle_C");
            }
        }

        /// <summary>
        /// UI FilterPluginDescription
        /// </summary>
        public string FilterPluginDescription
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// UpdateFilteredCnt
        /// </summary>
        public int UpdateFilteredCnt
        {
            get
            {
                return _arrUpdateFilteredTotal;
            }
        }

        /// <summary>
        /// GetHistoryList
        /// </summary>
        private void GetHistoryList()
        {
            // Runs on the loader thread. After the service call, the per-category totals are
            // recounted from the list.
            _updateHistory.GetUpdateHistory();

            for (int i = 0; i < _arrDisplayCount.Count(); i++)
            {
                _arrDisplayTotal[i] = 0;
            }

            foreach (SoftwareData sd in _historyList)
            {
                // Categories whose numeric value is 4 or more have no slot and are not counted.
                if ((int)sd.Category < _arrDisplayCount.Count())
                {
                    _arrDisplayTotal[(int)sd.Category]++;
                }
            }
        }

        /// <summary>
        /// AddFilterItems
        /// </summary>
        private void AddFilterItems()
        {
            // Added first so it heads the dropdown; this method is called once, on the UI thread,
            // after the load.
            _searchItems.Add(FilterAllText);

            foreach (SoftwareData sd in _historyList)
            {
                string categoryItem = GetCategory(sd.Category);
                if (!_searchItems.Contains(categoryItem))
                {
                    _searchItems.Add(categoryItem);
                }
            }
        }

        /// <summary>
        /// ResetCurrentDisplayArrays
        /// </summary>
        public void ResetCurrentDisplayArrays()
        {
            for (int i = 0; i < _arrDisplayCurrent.Count(); i++)
            {
                // Zeroes the admitted counters, the More and Fewer counters and the hidden-update
                // count; the limits and totals keep their values.
                _arrDisplayCurrent[i] = _arrMoreCurrent[i] = _arrFewerCurrent[i] = _arrUpdateFilteredTotal = 0;
            }
        }

        /// <summary>
        /// HistoryCategoryFilter
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private bool HistoryCategoryFilter(object o)
        {
            // An empty FilterText or the FilterAllText entry admits every category; any other
            // value admits only items whose localized category name equals it. In full view,
            // admitted items then go through the paging check; in software view, they are all
            // shown.
            string filterInputText = FilterText;
            if (!string.IsNullOrEmpty(filterInputText))
            {
                if (filterInputText.CompareTo(FilterAllText) == 0)
                {
                    if (!FullHistoryView)
                    {
                        return true;
                    }
                    else
                    {
                        return FilterOutByBlock(o);
                    }
                }
                else if(o != null)
                {
                    //this is a software data item
                    SoftwareData sd = o as SoftwareData;

                    // Matching is by localized name, so it depends on GetCategory returning the
                    // same string that the dropdown entry holds.
                    if (GetCategory(sd.Category) == filterInputText)
                    {
                        if (!FullHistoryView)
                        {
                            return true;
                        }
                        else
                        {
                            return FilterOutByBlock(o);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!FullHistoryView)
                {
                    return true;
                }
                else
                {
                    return FilterOutByBlock(o);
                }
            }
        }

        /// <summary>
        /// Admits an item while its category has fewer admitted items than its limit, and counts
        /// each admission. The outcome therefore depends on how many items of that category WPF has
        /// already passed in this refresh. Categories outside the four cases, and items that are
        /// not SoftwareData, are rejected.
        /// </summary>
        private bool FilterOutByBlock(object o)
        {
            lock (_threadLock)
            {
                bool ret = false;
                if (o != null)
                {
                    SoftwareData sd = o as SoftwareData;
                    if (sd == null)
                    {
                        return false;
                    }
                    switch (sd.Category)
                    {
                        case HistoryCategory.Cleaner:
                            if (_arrDisplayCurrent[(int)HistoryCategory.Cleaner] < _arrDisplayCount[(int)HistoryCategory.Cleaner])
                            {
                                _arrDisplayCurrent[(int)HistoryCategory.Cleaner]++;
                                ret = true;
                            }
                            break;
                        case HistoryCategory.HardwareDiagnostic:
                            if (_arrDisplayCurrent[(int)HistoryCategory.HardwareDiagnostic] < _arrDisplayCount[(int)HistoryCategory.HardwareDiagnostic])
                            {
                                _arrDisplayCurrent[(int)HistoryCategory.HardwareDiagnostic]++;
                                ret = true;
                            }
                            break;
                        // In full view, Software entries with a non-empty status other than "0"
                        // are never shown; they only raise the hidden-update count, whether below
                        // or above the limit. Example: with limit 4 and statuses
                        // "0","0","1","0","0","0" in visiting order, two are admitted, one is
                        // counted, two more are admitted to reach 4, and the last is rejected.
                        case HistoryCategory.Software:
                            if (_arrDisplayCurrent[(int)HistoryCategory.Software] >= _arrDisplayCount[(int)HistoryCategory.Software])
                            {
                                //special case: when the status is "Update needed" for any update that is not shown
                                if (!string.IsNullOrEmpty(sd.Status) && sd.Status != "0")
                                {
                                    _arrUpdateFilteredTotal++;
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(sd.Status) && sd.Status != "0")
                                {
                                    _arrUpdateFilteredTotal++;
                                    ret = false;
                                }
                                else
                                {
                                    _arrDisplayCurrent[(int)HistoryCategory.Software]++;
                                    ret = true;
                                }
                            }
                            break;
                        case HistoryCategory.SupportInfo:
                            if (_arrDisplayCurrent[(int)HistoryCategory.SupportInfo] < _arrDisplayCount[(int)HistoryCategory.SupportInfo])
                            {
                                _arrDisplayCurrent[(int)HistoryCategory.SupportInfo]++;
                                ret = true;
                            }
                            break;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// GetSoftwareComparer
        /// </summary>
        private IComparer GetSoftwareComparer()
        {
            // Maps the clicked column's sort path to a comparer. An unknown path, or no direction,
            // falls back to ordering by category and then newest installation.
            if (_sortDirection.HasValue)
            {
                switch (_sortMemberPath)
                {
                    case "Installed":
                        return new Comparer.CompareSoftwareInstalled(_sortDirection.Value);
                    case "Status":
                        return new Comparer.CompareSoftwareStatus(_sortDirection.Value);
                    case "ErrorCode":
                        return new Comparer.CompareSoftwareError(_sortDirection.Value);
                    case "InstalledMethod":
                        return new Comparer.CompareSoftwareMethod(_sortDirection.Value);
                    case "Name":
                        return new Comparer.CompareSoftwareName(_sortDirection.Value);
                    default:
                        return new Comparer.CompareSoftwareCategory();
                }
            }

            return new Comparer.CompareSoftwareCategory();
        }

        /// <summary>
        /// GetHistoryInThread
        /// </summary>
        private void GetHistoryInThread()
        {
            // Loads off the UI thread; Invoke then blocks until the UI work has run at DataBind
            // priority.
            GetHistoryList();

            Action updateHistoryOnUI = delegate
            {
                AddFilterItems();
                ProgressVisibility = Visibility.Collapsed;

                // Hooked only after the load, so entries added while loading do not trigger
                // per-item refreshes; AddFilterItems fills the dropdown for them instead.
                _historyList.CollectionChanged += _historyList_CollectionChanged;
                // Sets FilterText to the same text as the first dropdown entry, so all categories
                // are shown, paged when in full view.
                FilterText = _localizationService.GetLocalizedResource<string>("HistoryPL", "08.00_Filterdropdown_B1");

                RefreshCollectionView();
            };

            AppCore.UIDispatcher.Invoke(updateHistoryOnUI, DispatcherPriority.DataBind);

            //update listview status
            if (ViewHistory)
            {
                ViewHistory = false;
                string[] strInterested = { "-historychanged", "0" };
                CommandLineParametersXME xme = new CommandLineParametersXME { CommandLineParameters = strInterested };
                CrossModuleCommunication<CommandLineParametersXME>.Publish(xme);
            }
        }

        /// <summary>
        /// ViewHistory
        /// </summary>
        public bool ViewHistory
        {
            get
            {
                return _viewHistory;
            }
            set
            {
                _viewHistory = value;
            }
        }

        /// <summary>
        /// HistoryIsChanged
        /// </summary>
        public void HistoryIsChanged(bool add, HistoryCategory category)
        {
            // Categories without a slot skip the count update but still refresh.
            if ((int)category < _arrDisplayTotal.Count())
            {
                if (add)
                {
                    // On add, the total is recounted from the list; both branches count the
                    // entries of the given category.
                    if (category == HistoryCategory.Software)
                    {
                        _arrDisplayTotal[(int)category] = _historyList.Where(s => s.Category == HistoryCategory.Software).Count();
                    }
                    else
                    {
                        _arrDisplayTotal[(int)category] = _historyList.Where(s => s.Category == category).Count();
                    }
                }
                else
                {
                    // On removal, the total is decremented and kept from dropping below zero.
                    if (_arrDisplayTotal[(int)category] > 0)
                    {
                        _arrDisplayTotal[(int)category]--;
                    }
                }
            }

            RefreshCollectionView();
        }

        /// <summary>
        /// ApplyColumnSort
        /// </summary>
        public void ApplyColumnSort(ref DataGridColumn column)
        {
            // Toggles from the column's current direction: Ascending becomes Descending, while
            // Descending or no direction becomes Ascending, so the first click sorts ascending.
            _sortDirection = column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            _sortMemberPath = column.SortMemberPath;

            // Written back so the column header shows the new direction.
            column.SortDirection = _sortDirection;

            ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(GroupedHistory);
            // Setting CustomSort re-sorts the view with the new comparer.
            lcv.CustomSort = GetSoftwareComparer();
        }

        /// <summary>
        /// RefreshCollectionView
        /// </summary>
        public void RefreshCollectionView()
        {
            // The filter increments counters while Refresh runs, so they must start at zero.
            // Without this reset, each refresh would hide more items until no category showed any.
            ResetCurrentDisplayArrays();
            GroupedHistory.Refresh();
        }

        /// <summary>
        /// GetCategory
        /// </summary>
        public string GetCategory(HistoryCategory category)
        {
            // Returns the cached name when one is set, otherwise the localized resource for the
            // category's section key.
            string localization = string.Empty;
            switch (category)
            {
                case HistoryCategory.HardwareDiagnostic:
                    localization = _hardDriveCategory;
                    break;
                case HistoryCategory.Cleaner:
                    localization = _cleanerCategory;
                    break;
                case HistoryCategory.Software:
                    localization = _softwareCategory;
                    break;
                case HistoryCategory.SupportInfo:
                    localization = _statusCategory;
                    break;
            }

            if (string.IsNullOrEmpty(localization))
            {
                string localName = string.Empty;
                switch (category)
                {
                    case HistoryCategory.HardwareDiagnostic:
                        localName = "08.00_Section_8";
                        break;
                    case HistoryCategory.Cleaner:
                        localName = "08.00_Section_11";
                        break;
                    case HistoryCategory.Software:
                        localName = "08.00_Section_2";
                        break;
                    case HistoryCategory.SupportInfo:
                        localName = "08.00_Section_5";
                        break;
                }

                localization = _localizationService.GetLocalizedResource<string>("HistoryPL", localName);
            }

            return localization;
        }

        /// <summary>
        /// PerformMoreAction
        /// </summary>
        public void PerformMoreAction(SoftwareData sd)
        {
            // Raises the limit of the entry's category by one block, for example from 4 to 8, then
            // refreshes so four more rows of that category can pass the filter.
            _arrDisplayCount[(int)sd.Category] += COUNT_BLOCK;
            RefreshCollectionView();
        }

        /// <summary>
        /// PerformFewerAction
        /// </summary>
        public void PerformFewerAction(SoftwareData sd)
        {
            // Lowers the limit by one block, for example from 8 to 4, and refreshes.
            _arrDisplayCount[(int)sd.Category] -= COUNT_BLOCK;
            RefreshCollectionView();
        }

        /// <summary>
        /// PerformLinkAction
        /// </summary>
        public void PerformLinkAction(SoftwareData sd)
        {
            // Dispatches by category. For report categories, CustomData is read as an object array
            // of strings: entry 0 is the report number, and entries 1 and 2 are file paths.
            switch (sd.Category)
            {
                case HistoryCategory.Software:
                    //update plugin
                    _updateHistory.ExecuteHistoryAction(sd);
                    break;
                case HistoryCategory.SupportInfo:
                    //VAIO Status Report
                    try
                    {
                        // The catch swallows any failure reading CustomData, such as a null, a
                        // short array or a non-numeric number, and nothing is published. A null
                        // first entry converts to 0.
                        int vsrReportNumber = Convert.ToInt32((sd.CustomData as object[])[0] as string);
                        VAIOStatusReportAction(vsrReportNumber, (sd.CustomData as object[])[1] as string, (sd.CustomData as object[])[2] as string);
                    }
                    catch
                    {
                        //An error occurs when reading VAIO Status Report
                    }
                    break;
                case HistoryCategory.HardwareDiagnostic:
                    //HD diagnostic
                    try
                    {
                        int hdReportNumber = Convert.ToInt32((sd.CustomData as object[])[0] as string);
                        VAIOHDDiagnosticsAction(hdReportNumber, (sd.CustomData as object[])[1] as string);
                    }
                    catch
                    {
                        //An error occurs when reading HD Diagnostics
                    }
                    break;
                case HistoryCategory.Cleaner:
                    //VAIO Disk And Registry Cleaner
                    try
                    {
                        int cleanerReportNumber = Convert.ToInt32((sd.CustomData as object[])[0] as string);
                        VAIODiskAndRegCleanerAction(cleanerReportNumber);
                    }
                    catch
                    {
                        //An error occurs when reading VAIODiskAndRegCleaner
                    }
                    break;
            }
        }

        /// <summary>
        /// PerformSecondLinkAction
        /// </summary>
        public void PerformSecondLinkAction(SoftwareData sd)
        {
            // The second link applies only to status-report entries and publishes an export
            // request for that report number.
            if (sd.Category == HistoryCategory.SupportInfo)
            {
                //VAIO Status Report
                try
                {
                    int vsrReportNumber = Convert.ToInt32((sd.CustomData as object[])[0] as string);
                    VAIOStatusReportExport(vsrReportNumber);
                }
                catch
                {
                    //An error occurs when reading VAIO Status Report
                }
            }
        }

        /// <summary>
        /// PerformThirdLinkAction
        /// </summary>
        public void PerformThirdLinkAction(SoftwareData sd)
        {
            // The third link applies only to status-report entries and publishes a delete request
            // for that report number.
            if (sd.Category == HistoryCategory.SupportInfo)
            {
                //VAIO Status Report
                try
                {
                    int vsrReportNumber = Convert.ToInt32((sd.CustomData as object[])[0] as string);
                    VAIOStatusReportDelete(vsrReportNumber);
                }
                catch
                {
                    //An error occurs when deleting VAIO Status Report
                }
            }
        }

        /// <summary>
        /// Export saved Status Report
        /// </summary>
        private void VAIOStatusReportExport(int report)
        {
            // Each of these helpers only publishes a message with a target module name; whichever
            // module subscribes does the handling.
            ExportReportXME xme = new ExportReportXME();
            xme.EventTarget = "OneClickCare";
            xme.reportNumber = report;
            CrossModuleCommunication<ExportReportXME>.Publish(xme);
        }

        /// <summary>
        /// Delete saved Status Report
        /// </summary>
        private void VAIOStatusReportDelete(int report)
        {
            DeleteReportXME xme = new DeleteReportXME();
            xme.EventTarget = "OneClickCare";
            xme.reportNumber = report;
            CrossModuleCommunication<DeleteReportXME>.Publish(xme);
        }

        /// <summary>
        /// View saved Status Report
        /// </summary>
        private void VAIOStatusReportAction(int report, string htmlFile, string htmlFileForVC)
        {
            ViewReportXME xme = new ViewReportXME();
            xme.EventTarget = "OneClickCare";
            xme.reportNumber = report;
            xme.htmlFilePath = htmlFile;
            xme.htmlFilePathForVC = htmlFileForVC;
            CrossModuleCommunication<ViewReportXME>.Publish(xme);
        }

        /// <summary>
        /// Undo a disk and registry cleaning
        /// </summary>
        private void VAIODiskAndRegCleanerAction(int restore)
        {
            UndoCleaningXME xme = new UndoCleaningXME();
            xme.EventTarget = "OneClickCare";
            xme.UndoNumber = restore;
            CrossModuleCommunication<UndoCleaningXME>.Publish(xme);
        }

        /// <summary>
        /// View saved HD Diagnostics
        /// </summary>
        private void VAIOHDDiagnosticsAction(int report, string htmlFile)
        {
            // Viewing diagnostics reuses the export message type, addressed to a different target
            // and carrying the HTML path.
            ExportReportXME xme = new ExportReportXME();
            xme.EventTarget = "HardwareDiagnostics";
            xme.reportNumber = report;
            xme.htmlFilePath = htmlFile;
            CrossModuleCommunication<ExportReportXME>.Publish(xme);
        }
    }
}
