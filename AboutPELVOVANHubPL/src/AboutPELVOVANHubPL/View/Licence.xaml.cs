/*
 * Fills a licence window's rich text box from a file when the box loads, choosing the load format
 * from the file's extension, and closes the window on OK. The file path is looked up on the first
 * load, under the program files folder from VCPathManager, and reused after that.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using MiteVel.Utilities.VCUtilities;

namespace AboutPELVOVANHubPL.View
{
    /// <summary>
    /// Interaction logic for Licence.xaml
    /// </summary>
    public partial class Licence : Window
    {
        /// <summary>
        /// Empty until the first load, then holds the looked-up path so later loads skip the
        /// lookup.
        /// </summary>
        private string _licencePath = string.Empty;

        /// <summary>
        /// ctor
        /// </summary>
        public Licence()
        {
            InitializeComponent();
        }

        private void rtbLicence_Loaded(object sender, RoutedEventArgs e)
        {
            LoadLicenceDocument(rtbLicence.Document);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        ///     Loads the file and displays it inside the rich text area
        /// </summary>
        /// <param name="doc">                  Rich text area document to load the file into </param>
        public void LoadLicenceDocument(FlowDocument doc)
        {
            const string TXT = ".TXT";
            const string XAML = ".XAML";
            const string RTF = ".RTF";

            if (string.IsNullOrEmpty(_licencePath))
                _licencePath = GetLicensePath();

            // A missing file leaves the document as it was and raises no error.
            if (!File.Exists(_licencePath))
                return;

            // Upper-casing makes the match case-insensitive, so "licence.rtf" hits the RTF case.
            string extension = Path.GetExtension(_licencePath).ToUpperInvariant();
            // Any other extension, or none, falls back to plain text.
            string fileFormat = DataFormats.Text;
            switch (extension)
            {
                case TXT:
                    fileFormat = DataFormats.Text;
                    break;
                case XAML:
                    fileFormat = DataFormats.Xaml;
                    break;
                case RTF:
                    fileFormat = DataFormats.Rtf;
                    break;
            }

            using (FileStream fs = File.OpenRead(_licencePath))
            {
                // The range spans the whole document, so a load replaces all of its content.
                TextRange tr = new TextRange(doc.ContentStart, doc.ContentEnd);
                // If the format can't be loaded, the document stays unchanged.
                if (tr.CanLoad(fileFormat))
                {
                    tr.Load(fs, fileFormat);
                }
            }
        }

        private string GetLicensePath()
        {
            string licenseFile = Path.Combine(VCPathManager.VCProgramFilesPath, "Licensing_Info.rtf");

            return licenseFile;
        }
    }
}
