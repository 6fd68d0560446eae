/*
 * Bindable item holding a highlight flag and a storage number, title and description. Every
 * property setter raises PropertyChanged, even when the value has not changed.
 */
using WelbeLio.BaseClasses;

namespace SolvePL.Model
{
    public class StorageDecorator : BaseViewModel
    {
        private bool _higtlightOrnot;
        private string _storageNum;
        private string _storageTitle;
        private string _storageDescription;

        /// <summary>
        /// Assigns through the properties rather than the fields, so a change notification fires
        /// for each of the four values while the object is being built.
        /// </summary>
        public StorageDecorator(bool highornot, string storageNum, string storageTitle, string storageDescription)
        {
            HorN = highornot;
            StorageNum = storageNum;
            StorageTitle = storageTitle;
            StorageDescription = storageDescription;
        }

        /// <summary>
        /// Flag backed by _higtlightOrnot; the notification name "HorN" must match the property
        /// name for bindings to refresh.
        /// </summary>
        public bool HorN
        {
            get { return _higtlightOrnot; }
            set { _higtlightOrnot = value; OnPropertyChanged("HorN"); }
        }

        public string StorageNum
        {
            get { return _storageNum; }
            set { _storageNum = value; OnPropertyChanged("StorageNum"); }
        }

        public string StorageTitle
        {
            get { return _storageTitle; }
            set { _storageTitle = value; OnPropertyChanged("StorageTitle"); }
        }

        public string StorageDescription
        {
            get { return _storageDescription; }
            set { _storageDescription = value; OnPropertyChanged("StorageDescription"); }
        }
    }
}
