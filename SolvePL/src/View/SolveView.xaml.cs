/*
 * Defines two host plugins for the Solve screen. SolveListView is a panel-sized control whose only
 * logic is binding an imported SolveViewModel as its DataContext. SolveView is a page that lists
 * storages with quick-access buttons. It keeps two ordered lists of six buttons, one for the
 * landscape layout and one for portrait, and routes hover and click events through whichever list
 * matches the current orientation. Each button's position becomes an index into the view model's
 * Storages. Display setting changes re-run the view model's layout and re-pick that list, while
 * load, scroll and resize events show or hide gradient overlays according to the lists' scroll
 * position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using WelbeLio.BaseClasses;
using SolvePL.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using WelbeLio.App;
using System.Windows.Media;

namespace SolvePL.View
{
    /// <summary>
    /// SolveListView control을 정의합니다.
    /// </summary>
    public partial class SolveListView : UserControl, IPlugin
    {
        /// <summary>
        /// Localization 서비스
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;

        /// <summary>
        /// ViewModel 설정
        /// </summary>
        [Import]
        private SolveViewModel _viewModel
        {
            // Setter-only: the imported view model is never read back in this class; it exists
            // only to become the DataContext that the XAML bindings resolve against.
            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// 생성자
        /// </summary>
        public SolveListView()
        {
            this.InitializeComponent();
        }

        #region 인터페이스 구현
        /// <summary>
        /// UI view 반환
        /// </summary>
        /// <returns>UIElement</returns>
        public UIElement GetUIView()
        {
            return this;
        }

        /// <summary>
        /// a title for UI view 반환
        /// </summary>
        /// <returns>string</returns>
        public string GetTitle()
        {
            // Depends on the imported localization service, so the title can only be resolved
            // after composition has filled _localizationService.
            return (string)this._localizationService.GetLocalizedResource("", "07.00_PageTitle_C");
        }

        /// <summary>
        /// Parent IPlugin 반환
        /// </summary>
        /// <returns>NavItem</returns>
        public NavItem GetParent()
        {
            return null;
        }

        /// <summary>
        /// Parent IPlugin 등록
        /// </summary>
        /// <param name="plugin">parent plugin</param>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {

        }

        /// <summary>
        /// View IPlugin 데이터 설정
        /// </summary>
        /// <param name="data">object data</param>
        public void SetData(object data)
        {

        }

        /// <summary>
        /// 이동 요청
        /// </summary>
        public void NavigateToView()
        {

        }

		/// <summary>
		/// View IPlugin의 full screen 여부를 판단하기위해 Host가 참조하는 Shell state 반환
		/// </summary>
		public ShellState RequestedSize
		{
			// Panel is the value the host reads when deciding how to size this plugin; SolveView
			// below asks for Restored instead.
			get { return ShellState.Panel; }
		}

        /// <summary>
        /// Main Area인 경우에 NavHub, 내부 Page인 경우에는 PageBookmark의 Key를 반환
        /// </summary>
        public string HubKey
        {
            get
            {
                return "02.00_MenuItem_7";
            }
        }

        /// <summary>
        /// Help File 위치를 반환 한다.
        /// </summary>
        public string HelpFilePath
        {
            get { return ""; }
        }

        /// <summary>
        /// Help File Index를 반환 한다.
        /// </summary>
        public int HelpFileIndex
        {
            get { return 0; }
        }
        /// <summary>
        /// Hub 이동시 Page 설정이 초기화 되지 않도록 구분하기 위한 키
        /// </summary>
        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }
        #endregion

    }
}

namespace SolvePL.View
{
    [Export(typeof(SolveView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]//图片同时显示需求，所以使用NoneShared
    public partial class SolveView : Page, IPlugin
    {
        #region Fields
        private const string PUBLISHER_FIXITEMS = "FixItems";
        private const string PUBLISHER_FIXALL = "FixAll";
        private const string PUBLISHER_SYSTEMTUNEUP = "SystemTuneup";

        /// <summary>
        /// Points at either buttonList_H or buttonList_V; every hover and click lookup goes through
        /// it, so positions in these lists must line up with the order of the view model's
        /// Storages.
        /// </summary>
        private List<Button> buttonList_tmp;
        private List<Button> buttonList_H = new List<Button>();
        private List<Button> buttonList_V = new List<Button>();

        /// <summary>
        /// Backing field for the imported _viewModel property; the event handlers read it directly.
        /// </summary>
        private SolveViewModel _solveViewModel;
        /// <summary>
        /// Tells HighLightStateChange whether to set or clear the storage's hover flag.
        /// </summary>
        private enum MouseAction
        {
            enter,
            leave,
        }
        #endregion Fields

        #region Initializtion
        public SolveView()
        {
            InitializeComponent();
            #region init buttonlist

            // Order matters: IndexOf on these lists gives the Storages index used by the hover and
            // click handlers, so btn4_H maps to Storages[3], and btn4_V does too.
            buttonList_H.Add(btn1_H);
            buttonList_H.Add(btn2_H);
            buttonList_H.Add(btn3_H);
            buttonList_H.Add(btn4_H);
            buttonList_H.Add(btn5_H);
            buttonList_H.Add(btn6_H);

            buttonList_V.Add(btn1_V);
            buttonList_V.Add(btn2_V);
            buttonList_V.Add(btn3_V);
            buttonList_V.Add(btn4_V);
            buttonList_V.Add(btn5_V);
            buttonList_V.Add(btn6_V);
            #endregion
            // MEF fills property imports only after the constructor returns, so the property is
            // normally still null here and the view model is fetched from the application service
            // so that ChangeLayout can run now; a later import replaces it and resets the
            // DataContext.
            if (this._viewModel == null)
            {
                _viewModel = AppCore.ApplicationService.GetInstanceOf<SolveViewModel>();
            }

            _viewModel.ChangeLayout();

            // Only a screen strictly wider than tall picks the landscape list, so a square screen
            // counts as portrait.
            if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
            {
                buttonList_tmp = buttonList_H;
            }
            else
            {
                buttonList_tmp = buttonList_V;
            }

            // Static system event: after this, DisplaySettingsChanged runs on every display
            // change, such as a resolution change or screen rotation, for as long as the
            // subscription remains.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(DisplaySettingsChanged);
        }

        private void DisplaySettingsChanged(object sender, EventArgs e)
        {
            // ChangeLayout must run first, because the list choice below reads the visibility
            // flags it leaves on the view model rather than the screen size.
            _viewModel.ChangeLayout();

            // If neither layout is visible, buttonList_tmp keeps whichever list it already held.
            if (_solveViewModel.LandscapeVisibility == System.Windows.Visibility.Visible)
            {
                buttonList_tmp = buttonList_H;
            }
            else if (_solveViewModel.PortraitVisibility == System.Windows.Visibility.Visible)
            {
                buttonList_tmp = buttonList_V;
            }
        }
        #endregion Initializtion

        #region Properties

        /// <summary>
        /// Property import; the setter keeps _solveViewModel and the DataContext in step, so
        /// code-behind and bindings work on the same instance.
        /// </summary>
        [Import]
        private SolveViewModel _viewModel
        {
            get { return _solveViewModel; }
            set
            {
                _solveViewModel = value;
                this.DataContext = value;
            }
        }
        #endregion Properties

        #region IPlugin
        public UIElement GetUIView()
        {
            return this;
        }

        public string GetTitle()
        {
            return (string)(_localizationService.GetLocalizedResource("Solve", "07.00_PageTitle_C"));
        }

        public NavItem GetParent()
        {
            // Side effect: each time the host asks for the parent, the view model's IsTerraPage
            // flag is cleared; the parent returned is always null.
            _viewModel.IsTerraPage = false;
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
            // Relies on _navigationManager having been imported; no data is passed with the
            // navigation.
            _navigationManager.NavigateTo(this, null);
        }

        [Import]
        private ILocalizationService _localizationService;

        [Import]
        private INavigationManager _navigationManager;

        public WelbeLio.BaseClasses.ShellState RequestedSize
        {
            get { return WelbeLio.BaseClasses.ShellState.Restored; }
        }

        public string HubKey
        {
            get { return "02.00_MenuItem_7"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public Int32 HelpFileIndex
        {
            get { return 50000; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        #endregion IPlugin

        #region button quick access

        /// <summary>
        /// Storage buttons identify their item by the number shown in their template, not by
        /// position in a list.
        /// </summary>
        private void StorageButton_MouseEnter(object sender, MouseEventArgs e)
        {
            LabelHighLightorNot(sender, MouseAction.enter);
        }

        private void StorageButton_MouseLeave(object sender, MouseEventArgs e)
        {
            LabelHighLightorNot(sender, MouseAction.leave);
        }

        /// <summary>
        /// Quick-access buttons identify their item by their position in buttonList_tmp.
        /// </summary>
        private void button_MouseEnter(object sender, MouseEventArgs e)
        {
            ItemHighLightorNot(sender, MouseAction.enter);
        }

        private void button_MouseLeave(object sender, MouseEventArgs e)
        {
            ItemHighLightorNot(sender, MouseAction.leave);
        }

        /// <summary>
        /// Runs once the list is loaded, when its template has produced the inner ScrollViewer that
        /// the gradient logic searches for.
        /// </summary>
        private void PortraitList_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayPortraitBottomGradient();
        }

        private void LandscapeList_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayLandscapeBottomGradient();
        }

        /// <summary>
        /// Depth-first search of the visual tree: each child is tested before its own subtree, so
        /// the first match met in that order wins. Returns null when nothing matches, including
        /// when the element has no visual children yet because its template has not been applied.
        /// </summary>
        public static T FindChild<T>(DependencyObject from) where T : class
        {
            T result = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(from);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(from, i);
                if (child is T)
                {
                    return child as T;
                }
                else if (child != null)
                {
                    // A miss in this subtree falls through to the next sibling; only a hit returns
                    // early.
                    result = FindChild<T>(child);
                    if (result != null)
                        return result;
                }

            }
            return result;
        }


        private void DisplayPortraitBottomGradient()
        {

            // StoragesList is the portrait list; a null viewer leaves the gradient exactly as it
            // was.
            ScrollViewer viewer = FindChild<ScrollViewer>(this.StoragesList); ;
            if (viewer == null)
            {
                return;
            }

            // From here on, scrolling drives the portrait gradients through
            // PortraitScrollViewer_ScrollChanged.
            viewer.ScrollChanged += this.PortraitScrollViewer_ScrollChanged;

            double totalOffest = viewer.ScrollableHeight;

            // && binds tighter than ||, so the bottom gradient hides when nothing can scroll, when
            // the scrollable height equals the full extent, or when the view already sits at the
            // bottom. Example: extent 500 with viewport 300 gives ScrollableHeight 200; offset 0
            // shows the gradient, offset 200 hides it.
            if (totalOffest == 0 || totalOffest != 0 && totalOffest == viewer.ExtentHeight || viewer.ContentVerticalOffset == viewer.ScrollableHeight)
            {
                // Writes only when the value differs, so repeated calls do not reassign an
                // unchanged Visibility.
                if (BottomGradient2.Visibility != System.Windows.Visibility.Collapsed)
                {
                    BottomGradient2.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                if (BottomGradient2.Visibility != System.Windows.Visibility.Visible)
                {
                    BottomGradient2.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        private void PortraitScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

            ScrollViewer scrollViewer = (ScrollViewer)sender;

            if (scrollViewer != null )
            {
                // At the bottom the lower gradient hides; elsewhere it shows only if there is
                // something to scroll. A list that fits has ScrollableHeight 0 and offset 0, so it
                // takes this first branch and stays hidden.
                if (scrollViewer.ContentVerticalOffset == scrollViewer.ScrollableHeight )
                {
                    if (BottomGradient2.Visibility != System.Windows.Visibility.Collapsed)
                    {
                        BottomGradient2.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    if(scrollViewer.ScrollableHeight != 0  && BottomGradient2.Visibility != System.Windows.Visibility.Visible)
                    {
                        BottomGradient2.Visibility = System.Windows.Visibility.Visible;
                    }
                }

            }

            // The top gradient follows the event's new offset: hidden at the very top, shown as
            // soon as the list has scrolled down at all.
            if (e.VerticalOffset == 0)
            {
                if (TopGradient2.Visibility != System.Windows.Visibility.Collapsed)
                {
                    TopGradient2.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                if (TopGradient2.Visibility != System.Windows.Visibility.Visible)
                {
                    TopGradient2.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        private void DisplayLandscapeBottomGradient()
        {

            // Same logic as the portrait version, applied to StoragesList_H with the
            // BottomGradient1 and TopGradient1 pair.
            ScrollViewer viewer = FindChild<ScrollViewer>(this.StoragesList_H); 
            if (viewer == null)
            {
                return;
            }

            viewer.ScrollChanged += this.LandscapeScrollViewer_ScrollChanged;

            double totalOffest = viewer.ScrollableHeight;

            if (totalOffest == 0 || totalOffest != 0 && totalOffest == viewer.ExtentHeight ||  viewer.ContentVerticalOffset == viewer.ScrollableHeight)
            {
                if (BottomGradient1.Visibility != System.Windows.Visibility.Collapsed)
                {
                    BottomGradient1.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                if (BottomGradient1.Visibility != System.Windows.Visibility.Visible)
                {
                    BottomGradient1.Visibility = System.Windows.Visibility.Visible;
                }
            }

        }

        private void LandscapeScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

            ScrollViewer scrollViewer = (ScrollViewer)sender;

            if (scrollViewer != null)
            {
                if (scrollViewer.ContentVerticalOffset == scrollViewer.ScrollableHeight)
                {
                    if (BottomGradient1.Visibility != System.Windows.Visibility.Collapsed)
                    {
                        BottomGradient1.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    if (scrollViewer.ScrollableHeight != 0 && BottomGradient1.Visibility != System.Windows.Visibility.Visible)
                    {
                        BottomGradient1.Visibility = System.Windows.Visibility.Visible;
                    }
                }

            }

            if (e.VerticalOffset == 0)
            {
                if (TopGradient1.Visibility != System.Windows.Visibility.Collapsed)
                {
                    TopGradient1.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                if (TopGradient1.Visibility != System.Windows.Visibility.Visible)
                {
                    TopGradient1.Visibility = System.Windows.Visibility.Visible;
                }
            }

        }
        private void ItemHighLightorNot(object sender, MouseAction MouseActionStyle)
        {
            Button Item = sender as Button;
            if (Item == null)
            {
                return;
            }

            // Position in the current orientation's list is the storage index; the third landscape
            // button gives 2.
            int index = buttonList_tmp.IndexOf(Item);

            HighLightStateChange(index, MouseActionStyle);

        }

        private void LabelHighLightorNot(object sender, MouseAction MouseActionStyle)
        {
            Button Item = sender as Button;
            if (Item == null)
            {
                return;
            }
            // Reads the 1-based number the button's template shows in txtNum and turns it into a
            // 0-based index, so text "3" selects Storages[2]. Needs the template applied and the
            // text numeric, otherwise the lookup or conversion fails.
            TextBlock txt = Item.Template.FindName("txtNum", Item) as TextBlock;
            int index = Convert.ToInt32(txt.Text)-1;

            HighLightStateChange(index, MouseActionStyle);

        }

        private void HighLightStateChange(int index, MouseAction MouseActionStyle)
        {
            switch (MouseActionStyle)
            {
                case MouseAction.enter:
                    // enter sets HorN on the chosen storage and leave clears it; index must fall
                    // inside Storages for either case.
                    _solveViewModel.Storages[index].HorN = true;
                    break;

                case MouseAction.leave:
                    _solveViewModel.Storages[index].HorN = false;
                    break;

                default:
                    break;
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }
            
            // Passes the button's position in the current list, so the same slot runs the same
            // solution whether its landscape or its portrait button was clicked.
            _solveViewModel.ExecuteSolutionPort(buttonList_tmp.IndexOf(btn)); 
        }
        #endregion button quick access

        /// <summary>
        /// A resize can change whether either list overflows, so both gradients are recomputed
        /// regardless of which layout is showing.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DisplayLandscapeBottomGradient();
            DisplayPortraitBottomGradient();
        }
    }
}
