using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using WelbeLio.Configuration;

namespace NorlaLia.Core
{
    /// <summary>
    /// Moves between settings pages and saves, restores or cancels them together. SwapConfig shows
    /// another page (by its menu title) in the settings window.
    /// </summary>
    [Export]
    [Export(typeof(IConfigNavigationManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ConfigNavigationManager : IConfigNavigationManager
    {
        public class ConfigChangeEventArgs : EventArgs
        {
            public ConfigChangeEventArgs(string menuTitle, UIElement view)
            {
                MenuTitle = menuTitle;
                View = view;
            }

            public string MenuTitle { get; private set; }

            public UIElement View { get; private set; }
        }

        public delegate void ConfigMenuItemSwapHandler(ConfigChangeEventArgs args);

        public event ConfigMenuItemSwapHandler ConfigMenuItemSwapEvent;

        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IConfig, IConfigMetadata>> _configs = null;

        private IConfig _currentConfig;

        public Window ConfigurationWindow { get; set; }

        public IConfig GetCurrentPluginConfig()
        {
            return _currentConfig;
        }

        public void SwapConfig(string menuTitle, IConfig config)
        {
            // The page becomes current before the event is raised, so handlers that call
            // GetCurrentPluginConfig already get the new page.
            _currentConfig = config;
            config.ParentWindow = ConfigurationWindow;
            // Copying the event to a local first means a handler removed on another thread cannot
            // leave a null between the check and the call.
            ConfigMenuItemSwapHandler handler = ConfigMenuItemSwapEvent;
            if (handler != null)
            {
                handler(new ConfigChangeEventArgs(menuTitle, config.GetConfigView()));
            }
        }

        public void SaveConfig()
        {
            // Only pages already opened are saved, because listing them never creates the others.
            foreach (Lazy<IConfig, IConfigMetadata> config in CreatedConfigs())
            {
                config.Value.SaveConfigView(ConfigurationWindow);
            }
        }

        public void RestoreConfig()
        {
            // Only the page on show is restored. Before the first SwapConfig this does nothing.
            if (_currentConfig != null)
            {
                _currentConfig.RestoreConfigView();
            }
        }

        public void Cancel()
        {
            // As with saving, only pages already opened are cancelled.
            foreach (Lazy<IConfig, IConfigMetadata> config in CreatedConfigs())
            {
                config.Value.Cancel();
            }
        }

        private IEnumerable<Lazy<IConfig, IConfigMetadata>> CreatedConfigs()
        {
            // Checking IsValueCreated never creates a page. ToList takes the opened pages once,
            // before the loop runs.
            return _configs.Where(c => c.IsValueCreated).ToList();
        }
    }
}
