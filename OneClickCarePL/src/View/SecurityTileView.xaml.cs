/*
 * A live tile for security that MEF creates once and shares. Its imported SecurityTileViewModel
 * becomes the DataContext and is also exposed as the ILivePluginViewModel. Plugin passes on the
 * view model's lazy reference to the security content page, which the host can open without
 * creating it up front.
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
    ///     Interaction logic for SecurityTileView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [LivePluginExport("OCCSecurity", 30)]
    public partial class SecurityTileView : UserControl, ILivePlugin
    {
        private SecurityTileViewModel _viewModelInternal;

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="SecurityTileView" /> class.
        /// </summary>
        public SecurityTileView()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Private, but still set by MEF. The setter makes the view model the DataContext, so the
        /// tile's navigation command binds to it.
        /// </summary>
        [Import]
        private SecurityTileViewModel ViewModelInternal
        {
            get { return _viewModelInternal; }
            set
            {
                _viewModelInternal = value;
                DataContext = value;
            }
        }

        #region IPluginLiveTitle Members

        /// <summary>
        /// Returns the same instance that serves as the DataContext, typed as the interface the
        /// host expects.
        /// </summary>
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
        }

        /// <summary>
        /// Reading this before MEF has supplied the view model would fail, because the getter goes
        /// through _viewModelInternal.
        /// </summary>
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return _viewModelInternal.SecurityPlugin; }
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
