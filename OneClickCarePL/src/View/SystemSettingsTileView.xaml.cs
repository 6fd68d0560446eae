/*
 * A live tile for system settings that MEF creates once and shares, and that is also exported on
 * its own. Its imported SystemSettingsViewModel becomes the DataContext and is also exposed as the
 * ILivePluginViewModel. Plugin passes on the view model's lazy reference to the system content
 * page. Refresh runs the shutdown-time optimization through the shared OCCViewModel.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using OneClickCareAPI;
using OneClickCarePL.ViewModel;
using WelbeLio.Plugins;

namespace OneClickCarePL.View
{
    /// <summary>
    ///     Interaction logic for SystemSettingsView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [LivePluginExport(Key = LivePluginNames.System, Priority = 10)]
    [ExcludeFromCodeCoverage]
    public partial class SystemSettingsTileView : UserControl, ILivePlugin
    {
        private SystemSettingsViewModel _viewModelInternal;

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="SystemSettingsTileView" /> class.
        /// </summary>
        public SystemSettingsTileView()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Private, but still set by MEF. The setter makes the view model the DataContext so the
        /// tile's navigation command binds to it.
        /// </summary>
        [Import]
        private SystemSettingsViewModel ViewModelInternal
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
        /// The same instance that backs the bindings, handed to the host through the interface.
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
            // Runs the OptimizeSystemShutdownTime fix type through the OCCViewModel held by the
            // tile view model.
            ViewModelInternal.OneClickCare.ExecuteOCC(FixType.OptimizeSystemShutdownTime);
        }

        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            // Reading this before MEF has supplied the view model would fail, because the getter
            // goes through _viewModelInternal.
            get { return _viewModelInternal.SystemPlugin; }
        }

        #endregion
    }
}
