using System;
using System.Globalization;
using System.Management;
using Solution.Types.Logger;

namespace Solution.ServiceCore.Helpers
{
    /// <summary>
    ///     This class provides a method for acquiring the user context for the system.
    /// </summary>
    public static class UserContextHelper
    {
        private const string ComponentName = "PELVOVAN";//Note: NEVER CHANGE THIS VALUE! IT WILL LEAD TO MAYHEM AND DESTRUCTION!
        private static string _country;
        private static CultureInfo _cultureInfo;
        private static string _currentRegion;
        private static string _guid;
        private static string _language;
        private static TestableLocalizationSupport _localizationSupport;
        private static string _modelName;
        private static string _userContext;

        /// <summary>
        /// Gets the culture info.
        /// </summary>
        public static CultureInfo CultureInfo => 
            _cultureInfo ?? (_cultureInfo = new CultureInfo(LocalizationSupport.GetCurrentCultureName(), false));

        /// <summary>
        /// Gets the country.
        /// </summary>
        public static string Country
        {
            get
            {
                if (_country == null)
                {
                    _country = GetCountry(CultureInfo);
                }
                return _country;
            }
        }

        /// <summary>
        /// The two-letter region of the culture; a culture without a region, such as a neutral
        /// or custom one, gives the current region's.
        /// </summary>
        public static string GetCountry(CultureInfo culture)
        {
            try
            {
                return new RegionInfo(culture.Name).TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
        }

        /// <summary>
        /// Gets the name of the model.
        /// </summary>
        public static string ModelName
        {
            get { return _modelName ?? (_modelName = GetModelNameFromWmi()); }
        }

        /// <summary>
        /// Gets the GUID.
        /// </summary>
        public static string Guid => _guid ?? (_guid = RegistryHelper.ReadMetricsGuid());

        /// <summary>
        /// Gets the current region.
        /// </summary>
        public static string CurrentRegion => _currentRegion ?? (_currentRegion = LocalizationSupport.GetCurrentRegion());

        private static TestableLocalizationSupport LocalizationSupport => _localizationSupport ?? (_localizationSupport = new TestableLocalizationSupport());

        /// <summary>
        /// Gets the user context.
        /// </summary>
        public static string UserContext
        {
            get
            {
                // Generate the user context if it has not been already done...
                // Assumes that no asynchronous access takes place...
                // Which seems to be true...
                return _userContext ?? (_userContext = GetUserContext());
            }
        }

        public static void InitializeFile()
        {
            if (System.IO.File.Exists(ConfigHelper.UserContextFullPath)) return;
            UserContextFileHelper.WriteContext(UserContext);
        }
        
        /// <summary>
        ///     Gets the language.
        /// </summary>
        public static string Language
        {
            get
            {
                if (_language == null)
                {
                    _language = LocalizationSupport.GetCurrentCultureName();
                    if (!_language.StartsWith("zh"))
                    {
                        _language = CultureInfo.TwoLetterISOLanguageName;
                    }
                    _language = _language.ToLowerInvariant();
                }
                return _language;
            }
        }
        
        /// <summary>
        /// Gets the user context.
        /// </summary>
        /// <returns>System.String.</returns>
        private static string GetUserContext()
        {
            var builder = new TurtleBuilder();
            builder.BeginEntry(TurtleEntry.Component, ComponentName);
            builder.AddComponent(TurtleComponent.ModelId, ModelName, true);
            builder.AddComponent(TurtleComponent.Guid, Guid, true);
            builder.AddRegion(CurrentRegion);
            builder.AddComponent(TurtleComponent.Language, Language, true);
            builder.AddComponent(TurtleComponent.Country, Country, true);
            builder.EndEntry();
            return builder.ToString();
        }

        private static string GetModelNameFromWmi()
        {
            var modelName = string.Empty;
            try
            {
                var mc = new ManagementClass("Win32_ComputerSystem");
                var moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    modelName = mo["Model"].ToString().Trim();
                }
            }
            catch (Exception ex)
            {
                LoggerEx.Instance.ErrorException("Unable to retrieve model name from WMI", ex);
            }
            return modelName;
        }
    }
}
