/*
 * Shows a problems list and a solutions list in a portrait layout, and is exported to MEF as a
 * single shared instance bound to an imported view model. Selecting a problem forwards the choice
 * to the view model and scrolls the solutions list to its first entry. Clicking a solution button
 * opens or moves an overlay MaskWindow kept on the view model. GetMaskRect sizes that mask to the
 * whole solutions list when it can scroll, otherwise to the clicked item's border, and converts
 * screen pixels with the scale factors from Utilities.GetDeviceCaps. Size, page and screen-change
 * events call GetMaskRect again, scroll events show or hide the top and bottom gradient overlays,
 * and dragging with the left button scrolls the problems list.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Logger;
using static WelbeLio.App.AppCore;
using WelbeLio.Metrics;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using TerraPL.Controls;
using TerraPL.ViewModel;
using TerraPL.Model;
using System.Windows.Input;
using Solution.ServiceCore.Wcf;
using Solution.ServiceCore.Inferfaces;
using System.Windows.Controls.Primitives;
using TerraAPI;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TerraPL.View.Util;

namespace TerraPL.View
{
    /// <summary>
    /// Interaction logic for ProblemAndSolutionPortraitView.xaml
    /// </summary>
    [Export(typeof(ProblemAndSolutionPortraitView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ProblemAndSolutionPortraitView : TerraUIContentControl
    {
        #region Field
        /// <summary>
        /// Filled by MEF; the shown code does not read it.
        /// </summary>
        [Import]
        private INavigationManager _navigationManager;

        /// <summary>
        /// Assigned only through the ViewModel setter, which also wires events and the DataContext.
        /// </summary>
        private ProblemAndSolutionViewModel _viewModel;

        /// <summary>
        /// The solution container the mask is drawn around. Button_Click sets it by hit test, and
        /// Button_Loaded finds it again after a screen change. GetMaskRect reads it only when the
        /// solutions list is not treated as scrollable.
        /// </summary>
        private ListBoxItem _listItem;

        /// <summary>
        /// SetMaskForScreenChange sets this to true. While it stays true, every button Loaded tries
        /// to find the container whose Content is maskSolutionItem, and the flag is cleared once
        /// that container is found.
        /// </summary>
        private bool _isScreenChange;

        /// <summary>
        /// Read from the control's resources in the constructor; it is null when the key is missing
        /// or is not a Style, and then the Loaded handlers leave scrollbars unstyled.
        /// </summary>
        private Style m_ScrollBarStyle;

        /// <summary>
        /// The constructor fills this from ApplicationService when it is still null; every log call
        /// checks for null first.
        /// </summary>
        [Import]
        private ILogger _logger;
        /// <summary>
        /// Last pointer position over ProblemsList in its own coordinates. It is set on left button
        /// down and moved on each drag step, so each PreviewMouseMove scrolls by the distance since
        /// the previous event.
        /// </summary>
        private Point _currentProblemsListPos;
        /// <summary>
        /// Cached on the first left button down by walking two template levels under ProblemsList;
        /// it stays null if that child is not a ScrollViewer, and dragging then does nothing.
        /// </summary>
        private ScrollViewer _problemsListScrollViewer;
        private Border _buttonDownItemBorder;
        /// <summary>
        /// Marks the solutions list as scrollable for UnMaskSolutionList.
        /// DisplaySolutionBottomGradient resets it to false; it becomes true when either solutions
        /// gradient is shown and is cleared nowhere else.
        /// </summary>
        private bool _scrollEnable = false;
        #endregion

        #region Public Parameter
        /// <summary>
        /// MEF injects the shared view model through this setter. The setter subscribes the two
        /// add-completed handlers and makes the view model the DataContext, so XAML bindings
        /// resolve against it.
        /// </summary>
        [Import(typeof(ProblemAndSolutionViewModel))]
        public ProblemAndSolutionViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                // Each assignment adds one subscription per event to the new view model; the
                // handlers only redraw gradients.
                _viewModel.OnSolutionsAddCompleted += new SolutionsAddCompletedHandler(ViewModel_OnSolutionsAddCompleted);
                _viewModel.OnProblemsAddCompleted += new ProblemsAddCompletedHandler(ViewModel_OnProblemsAddCompleted);

                DataContext = value;
            }
        }

        /// <summary>
        /// Passes straight through to the view model and throws NullReferenceException if ViewModel
        /// has not been set yet.
        /// </summary>
        public ProblemKnowledgeDecorator SelectedProblem
        {
            get
            {
                return ViewModel.SelectedProblem;
            }
        }
        #endregion

        #region Ctor

        /// <summary>
        /// Field imports are filled by MEF after construction, so the constructor cannot rely on
        /// them and resolves the logger itself.
        /// </summary>
        public ProblemAndSolutionPortraitView()
        {
            InitializeComponent();
            if (_logger == null)
            {
                _logger = ApplicationService.GetInstanceOf<ILogger>();
            }
            this.m_ScrollBarStyle = base.Resources["VerticalScrollBarStyle"] as Style;
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Left empty because all view-model wiring happens in the ViewModel setter.
        /// </summary>
        public override void InitializeViewModel()
        {
        }

        /// <summary>
        /// Handles the ProblemSelectionChanged event of the ProblemsList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnProblemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Click 항목을 취소한다.
            UnSelectedListboxItem();

            // Only the first added item is used. The Cast throws InvalidCastException if any added
            // item is not a ProblemKnowledgeDecorator, and a removal-only change leaves the list
            // empty and does nothing.
            var problem = e.AddedItems.Cast<ProblemKnowledgeDecorator>().ToList();
            if (problem.Any())
            {
                // The click metric is recorded with the problem's knowledge id before the
                // selection is applied.
                MetricsController.LogItem("SolutionCenter", problem.First().Knowledge.Id, "Click", null);
                ViewModel.SelectProblem(problem.First(), true);

                // After the view model swaps in the new problem's solutions, the list is scrolled
                // to the first one so it does not keep the previous scroll position.
                if (ViewModel.SelectedProblemSolutions != null && ViewModel.SelectedProblemSolutions.Any())
                {
                    this.SolutionsList.ScrollIntoView(ViewModel.SelectedProblemSolutions.First());
                }
            }
        }

        /// <summary>
        /// Selects the problem.
        /// </summary>
        /// <param name="problem">The problem.</param>
        public void SelectProblem(ProblemKnowledge problem, bool setSelectionInListBox = false)
        {
            // The view model wraps the raw ProblemKnowledge, so the list is given
            // ViewModel.SelectedProblem, the decorator it actually holds, rather than the
            // argument.
            ViewModel.SelectProblem(problem);
            if (setSelectionInListBox)
            {
                this.ProblemsList.SelectedItem = this.ViewModel.SelectedProblem;
            }
        }

        /// <summary>
        /// Selects the solution.
        /// </summary>
        /// <param name="solution">The solution.</param>
        /// <param name="isClicked">if set to <c>true</c> [is clicked].</param>
        /// <param name="setSelectionInListBox">if set to <c>true</c> [set selection in list box].</param>
        public void SelectSolution(SolutionKnowledge solution, bool isClicked = false, bool setSelectionInListBox = false)
        {
            // isClicked chooses ClickSolution, for a user action, over SelectSolution, which only
            // sets the selection; setSelectionInListBox then syncs the list to whatever the view
            // model chose.
            if (isClicked)
                ViewModel.ClickSolution(solution);
            else
                ViewModel.SelectSolution(solution);

            if (setSelectionInListBox)
            {
                this.SolutionsList.SelectedItem = this.ViewModel.SelectedSolution;
            }
        }

        /// <summary>
        /// Any image load failure in the template sends a SearchDataPacket through a new
        /// SearchProxy; the exception in e is not used.
        /// </summary>
        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            //image load fail 이벤트 발생시 서버 측으로 전송
            SearchDataPacket packet = new SearchDataPacket("");
            SearchProxy proxy = new SearchProxy();
            proxy.SearchPacket(packet.GetData());
        }

        /// <summary>
        /// Sets the image width to the main window width minus 64 (an 800-wide window gives 736).
        /// With no problem selected, it selects the first of TmpProblems, or sets IsPortraitInit
        /// and returns when TmpProblems is null. An empty but non-null TmpProblems makes First()
        /// throw.
        /// </summary>
        public void SetPage()
        {
            ViewModel.ImageWidth = Application.Current.MainWindow.Width - 64;
            if (ViewModel.SelectedProblem == null)
            {
                if (ViewModel.TmpProblems == null)
                {
                    ViewModel.IsPortraitInit = true;
                    return;
                }
                ViewModel.SelectProblem(ViewModel.TmpProblems.First(), true);
            }
        }

        /// <summary>
        /// Walks visual parents recursively, starting at the parent of from, so from itself never
        /// matches. It returns the nearest ancestor assignable to T, or null after the root.
        /// </summary>
        public static T FindParent<T>(DependencyObject from) where T : class
        {
            T ret = null;
            DependencyObject parent = VisualTreeHelper.GetParent(from);
            if (parent is T)
                ret = parent as T;
            else if (parent != null)
                ret = FindParent<T>(parent);
            return ret;
        }

        /// <summary>
        /// Depth-first, pre-order search that tests each child before descending into it, so it
        /// returns the shallowest match on the first branch. For a ListBox this is the template's
        /// outer ScrollViewer. from itself is not tested.
        /// </summary>
        public static T FindChild<T>(DependencyObject from) where T : class
        {
            T ret = null;
            int count = VisualTreeHelper.GetChildrenCount(from);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(from, i);
                if (child is T)
                    return child as T;
                if (child != null)
                {
                    ret = FindChild<T>(child);
                    if (ret != null)
                        return ret;
                }
            }
            return ret;
        }

        /// <summary>
        /// Exceptions from any step, such as a hit test that finds no ListBoxItem or content of
        /// another type, are caught and logged at Debug level, and the mask is then left as it was.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Needs ViewModel.maskPortrait to exist already, since its IsVisible is read here.
                // With no visible mask a new one is created; otherwise the existing one is only
                // moved.
                if (ViewModel.maskPortrait.IsVisible == false)
                {
                    // The target item comes from the current mouse position over SolutionsList,
                    // not from sender. Whatever item is under the pointer becomes _listItem and
                    // maskSolutionItem.
                    Point point = Mouse.GetPosition(SolutionsList);
                    HitTestResult result = VisualTreeHelper.HitTest(SolutionsList, point);
                    _listItem = FindParent<ListBoxItem>(result.VisualHit) as ListBoxItem;
                    ViewModel.maskSolutionItem = (SolutionKnowledgeDecorator)_listItem.Content;

                    // All five conditions must hold to skip the mask: a selected solution marked
                    // selected, a pending MissingFeedbackknowledge, the same id as the clicked
                    // item, and that id listed in the selected problem's SolutionIds.
                    if (ViewModel.SelectedSolution != null && ViewModel.SelectedSolution.SelectedSolution && ViewModel.SelectedSolution.MissingFeedbackknowledge != null && ViewModel.SelectedSolution.Knowledge.Id.Equals(ViewModel.maskSolutionItem.Knowledge.Id) && ViewModel.SelectedProblem.Knowledge.SolutionIds.Contains(ViewModel.maskSolutionItem.Knowledge.Id))
                    {
                        //Solution 선택시 또 누루면 Feedback 으로 가서 Mask를 그리지 않는다.
                        return;
                    }

                    Rect rect = new Rect();
                    if (GetMaskRect(ref rect))
                    {
                        // Each new mask is owned by the main window, so it stays above it and
                        // closes with it. The old maskPortrait reference is replaced.
                        ViewModel.maskPortrait = new MaskWindow();
                        ViewModel.maskPortrait.SetMaskWindow(rect);
                        ViewModel.maskPortrait.Owner = Application.Current.MainWindow;
                        ViewModel.maskPortrait.Show();
                    }
                }
                else
                {
                    Rect rect = new Rect();
                    if (GetMaskRect(ref rect))
                    {
                        ViewModel.maskPortrait.SetMaskWindow(rect);
                    }
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionPortraitView Button_Click has exception: " + ex.Message, Category.Debug, Priority.Low);
                }
            }
        }

        /// <summary>
        /// Fills rect and returns true on success. On false, including any caught exception, rect
        /// keeps the caller's value. The mode is chosen by UnMaskSolutionList: the whole list when
        /// it can scroll, otherwise the border of _listItem.
        /// </summary>
        private bool GetMaskRect(ref Rect rect)
        {
            bool ret = false;
            try
            {
                if (UnMaskSolutionList())
                {
                    // PointToScreen gives device pixels while ActualWidth and ActualHeight are
                    // already device-independent. Only the origin is divided by the scale factors:
                    // with factors of 1.5, a screen point of 300,150 becomes 200,100.
                    Point point = SolutionsList.PointToScreen(new Point(0, 0));
                    double width = SolutionsList.ActualWidth;
                    double height = SolutionsList.ActualHeight;
                    // DPI passed 적용
                    double xDPI = 1;
                    double yDPI = 1;
                    Utilities.GetDeviceCaps(ref xDPI, ref yDPI);

                    // screen -> window 로 Position 보정
                    if (xDPI != 0 && yDPI != 0)
                    {
                        point.X = point.X / xDPI;
                        point.Y = point.Y / yDPI;
                    }

                    rect = new Rect(point, new Size(width, height));
                    return true;
                }
                else if (_listItem != null)
                {
                    //해당 Button을 찾아서 Mask를 씌워준다.
                    DependencyObject child = VisualTreeHelper.GetChild(_listItem, 0);
                    if (child == null)
                    {
                        return false;
                    }
                    child = VisualTreeHelper.GetChild(child, 0);
                    if (child == null)
                    {
                        return false;
                    }
                    child = VisualTreeHelper.GetChild(child, 0);
                    if (child == null)
                    {
                        return false;
                    }
                    Border border = (Border)child;
                    if (border == null)
                    {
                        //null이면 그냥 리턴 한다.
                        return false;
                    }

                    // GetContentBounds is empty when the border draws nothing itself. In that case
                    // the bounds are measured by translating its corners into SolutionsList
                    // instead.
                    Rect r = VisualTreeHelper.GetContentBounds(border);
                    double xDPI = 1;
                    double yDPI = 1;
                    Utilities.GetDeviceCaps(ref xDPI, ref yDPI);
                    if (r.IsEmpty)
                    {
                        rect = GetBounds(border, SolutionsList);
                        // Only the top-left is converted to screen pixels and scaled. Width and
                        // height from GetBounds are already in SolutionsList units.
                        Point point = SolutionsList.PointToScreen(new Point(rect.X, rect.Y));

                        rect = new Rect(new Point(point.X / xDPI, point.Y / yDPI), new Size(rect.Width, rect.Height));
                    }
                    else
                    {
                        // The nearest ScrollViewer above this whole view, not the list's own one,
                        // sets the visible area used for clipping. Without one the method returns
                        // false.
                        ScrollViewer sc = FindParent<ScrollViewer>(this);
                        if (sc == null)
                            return false;
                        Point scPoint = sc.PointToScreen(new Point(0, 0));
                        Point borderPoint = border.PointToScreen(new Point(0, 0));
                        Point point = border.TranslatePoint(new Point((r.X + (scPoint.X / xDPI)), (r.Y + (scPoint.Y / yDPI))), sc);

                        // Clips the mask at the scroll viewer's right edge. With the viewer at x
                        // 100 and width 400 the edge is 500; a border at 450 and width 120 ends at
                        // 570, so the width becomes 500 minus 450, or 50. The result never goes
                        // below 0.
                        if (  (borderPoint.X / xDPI ) + r.Width > (scPoint.X / xDPI)     // border 크기가 scrollbar 의 x 좌표 보다 커졌는지 검사.
                            + sc.ActualWidth                                            // + Scroll 영역 
                         )
                        {
                            // 확장된 MaskRect 을 Scroll Rect 크기에 맞추어 잘라준다.
                            rect = new Rect(point,
                                            new Size(Math.Max(((scPoint.X / xDPI) + sc.ActualWidth - (borderPoint.X / xDPI)), 0),
                                                    r.Height));
                        }
                        else
                        {
                            // 크깆니 정상일 경우는 Border Size 맞추어 Rect 을 그린다.
                            rect = new Rect(point, new Size(r.Width, r.Height));
                        }
                    }

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionPortraitView GetMaskRect has exception: " + ex.Message, Category.Debug, Priority.Low);
                }
            }
            return ret;
        }

        /// <summary>
        /// Only acts while ViewModel.mask is visible. It closes that mask and shows a fresh
        /// maskPortrait without a rectangle, leaving the position to Button_Loaded through the
        /// _isScreenChange flag.
        /// </summary>
        public void SetMaskForScreenChange()
        {
            if (ViewModel.mask.IsVisible)
            {
                //현재 Mask 가 나타나 있는 상태이다. Mask를 삭제하고 다시 그려 준다.
                _isScreenChange = true;
                ViewModel.mask.Close();
                ViewModel.maskPortrait = new MaskWindow();
                ViewModel.maskPortrait.Owner = Application.Current.MainWindow;
                ViewModel.maskPortrait.Show();
            }
        }

        public void SetMaskForPageChange()
        {
            //Page 변경이 일어났을 경우(Gridsplitter Mask 에서(xaml))는 점을 찍지 않고 계산해서 그려준다.
            if (ViewModel != null && ViewModel.maskPortrait != null && ViewModel.maskPortrait.IsVisible && ViewModel.maskPortrait.IsVisible)
            {
                try
                {
                    Rect rect = new Rect();
                    if (GetMaskRect(ref rect))
                    {
                        ViewModel.maskPortrait.SetMaskWindow(rect);
                    }
                }
                catch (Exception ex)
                {
                    if (_logger != null)
                    {
                        _logger.Log("TerraPL ProblemAndSolutionPortraitView SetMaskForPageChange has exception: " + ex.Message, Category.Debug, Priority.Low);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the rectangle from two corners, the element's top-left and bottom-right, each
        /// translated into the coordinates of visual.
        /// </summary>
        private static Rect GetBounds(FrameworkElement element, UIElement visual)
        {
            return new Rect(
                element.TranslatePoint(new Point(0, 0), visual),
                element.TranslatePoint(new Point(element.ActualWidth, element.ActualHeight), visual)
            );
        }

        /// <summary>
        /// Any solution button resize refits a visible portrait mask. maskPortrait must not be null
        /// here.
        /// </summary>
        private void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel.maskPortrait.IsVisible)
            {
                try
                {
                    Rect rect = new Rect();
                    if (GetMaskRect(ref rect))
                    {
                        ViewModel.maskPortrait.SetMaskWindow(rect);
                    }
                }
                catch (Exception ex)
                {
                    if (_logger != null)
                    {
                        _logger.Log("TerraPL ProblemAndSolutionPortraitView Button_SizeChanged has exception: " + ex.Message, Category.Debug, Priority.Low);
                    }
                }
            }
        }

        /// <summary>
        /// Runs for every solution button that loads, but only while _isScreenChange is set. It
        /// finds the realized container whose Content is the same object as maskSolutionItem. The
        /// == here compares references, because Content is typed as object.
        /// </summary>
        private void Button_Loaded(object sender, EventArgs e)
        {
            if (_isScreenChange)
            {
                try
                {
                    // ListBox 최제일 item 찾기. Loaded 이벤트가 비동기식으로 발생하여 이벤트 내에서 가장 마지막 Item 의 Loaded 이벤트 체크
                    if (SolutionsList == null)
                    {
                        return;
                    }

                    // The first ListBoxItem found is used only to reach the VirtualizingStackPanel
                    // that hosts the realized containers. An item that is not realized is not
                    // among its children, so the flag stays set and a later Loaded tries again.
                    ListBoxItem item = FindChild<ListBoxItem>(SolutionsList);
                    if (item == null)
                    {
                        return;
                    }

                    VirtualizingStackPanel virtualizingStackPanel = FindParent<VirtualizingStackPanel>(item);
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(virtualizingStackPanel); i++)
                    {
                        DependencyObject depObj = VisualTreeHelper.GetChild(virtualizingStackPanel, i);

                        // ListBoxItem 손실 처리
                        // 1. Problem 을 바꾸거나 다른 Button 으로 넘어갔을 경우 solution 이 바뀌어 버린다. 그러면 _listItem 에
                        //    전에 지정했던 item 이 남아있을 수 있다.
                        // 2. ViewModel.maskSolutionItem.State.Equals(KnowledgeState.Positive) 는 UnMask 시 null 이 들어있다.
                        //    maskSolutionItem.State 가 Positve 라면  ListBoxItem 의 Content 의 State 도 Positive 여야 한다.
                        //    또한 ScreenChange 시(_isScreenChange=true) maskSolutionItem의 State 는 Positve 일 수 없다.
                        if (depObj is ListBoxItem
                            && (depObj as ListBoxItem).Content == ViewModel.maskSolutionItem)
                        {
                            _isScreenChange = false;
                            _listItem = depObj as ListBoxItem;
                            break;
                        }
                    }

                    // If no matching container was found, the mask is still recomputed from
                    // whatever _listItem held before.
                    Rect rect = new Rect();

                    //Button의 Loaded가 List에 있는 모든 항목에 일어 나 주기 때문에 ListBoxItem_Loaded는 소용 없게 됨
                    Action action = () =>       // 0.5s 정도 delay
                    {
                        System.Threading.Thread.Sleep(500);

                        if (GetMaskRect(ref rect))
                        {
                            ViewModel.maskPortrait.SetMaskWindow(rect);
                        }
                    };
                    // Invoke runs the action synchronously on UIDispatcher and returns after it
                    // finishes, including the 500 ms wait, so the layout has settled before
                    // GetMaskRect reads positions.
                    UIDispatcher.Invoke(action, DispatcherPriority.Normal);     // dispatcher 로 싱크를 맞춘후 
                }
                catch (Exception ex)
                {
                    if (_logger != null)
                    {
                        _logger.Log("TerraPL ProblemAndSolutionPortraitView Button_Loaded has exception: " + ex.Message, Category.Debug, Priority.Low);
                    }
                }
            }
        }

        /// <summary>
        /// The view model raises this when solutions have been added. The gradient update runs
        /// synchronously through UIDispatcher because it touches UI elements.
        /// </summary>
        void ViewModel_OnSolutionsAddCompleted(object sender, EventArgs agrs)
        {
            Action action = () =>
            {
                DisplaySolutionBottomGradient();
            };
            UIDispatcher.Invoke(action, DispatcherPriority.Normal);
        }

        void ViewModel_OnProblemsAddCompleted(object sender, EventArgs agrs)
        {
            Action action = () =>
            {
                DisplayProblemBottomGradient();
            };
            UIDispatcher.Invoke(action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Each call attaches one more ScrollChanged subscription. The handler only sets visibility
        /// and _scrollEnable, so duplicates repeat the same result.
        /// </summary>
        private void DisplaySolutionBottomGradient()
        {
            _scrollEnable = false;
            ScrollViewer sv = FindChild<ScrollViewer>(SolutionsList);
            if (sv == null)
                return;
            sv.ScrollChanged += new ScrollChangedEventHandler(SolutionScrollViewer_ScrollChanged);

            double scroll = sv.ScrollableHeight;
            // ScrollableHeight is ExtentHeight minus ViewportHeight, so the gradient hides when
            // nothing scrolls, when the viewport height is 0 (scroll equals extent), or when
            // already at the bottom. With extent 800 and viewport 500, scroll is 300: offset 300
            // hides it, and offset 120 shows it and sets _scrollEnable.
            if (scroll == 0 || (scroll != 0 && scroll == sv.ExtentHeight)
                || sv.ContentVerticalOffset == sv.ScrollableHeight)
            {
                if (BottomGradient2.Visibility != Visibility.Collapsed)
                {
                    BottomGradient2.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                _scrollEnable = true;
                if (BottomGradient2.Visibility != Visibility.Visible)
                {
                    BottomGradient2.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The bottom gradient hides at the end of the content and shows whenever more remains
        /// below; the top gradient hides only at offset 0. Either gradient becoming visible marks
        /// the solutions list as scrollable.
        /// </summary>
        private void SolutionScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer sv = (ScrollViewer)sender;
            if (sv != null)
            {
                if (sv.ContentVerticalOffset == sv.ScrollableHeight)
                {
                    if (BottomGradient2.Visibility != Visibility.Collapsed)
                    {
                        BottomGradient2.Visibility = Visibility.Collapsed;
                    }
                }
                else if (sv.ScrollableHeight != 0)
                {
                    _scrollEnable = true;
                    if (BottomGradient2.Visibility != Visibility.Visible)
                    {
                        BottomGradient2.Visibility = Visibility.Visible;
                    }
                }
            }

            if (e.VerticalOffset == 0)
            {
                if (TopGradient2.Visibility != Visibility.Collapsed)
                {
                    TopGradient2.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                _scrollEnable = true;
                if (TopGradient2.Visibility != Visibility.Visible)
                {
                    TopGradient2.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Same logic as DisplaySolutionBottomGradient for the problems list, except that it does
        /// not touch _scrollEnable, which only tracks the solutions list.
        /// </summary>
        private void DisplayProblemBottomGradient()
        {
            ScrollViewer sv = FindChild<ScrollViewer>(ProblemsList);
            if (sv == null)
                return;
            sv.ScrollChanged += new ScrollChangedEventHandler(ProblemScrollViewer_ScrollChanged);

            double scroll = sv.ScrollableHeight;
            if (scroll == 0 || (scroll != 0 && scroll == sv.ExtentHeight)
                || sv.ContentVerticalOffset == sv.ScrollableHeight)
            {
                if (BottomGradient.Visibility != Visibility.Collapsed)
                {
                    BottomGradient.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (BottomGradient.Visibility != Visibility.Visible)
                {
                    BottomGradient.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Problems-list counterpart of SolutionScrollViewer_ScrollChanged, using BottomGradient
        /// and TopGradient.
        /// </summary>
        private void ProblemScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer sv = (ScrollViewer)sender;
            if (sv != null)
            {
                if (sv.ContentVerticalOffset == sv.ScrollableHeight)
                {
                    if (BottomGradient.Visibility != Visibility.Collapsed)
                    {
                        BottomGradient.Visibility = Visibility.Collapsed;
                    }
                }
                else if (sv.ScrollableHeight != 0)
                {
                    if (BottomGradient.Visibility != Visibility.Visible)
                    {
                        BottomGradient.Visibility = Visibility.Visible;
                    }
                }
            }

            if (e.VerticalOffset == 0)
            {
                if (TopGradient.Visibility != Visibility.Collapsed)
                {
                    TopGradient.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (TopGradient.Visibility != Visibility.Visible)
                {
                    TopGradient.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Drag-to-scroll while the left button is held. Moving the pointer down 30 units lowers
        /// the offset by 30, so the content follows the pointer. Nothing scrolls when the viewport
        /// already shows the whole extent or the viewer is not cached yet.
        /// </summary>
        private void ProblemsList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            double currentVerticalOffset = 0;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePos = e.GetPosition(ProblemsList);
                double mouseYposDiff = e.GetPosition(ProblemsList).Y - _currentProblemsListPos.Y;
                _currentProblemsListPos = mousePos;

                if (_problemsListScrollViewer != null && _problemsListScrollViewer.ViewportHeight != _problemsListScrollViewer.ExtentHeight)
                {
                    currentVerticalOffset = _problemsListScrollViewer.VerticalOffset - mouseYposDiff;
                    _problemsListScrollViewer.ScrollToVerticalOffset(currentVerticalOffset);
                }
            }
        }

        /// <summary>
        /// Caches the problems list's ScrollViewer on first use and records the press point for
        /// PreviewMouseMove. It also reruns SolutionsList_Loaded on every press, so the solutions
        /// scrollbar style and MaxHeight are reapplied.
        /// </summary>
        private void ProblemsList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_problemsListScrollViewer == null)
                {
                    //  ListBox -> Border -> ScrollViewer
                    DependencyObject child1 = VisualTreeHelper.GetChild((DependencyObject)ProblemsList, 0);
                    child1 = VisualTreeHelper.GetChild(child1, 0);
                    _problemsListScrollViewer = child1 as ScrollViewer;
                }

                _currentProblemsListPos = e.GetPosition(sender as IInputElement);
                SolutionsList_Loaded(null, null);

            }
            catch(Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionPortraitView ProblemsList_PreviewMouseLeftButtonDown has exception: " + ex.Message, Category.Debug, Priority.Low);
                }
            }
        }

        private void SolutionsList_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void SolutionsList_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void SolutionsList_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// FindChild returns the first ScrollBar in depth-first order. Only a vertical one gets
        /// m_ScrollBarStyle; if the first is horizontal, nothing is styled. MaxHeight is then
        /// capped to the grid row's current height.
        /// </summary>
        private void ProblemsList_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                /*
                    * Option Verticial Sckbar 그리기
                    */
                ScrollViewer problemScrollViewer = FindChild<ScrollViewer>(ProblemsList);
                if (problemScrollViewer != null)
                {
                    ScrollBar scrollBar = FindChild<ScrollBar>(problemScrollViewer);

                    if (scrollBar != null &&
                        Orientation.Vertical == scrollBar.Orientation &&
                         this.m_ScrollBarStyle != null)
                    {
                        scrollBar.Style = this.m_ScrollBarStyle;
                    }
                }

                ProblemsList.MaxHeight = this.PortraitProblemsListRow.ActualHeight;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionPortraitView ProblemsList_Loaded has exception: " + ex.Message, Category.Debug, Priority.Low);
                }
            }
        }

        /// <summary>
        /// Same as ProblemsList_Loaded for the solutions list. It is also called directly with null
        /// arguments, which it does not use.
        /// </summary>
        private void SolutionsList_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                /*
                 * Option Verticial Sckbar 그리기
                 */
                ScrollViewer listScrollViewer = FindChild<ScrollViewer>(SolutionsList);
                if (listScrollViewer != null)
                {
                    ScrollBar scrollBar = FindChild<ScrollBar>(listScrollViewer);

                    if (scrollBar != null &&
                        Orientation.Vertical == scrollBar.Orientation &&
                         this.m_ScrollBarStyle != null)
                    {
                        scrollBar.Style = this.m_ScrollBarStyle;
                    }
                }

                SolutionsList.MaxHeight = this.PortraitSolutionsListRow.ActualHeight;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionPortraitView SolutionsList_Loaded has exception: " + ex.Message, Category.Debug, Priority.Low);
                }
            }
        }

        /// <summary>
        /// Clears IsSelected on the container of the currently selected problem. ContainerFromItem
        /// returns null for an item whose container is not realized, and then nothing changes.
        /// </summary>
        private void UnSelectedListboxItem()
        {
            ProblemKnowledgeDecorator selectedItem;

            selectedItem = ProblemsList.SelectedItem as ProblemKnowledgeDecorator;

            if(selectedItem != null)
            {
                ListBoxItem curListBoxItem = this.ProblemsList.ItemContainerGenerator.ContainerFromItem(selectedItem) as ListBoxItem;

                if (curListBoxItem != null)
                {
                    curListBoxItem.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Refits a visible portrait mask to the list's new size from e.NewSize, but only when the
        /// list counts as scrollable. The single-item mask is refitted by Button_SizeChanged
        /// instead.
        /// </summary>
        private void SolutionsList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (   ViewModel != null 
                && ViewModel.maskPortrait != null 
                && ViewModel.maskPortrait.IsVisible)
            {
                try
                {
                    if (UnMaskSolutionList())
                    {
                        Rect rect = new Rect();
                        Point point = SolutionsList.PointToScreen(new Point(0, 0));

                        double width = e.NewSize.Width;
                        double height = e.NewSize.Height;

                        double xDPI = 1;
                        double yDPI = 1;
                        Utilities.GetDeviceCaps(ref xDPI, ref yDPI);

                        // screen -> window 로 Position 보정
                        if (xDPI != 0 && yDPI != 0)
                        {
                            point.X = point.X / xDPI;
                            point.Y = point.Y / yDPI;
                        }

                        rect = new Rect(point, new Size(width, height));
                        ViewModel.maskPortrait.SetMaskWindow(rect);
                    }
                }
                catch (Exception ex)
                {
                    if (_logger != null)
                    {
                        _logger.Log("TerraPL ProblemAndSolutionPortraitView SolutionsList_SizeChanged has exception: " + ex.Message, Category.Debug, Priority.Low);
                    }
                }
            }
        }



        /// <summary>
        /// True means the whole solutions list is masked rather than one item. That happens when
        /// _scrollEnable is set, or when the ScrollViewer two template levels down has a viewport
        /// differing from its extent: viewport 500 and extent 800 gives true. GetChild throws if
        /// the list has no visual child yet.
        /// </summary>
        private bool UnMaskSolutionList()
        {
            bool ret = false;
            // 스크롤이 일어 날 때는 mask 크기를 재조정 해 주어야 한다.
            DependencyObject child1 = VisualTreeHelper.GetChild(SolutionsList, 0);
            ScrollViewer listScroll = null;
            if (child1 != null)
            {
                child1 = VisualTreeHelper.GetChild(child1, 0);
            }
            if (child1 != null)
            {
                listScroll = child1 as ScrollViewer;
            }
            if ((_scrollEnable || (listScroll != null && listScroll.ViewportHeight != listScroll.ExtentHeight)))
            {
                ret = true;
            }
            return ret;
        }
        #endregion
    }
}
