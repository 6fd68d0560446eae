using System.Configuration;

#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.Utility
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.Utility
#else
namespace PELVOVANTmToolkit.Utility
#endif
{
    /// <summary>
    /// Reads settings from the appSettings of the host's .exe.config.
    /// </summary>
    public class ParseConfig
    {
        /// <summary>
        /// The setting as milliseconds; defaultValue when it is missing, not a number or not
        /// positive.
        /// </summary>
        public int GetConfigInterval(string key, int defaultValue)
        {
            int interval;
            try
            {
                string value = ConfigurationManager.AppSettings[key];
                if (int.TryParse(value, out interval) && interval > 0)
                    return interval;
            }
            catch (ConfigurationErrorsException)
            {
            }
            return defaultValue;
        }
    }
}
