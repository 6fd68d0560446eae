/*
 * Hosts the program optimizer page as a shared navigation plugin that, unlike its siblings, reacts
 * to navigation data and to refresh requests from its view model. When the container sets the
 * imported view model, the setter both binds it and subscribes to RefreshCommandsRequested. Each
 * request then makes WPF re-query command CanExecute state through the page's dispatcher. SetData
 * starts AnalyzeAllDrives on every navigation that finds no run in progress.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using PremiumToolsPL.ViewModel;
using MiteVel;
using WelbeLio;
using static WelbeLio.App.AppCore;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using MiteVel.Common.Controls;

namespace PremiumToolsPL.View
{
    /// <summary>
    /// Interaction logic for ProgramOptimizerView.xaml
    /// </summary>
    [PluginExport("ProgramOptimizerView", "02.00_MenuItem_8", "08.53_NavBar_A", PluginType.Primary, "PremiumTools", 10, "PremiumTools")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ProgramOptimizerView : IPlugin
    {
        [ImportingConstructor]
        public ProgramOptimizerView(ILocalizationService localizationService)
        {
            InitializeComponent();

            // Applies the current culture to the page's Language when the support service is
            // present, in the same way as the memory view.
            var localizationSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
            if (localizationSupport != null)
                Language = XmlLanguage.GetLanguage(localizationSupport.GetCurrentCultureName());
        }

        #region MEF import members

        [Import]
        private ILocalizationService _localizationService;

        [Import]
        private INavigationManager _navigationManager;

        /// <summary>
        /// Setter for the view model
        /// </summary>
        [Import]
        private ProgramOptimizerViewModel ViewModel
        {
            set
            {
                // DataContext is set before subscribing, so a request raised right away already
                // finds the page bound. Nothing here removes the handler, so it stays subscribed
                // for the life of this shared instance.
                DataContext = value;
                value.RefreshCommandsRequested += OnRefreshCommandsRequested;
            }
        }

        #endregion

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        #region IPlugin

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("", "08.53_NavBar_A");
        }

        public NavItem GetParent()
        {
            if (_parentPlugin == null)
                return null;

            return new NavItem
                       {
                           ViewTitle = _parentPlugin.Value.GetTitle(),
                           Parent = null,
                           ParentPlugin = _parentPlugin
                       };
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        public void SetData(object data)
        {
            // Both casts assume DataContext holds a ProgramOptimizerViewModel, and a null context
            // throws. Example: navigating while a run is going leaves that run untouched, while
            // navigating again after it ends starts a fresh analysis.
            if (!((ProgramOptimizerViewModel)DataContext).IsRunning)
            {
                ((ProgramOptimizerViewModel)DataContext).AnalyzeAllDrives();
            }
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }

        public ShellState RequestedSize => ShellState.Medium;
        public string HubKey => "02.00_MenuItem_8";

        public string HelpFilePath => "";

        public int HelpFileIndex => 60402;

        public bool SwitchPluginOnCreateBreadcrumb => true;

        #endregion

        private void OnRefreshCommandsRequested(object sender, EventArgs e)
        {
            // Invoke runs the requery synchronously through this view's dispatcher, so it reaches
            // the UI thread rather than whatever thread raised the event. The raiser blocks until
            // the requery finishes.
            Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
        }
    }
}
