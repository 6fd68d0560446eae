/*
 * Every public lookup goes through the private GetLocalizedResource that takes a culture. That
 * method picks two ResourceManagers by scope and asks each of them through GetObject, while
 * GetResourceManager finds and caches the managers under one lock. Single-culture lookups use the
 * culture stored by SetUICulture. GetAllLocalizedResource instead walks the culture folders that
 * LocalizationSupport finds installed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace WelbeLio.Localization
{
    /// <summary>
    /// Resource lookup over the host's resources (plug-in name null or empty) and each plug-in's
    /// resources: the ones assigned, else the "&lt;plug-in name&gt;.Properties.Resources" of a loaded
    /// assembly. With LocalizationScope.Plugin a named lookup tries the plug-in first and then the
    /// host; with LocalizationScope.Host the other way round. A key that no resources hold answers
    /// "[key]", the form the callers test for and fall back to.
    /// </summary>
    [Export(typeof(ILocalizationService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LocalizationService : ILocalizationService
    {
        /// <summary>
        /// Guards only _resourceManagers; the resource reads themselves run outside the lock.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Keys ignore case, so "Tools" and "tools" share one entry. The host's manager sits under
        /// the empty key and exists only once it has been assigned; it is never discovered.
        /// </summary>
        private readonly Dictionary<string, ResourceManager> _resourceManagers = new Dictionary<string, ResourceManager>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts as the UI culture of the thread that created the shared instance. Single-culture
        /// lookups use this field, not the calling thread's culture.
        /// </summary>
        private CultureInfo _uiCulture = CultureInfo.CurrentUICulture;

        public string UICulture
        {
            get { return _uiCulture.Name; }
        }

        public LocalizationScope LocalizationScope { get; set; }

        /// <summary>
        /// Also sets the default for new threads and for the calling thread. LocalizationSupport
        /// reads CultureInfo.CurrentUICulture, so on those threads it then resolves its language
        /// folder from this culture.
        /// </summary>
        public void SetUICulture(CultureInfo culture)
        {
            _uiCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        public void AssignResourcesForPlugin(string pluginName, ResourceManager resourceManager)
        {
            lock (_lockObject)
            {
                // A null name is stored as the host. A later assignment replaces an earlier or
                // discovered manager for the same name.
                _resourceManagers[pluginName ?? string.Empty] = resourceManager;
            }
        }

        public object GetLocalizedResource(string pluginName, string key)
        {
            // A key missing from both managers gives a string, never null: for example, key
            // "Title" gives "[Title]".
            return GetLocalizedResource(pluginName, key, _uiCulture) ?? string.Format("[{0}]", key);
        }

        public T GetLocalizedResource<T>(string pluginName, string key)
        {
            var value = GetLocalizedResource(pluginName, key);
            // A value of another type yields default(T). For a missing key the "[key]" string
            // comes back when T is string, but null comes back for any other reference type.
            return value is T ? (T)value : default(T);
        }

        public string[] GetAllLocalizedResource(string pluginName, string key)
        {
            // Culture folder names across all regions, with a culture that appears under several
            // regions (say en-US under both US and EU) taken once.
            var cultures = LocalizationSupport.GetInstalledRegions()
                .SelectMany(r => r.Value)
                .Distinct(StringComparer.OrdinalIgnoreCase);

            var values = new List<string>();
            foreach (var cultureName in cultures)
            {
                CultureInfo culture;
                // A folder name that is not a valid culture is skipped instead of failing the
                // whole list.
                try
                {
                    culture = new CultureInfo(cultureName);
                }
                catch (CultureNotFoundException)
                {
                    continue;
                }

                // Non-string resources are dropped, and a missing key adds nothing, so the result
                // can be empty rather than holding "[key]". Equal texts from several cultures,
                // such as a shared neutral fallback, appear once.
                var value = GetLocalizedResource(pluginName, key, culture) as string;
                if (value != null && !values.Contains(value))
                    values.Add(value);
            }

            return values.ToArray();
        }

        private object GetLocalizedResource(string pluginName, string key, CultureInfo culture)
        {
            var host = GetResourceManager(string.Empty);
            if (string.IsNullOrEmpty(pluginName))
                return GetObject(host, key, culture);

            var plugin = GetResourceManager(pluginName);
            // LocalizationScope.Plugin is the property's default value, so the plug-in is asked
            // first unless Host has been set.
            var first = LocalizationScope == LocalizationScope.Host ? host : plugin;
            var second = LocalizationScope == LocalizationScope.Host ? plugin : host;

            // Either manager may be null because it was never assigned or never found; GetObject
            // then answers null and the other manager is tried.
            return GetObject(first, key, culture) ?? GetObject(second, key, culture);
        }

        private ResourceManager GetResourceManager(string pluginName)
        {
            lock (_lockObject)
            {
                ResourceManager resourceManager;
                if (_resourceManagers.TryGetValue(pluginName, out resourceManager))
                    return resourceManager;

                // The host is never looked up in assemblies, so without an assignment it has no
                // resources.
                if (pluginName.Length == 0)
                    return null;

                // Example: plug-in "Tools" looks for the embedded resource
                // "Tools.Properties.Resources.resources" and takes the first loaded non-dynamic
                // assembly, in GetAssemblies order, that has it.
                var baseName = pluginName + ".Properties.Resources";
                var assembly = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .FirstOrDefault(a => HasResource(a, baseName + ".resources"));
                // A miss is not cached, so a later call can still find an assembly that has been
                // loaded in the meantime.
                if (assembly == null)
                    return null;

                resourceManager = new ResourceManager(baseName, assembly);
                _resourceManagers[pluginName] = resourceManager;
                return resourceManager;
            }
        }

        private static bool HasResource(Assembly assembly, string resourceName)
        {
            try
            {
                // An assembly that cannot list its resources counts as not having them.
                return assembly.GetManifestResourceNames().Contains(resourceName);
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }

        private static object GetObject(ResourceManager resourceManager, string key, CultureInfo culture)
        {
            if (resourceManager == null || key == null)
                return null;

            try
            {
                // ResourceManager falls back from the culture to its parents and then to the
                // neutral resources. It throws when even the neutral resources are missing, which
                // here just means not found.
                return resourceManager.GetObject(key, culture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}
