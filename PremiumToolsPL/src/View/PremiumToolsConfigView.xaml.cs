/*
 * Supplies the settings page where an email address and a registration key are entered, and keeps
 * each empty field filled with gray italic localized placeholder text. The constructor loads both
 * placeholder strings. Each render pass then fetches the view model and progress data from the
 * application service and picks watermark or normal styling depending on whether Email or Key is
 * empty. Focus handlers swap the placeholder out and back in as the user enters and leaves a box,
 * and Cancel restores both placeholders.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PremiumToolsPL.ViewModel;
using static WelbeLio.App.AppCore;
using WelbeLio.BaseClasses;
using WelbeLio.Configuration;
using WelbeLio.Localization;
using WelbeLio.ProgressBar;
using WelbeLio;

namespace PremiumToolsPL.View
{
    /// <summary>
    /// Interaction logic for PremiumToolsConfigView.xaml
    /// </summary>
    [ConfigExport("01.5.10_SubMenuOption_1", "01.5.10_SubMenuOption_1", "PremiumToolsPL", 90, "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class PremiumToolsConfigView : IConfig
    {
        #region Overrides

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Stays false only when the view model lookup succeeds. If GetInstanceOf throws, the
            // exception is swallowed and this render pass changes neither the styling nor the
            // progress reference.
            var isWatermarkStyleKey = false;
            try
            {
                ViewModel = ApplicationService.GetInstanceOf<PremiumToolsConfigViewModel>();
            }
            catch
            {
                isWatermarkStyleKey = true;
            }

            if (!isWatermarkStyleKey)
            {
                // Captured here so SaveConfigView and Cancel can hide the progress indicator.
                // Before the first successful render it is null, and those calls skip it.
                _progress = ApplicationService.GetInstanceOf<IProgressData>();

                // Example: with Email filled and Key empty, SetWatermarkStyle runs and replaces
                // both values with their placeholders, not just the empty one.
                if (string.IsNullOrEmpty(ViewModel.Email) || string.IsNullOrEmpty(ViewModel.Key))
                    SetWatermarkStyle();
                else
                    SetNormalStyle();
            }
        }

        #endregion


        /// <summary>
        /// Gets or sets the view model
        /// </summary>
        private PremiumToolsConfigViewModel ViewModel
        {
            // Casts DataContext, so any other object type there makes this getter throw. A null
            // context yields null.
            get => (PremiumToolsConfigViewModel)DataContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Initializes a new instance of the PremiumToolsConfigView class.
        /// </summary>
        public PremiumToolsConfigView()
        {
            InitializeComponent();
            // The placeholder strings are read once here and never change afterwards; the focus
            // handlers and SetNormalStyle recognise placeholder text by comparing against them.
            var localizationService = ApplicationService.GetInstanceOf<ILocalizationService>();
            _emailWatermark = (string)localizationService.GetLocalizedResource("", "01.5.10_EmailAddress_6a");
            _registrationKeyWatermark = (string)localizationService.GetLocalizedResource("", "01.5.10_LicenseKey_6b");
        }

        #region IConfig

        public UIElement GetConfigView()
        {
            // Returns null when IsWin10orLaterSystem reports true, so no page is offered on those
            // systems. Otherwise the view itself is the page.
            return MiteVel.Utilities.VCUtilities.VCCommonFunc.Instance.IsWin10orLaterSystem() ? null : this;
        }

        public Window ParentWindow { get; set; }

        public void SaveConfigView(Window configurationWindow)
        {
            // Only the progress indicator is hidden; this method writes nothing.
            if (_progress != null)
                _progress.IsVisible = false;
        }

        public void RestoreConfigView()
        {
        }

        public void Cancel()
        {
            // Both boxes get their placeholders directly. SetWatermarkStyle then writes the same
            // values into the view model and applies the gray italic look, and it skips both steps
            // when DataContext is null.
            KeyTextBox.Text = _registrationKeyWatermark;
            EmailTextBox.Text = _emailWatermark;
            SetWatermarkStyle();
            if (_progress != null)
                _progress.IsVisible = false;
        }

        public string HelpFilePath => null;

        public int HelpFileIndex => 10213;

        public bool RequiresAdminPrivileges => true;
        #endregion

        #region watermarks

        private readonly string _emailWatermark, _registrationKeyWatermark;
        private IProgressData _progress;

        /// <summary>
        /// Overwrites both view model values with their placeholders and grays both boxes. Nothing
        /// happens when DataContext is null.
        /// </summary>
        private void SetWatermarkStyle()
        {
            if (ViewModel != null)
            {
                ViewModel.Email = _emailWatermark;
                EmailTextBox.FontStyle = FontStyles.Italic;
                EmailTextBox.Foreground = new SolidColorBrush(Colors.LightSlateGray);

                ViewModel.Key = _registrationKeyWatermark;
                KeyTextBox.FontStyle = FontStyles.Italic;
                KeyTextBox.Foreground = new SolidColorBrush(Colors.LightSlateGray);
            }
        }

        private void SetNormalStyle()
        {
            // A box still showing its placeholder keeps the gray italic look; only real content is
            // switched to the normal style.
            if (EmailTextBox.Text != _emailWatermark)
                ResetEmailTextBoxToNormalStyle();
            if (KeyTextBox.Text != _registrationKeyWatermark)
                ResetKeyTextBoxToNormalStyle();
        }

        private void EmailTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Only placeholder text is cleared on focus, so existing content stays as typed.
            if (EmailTextBox.Text == _emailWatermark)
            {
                EmailTextBox.Text = "";
                ResetEmailTextBoxToNormalStyle();
            }
        }

        private void EmailTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // An emptied box gets its placeholder back when focus leaves. Text made only of spaces
            // has a nonzero length and is kept.
            if (EmailTextBox.Text.Length == 0)
            {
                EmailTextBox.Text = _emailWatermark;
                EmailTextBox.FontStyle = FontStyles.Italic;
                EmailTextBox.Foreground = new SolidColorBrush(Colors.LightSlateGray);
            }
        }

        private void ResetEmailTextBoxToNormalStyle()
        {
            EmailTextBox.FontStyle = FontStyles.Normal;
            // Normal text uses the system window text color rather than a fixed color.
            EmailTextBox.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
        }

        private void KeyTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Same rule as the email box: only the key placeholder is cleared on focus.
            if (KeyTextBox.Text == _registrationKeyWatermark)
            {
                KeyTextBox.Text = "";
                ResetKeyTextBoxToNormalStyle();
            }
        }

        private void KeyTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Same rule as the email box: an empty key box gets the gray italic placeholder back
            // when focus leaves.
            if (KeyTextBox.Text.Length == 0)
            {
                KeyTextBox.Text = _registrationKeyWatermark;
                KeyTextBox.FontStyle = FontStyles.Italic;
                KeyTextBox.Foreground = new SolidColorBrush(Colors.LightSlateGray);
            }
        }

        private void ResetKeyTextBoxToNormalStyle()
        {
            KeyTextBox.FontStyle = FontStyles.Normal;
            KeyTextBox.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
        }


        #endregion
    }
}
