/*
 * Rebuilds the caller's tile collection from the imported live tiles. The collection is cleared,
 * then one LiveTilesMember per tile is added in ascending Priority, with ties keeping import
 * order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using WelbeLio.Plugins;
using NorlaLia.Model;

namespace NorlaLia.Core
{
    /// <summary>
    /// Builds the hub's live tiles from the exported tiles, ordered by priority.
    /// </summary>
    [Export]
    public class UIHierarchyLiveTilesManager
    {
        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<ILivePlugin, ILivePluginMetadata>> _liveTiles = null;

        public void SetLiveTilesMemberCollection(ref ObservableCollection<LiveTilesMember> liveTiles)
        {
            liveTiles.Clear();
            foreach (Lazy<ILivePlugin, ILivePluginMetadata> tile in _liveTiles.OrderBy(t => t.Metadata.Priority))
            {
                // Only the Lazy is handed over, so the tile is not created here but when the
                // member first reads its Value.
                liveTiles.Add(new LiveTilesMember(tile));
            }
        }
    }
}
