using System.ComponentModel;

namespace OneClickCareAPI
{
    /// <summary>
    /// Data For OCCItem
    /// </summary>
    public class OCCItemData : INotifyPropertyChanged
    {
        private string _name;
        /// <summary>
        /// Value defaults to 0 until set.
        /// </summary>
        private int _value;

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // Notification is raised on every set, even when the value is unchanged.
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Value
        /// </summary>
        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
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
