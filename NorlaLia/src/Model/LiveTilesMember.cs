/*
 * Wraps one imported live tile for display. Content and Refresh both go through the Lazy's Value,
 * so whichever runs first creates the tile, and both then use that same instance.
 */
using System;
using WelbeLio.Plugins;

namespace NorlaLia.Model
{
    /// <summary>
    /// One live tile of the hub page.
    /// </summary>
    public class LiveTilesMember
    {
        public LiveTilesMember(Lazy<ILivePlugin, ILivePluginMetadata> tile)
        {
            Tile = tile;
        }

        public Lazy<ILivePlugin, ILivePluginMetadata> Tile { get; private set; }

        public object Content
        {
            get { return Tile.Value; }
        }

        public void Refresh()
        {
            Tile.Value.Refresh();
        }
    }
}
