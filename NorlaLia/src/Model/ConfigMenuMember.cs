using System;
using WelbeLio.BaseClasses;
using WelbeLio.Configuration;

namespace NorlaLia.Model
{
    /// <summary>
    /// One entry of the settings menu: its title and the settings page behind it.
    /// </summary>
    public class ConfigMenuMember : BaseViewModel
    {
        private bool _isSelected;

        public ConfigMenuMember(string title, Lazy<IConfig, IConfigMetadata> config)
        {
            Title = title;
            Config = config;
        }

        public string Title { get; private set; }

        public Lazy<IConfig, IConfigMetadata> Config { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set("IsSelected", ref _isSelected, value); }
        }
    }
}
