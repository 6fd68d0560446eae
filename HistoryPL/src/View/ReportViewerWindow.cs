/*
 * A window that loads a disk report into a WebBrowser beneath a line of model information and
 * passes the page's script commands on to the view model. The constructor reads the report number
 * and file name from the item's CustomData before GetReportUrl is called. ScriptingBridge is the
 * object the page's script can reach.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using HistoryPL.ViewModel;
using WelbeLio.App;
using WelbeLio.APIs;

namespace HistoryPL.View
{
    /// <summary>
    /// Shows a disk report page in a browser. The page sends its commands (for example
    /// "DiskCleanup*1*C:" or "URL*address") through window.external.Execute, and they go to the
    /// view model's BrowserNavigatingCommand.
    /// </summary>
    public class ReportViewerWindow : Window
    {
        private readonly ReportViewerViewModel _viewModel;

        public ReportViewerWindow(SoftwareData item)
        {
            _viewModel = AppCore.ApplicationService.GetInstanceOf<ReportViewerViewModel>();
            object[] customData = item.CustomData as object[];
            if (customData != null)
            {
                int reportNumber;
                // If the first entry is missing or not a number, TryParse leaves reportNumber at
                // 0.
                int.TryParse(customData[0] as string, out reportNumber);
                _viewModel.ReportNumber = reportNumber;
                // The file name is the third entry. With two or fewer entries it is null, so {"3",
                // x, "r.htm"} gives report 3 and the file r.htm.
                _viewModel.ReportFileName = customData.Length > 2 ? customData[2] as string : null;
            }

            DataContext = _viewModel;
            Title = item.Name;
            Width = 900;
            Height = 700;

            WebBrowser browser = new WebBrowser();
            // The bridge is set before navigating, so it is already in place when the page's
            // script runs.
            browser.ObjectForScripting = new ScriptingBridge(_viewModel);
            TextBlock model = new TextBlock { Text = _viewModel.ModelInformation, Margin = new Thickness(8) };

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(model, Dock.Top);
            panel.Children.Add(model);
            panel.Children.Add(browser);
            Content = panel;

            browser.Navigate(_viewModel.GetReportUrl());
        }

        /// <summary>
        /// ComVisible lets the browser's script call Execute through COM.
        /// </summary>
        [ComVisible(true)]
        public class ScriptingBridge
        {
            private readonly ReportViewerViewModel _viewModel;

            public ScriptingBridge(ReportViewerViewModel viewModel)
            {
                _viewModel = viewModel;
            }

            public void Execute(string command)
            {
                // A command that the view model's command refuses is dropped with no error
                // reported to the page.
                if (_viewModel.BrowserNavigatingCommand.CanExecute(command))
                    _viewModel.BrowserNavigatingCommand.Execute(command);
            }
        }
    }
}
