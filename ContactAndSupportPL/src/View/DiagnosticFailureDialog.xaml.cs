/*
 * A window that shows contact information and a localized title with a test name filled in. The
 * constructor fetches ContactAndSupportInfo and the title template but does not build the visual
 * tree. Setting TestName completes the title and only then calls InitializeComponent. Clicking a
 * hyperlink runs the action of the Contact bound to it and closes the window, while the plain
 * button only closes it.
 */
using System;
using System.Windows;
using WelbeLio.Localization;
using SDKApi = ContactAndSupportAPI;
using PL = ContactAndSupportPL.ViewModel;
using ContactAndSupportPL.ViewModel;
using System.ComponentModel.Composition;

namespace ContactAndSupportPL.View
{
    /// <summary>
    /// Interaction logic for DiagnosticFailureDialog.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DiagnosticFailureDialog : Window
    {
        private readonly SDKApi.IContactAndSupport _contactAndSupport;
        private string _title;

        public SDKApi.ContactInformation ContactAndSupportInfo
        {
            get;
            set;
        }

        public PL.ContactType ContactViewType
        {
            get;
            set;
        }

        public string TestName
        {
            get
            {
                return _title;
            }
            set
            {
                // Replaces the "{0}" placeholder in the stored template with the test name; a
                // template "Test {0} failed" with "Memory" becomes "Test Memory failed".
                // InitializeComponent runs here so the view is built only once the title text is
                // known.
                _title = _title.Replace("{0}", value);
                InitializeComponent();
            }
        }

        [ImportingConstructor]
        public DiagnosticFailureDialog(SDKApi.IContactAndSupport contactAndSupport, ILocalizationService localizationService)
        {
            _contactAndSupport = contactAndSupport;
            this.ContactAndSupportInfo = _contactAndSupport.GetContactInformation();
            // Bindings in the XAML resolve against this window's own properties.
            this.DataContext = this;
            this._title = localizationService.GetLocalizedResource("ContactAndSupport", "08.11_Title_1").ToString();
        }

        #region Hyperlink button
        public void ExecuteContactAction(SDKApi.Contact contact)
        {
            if (contact != null)
            {
                // A contact with no link is ignored and the window stays open; otherwise the
                // action runs first and then the window closes.
                if (!String.IsNullOrEmpty(contact.LinkUrl))
                {
                    _contactAndSupport.ExecuteContactAction(contact);
                    Close();
                }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null when the element's DataContext is not a Contact, and
            // ExecuteContactAction then does nothing.
            SDKApi.Contact contact = ((FrameworkElement)sender).DataContext as SDKApi.Contact;
            ExecuteContactAction(contact);
        }
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
