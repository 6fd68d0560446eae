using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using WelbeLio.APIs;

namespace NorlaLia.Core
{
    /// <summary>
    /// The shell's one web browser, placed in the area a page keeps for it: the page's place
    /// holder border takes the browser as its child.
    /// </summary>
    [Export(typeof(IEmbeddedWebBrowser))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EmbeddedWebBrowser : IEmbeddedWebBrowser
    {
        private readonly WebBrowser _browser = new WebBrowser();

        public void GetPlacement(FrameworkElement placeHolder)
        {
            Decorator placeHolderBorder = placeHolder as Decorator;
            if (placeHolderBorder == null)
                return;

            // An element has one parent: the browser leaves the page that held it before.
            Decorator previous = _browser.Parent as Decorator;
            if (previous != null)
            {
                previous.Child = null;
            }
            placeHolderBorder.Child = _browser;
        }

        public void SetTargetURL(string url, WebContentsType contentsType)
        {
            if (!string.IsNullOrEmpty(url))
            {
                _browser.Navigate(url);
            }
        }

        public void VisibleWBWindow()
        {
            _browser.Visibility = Visibility.Visible;
        }

        public void HideWBWindow()
        {
            _browser.Visibility = Visibility.Collapsed;
        }
    }
}
