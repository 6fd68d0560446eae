#region Using Directives
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.PubSub;
using NorlaLia.Core;
using NorlaLia.Model;
#endregion

namespace NorlaLia.ViewModel
{
    [Export]
    public class LiveTilesViewModel : BaseViewModel
    {
        #region Constructors

        [ImportingConstructor]
        public LiveTilesViewModel(UIHierarchyLiveTilesManager liveTilesManager)
        {
            // The manager fills the collection through ref. A readonly field can be passed by ref
            // only in a constructor.
            _liveTilesItems = new ObservableCollection<LiveTilesMember>();
            liveTilesManager.SetLiveTilesMemberCollection(ref _liveTilesItems);

            // The shell is created before the plug-ins load, so the tiles are taken again, and
            // refreshed once, when loading is over.
            _liveTilesManager = liveTilesManager;
            CrossModuleCommunication<PluginLoadXME>.Subscribe(OnPluginsLoaded, DispatchThread.UIThread);
        }

        #endregion

        #region Properties
        private readonly UIHierarchyLiveTilesManager _liveTilesManager;
        private readonly ObservableCollection<LiveTilesMember> _liveTilesItems;
        public ObservableCollection<LiveTilesMember> LiveTilesItems
        {
            get { return _liveTilesItems; }
        }
        #endregion

        /// <summary>
        /// Members refresh in collection order. If a Refresh changes the collection, the
        /// enumeration throws InvalidOperationException.
        /// </summary>
        public void RefreshLiveTiles()
        {
            foreach (LiveTilesMember memb in LiveTilesItems)
            {
                memb.Refresh();
            }
        }

        private void OnPluginsLoaded(PluginLoadXME xme)
        {
            if (!xme.InitializedEvent)
                return;

            // The manager clears and fills the collection it is given; the bound one is passed.
            ObservableCollection<LiveTilesMember> liveTiles = _liveTilesItems;
            _liveTilesManager.SetLiveTilesMemberCollection(ref liveTiles);
            RefreshLiveTiles();
        }
    }
}
