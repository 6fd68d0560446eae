/*
 * Looks up the composed extensions whose metadata names both a given host and a given extension
 * point.
 */
using System;
using WelbeLio.Plugins;

namespace WelbeLio.App
{
    public interface IPluginExtensionManager
    {
        Lazy<IPluginExtension, IPluginExtensionMetadata>[] GetExtensions(string extensionHost, string extensionPoint);
    }
}
