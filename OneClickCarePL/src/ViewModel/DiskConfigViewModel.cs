/*
 * MEF-exported view model that loads the disk configuration once in its constructor and exposes it
 * for binding, raising PropertyChanged only when ConfigSettings is replaced as a whole.
 * HardDiskCleaner reads from a second, tuneup manager that MEF imports into a field. The
 * TuneupConfigSettings property is never set here.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using OneClickCareAPI;

namespace OneClickCarePL.ViewModel
{
    [Export]
    public class DiskConfigViewModel : INotifyPropertyChanged
    {
        private DiskConfigSettings _configSettings;
        /// <summary>
        /// MEF sets field imports after the importing constructor has run, so this is still null
        /// inside the constructor and is only usable once composition has finished.
        /// </summary>
        [Import]
        private ITuneupConfigSettingManager _tuneupConfigSettingManager;

        [ImportingConstructor]
        public DiskConfigViewModel(IDiskConfigSettingManager manager)
        {
            ConfigSettingManager = manager;
            _configSettings = ConfigSettingManager.GetConfigSetting();
        }

        public bool HardDiskCleaner
        {
            get
            {
                // Each read fetches the settings again and caches nothing, and nothing raises
                // PropertyChanged for this property.
                TuneupConfigSettings configSettings = _tuneupConfigSettingManager.GetConfigSetting();
                return configSettings.HardDiskCleaner;
            }
        }
        
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public IDiskConfigSettingManager ConfigSettingManager { get; set; }

        public DiskConfigSettings ConfigSettings
        {
            get { return _configSettings; }
            set
            {
                _configSettings = value;
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ConfigSettings"));
            }
        }

        public TuneupConfigSettings TuneupConfigSettings { get; set; }

        #endregion

    }
}
