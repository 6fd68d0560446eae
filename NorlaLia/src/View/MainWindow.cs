using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Navigation;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.HelpMenu;
using WelbeLio.Localization;
using WelbeLio.Logger;
using WelbeLio.Plugins;
using WelbeLio.ProgressBar;
using WelbeLio.PubSub;
using NorlaLia.Core;
using NorlaLia.ViewModel;

namespace NorlaLia.View
{
    /// <summary>
    /// The shell window: a menu of the hub pages, the settings window and the help menu; the
    /// content area shows the page the navigation manager was last sent to, or the live tiles,
    /// with the tiles of a hub page beside it; the system information panel and the shared
    /// progress bar frame it. Hubs, tiles and the panel are filled once the plug-ins are loaded.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MainWindow : Window
    {
        private const string SOLUTION_CENTER = "-solutioncenter";
        private const string UPDATES = "-updates";
        private const string SOLUTION_CENTER_HUB = "SOLUTION_CENTER_HUB";
        private const string UPDATE_SETTINGS_PLUGIN = "MiteVelUpdate";
        private const string OPEN_MANUAL = "-openmanualhtml";
        private const string MANUAL_VIEW = "VAIOManualView";
        private const string VIEW_MESSAGES = "viewmessages";

        private readonly NavigationManager _navigationManager;
        private readonly ILocalizationService _localizationService;
        private readonly ScrollViewer _liveTiles;
        private readonly Frame _content = new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden };
        private readonly StackPanel _hubItems = new StackPanel();
        private readonly ContentControl _systemInfo = new ContentControl();
        private readonly MenuItem _helpMenu = new MenuItem { Header = "Help" };
        private readonly Menu _menu = new Menu();

        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IHelpMenuItem, IHelpMenuMetadata>> _helpMenuItems = null;

        /// <summary>
        /// The optional Libraries\SystemInfoPanel.dll; created only after the plug-ins are loaded,
        /// as its view model needs their system information.
        /// </summary>
        [Import("SystemInfoPane", AllowDefault = true)]
        private Lazy<UIElement> _systemInfoPane = null;

        [ImportingConstructor]
        public MainWindow(LiveTilesViewModel liveTilesViewModel, NavigationManager navigationManager, IProgressData progressData, ILocalizationService localizationService)
        {
            _navigationManager = navigationManager;
            _localizationService = localizationService;
            Title = "PELVOVAN Care";
            Width = 1024;
            Height = 700;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            ItemsControl tiles = new ItemsControl { DataContext = liveTilesViewModel };
            tiles.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            FrameworkElementFactory tile = new FrameworkElementFactory(typeof(ContentPresenter));
            tile.SetBinding(ContentPresenter.ContentProperty, new Binding("Content"));
            tiles.ItemTemplate = new DataTemplate { VisualTree = tile };
            tiles.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("LiveTilesItems"));
            _liveTiles = new ScrollViewer { Content = tiles };
            // Plug-in pages (Page) can only be hosted by a window or a frame; the frame keeps no
            // history, the menus and the hub tiles lead back.
            _content.Navigated += (sender, e) => _content.RemoveBackEntry();
            _content.Navigate(_liveTiles);

            MenuItem home = new MenuItem { Header = "Home" };
            home.Click += (sender, e) => _navigationManager.NavigateTo(null);
            _menu.Items.Add(home);
            MenuItem settings = new MenuItem { Header = "Settings" };
            settings.Click += (sender, e) => ShowSettings(null);
            _menu.Items.Add(settings);
            MenuItem messages = new MenuItem { Header = GetText(null, MessageView.TITLE_KEY) };
            messages.Click += (sender, e) => ShowMessages();
            _menu.Items.Add(messages);
            _helpMenu.SubmenuOpened += (sender, e) => FillHelpMenu();
            // An empty menu item opens no submenu: a place holder stands in until it opens.
            _helpMenu.Items.Add(new Separator());
            _menu.Items.Add(_helpMenu);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(_menu, Dock.Top);
            root.Children.Add(_menu);
            UIElement progress = ProgressPanel(progressData);
            DockPanel.SetDock(progress, Dock.Bottom);
            root.Children.Add(progress);
            DockPanel.SetDock(_systemInfo, Dock.Right);
            root.Children.Add(_systemInfo);
            DockPanel.SetDock(_hubItems, Dock.Left);
            root.Children.Add(_hubItems);
            root.Children.Add(_content);
            Content = root;

