/*
 * Gives the shell access to its resource strings. The ResourceManager for
 * NorlaLia.Properties.Resources in this assembly is created on first read and reused on every
 * later read.
 */
using System.Resources;

namespace NorlaLia.Properties
{
    /// <summary>
    /// The shell's own strings (Resources.resx).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("NorlaLia.Properties.Resources", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }
    }
}
