using System.Windows;
using System.Windows.Input;

namespace AdvancedToolsPL.Model
{
    /// <summary>
    /// Plain data holder with no change notification. Values set after binding are not pushed to
    /// the UI, so fill it before it is bound.
    /// </summary>
    public class DiagnosticsExtensionItem
    {
        /// <summary>
        /// Gets or sets diagnostics extension menu's title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets diagnostics extension menu's description
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// Gets or sets diagnostics extension menu's display graphical elements.
        /// such as Textblock, Image, even panel.
        /// </summary>
        public UIElement Visual { get; set; }

        /// <summary>
        /// Gets or sets command binding from underlying diagnostic test 
        /// interface implements
        /// </summary>
        public ICommand ExecuteDiagnosticCommand { get; set; }
    }
}
