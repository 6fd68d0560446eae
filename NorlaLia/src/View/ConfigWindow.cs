using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NorlaLia.Core;
using NorlaLia.Model;
using NorlaLia.ViewModel;

namespace NorlaLia.View
{
    /// <summary>
    /// The settings window: the settings pages' menu on the left, the chosen page beside it; OK
    /// saves every page that was opened, Cancel drops their changes, Restore resets the shown page.
    /// </summary>
    public class ConfigWindow : Window
    {
        private readonly ConfigViewModel _configViewModel;

        public ConfigWindow(ConfigViewModel configViewModel, ConfigDetailViewModel configDetailViewModel)
        {
            _configViewModel = configViewModel;
            configViewModel.ConfigurationNavigationManager.ConfigurationWindow = this;
            configDetailViewModel.SetNavigationManager(configViewModel.ConfigurationNavigationManager);
            Title = "PELVOVAN Care";
            Width = 800;
            Height = 560;
            Owner = Application.Current == null ? null : Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContext = configViewModel;

            ListBox menu = new ListBox { DisplayMemberPath = "Title", MinWidth = 180 };
            Style menuItemStyle = new Style(typeof(ListBoxItem));
            menuItemStyle.Setters.Add(new Setter(Selector.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay }));
            menu.ItemContainerStyle = menuItemStyle;
            menu.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ConfigMenuItems"));
            menu.SelectionChanged += (sender, e) => ShowConfig(menu.SelectedItem as ConfigMenuMember);

            ContentControl page = new ContentControl();
            page.SetBinding(ContentControl.ContentProperty, new Binding("ConfigViewItem"));

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(CommandButton("?", "SettingsHelpButtonCommand"));
            buttons.Children.Add(CommandButton("Restore", "RestoreCommand"));
            Button ok = new Button { Content = "OK", MinWidth = 80, Margin = new Thickness(4), IsDefault = true };
            ok.Click += (sender, e) =>
            {
                _configViewModel.SaveConfig();
                DialogResult = true;
            };
            buttons.Children.Add(ok);
            buttons.Children.Add(new Button { Content = "Cancel", MinWidth = 80, Margin = new Thickness(4), IsCancel = true });
            // Every way of closing without OK drops the changes.
            Closed += (sender, e) =>
            {
                if (DialogResult != true)
                    _configViewModel.Cancel();
                // The pages are shared: the next settings window shows them again.
                page.Content = null;
            };

            DockPanel root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel.SetDock(menu, Dock.Left);
            root.Children.Add(buttons);
            root.Children.Add(menu);
            root.Children.Add(page);
            Content = root;
        }

        /// <summary>
        /// Opens the settings window on the page of the given plug-in, or on the first page.
        /// </summary>
        public void ShowPage(string pluginName)
        {
            ConfigMenuMember member = _configViewModel.ConfigMenuItems.FirstOrDefault(m => m.Config.Metadata.PluginName == pluginName)
                                      ?? _configViewModel.ConfigMenuItems.FirstOrDefault();
            if (member != null)
            {
                _configViewModel.ConfigurationNavigationManager.SwapConfig(member.Title, member.Config.Value);
            }
            ShowDialog();
        }

        /// <summary>
        /// The navigation manager swaps the page in: it keeps it as the current page (for Restore
        /// and Help), and the view model selects its menu entry and shows it. Selecting the entry
        /// of the current page swaps nothing.
        /// </summary>
        private void ShowConfig(ConfigMenuMember member)
        {
            ConfigNavigationManager navigationManager = _configViewModel.ConfigurationNavigationManager;
            if (member != null && member.Config.Value != navigationManager.GetCurrentPluginConfig())
            {
                navigationManager.SwapConfig(member.Title, member.Config.Value);
            }
        }

        private static Button CommandButton(string text, string commandPath)
        {
            Button button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(4) };
            button.SetBinding(ButtonBase.CommandProperty, new Binding(commandPath));
            return button;
        }
    }
}
