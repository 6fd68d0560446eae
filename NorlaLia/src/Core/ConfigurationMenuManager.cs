/*
 * Fills a caller's settings menu collection from the imported settings pages. The collection is
 * emptied, then one ConfigMenuMember per page is added in ascending Order, with ties keeping
 * import order. Each entry's title is the page's localized menu text, and each entry carries the
 * page's Lazy, so the page itself is not created here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using WelbeLio.Configuration;
using WelbeLio.Localization;
using NorlaLia.Model;

namespace NorlaLia.Core
{
    /// <summary>
    /// Builds the settings menu from the exported settings pages, ordered by their Order; the
    /// title is the page's localized menu text.
    /// </summary>
    [Export]
    public class ConfigurationMenuManager
    {
        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IConfig, IConfigMetadata>> _configs = null;

        [Import(AllowDefault = true)]
        private ILocalizationService _localizationService = null;

        public void SetMenuItems(ref ObservableCollection<ConfigMenuMember> menuItems)
        {
            // Clearing first makes repeated calls rebuild the menu instead of appending duplicate
            // entries.
            menuItems.Clear();
            foreach (Lazy<IConfig, IConfigMetadata> config in _configs.OrderBy(c => c.Metadata.Order))
            {
                menuItems.Add(new ConfigMenuMember(GetTitle(config.Metadata), config));
            }
        }

        private string GetTitle(IConfigMetadata metadata)
        {
            // With no localization service imported, or a null answer for PluginName and
            // MenuTextId, the title falls back to the MenuTextId itself.
            object title = _localizationService == null ? null : _localizationService.GetLocalizedResource(metadata.PluginName, metadata.MenuTextId);
            return title == null ? metadata.MenuTextId : title.ToString();
        }
    }
}
