using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TerraPL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Plugins;

namespace TerraPL.View
{
    /// <summary>
    /// The solution center hub page: the problem-and-solution view that fits the screen
    /// (TerraActiveWindow) beside the quick links (ActiveWindow) of its TerraViewModel. Exported in
    /// the hub form under the view model's hub name, so the shell lists it with the hubs.
    /// </summary>
    [PluginExport(TerraView.HUB_NAME, null, PluginType.Page, "SolutionCenter", 0, TerraView.HUB_NAME)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TerraView : UserControl, IPlugin
    {
        private const string HUB_NAME = "SOLUTION_CENTER_HUB";

        private readonly TerraViewModel _viewModel;
        private readonly INavigationManager _navigationManager;

        [ImportingConstructor]
        public TerraView(TerraViewModel viewModel, INavigationManager navigationManager)
        {
            _viewModel = viewModel;
            _navigationManager = navigationManager;
            DataContext = viewModel;

            ContentControl quickLinks = new ContentControl();
            quickLinks.SetBinding(ContentProperty, new Binding("ActiveWindow"));
            DockPanel.SetDock(quickLinks, Dock.Right);
            ContentControl problemsAndSolutions = new ContentControl();
            problemsAndSolutions.SetBinding(ContentProperty, new Binding("TerraActiveWindow"));
            DockPanel page = new DockPanel();
            page.Children.Add(quickLinks);
            page.Children.Add(problemsAndSolutions);
            Content = page;
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return _viewModel.HubName;
        }

        public NavItem GetParent()
        {
            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
        }

        /// <summary>
        /// The data is the id of an issue to highlight (the shell's "-solutioncenter;issueId").
        /// </summary>
        public void SetData(object data)
        {
            string issueId = data as string;
            if (!string.IsNullOrEmpty(issueId))
            {
                _viewModel.SetHightLightIssue(issueId);
            }
        }

        public void NavigateToView()
        {
            _navigationManager.NavigateTo(this);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Normal; }
        }

        public string HubKey
        {
            get { return HUB_NAME; }
        }
    }
}
