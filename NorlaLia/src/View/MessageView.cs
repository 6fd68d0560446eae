/*
 * Builds a page in code that lists the view model's Messages in a ListBox. Each row is a DockPanel
 * with a delete button, the received date and an open button that is bold while Read is false.
 * Both buttons run a command of the page's view model with the row's message. As a plug-in, the
 * page returns itself as its view and a localized title, and NavigateToView reloads the messages
 * before navigating.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using NorlaLia.ViewModel;

namespace NorlaLia.View
{
    /// <summary>
    /// The message page of the shell: one row per message, its date, its text (bold while unread)
    /// to open it and a button to delete it. The messages are read again each time it is shown.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageView : Page, IPlugin
    {
        public const string TITLE_KEY = "MessagePage_Title";
        private const string DELETE_KEY = "MessagePage_Delete";

        private readonly MessageViewModel _viewModel;
        private readonly INavigationManager _navigationManager;
        private readonly ILocalizationService _localizationService;

        [ImportingConstructor]
        public MessageView(MessageViewModel viewModel, INavigationManager navigationManager, ILocalizationService localizationService)
        {
            _viewModel = viewModel;
            _navigationManager = navigationManager;
            _localizationService = localizationService;
            DataContext = viewModel;

            // The row template is built with FrameworkElementFactory. A DockPanel lets its last
            // child fill the space left over, so the docked delete button and date must be
            // appended before the open button.
            FrameworkElementFactory row = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory delete = CommandButton("DeleteMessageCommand");
            delete.SetValue(DockPanel.DockProperty, Dock.Right);
            // The delete label is looked up once, when the page is built, not on each navigation.
            delete.SetValue(ContentControl.ContentProperty, GetText(DELETE_KEY));
            row.AppendChild(delete);
            FrameworkElementFactory received = new FrameworkElementFactory(typeof(TextBlock));
            received.SetValue(DockPanel.DockProperty, Dock.Left);
            received.SetValue(MarginProperty, new Thickness(0, 0, 8, 0));
            // StringFormat d shows only the short date of Recieved, without the time.
            received.SetBinding(TextBlock.TextProperty, new Binding("Recieved") { StringFormat = "d" });
            row.AppendChild(received);
            FrameworkElementFactory open = CommandButton("OpenMessageCommand");
            open.SetBinding(ContentControl.ContentProperty, new Binding("Message"));
            open.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            Style unread = new Style(typeof(Button));
            // The trigger matches only a Read of false; any other value leaves the button at its
            // normal weight.
            DataTrigger unreadTrigger = new DataTrigger { Binding = new Binding("Read"), Value = false };
            unreadTrigger.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            unread.Triggers.Add(unreadTrigger);
            open.SetValue(StyleProperty, unread);
            row.AppendChild(open);

            // Stretch makes each row as wide as the list, so the delete button sits at the right
            // edge.
            ListBox messages = new ListBox { HorizontalContentAlignment = HorizontalAlignment.Stretch };
            messages.ItemTemplate = new DataTemplate { VisualTree = row };
            messages.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Messages"));
            Content = messages;
        }

        /// <summary>
        /// A button of a row that runs a command of the page's view model with the row's message.
        /// </summary>
        private static FrameworkElementFactory CommandButton(string command)
        {
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
            // Inside the item template the DataContext is the message, so the command is looked up
            // on the DataContext of the nearest enclosing Page, which the constructor sets to the
            // view model.
            button.SetBinding(ButtonBase.CommandProperty, new Binding("DataContext." + command) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Page), 1) });
            // A Binding with no path passes the row's message itself as the command parameter.
            button.SetBinding(ButtonBase.CommandParameterProperty, new Binding());
            return button;
        }

        private string GetText(string key)
        {
            return _localizationService.GetLocalizedResource(null, key).ToString();
        }

        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return GetText(TITLE_KEY);
        }

        public NavItem GetParent()
        {
            return null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
        }

        public void SetData(object data)
        {
        }

        public void NavigateToView()
        {
            // Loading first means the page shows the current list as soon as it appears.
            _viewModel.LoadMessages();
            _navigationManager.NavigateTo(this);
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Normal; }
        }

        public string HubKey
        {
            get { return string.Empty; }
        }
    }
}
