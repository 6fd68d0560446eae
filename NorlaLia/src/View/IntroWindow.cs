using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace NorlaLia.View
{
    /// <summary>
    /// The introduction shown at the first start of the shell for the user; closing it records
    /// that it was shown (IntroShown under the user's key), so it is not shown again.
    /// </summary>
    public class IntroWindow : Window
    {
        private const string USER_KEY = @"Software\Sony Corporation\PELVOVAN Care";
        private const string INTRO_SHOWN = "IntroShown";

        public IntroWindow()
        {
            Title = "PELVOVAN Care";
            Width = 640;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Button close = new Button { Content = "OK", MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(8) };
            close.Click += (sender, e) => Close();
            Content = close;
            Closed += (sender, e) => MarkShown();
        }

        public static bool CanShowIntroWinodw()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(USER_KEY, false))
            {
                return key == null || key.GetValue(INTRO_SHOWN) == null;
            }
        }

        private static void MarkShown()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(USER_KEY))
                {
                    key.SetValue(INTRO_SHOWN, "1");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
