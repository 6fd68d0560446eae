using System.ComponentModel.Composition;
using System.Windows;
using WelbeLio.BaseClasses;
using WelbeLio.Plugins;

namespace NorlaLia.Core
{
    /// <summary>
    /// The shell's page navigation: CurrentView is the view of the plug-in last navigated to, which
    /// the main window shows in its content area (none shows the live tiles). ContentPanelSize is
    /// the size a running task asks of the shell; the main window applies it to itself.
    /// </summary>
    [Export]
    [Export(typeof(INavigationManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NavigationManager : BaseViewModel, INavigationManager
    {
        private IPlugin _currentPlugin;
        private UIElement _currentView;
        private ShellState _contentPanelSize = ShellState.Normal;
        private IPlugin _savedPlugin;
        private ShellState _savedPanelSize = ShellState.Normal;

        public UIElement CurrentView
        {
            get { return _currentView; }
            private set { Set("CurrentView", ref _currentView, value); }
        }

        public ShellState ContentPanelSize
        {
            get { return _contentPanelSize; }
            private set { Set("ContentPanelSize", ref _contentPanelSize, value); }
        }

        /// <summary>
        /// The parameter, when given, is handed to the plug-in before its view is shown. Anything
        /// that is not a plug-in, null included, goes back to the live tiles.
        /// </summary>
        public void NavigateTo(object plugin, object navigationParameter = null)
        {
            _currentPlugin = plugin as IPlugin;
            if (_currentPlugin != null && navigationParameter != null)
            {
                _currentPlugin.SetData(navigationParameter);
            }
            CurrentView = _currentPlugin == null ? null : _currentPlugin.GetUIView();
        }

        public void SaveCurrentPluginState()
        {
            _savedPlugin = _currentPlugin;
            _savedPanelSize = ContentPanelSize;
        }

        public void RestorePluginState()
        {
            SetContentPanelSize(_savedPanelSize);
            NavigateTo(_savedPlugin);
        }

        public void SetContentPanelSize(ShellState state)
        {
            ContentPanelSize = state;
        }
    }
}
