using System.Windows;

namespace WelbeLio.APIs
{
    /// <summary>
    /// The shell's browser window, laid over the area of a page element.
    /// </summary>
    public interface IEmbeddedWebBrowser
    {
        void GetPlacement(FrameworkElement placeHolder);

        void SetTargetURL(string url, WebContentsType contentsType);

        void VisibleWBWindow();

        void HideWBWindow();
    }
}
