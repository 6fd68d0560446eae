using System.Windows;

namespace MiteVel.Common.Framework
{
    /// <summary>
    /// Keeps the application's colour resources in step with the Windows high-contrast setting:
    /// with high contrast on, the suite's brush keys map to the system colours.
    /// </summary>
    public static class LoadResources
    {
        public enum Mode
        {
            Create
        }

        private static ResourceDictionary _highContrast;

        public static void LoadNormalOrHighContrastResources(Mode mode)
        {
            Application application = Application.Current;
            if (application == null)
                return;

            if (_highContrast != null)
            {
                application.Resources.MergedDictionaries.Remove(_highContrast);
                _highContrast = null;
            }

            if (SystemParameters.HighContrast)
            {
                _highContrast = new ResourceDictionary();
                _highContrast["BackgroundBrush"] = SystemColors.WindowBrush;
                _highContrast["ForegroundBrush"] = SystemColors.WindowTextBrush;
                _highContrast["HighlightBrush"] = SystemColors.HighlightBrush;
                _highContrast["HighlightTextBrush"] = SystemColors.HighlightTextBrush;
                application.Resources.MergedDictionaries.Add(_highContrast);
            }
        }
    }
}
