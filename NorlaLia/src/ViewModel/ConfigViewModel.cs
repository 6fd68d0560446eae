/*
 * Drives the configuration window. Menu items come from the configuration menu manager. Choosing
 * an entry by index, by title or through the navigation manager's swap event marks it selected,
 * remembers its IConfig and puts its view into ConfigViewItem, which is disabled for guest
 * accounts. The help button opens the current configuration's help topic, falling back to the
 * navigation manager's current plugin configuration, and restore, save and cancel are passed on to
 * the navigation manager.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel.Composition;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.ShowHelp;
using WelbeLio.UserAccountCheck;
using WelbeLio.App;
using WelbeLio.Configuration;

#region Using Directives
using NorlaLia.Core;
using NorlaLia.Model;
#endregion

namespace NorlaLia.ViewModel
{
    [Export]
    public class ConfigViewModel : BaseViewModel
    {
        #region Constructors
        /// <summary>
        /// Option selector view constructor
        /// </summary>
        [ImportingConstructor]
        public ConfigViewModel(ConfigurationMenuManager menuManager, ConfigNavigationManager navigationManager)
        {
            // The collection exists before the menu manager sees it and is passed by ref, so
            // whatever the manager leaves in this readonly field is what ConfigMenuItems exposes.
            _configMenuItems = new ObservableCollection<ConfigMenuMember>();
            menuManager.SetMenuItems(ref _configMenuItems);

            ConfigurationNavigationManager = navigationManager;
            // Navigation started elsewhere arrives through this event and selects the matching
            // menu item and view.
            ConfigurationNavigationManager.ConfigMenuItemSwapEvent += OnConfigMenuItemSwapEvent;

            RestoreCommand = new DelegateCommand(RestoreConfig);
            SettingsHelpButtonCommand = new DelegateCommand(LaunchHelp);
        }
        #endregion
        #region Public Methods
        public void SetSelectedTab(int selectedIndex)
        {
            // Indexes at or past the item count are ignored; for example, 3 with three items
            // changes nothing.
            if (ConfigMenuItems.Count > selectedIndex)
            {
                ConfigMenuItems[selectedIndex].IsSelected = true;
                _currentConfig = ConfigMenuItems[selectedIndex].Config.Value;
                // The parent window is assigned before the view is requested from the config.
                _currentConfig.ParentWindow = ConfigurationNavigationManager.ConfigurationWindow;
                SetContentRegion(ConfigMenuItems[selectedIndex].Config.Value.GetConfigView());
            }
        }

        public void SetSelectedMenuByTitle(string selectedMenuTitle)
        {
            if (ConfigMenuItems.Count > 0)
            {
                // First throws InvalidOperationException when no item has this title; an empty
                // menu is skipped by the count check.
                var selectedMenu = ConfigMenuItems.First(m => m.Title == selectedMenuTitle);
                selectedMenu.IsSelected = true;
                _currentConfig = selectedMenu.Config.Value;
                _currentConfig.ParentWindow = ConfigurationNavigationManager.ConfigurationWindow;
                SetContentRegion(selectedMenu.Config.Value.GetConfigView());
            }
        }

        #endregion

        #region Properties
        public ICommand RestoreCommand { get; set; }
        public ICommand SettingsHelpButtonCommand { get; set; }


        public UIElement ConfigViewItem
        {
            get { return _configViewItem; }
            set
            {
                _configViewItem = value;
                OnPropertyChanged("ConfigViewItem");
            }
        }

        public ObservableCollection<ConfigMenuMember> ConfigMenuItems
        {
            get
            {
                return _configMenuItems;
            }
        }

        #endregion

        #region Private Methods
        private void OnConfigMenuItemSwapEvent(ConfigNavigationManager.ConfigChangeEventArgs args)
        {
            SeleteItemOnMenu(args.MenuTitle);
            SetContentRegion(args.View);
        }

        public void SeleteItemOnMenu(string title)
        {
            if (ConfigMenuItems != null)
            {
                // A null collection is skipped, but a title with no matching item throws from
                // First.
                var currentMenuItem = ConfigMenuItems.Where(menuItems => menuItems.Title == title).First();
                if (currentMenuItem != null)
                {
                    currentMenuItem.IsSelected = true;
                    _currentConfig = currentMenuItem.Config.Value;
                }
            }
        }

        private void SetContentRegion(UIElement configcontent)
        {
            ConfigViewItem = configcontent;
            // Guest accounts still see the view, but it is disabled; IsNotGuestMode asks the
            // imported account service on each call.
            if (!IsNotGuestMode)
            {
                ConfigViewItem.IsEnabled = false;
            }
        }
        #endregion

        #region Private fields
        private readonly ObservableCollection<ConfigMenuMember> _configMenuItems;
        public ConfigNavigationManager ConfigurationNavigationManager;
        private UIElement _configViewItem;
        #endregion


        /// <summary>
        /// Field import, filled by MEF after the importing constructor runs, so it is not set while
        /// the constructor executes.
        /// </summary>
        [Import(typeof(IUserAccountCheck))]
        private IUserAccountCheck _userAccountInfo;

        public bool IsNotGuestMode
        {
            get
            {
                return !_userAccountInfo.IsGuestAccount();
            }
        }

        private IConfig _currentConfig;
        [Import(typeof(ILaunchHelp))]
        private ILaunchHelp _iLanuchHelp;

        public void LaunchHelp()
        {
            string helpTopicFile = string.Empty;
            // -1 is passed as the index when neither the current config nor the navigation manager
            // supplies one.
            int helpIndex = -1;
            if (_currentConfig != null)
            {
                helpTopicFile = _currentConfig.HelpFilePath;
                helpIndex = _currentConfig.HelpFileIndex;
            }
            else if (ConfigurationNavigationManager.GetCurrentPluginConfig() != null)
            {
                helpTopicFile = ConfigurationNavigationManager.GetCurrentPluginConfig().HelpFilePath;
                helpIndex = ConfigurationNavigationManager.GetCurrentPluginConfig().HelpFileIndex;
            }

            if (_iLanuchHelp != null)
            {
                // Without a help file path, only the index is passed to the help service.
                if (String.IsNullOrEmpty(helpTopicFile))
                    _iLanuchHelp.ShowHelp(helpIndex);
                else
                    _iLanuchHelp.ShowHelp(helpTopicFile, helpIndex);
            }
        }

        /// <summary>
        /// Save, restore and cancel each do nothing when no navigation manager is set.
        /// </summary>
        public void SaveConfig()
        {
            if (ConfigurationNavigationManager != null)
            {
                ConfigurationNavigationManager.SaveConfig();
            }
        }

        private void RestoreConfig()
        {
            if (ConfigurationNavigationManager != null)
            {
                ConfigurationNavigationManager.RestoreConfig();
            }
        }

        public void Cancel()
        {
            if (ConfigurationNavigationManager != null)
            {
                ConfigurationNavigationManager.Cancel();
            }
        }
    }
}
