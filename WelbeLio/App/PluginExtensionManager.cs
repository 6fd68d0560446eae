/*
 * Filters the extensions MEF composed into this shared part by exact, case-sensitive host and
 * point names, and hands each caller a new array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using WelbeLio.Plugins;

namespace WelbeLio.App
{
    /// <summary>
    /// Hands out the composed extensions whose metadata names the given host and point.
    /// </summary>
    [Export(typeof(IPluginExtensionManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PluginExtensionManager : IPluginExtensionManager
    {
        /// <summary>
        /// Filled by MEF. Recomposition may replace the sequence when catalogs change, and it stays
        /// null while the part is uncomposed.
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IPluginExtension, IPluginExtensionMetadata>> _extensions = null;

        public Lazy<IPluginExtension, IPluginExtensionMetadata>[] GetExtensions(string extensionHost, string extensionPoint)
        {
            // Returns an empty array rather than null, so callers can iterate the result without a
            // check.
            if (_extensions == null)
                return new Lazy<IPluginExtension, IPluginExtensionMetadata>[0];

            return _extensions
                .Where(e => e.Metadata.ExtensionHost == extensionHost && e.Metadata.ExtensionPoint == extensionPoint)
                .ToArray();
        }
    }
}
