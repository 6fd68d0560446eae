using OneClickCareAPI.CrossProcessCommunication;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace OneClickCareAPI
{
    /// <summary>
    /// OCC Item
    /// </summary>
    public class OCCItem : INotifyPropertyChanged
    {
        private string _taskId;
        private CheckResult _result;
        private string _link;
        private string _linkParam;
        private string _description;
        private string _taskName;
        /// <summary>
        /// ToolTip starts as an empty string. The other string fields start as null.
        /// </summary>
        private string _toolTip = string.Empty;        
        private int _sortIndex;
        private ObservableCollection<OCCItemData> _itemData;
        
        /// <summary>
        /// Indicates the task ID.
        /// </summary>
        public string TaskId
        {
            // TaskId, HelpTopic, SortIndex and ItemData raise no PropertyChanged. Bindings only
            // see their values at first read.
            get { return this._taskId; }
            set { this._taskId = value; }
        }

        /// <summary>
        /// Indicates the task name.
        /// </summary>
        public string TaskName
        {
            get { return this._taskName; }
            set
            {
                // Notification is raised on every set, even when the value is unchanged.
                this._taskName = value;
                OnPropertyChanged("TaskName");
            }
        }

        /// <summary>
        /// Indicates the task description.
        /// </summary>
        public string Description
        {
            get { return this._description; }
            set
            {
                this._description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Indicates the result of a task.
        /// </summary>
        public CheckResult Result
        {
            // OCCItemWithCommand reads this once, when it computes its badge. A later change here
            // does not recompute the badge there.
            get { return this._result; }
            set
            {
                this._result = value;
                OnPropertyChanged("Result");
            }
        }

        /// <summary>
        /// Indicates the care tool's help topic.
        /// </summary>
        private string helpTopic;

        /// <summary>
        /// Indicates the care tool's help topic.
        /// </summary>
        public string HelpTopic
        {
            get { return this.helpTopic; }
            set { this.helpTopic = value; }
        }

        /// <summary>
        /// Indicates the link to fix this problem.
        /// </summary>
        public string Link
        {
            get { return this._link; }
            set
            {
                this._link = value;
                OnPropertyChanged("Link");
            }
        }

        /// <summary>
        /// Indicates the link param to fix this problem.
        /// </summary>
        public string LinkParam
        {
            get { return this._linkParam; }
            set
            {
                this._linkParam = value;
                OnPropertyChanged("LinkParam");
            }
        }

        /// <summary>
        /// Tool Tip
        /// </summary>
        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                _toolTip = value;
                OnPropertyChanged("ToolTip");
            }
        }

        /// <summary>
        /// Sort index
        /// </summary>
        public int SortIndex
        {
            // SortIndex is plain data. Changing it does not reorder any list by itself.
            get { return _sortIndex; }
            set { _sortIndex = value; }
        }

        /// <summary>
        /// Item data
        /// </summary>
        public ObservableCollection<OCCItemData> ItemData
        {
            get { return _itemData; }
            // Null until assigned. Replacing the whole collection is not announced, though changes
            // inside an ObservableCollection still raise their own events.
            set { _itemData = value; }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Property Change event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify others property about the change
        /// </summary>
        /// <param name="propertyName">property Name</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
