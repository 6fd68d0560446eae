/*
 * A page that plugs into the navigation shell as the contact view of the contact-and-support area,
 * built and shared by MEF with one instance per container. The imported view model is tagged with
 * the ContactSony contact type and becomes the page's data context, so the XAML bindings and the
 * button handler work on the same object. Showing the page goes through the navigation manager
 * passed to the constructor. A parent breadcrumb exists only after SetParent has been called.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Plugins;
using WelbeLio.Localization;

using ContactAndSupportAPI;
using ContactAndSupportPL.ViewModel;
using WelbeLio.App;
using WelbeLio.PubSub;
using System.Windows.Threading;
using ContactAndSupportPL.View;



namespace ContactAndSupportPL.View
{
    /// <summary>
    /// Interaction logic for ContactSonyView.xaml
    /// </summary>

    [PluginExport("ContactSonyView", "06.H_NavBar_A", "06.20_NavBar_A", PluginType.CommonView, "ContactAndSupport", 0, "CONTACT_AND_SUPPORT", "", "")]
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ContactSonyView : Page, IPlugin
    {
        INavigationManager _navigationManager;
        [Import]
        ILocalizationService _localizationService;
        Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        ContactAndSupportViewModel _viewModel;

        [ImportingConstructor]
        public ContactSonyView(INavigationManager navigationManager)
        {
            InitializeComponent();

            _navigationManager = navigationManager;
        }


        #region IPlugin Implementation

		/// <summary>
		/// MEF sets this import after the constructor has run. The contact type is set before the
		/// data context, so bindings first see the view model with ContactSony already chosen. A
		/// null value would throw on the next line.
		/// </summary>
		[Import]
		public ContactAndSupportViewModel ViewModel
		{
			get { return _viewModel; }
			set
			{
				_viewModel = value;
				_viewModel.ContactViewType = ContactType.ContactSony;
				this.DataContext = _viewModel;

			}
		}

        /// <summary>
        /// The page itself is the UI element the shell hosts.
        /// </summary>
        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return (string)_localizationService.GetLocalizedResource("ContactAndSupport", "06.20_NavBar_A");

        }

        /// <summary>
        /// Returns null until SetParent has stored a parent. Reading Value makes the Lazy create
        /// the parent plugin so its title can be read.
        /// </summary>
        public NavItem GetParent()
        {
            if (_parentPlugin != null)
                return new NavItem()
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = _parentPlugin
                };
            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        /// <summary>
        /// Navigation data is ignored; all state comes from the imported view model.
        /// </summary>
        public void SetData(object data)
        {
            
        }

        /// <summary>
        /// Hands this page instance to the shell, which expects ViewModel to already be imported.
        /// </summary>
        public void NavigateToView()
        {
			_navigationManager.NavigateTo(this);
        }


    
        public ShellState RequestedSize
        {
            get { return ShellState.NavBarOpen; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_9"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 70300; }
        }

       
        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }
        
	
        #endregion IPlugin Implementation

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Uses the row holding the clicked button, not the grid's selected row. This is null
			// when the item is not a Contact, and that null is passed on.
			Contact selectedContact = ((FrameworkElement)sender).DataContext as Contact;
			this.ViewModel.ExecuteContactAction(selectedContact);
		}



    }


}
