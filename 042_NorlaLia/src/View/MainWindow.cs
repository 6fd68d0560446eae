using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NorlaLia.ViewModel;

namespace NorlaLia.View
{
    /// <summary>
    /// The shell window: the hub's live tiles, refreshed whenever the window is activated.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MainWindow : Window
    {
        private readonly LiveTilesViewModel _liveTilesViewModel;

        [ImportingConstructor]
        public MainWindow(LiveTilesViewModel liveTilesViewModel)
        {
            _liveTilesViewModel = liveTilesViewModel;
            Title = "PELVOVAN Care";
            Width = 1024;
            Height = 700;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            DataContext = liveTilesViewModel;

            ItemsControl tiles = new ItemsControl();
            tiles.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            FrameworkElementFactory tile = new FrameworkElementFactory(typeof(ContentPresenter));
            tile.SetBinding(ContentPresenter.ContentProperty, new Binding("Content"));
            tiles.ItemTemplate = new DataTemplate { VisualTree = tile };
            tiles.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("LiveTilesItems"));
            Content = new ScrollViewer { Content = tiles };

            Activated += (sender, e) => _liveTilesViewModel.RefreshLiveTiles();
        }
    }
}
