using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using AboutPELVOVANHubPL.ViewModel;
using MiteVel.Common.Controls;
using WelbeLio;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace AboutPELVOVANHub.View.Hub
{
    /// <summary>
    /// Xmal Code behind class for AboutPELVOVANHubView
    /// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
    [PluginExportAttribute("02.00_MenuItem_5", "02.00_Description_5c", PluginType.Page, "AboutPELVOVAN", 10, "ABOUT_PELVOVAN", "US", "02.00_Description_5b")]	
    public partial class AboutPELVOVANHubView : Page, IPlugin
    {

        #region Constructor  All block (i.e. constructor, destructor, etc.)

        /// <summary>
        /// Default Constructor for AboutPELVOVANHubView
        /// </summary>
        public AboutPELVOVANHubView()
        {
            // With the Shared policy, MEF builds one instance of this page. Its imports are filled
            // only after the constructor returns, so _localizationService is still null here.
            this.InitializeComponent();
        }
        #endregion Constructor  All block (i.e. constructor, destructor, etc.)

        #region IMPORTS - Pick which IPlugin implementation you are most closely aligned with:
        //  1) Share Page - IPlugin
        //  2) Form Page - IFormPlugin
        //  3) List Selector - IListSelectPlugin
        //  4) Page Hub - IHubInformation
        // IMPORTS allow the modularization to occur.  It will find dependancies and make sure things are
        // loaded in correct order.

        /// <summary>
        /// The view model this view is bound to
        /// </summary>
        [Import]
        private AboutPELVOVANHubViewModel ViewModel
        {
            // This is a setter-only import. The shared view model supplied by MEF becomes the
            // DataContext, and the view keeps no other reference to it.
            set { this.DataContext = value; }
        }

        /// <summary>
        /// the Hub Localization service
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;


        #endregion IMPORTS

        #region IPlugin Members

        /// <summary>
        /// Returns the UIElement this plugin creates
        /// </summary>
        /// <returns>The UIElement associated with this plugin</returns>
        public UIElement GetUIView()
        {
            return this;
        }

        /// <summary>
        /// Returns the title of the Plugin, primary used in breadcrumb
        /// </summary>
        /// <returns>The display friendly title of the plugin</returns>
        public string GetTitle()
        {
            // This relies on the _localizationService import, so calling it before composition
            // throws NullReferenceException. The cast assumes that the resource for key
            // "09.H_PageTitle_C" is a string.
            return (string) _localizationService.GetLocalizedResource(string.Empty, "09.H_PageTitle_C");
        }

        /// <summary>
        /// Gets the NavItem corresponding to the current view, if page does not
        /// derive from <see cref="WelbeLio.Controls.ToolkitPage"/> must return null
        /// </summary>
        /// <returns></returns>
        public NavItem GetParent()
        {
            // This page is not a ToolkitPage, so by the contract described above it returns null.
            return null;
        }

        /// <summary>
        /// Sets a reference to the parent Plugin
        /// </summary>
        /// <param name="plugin"></param>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
        }

        /// <summary>
        /// Simple method that when called pass in a data and we will break it open and set what fields
        /// </summary>
        /// <param name="data"></param>
        public void SetData(object data)
        {
        }

        /// <summary>
        /// Called when the view is navigated to
        /// </summary>
        public void NavigateToView()
        {

        }

        /// <summary>
        /// A method that holds a type of WelbeLio.BaseClasses.ShellState that contains the 
        /// size that the shell should be displayed as when this plugin view is displayed.
        /// </summary>
        public WelbeLio.BaseClasses.ShellState RequestedSize
        {
            // The shell is asked for the two-panel layout whenever this page is shown.
            get { return WelbeLio.BaseClasses.ShellState.TWO_PANEL; }
        }

        /// <summary>
        /// The key used in the localization resource to get the Page Title
        /// </summary>
        public string HubKey
        {
            // This is the same key as the first argument of the PluginExport attribute on this
            // class.
            get { return "02.00_MenuItem_5"; }
        }

        /// <summary>
        /// Help file path (chm or htm file)
        /// </summary>
        public string HelpFilePath
        {
            // The path is empty, so no help file is given for this page.
            get { return ""; }
        }

        /// <summary>
        /// Help file index
        /// </summary>
        public int HelpFileIndex
        {
            get { return 30000; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }
        #endregion IPlugin Members
    } //class
} //namespace