            _navigationManager.PropertyChanged += OnNavigationChanged;
            CrossModuleCommunication<PluginLoadXME>.Subscribe(OnPluginsLoaded, DispatchThread.UIThread);
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.UIThread);
            CrossModuleCommunication<OpenManualXME>.Subscribe(OpenManual, DispatchThread.UIThread);
        }

        /// <summary>
        /// Binds the shared progress bar: shown while IsVisible, with its cancel button.
        /// </summary>
        private static UIElement ProgressPanel(IProgressData progressData)
        {
            StackPanel panel = new StackPanel { DataContext = progressData };
            panel.SetBinding(VisibilityProperty, new Binding("IsVisible") { Converter = new BooleanToVisibilityConverter() });
            panel.Children.Add(BoundText("ToolBranding"));
            panel.Children.Add(BoundText("Title"));
            panel.Children.Add(BoundText("Description"));
            ProgressBar bar = new ProgressBar { Height = 16, Maximum = 100 };
            bar.SetBinding(RangeBase.ValueProperty, new Binding("Progress"));
            bar.SetBinding(ProgressBar.IsIndeterminateProperty, new Binding("IsIndeterminateProgress"));
            panel.Children.Add(bar);
            Button cancel = new Button { Content = "Cancel", HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 80 };
            cancel.SetBinding(ButtonBase.CommandProperty, new Binding("CancelCommand"));
            cancel.SetBinding(IsEnabledProperty, new Binding("EnableCancelButton"));
            panel.Children.Add(cancel);
            return panel;
        }

        private static TextBlock BoundText(string path)
        {
            TextBlock text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, new Binding(path));
            return text;
        }

        /// <summary>
        /// Tasks may move the shell from any thread; the window follows on its own.
        /// </summary>
        private void OnNavigationChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.PropertyName == "CurrentView")
                    ShowCurrentView();
                else if (e.PropertyName == "ContentPanelSize")
                    ApplyContentPanelSize();
            }));
        }

        private void ShowCurrentView()
        {
            UIElement view = _navigationManager.CurrentView;
            _content.Navigate(view ?? _liveTiles);

            // The tiles are shared parts: each leaves its old button before it is shown again.
            foreach (Button old in _hubItems.Children)
                ((Panel)old.Content).Children.Clear();
            _hubItems.Children.Clear();
            FrameworkElement page = view as FrameworkElement;
            BaseHubViewModel hub = page == null ? null : page.DataContext as BaseHubViewModel;
            if (hub == null)
                return;

            foreach (Lazy<IHubItem, IHubItemMetadata> item in hub.HubItems)
            {
                Lazy<IHubItem, IHubItemMetadata> hubItem = item;
                UIElement visual = item.Value.GetHubItemVisual();
                if (visual == null)
                    continue;
                // The tile's title and text from its export, beside its own visual.
                string title = GetText(null, item.Metadata.HubItemTitleId);
                StackPanel tile = new StackPanel();
                tile.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold });
                tile.Children.Add(new TextBlock { Text = GetText(null, item.Metadata.HubItemTextId), TextWrapping = TextWrapping.Wrap });
                tile.Children.Add(visual);
                Button button = new Button { Content = tile, ToolTip = title };
                button.Click += (sender, e) => hubItem.Value.NavigateToContent();
                _hubItems.Children.Add(button);
            }
        }

        /// <summary>
        /// A task that runs another program makes the shell small while it runs, one that takes
        /// the screen makes it large; the saved size comes back with the page.
        /// </summary>
        private void ApplyContentPanelSize()
        {
            switch (_navigationManager.ContentPanelSize)
            {
                case ShellState.Small:
                    WindowState = WindowState.Minimized;
                    break;
                case ShellState.Maximized:
                    WindowState = WindowState.Maximized;
                    break;
                default:
                    WindowState = WindowState.Normal;
                    break;
            }
        }

        private void OnPluginsLoaded(PluginLoadXME xme)
        {
            if (!xme.InitializedEvent)
                return;

            int position = 1;
            foreach (Lazy<IPlugin, IPluginMetadata> hub in _navigationManager.GetHubPlugins().Values.OrderBy(h => h.Metadata.PluginOrder))
            {
                Lazy<IPlugin, IPluginMetadata> hubPlugin = hub;
                MenuItem hubItem = new MenuItem { Header = GetText(null, hub.Metadata.PluginId) };
                hubItem.Click += (sender, e) => _navigationManager.NavigateTo(hubPlugin.Value);
                _menu.Items.Insert(position++, hubItem);
            }

            // Optional like its catalog: a panel that cannot be made is logged and left out.
            try
            {
                if (_systemInfoPane != null)
                {
                    _systemInfo.Content = _systemInfoPane.Value;
                }
            }
            catch (Exception ex)
            {
                AppCore.ApplicationService.GetInstanceOf<ILogger>().Log("System information panel failed: " + ex.Message, Category.Error, Priority.High);
            }
        }

        private void FillHelpMenu()
        {
            _helpMenu.Items.Clear();
            foreach (Lazy<IHelpMenuItem, IHelpMenuMetadata> item in _helpMenuItems.OrderBy(i => i.Metadata.Order))
            {
                if (item.Metadata.MenuTextId == "-")
                {
                    _helpMenu.Items.Add(new Separator());
                    continue;
                }

                _helpMenu.Items.Add(new MenuItem
                {
                    Header = GetText(item.Metadata.PluginName, item.Metadata.MenuTextId),
                    Command = item.Value.HelpItemCommand,
                    IsEnabled = item.Value.IsEnabled
                });
            }
        }

        /// <summary>
        /// "-solutioncenter[;issueId]" opens the solution center on the issue; "-updates" opens the
        /// settings window on the update page; "ViewMessages" (the new-messages toast) opens the
        /// message page. The other switches belong to the plug-ins.
        /// </summary>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            if (xme.CommandLineParameters == null)
                return;

            foreach (string arg in xme.CommandLineParameters)
            {
                string[] parts = arg.Split(';');
                switch (parts[0].ToLowerInvariant())
                {
                    case SOLUTION_CENTER:
                        Dictionary<string, Lazy<IPlugin, IPluginMetadata>> hubs = _navigationManager.GetHubPlugins();
                        if (hubs.ContainsKey(SOLUTION_CENTER_HUB))
                        {
                            _navigationManager.NavigateTo(hubs[SOLUTION_CENTER_HUB].Value, parts.Length > 1 ? parts[1] : null);
                        }
                        break;
                    case UPDATES:
                        ShowSettings(UPDATE_SETTINGS_PLUGIN);
                        break;
                    case VIEW_MESSAGES:
                        ShowMessages();
                        break;
                }
            }
        }

        /// <summary>
        /// The contact part asks for the manual's html: the manual page shows it in the embedded
        /// browser.
        /// </summary>
        private void OpenManual(OpenManualXME xme)
        {
            if (xme.EventTarget != OPEN_MANUAL)
                return;

            IPlugin manual = AppCore.ApplicationService.GetInstanceOf<IPlugin, IPluginMetadata>(MANUAL_VIEW).Value;
            IWebBrowserControl browserPage = manual as IWebBrowserControl;
            if (browserPage != null)
                browserPage.URL = xme.HtmlFilePath;
            manual.SetData(null);
            manual.NavigateToView();
        }

        private void ShowMessages()
        {
            AppCore.ApplicationService.GetInstanceOf<MessageView>().NavigateToView();
        }

        private void ShowSettings(string pluginName)
        {
            ConfigWindow configWindow = new ConfigWindow(AppCore.ApplicationService.GetInstanceOf<ConfigViewModel>(), AppCore.ApplicationService.GetInstanceOf<ConfigDetailViewModel>());
            configWindow.ShowPage(pluginName);
        }

        /// <summary>
        /// The localized text of a key; the localization service answers "[key]" where no resource
        /// holds it.
        /// </summary>
        private string GetText(string pluginName, string key)
        {
            return _localizationService.GetLocalizedResource(pluginName, key).ToString();
        }
    }
}
