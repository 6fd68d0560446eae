using System.ComponentModel;
using AdvancedToolsAPI;
using System.ComponentModel.Composition;
using WelbeLio.Localization;

namespace AdvancedToolsPL.ViewModel
{
    [Export]
    public class DiagnosticsConfigVeiwModel : INotifyPropertyChanged
    {
        /// <summary>
        /// represent the current setting instance.
        /// </summary>
        private HDDConfigSettings _configSettings;
        /// <summary>
        /// Get or set a interface contract this interface will be used to get or set the setting from or to configuration file.
        /// </summary>
        public IHDDConfigSettingManager ConfigMgr { get; set; }

        ILocalizationService _localizationService;

        /// <summary>
        /// Settings are read once here. Later changes to the configuration file are not seen unless
        /// ConfigSettings is reassigned.
        /// </summary>
        [ImportingConstructor]
        public DiagnosticsConfigVeiwModel(IHDDConfigSettingManager manager, ILocalizationService service)
        {
            ConfigMgr = manager;
            // The manager must not be null, or construction throws.
            _configSettings = ConfigMgr.GetConfigSetting();
            _localizationService = service;
        }


        /// <summary>
        /// Get the config setting for the config view.
        /// </summary>
        public HDDConfigSettings ConfigSettings
        {
            get
            {
                return _configSettings;
            }

            // Always raises PropertyChanged, even for the same instance. Assigning here does not
            // save anything through ConfigMgr.
            set
            {
                _configSettings = value;
                if (null != PropertyChanged)
                {
                    PropertyChanged(this
                                , new PropertyChangedEventArgs("ConfigSettings")
                                );
                }

            }
        }
        

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
