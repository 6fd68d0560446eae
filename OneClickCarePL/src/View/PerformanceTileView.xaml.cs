/*
 * A live tile for system performance that MEF creates once and shares. Its imported
 * PerformanceTileViewModel becomes the DataContext and is also exposed as the
 * ILivePluginViewModel. Plugin passes on that view model's lazy reference to the performance
 * content page. Refresh asks the view model's OCCViewModel to run the performance fix.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using OneClickCareAPI;
using OneClickCarePL.ViewModel;
using WelbeLio.Plugins;

namespace OneClickCarePL.View
{
    /// <summary>
    ///     Interaction logic for PerformanceTileView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [LivePluginExport("OCCPerformance", 20)]
    public partial class PerformanceTileView : UserControl, ILivePlugin
    {
        private PerformanceTileViewModel _viewModelInternal;

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="PerformanceTileView" /> class.
        /// </summary>
        public PerformanceTileView()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Private, but still set by MEF. The setter makes the view model the DataContext so the
        /// tile's bindings and its navigation command resolve against it.
        /// </summary>
        [Import]
        private PerformanceTileViewModel ViewModelInternal
        {
            get { return _viewModelInternal; }
            set
            {
                _viewModelInternal = value;
                DataContext = _viewModelInternal;
            }
        }

        #region IPluginLiveTitle Members

        public ILivePluginViewModel ViewModel
        {
            get { return _viewModelInternal; }
        }

        public UIElement LiveTile
        {
            get { return this; }
        }

        public void Refresh()
        {
            // Goes through the OCCViewModel held by the tile view model and runs the
            // FixSystemPerformance fix type.
            ViewModelInternal.OneClickCare.ExecuteOCC(FixType.FixSystemPerformance);
        }

        /// <summary>
        /// Handing back the lazy reference lets the host reach the content page without creating it
        /// until Value is read.
        /// </summary>
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return _viewModelInternal.PerformancePlugin; }
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
