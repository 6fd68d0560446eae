namespace TerraPL.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using Solution.ServiceCore.Inferfaces;
    using Solution.ServiceCore.Wcf;
    using Solution.Types.InferenceEngine.KnowledgeClasses;
    using TerraPL.Controls;
    using TerraPL.Model;
    using TerraPL.View.Util;
    using TerraPL.ViewModel;
    using MiteVel.Utilities.VCUtilities;
    using WelbeLio;
    using WelbeLio.App;
    using static WelbeLio.App.AppCore;
    using WelbeLio.BaseClasses;
    using WelbeLio.Logger;
    using WelbeLio.Metrics;

    /// <summary>
    /// Interaction logic for ProblemAndSolutionView.xaml
    /// </summary>
    [Export(typeof(ProblemAndSolutionView))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ProblemAndSolutionView : TerraUIContentControl
    {
        /// <summary>
        /// TerraPL's navigation manager.
        /// </summary>
        [Import]
        private INavigationManager _navigationManager;

        /// <summary>
        /// logger service
        /// </summary>
        [Import]
        private ILogger _logger;

        /// <summary>
        /// ViewModel for the ProblemAndSolutionView.
        /// </summary>
        private ProblemAndSolutionViewModel _viewModel;

        /// <summary>
        /// Solution listbox item that get from wpf tree.
        /// This will be used in the Button_Loaded method 
        /// to find the search result item when the screen size is changed.
        /// </summary>
        private ListBoxItem _listItem;

        /// <summary>
        /// Is this operation caused by screen size change.
        /// This is used to flag whether there any UI element changes.
        /// </summary>
        private bool _isScreenChange = false;

        /// <summary>
        /// m_ScrollBarStyle is the lists' scroll bar style
        /// </summary>
        private Style m_ScrollBarStyle;

        /// <summary>
        /// _currentProblemsListPos is used when touch down in issue list.
        /// </summary>
        private Point _currentProblemsListPos;

        /// <summary>
        /// This is cached on the first press in the problem list and reused for drag scrolling.
        /// </summary>
        private ScrollViewer _problemsListScrollViewer;

        private Border _buttonDownItemBorder;

        /// <summary>
        /// This is true once the solution list has shown it can scroll. It is reset only in
        /// DisplaySolutionBottomGradient.
        /// </summary>
        private bool _scrollEnable = false;

        /// <summary>
        /// Gets or sets the view model for the ProblemAndSolutionView.
        /// </summary>
        /// <value>
        /// The view model for the ProblemAndSolutionView.
        /// </value>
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
                // Each assignment adds these handlers again. Setting DataContext is what feeds the
                // Problems and SelectedProblemSolutions bindings in the XAML.
                _viewModel.OnSolutionsAddCompleted += new SolutionsAddCompletedHandler(ViewModel_OnSolutionsAddCompleted);
                _viewModel.OnProblemsAddCompleted += new ProblemsAddCompletedHandler(ViewModel_OnProblemsAddCompleted);
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Gets the selected problem.
        /// </summary>
        public ProblemKnowledgeDecorator SelectedProblem
        {
            get { return this.ViewModel.SelectedProblem; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProblemAndSolutionView" /> class.
        /// </summary>
        public ProblemAndSolutionView()
        {
            this.InitializeComponent();
            if (_logger == null)
            {
                _logger = ApplicationService.GetInstanceOf<ILogger>();
            }
            m_ScrollBarStyle = Resources["VerticalScrollBarStyle"] as Style;
        }

        /// <summary>
        /// just overried the unused base method.
        /// </summary>
        public override void InitializeViewModel()
        {
        }

        /// <summary>
        /// Changes the SelectedIndex in the Problems ListBox
        /// to match the new selected problem.
        /// It also updates the Solutions list.
        /// </summary>
        private void OnProblemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UnSelectedListboxItem();
            // Despite the name, this holds the newly added items. An empty selection change, such
            // as a clear, logs nothing and selects nothing.
            List<ProblemKnowledgeDecorator> removedProblems = e.AddedItems.Cast<ProblemKnowledgeDecorator>().ToList();

            if (removedProblems.Any())
            {
                // The metric is recorded before selecting, so it is logged even if the selection
                // then throws.
                WelbeLio.Metrics.MetricsController.LogItem("SolutionCenter", removedProblems.First().Knowledge.Id, "Click");
                ViewModel.SelectProblem(removedProblems.First(), true);
            }
        }

        /// <summary>
        /// Select a problem, if a problem is already selected,
        /// it unselects it and selects the provided problem in it's place.
        /// </summary>
        /// <param name="problem">The problem to be selected.</param>
        public void SelectProblem(ProblemKnowledge problem, bool setSelectionInListBox = false)
        {
            ViewModel.SelectProblem(problem);
            if (setSelectionInListBox)
            {
                // Assigning SelectedItem raises OnProblemSelectionChanged, which logs a click
                // metric and selects the problem again.
                ProblemsList.SelectedItem = ViewModel.SelectedProblem;
            }
        }

        /// <summary>
        /// SetFirstPage to restore main page
        /// </summary>
        public void SetFirstPage()
        {
            // The slide-back only runs when the solution page is showing, which is marked by the
            // back button being visible.
            if (BackupButton.Visibility == Visibility.Visible)
            {
                // collapse back button
                // collapse solution list
                SecondPageSolution.Visibility = Visibility.Hidden;
                BackupButton.Visibility = Visibility.Hidden;
                FirstPagePicture.Visibility = Visibility.Visible;
                FirstPageIssue.Visibility = Visibility.Visible;

                // A zero-length animation snaps the picture width to the image width. The animated
                // value then overrides the local Width until UserControl_SizeChanged clears it.
                DoubleAnimation width_animation = new DoubleAnimation();
                // The cast drops the fraction, so 240.7 becomes 240.
                width_animation.To = (int)WelcomImage.ActualWidth;
                width_animation.From = 0.0;
                width_animation.Duration = new Duration(new TimeSpan(0, 0, 0));
                FirstPagePicture.Margin = new System.Windows.Thickness(32, 0, 32, 0);

                Storyboard story_board = new Storyboard();
                story_board.Children.Add(width_animation);
                Storyboard.SetTarget(width_animation, FirstPagePicture);
                Storyboard.SetTargetProperty(width_animation, new PropertyPath(FrameworkElement.WidthProperty));
                story_board.Begin();
            }
            // The issues reload only when a list exists and is not empty.
            if (ViewModel.Problems != null && ViewModel.Problems.Count != 0)
            {
                // reset selected problem
                ViewModel.StartAddIssuesItemTask();                
            }
        }

        /// <summary>
        /// retrive display feedback value status
        /// </summary>
        /// <param name="knowledge">Fixaction knowledge</param>
        public void SetSolutionDisplayFeedbackValue(FixActionKnowledge knowledge)
        {
            if (knowledge != null)
            {
                // if userfeedback is disable means this case of solution always show feedback column, we don't refersh it again (for optimize case.)
                if (!knowledge.UserFeedbackEnabled)
                {
                    ViewModel.SetSolutionDisplayFeedbackValue(knowledge);
                }
            }
        }

        /// <summary>
        /// when image load fail, sends an empty search packet to the search service.
        /// </summary>
        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            SearchDataPacket packet = new SearchDataPacket(string.Empty);
            SearchProxy service = new SearchProxy();
            service.SearchPacket(packet.GetData());
        }

        /// <summary>
        /// back to the first page when back event happens
        /// </summary>
        private void BackupButton_Click(object sender, RoutedEventArgs e)
        {
            SetGradientBarToCollapse();

            VCCommonFunc.Instance.GetBuildVersion();

            WelbeLio.Metrics.MetricsController.LogItem("SolutionCenter", "BacktoMain", "Click");
            // collapse back button
            // collapse solution list
            SecondPageSolution.Visibility = Visibility.Hidden;
            BackupButton.Visibility = Visibility.Hidden;
            FirstPagePicture.Visibility = Visibility.Visible;
            FirstPageIssue.Visibility = Visibility.Visible;

            DoubleAnimation width_animation = new DoubleAnimation();
            width_animation.To = (int)WelcomImage.ActualWidth;
            width_animation.From = 0.0;
            width_animation.Duration = new Duration(new TimeSpan(0, 0, 0));
            FirstPagePicture.Margin = new System.Windows.Thickness(32, 0, 32, 0);

            Storyboard story_board = new Storyboard();
            story_board.Children.Add(width_animation);
            Storyboard.SetTarget(width_animation, FirstPagePicture);
            Storyboard.SetTargetProperty(width_animation, new PropertyPath(FrameworkElement.WidthProperty));
            story_board.Begin();

            // reset selected problem
            ViewModel.StartAddIssuesItemTask();
        }

        #region slide

        /// <summary>
        /// when slide problem item , let it can not trigger mouselefbuttonup event. 
        /// this is event fix it.
        /// </summary>
        private void ProblemItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            // A release counts as a pick only on the same item border that got the press. This way
            // a press that slid onto another item does not open the solution page.
            if (_buttonDownItemBorder != null && border != null && _buttonDownItemBorder == border)
            {
                SetSecondPage();
            }

        }

        public void SetSecondPage()
        {
            // The picture is collapsed at once, so the width animation below mostly serves to
            // raise Completed.
            FirstPagePicture.Visibility = Visibility.Collapsed;

            var widthAnimation = new DoubleAnimation();
            widthAnimation.From = (int)FirstPagePicture.ActualWidth;
            widthAnimation.To = 0;
            widthAnimation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 500));
            widthAnimation.Completed += new EventHandler(FirstPageAnimation_Completed);
            FirstPagePicture.Margin = new System.Windows.Thickness(32, 0, 0, 0);

            var storyBoard = new Storyboard();
            // Only the first open from the start page animates and shows the back button. Picking
            // another problem while solutions are shown just resizes the column.
            if (BackupButton.Visibility != Visibility.Visible)
            {
                storyBoard.Children.Add(widthAnimation);
                Storyboard.SetTarget(widthAnimation, FirstPagePicture);
                Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(FrameworkElement.WidthProperty));
                storyBoard.Begin();

                // show back button
                // show solution list
                BackupButton.Visibility = Visibility.Visible;

                // fixed the horizon scrollViewer hide issue.
                ScrollViewer parentSV = FindParent<ScrollViewer>(this);
                if (parentSV != null)
                {
                    // The outer horizontal bar is disabled while nothing can scroll sideways.
                    // FirstPageAnimation_Completed sets it back to Auto.
                    if (parentSV.ScrollableWidth == 0)
                    {
                        parentSV.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    }
                }
            }

            SecondPageSolution.Visibility = Visibility.Visible;
            // The column width follows this control's current width. See SetSolutionColumnWidth.
            SetSolutionColumnWidth();
        }

        public void PageSizeChanged(double width)
        {
            SetSolutionColumnWidth(width);
        }

        #endregion

        #region Select Problem

        /// <summary>
        /// This method is used to get the TreeView Item
        /// by matching the information of Problem knowledge
        /// Method is bound to the PreviewMouseDown Event for the listbox items
        /// </summary>
        /// <typeparam name="T">Class to which the mouse click was directed</typeparam>
        /// <param name="from">The dependency object.</param>
        /// <returns>Parent Class of All The Elements of the Problem List</returns>
        public static T FindParent<T>(DependencyObject from) where T : class
        {
            // default result when item is not found
            T result = default(T);
            // Gets the parent of the Mouse Event Object
            DependencyObject parent = VisualTreeHelper.GetParent(from);
            // Check if the parent is of the Type Required and if the closest object as been found
            if (parent is T)
            {
                result = parent as T;
            }
            else if (parent != null)
            {
                result = FindParent<T>(parent); // return parents
            }
            return result;
        }

        /// <summary>
        /// This is a depth-first search that returns the first match in child order, so with nested
        /// lists the outer one's element wins.
        /// </summary>
        public static T FindChild<T>(DependencyObject from) where T : class
        {
            T result = default(T);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(from); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(from, i);
                if (child is T)
                {
                    return child as T;
                }
                if (child != null)
                {
                    result = FindChild<T>(child);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return result;
        }

        #region Mask

        /// <summary>
        /// Show a mask in this SolutionsList area when the button is clicked.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first click creates and shows the mask. Clicks while it is already visible
                // only move it.
                if (!ViewModel.mask.IsVisible)
                {
                    // Get the mouse position
                    Point point = System.Windows.Input.Mouse.GetPosition(SolutionsList);
                    // The entry is found from the current mouse position, not from the sender. Any
                    // failure here, such as nothing being hit, lands in the catch below, and no
                    // mask appears.
                    HitTestResult result = VisualTreeHelper.HitTest(SolutionsList, point);
                    _listItem = FindParent<ListBoxItem>(result.VisualHit);//listbox item
                    // The clicked entry's decorator is kept on the view model so Button_Loaded can
                    // find its new container after a screen change.
                    ViewModel.maskSolutionItem = (SolutionKnowledgeDecorator)_listItem.Content;//store the current hover solution knowledge, for save the solutionlist item instance.

                    if (ViewModel.SelectedSolution != null)
                    {
                        if (ViewModel.SelectedSolution.SelectedSolution)
                        {
                            if (ViewModel.SelectedSolution.MissingFeedbackknowledge != null)
                            {
                                // No mask is shown when the clicked entry is the selected
                                // solution, has missing-feedback knowledge, and belongs to the
                                // selected problem.
                                if (ViewModel.SelectedSolution.Knowledge.Id.Equals(ViewModel.maskSolutionItem.Knowledge.Id))
                                {
                                    if (ViewModel.SelectedProblem.Knowledge.SolutionIds.Contains(ViewModel.maskSolutionItem.Knowledge.Id))
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    Rect rect = new Rect();
                    bool flag = GetMaskRect(ref rect);
                    //set the mask window position
                    if (flag)
                    {
                        ViewModel.mask = new MaskWindow();
                        ViewModel.mask.SetMaskWindow(rect);
                        // Owning the mask by the main window keeps it above that window and ties
                        // it to the window's lifetime.
                        ViewModel.mask.Owner = Application.Current.MainWindow;
                        ViewModel.mask.Show();
                    }
                }
                else
                {
                    Rect rect = new Rect();
                    bool flag = GetMaskRect(ref rect);
                    //set the mask window position
                    if (flag)
                    {
                        ViewModel.mask.SetMaskWindow(rect);
                    }
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionView Button_Click has exception: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        /// <summary>
        /// Get the mask rectangle according to the point and size.
        /// </summary>
        /// <param name="rect">Return the rect to show the mask window.</param>
        private bool GetMaskRect(ref Rect rect)
        {
            bool result = false;

            try
            {
                // When the list can scroll, the mask covers the whole list instead of one entry.
                // This is because the entry under the mouse can move while the mask is shown.
                if (UnMaskSolutionList())
                {
                    //Set the display mask to the whole solution listbox.

                    Point point = SolutionsList.PointToScreen(new Point(0, 0));
                    double width = SolutionsList.ActualWidth;
                    double height = SolutionsList.ActualHeight;

                    //check if it is hi-dpi  resolution
                    double deviceX = 1, deviceY = 1;
                    // PointToScreen returns device pixels, but the mask window is placed in scaled
                    // units, so the position is divided by the scale. At 150% scale, a screen
                    // point of (300,150) becomes (200,100).
                    Utilities.GetDeviceCaps(ref deviceX, ref deviceY);

                    //calculate the point index base on device's scale
                    if (deviceX != 0 && deviceY != 0)
                    {
                        point.X = point.X / deviceX;
                        point.Y = point.Y / deviceY;
                    }

                    rect = new Rect(point, new System.Windows.Size(width, height));
                    return true;
                }

                if (_listItem != null)
                {
                    // This walks three first-child levels down from the ListBoxItem to reach the
                    // Border of SolutionItemTemplate. It depends on the item container template
                    // and the data template keeping that shape. A different element at that depth
                    // makes the cast throw; the throw is logged and no mask is placed.
                    DependencyObject depObj = VisualTreeHelper.GetChild(_listItem, 0);
                    if (depObj != null)
                    {
                        depObj = VisualTreeHelper.GetChild(depObj, 0);

                        if (depObj != null)
                        {
                            depObj = VisualTreeHelper.GetChild(depObj, 0);
                            if (depObj != null)
                            {
                                Border border = (Border)depObj;
                                if (border != null)
                                {
                                    Rect border_rect = VisualTreeHelper.GetContentBounds(border);

                                    //check if it is hi-dpi  resolution
                                    double deviceX = 1, deviceY = 1;
                                    Utilities.GetDeviceCaps(ref deviceX, ref deviceY);

                                    // Empty content bounds happen when an entry has only text and
                                    // no feedback buttons. In that case the layout bounds relative
                                    // to the list are used instead.
                                    if (border_rect.IsEmpty)
                                    {
                                        rect = GetBounds(border, SolutionsList);
                                        Point point = SolutionsList.PointToScreen(new Point(rect.X, rect.Y));
                                        if (deviceX != 0 && deviceY != 0)
                                        {
                                            point.X = point.X / deviceX;
                                            point.Y = point.Y / deviceY;
                                        }
                                        rect = new Rect(point, new System.Windows.Size(rect.Width, rect.Height));
                                        result = true;
                                    }
                                    else
                                    {
                                        //Find the scrollviewer of the SolutionsList.
                                        //not use the listboxitem parent, because it will change in the fast scroll causes mask to be wrong
                                        ScrollViewer parentScr = FindParent<ScrollViewer>(this);
                                        if (parentScr != null)
                                        {
                                            Point ScrPoint = parentScr.PointToScreen(new Point(0, 0));
                                            Point BorderPoint = border.PointToScreen(new Point(0, 0));

                                            //calculate the point index base on device's scale
                                            Point naturPoint = border.TranslatePoint(new Point(border_rect.X + (ScrPoint.X / deviceX), border_rect.Y + (ScrPoint.Y / deviceY)), parentScr);

                                            // If the entry sticks out past the right edge of the
                                            // outer viewer, the width is clipped to that edge.
                                            // With scale 1, a viewer left of 100 and width 500
                                            // puts the edge at 600. A border at 400 with width 300
                                            // then gets a mask width of 600-400 = 200. Math.Max
                                            // keeps the width from going negative.
                                            if ((BorderPoint.X / deviceX) + border_rect.Width > (ScrPoint.X / deviceX) + parentScr.ActualWidth)
                                            {
                                                //block the feedback buttons to be masked when listbox width is too narrow.
                                                rect = new Rect(naturPoint, new System.Windows.Size(Math.Max((ScrPoint.X / deviceX) + parentScr.ActualWidth - (BorderPoint.X / deviceX), 0), border_rect.Height));
                                            }
                                            else
                                            {
                                                rect = new Rect(naturPoint, new System.Windows.Size(border_rect.Width, border_rect.Height));
                                            }

                                            result = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionView GetMaskRect has exception: " + ex.Message, Category.Exception, Priority.High);
                }
            }

            // This is false when the list is not fully masked and no entry border could be
            // measured. Callers then leave the mask where it is.
            return result;
        }

        /// <summary>
        /// Show a new mask instance if the screen size is changed non manually
        /// </summary>
        public void SetMaskForScreenChange()
        {
            //If the portrait mask window is going to close, show a new mask.
            if (ViewModel.maskPortrait.IsVisible)
            {
                // Button_Loaded reads this flag to place the new mask once the solution entries
                // are rebuilt.
                _isScreenChange = true;//Set screen size flag to changed.

                ViewModel.maskPortrait.Close();

                // The new mask is shown without a rectangle. Button_Loaded sets its position
                // later.
                ViewModel.mask = new MaskWindow();
                ViewModel.mask.Owner = Application.Current.MainWindow;
                ViewModel.mask.Show();
            }
        }

        /// <summary>
        /// Show a new mask when the screen between first page and second page is changed
        /// </summary>
        public void SetMaskForPageChange()
        {
            // The view model or the mask may not exist yet, for example before the first click.
            if (ViewModel != null && ViewModel.mask != null && ViewModel.mask.IsVisible)
            {
                //If a mask window has showing , show it again to set it's width.
                if (ViewModel.mask != null && ViewModel.mask.IsVisible)
                {
                    try
                    {
                        Rect rect = new Rect();
                        bool flag = GetMaskRect(ref rect);
                        //set the mask window position
                        if (flag)
                        {
                            ViewModel.mask.SetMaskWindow(rect);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (_logger != null)
                        {
                            _logger.Log("TerraPL ProblemAndSolutionView SetMaskForPageChange has exception: " + ex.Message, Category.Exception, Priority.High);
                        }
                    }
                }
            }
        }
        public void SetHightLightIssue(string issueId)
        {
            if (ViewModel != null)
            {
                if (ViewModel.TmpProblems != null)
                {
                    foreach (var problemDecorator in ViewModel.TmpProblems)
                    {
                        // Empty ids are skipped, and only the first problem with a matching id is
                        // highlighted.
                        if (!string.IsNullOrEmpty(problemDecorator.Knowledge.Id) && problemDecorator.Knowledge.Id.Equals(issueId))
                        {
                            ViewModel.SelectHightLightProblem(problemDecorator, false);
                            break;
                        }
                    }
                }
                else
                {
                    // Without TmpProblems, the id is passed to the view model as it is.
                    ViewModel.SetHightLightIssue(issueId);
                }
            }
        }

        private static Rect GetBounds(FrameworkElement element, UIElement visual)
        {
            // The rectangle runs from the translated top-left corner to the translated
            // bottom-right corner, in the coordinates of visual.
            return new Rect(
              element.TranslatePoint(new Point(0.0, 0.0), visual),
              element.TranslatePoint(new Point(element.ActualWidth, element.ActualHeight), visual)
            );
        }

        /// <summary>
        /// Show a new mask when the screen size is changed.
        /// </summary>
        private void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //If a mask window has showing , show it again to set it's width.
            if (ViewModel.mask.IsVisible)
            {
                try
                {
                    Rect rect = new Rect();
                    bool flag = GetMaskRect(ref rect);
                    //set the mask window position
                    if (flag)
                    {
                        ViewModel.mask.SetMaskWindow(rect);
                    }
                }
                catch (Exception ex)
                {
                    if (_logger != null)
                    {
                        _logger.Log("TerraPL ProblemAndSolutionView Button_SizeChanged has exception: " + ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
        }

        /// <summary>
        /// Set the flag of screen size change to false, when the Button is loaded.
        /// </summary>
        private void Button_Loaded(object sender, EventArgs e)
        {
            // Every button in the solution template raises Loaded. Only the ones that arrive while
            // a screen change is pending do any work.
            if (_isScreenChange)//If screen size is changed, show a new mask
            {
                try
                {
                    if (SolutionsList == null)
                    {
                        return;
                    }

                    // The first realized entry is used only to reach the panel that hosts all the
                    // realized entries.
                    ListBoxItem firsetItem = FindChild<ListBoxItem>(SolutionsList);
                    if (firsetItem == null)
                    {
                        return;
                    }

                    //Get the parent scroll viwer of the solution listbox.
                    VirtualizingStackPanel fatherItem = FindParent<VirtualizingStackPanel>(firsetItem);

                    //Loop to find the search result item own the selctedItem's data content.
                    //Update the mouse hover item instance by replacing the old instance with the new updated instance.
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(fatherItem); i++)
                    {
                        DependencyObject item = VisualTreeHelper.GetChild(fatherItem, i);

                        // Entries are matched by reference to the stored decorator. The flag is
                        // cleared only on a match, so if the entry is not realized, later Loaded
                        // events try again.
                        if ((item is ListBoxItem) && ((item as ListBoxItem).Content == ViewModel.maskSolutionItem))
                        {
                            _isScreenChange = false;

                            _listItem = item as ListBoxItem;

                            break;
                        }
                    }

                    Rect rect = new Rect();

                    Action action = () =>
                    {
                        //if the screen size changed, the listbox may need little time to sizechanged, so we need a delay.
                        System.Threading.Thread.Sleep(500);

                        bool flag = GetMaskRect(ref rect);
                        //set the mask window position
                        if (flag)
                        {
                            ViewModel.mask.SetMaskWindow(rect);
                        }
                    };
                    // Invoke is synchronous, so the wait and the mask update finish before this
                    // handler returns.
                    AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.Normal);
                }
                catch (Exception ex)
                {
                    if (_logger != null)
                    {
                        _logger.Log("TerraPL ProblemAndSolutionView Button_Loaded has exception: " + ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
        }
        #endregion

        #region ProblemsListScrollViewer
        private void ProblemsList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            double offset = 0;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point point = e.GetPosition(ProblemsList);

                // Drag scrolling works like this: moving the pointer down by 10 scrolls the
                // content back by 10. The position is stored every time so each move uses only its
                // own step.
                double deltaY = e.GetPosition(ProblemsList).Y - _currentProblemsListPos.Y;
                _currentProblemsListPos = point;

                // Scrolling is skipped when all content fits. The viewer is cached only after the
                // first press.
                if (_problemsListScrollViewer != null && _problemsListScrollViewer.ViewportHeight != _problemsListScrollViewer.ExtentHeight)
                {
                    offset = _problemsListScrollViewer.VerticalOffset - deltaY;
                    _problemsListScrollViewer.ScrollToVerticalOffset(offset);
                }
            }
        }

        private void ProblemsList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_problemsListScrollViewer == null)
                {
                    // This assumes the ListBox template is a Border holding the ScrollViewer. If
                    // it is not, the field stays null, and the next press tries again.
                    DependencyObject rootElement = VisualTreeHelper.GetChild(ProblemsList, 0);
                    rootElement = VisualTreeHelper.GetChild(rootElement, 0);
                    _problemsListScrollViewer = rootElement as ScrollViewer;
                }
                // The drag origin is reset on every press so the first move after it has no jump.
                _currentProblemsListPos = e.GetPosition(sender as ListBox);
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionView ProblemsList_PreviewMouseLeftButtonDown has exception: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }
        #endregion

        private void ProblemItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This is compared on release in ProblemItem_MouseLeftButtonUp. It is never cleared.
            _buttonDownItemBorder = sender as Border;
        }

        private void ViewModel_OnSolutionsAddCompleted(object sender, EventArgs agrs)
        {
            Action action = () =>
            {
                DisplaySolutionBottomGradient();
            };

            // The view model may raise these events off the UI thread, so the work is sent to the
            // UI dispatcher synchronously.
            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void ViewModel_OnProblemsAddCompleted(object sender, EventArgs agrs)
        {
            Action action = () =>
            {
                DisplayProblemBottomGradient();
            };

            AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void DisplaySolutionBottomGradient()
        {
            // The flag is reset here and set again below or by scroll events. UnMaskSolutionList
            // reads it.
            _scrollEnable = false;
            ScrollViewer s = FindChild<ScrollViewer>(SolutionsList);
            if (s == null)
            {
                return;
            }
            // Each call adds the handler again, so the handler runs once per earlier call.
            s.ScrollChanged += new ScrollChangedEventHandler(SolutionScrollViewer_ScrollChanged);

            var height = s.ScrollableHeight;
            // The bottom bar hides when nothing scrolls or when the view is already at the bottom.
            // A Collapsed bar is left as it is, and only a Visible one is turned to Hidden.
            if (height == 0 || (height != 0 && height == s.ExtentHeight) || (s.ContentVerticalOffset == s.ScrollableHeight))
            {
                if (BottomGradient2.Visibility != Visibility.Collapsed)
                {
                    BottomGradient2.Visibility = Visibility.Hidden;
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

        private void SolutionScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer s = (ScrollViewer)sender;
            if (s != null)
            {
                // Reaching the bottom hides the lower bar. Any other offset with scrollable
                // content shows it.
                if ((s.ContentVerticalOffset == s.ScrollableHeight))
                {
                    if (BottomGradient2.Visibility != Visibility.Collapsed)
                    {
                        BottomGradient2.Visibility = Visibility.Hidden;
                    }
                }
                else if (s.ScrollableHeight != 0)
                {
                    _scrollEnable = true;
                    if (BottomGradient2.Visibility != Visibility.Visible)
                    {
                        BottomGradient2.Visibility = Visibility.Visible;
                    }
                }
            }
            // The top bar shows whenever the view is scrolled away from the top.
            if (e.VerticalOffset == 0)
            {
                if (TopGradient2.Visibility != Visibility.Collapsed)
                {
                    TopGradient2.Visibility = Visibility.Hidden;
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

        private void DisplayProblemBottomGradient()
        {
            ScrollViewer s = FindChild<ScrollViewer>(ProblemsList);
            if (s == null)
            {
                return;
            }

            s.ScrollChanged += new ScrollChangedEventHandler(ProblemScrollViewer_ScrollChanged);
            var height = s.ScrollableHeight;
            if (height == 0 || (height != 0 && height == s.ExtentHeight) || (s.ContentVerticalOffset == s.ScrollableHeight))
            {
                if (BottomGradient.Visibility != Visibility.Collapsed)
                {
                    BottomGradient.Visibility = Visibility.Hidden;
                }
            }
            else if (BottomGradient.Visibility != Visibility.Visible)
            {
                BottomGradient.Visibility = Visibility.Visible;
            }
        }

        private void ProblemScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer s = (ScrollViewer)sender;
            if (s != null)
            {
                if ((s.ContentVerticalOffset == s.ScrollableHeight))
                {
                    if (BottomGradient.Visibility != Visibility.Collapsed)
                    {
                        BottomGradient.Visibility = Visibility.Hidden;
                    }
                }
                else if (s.ScrollableHeight != 0 && (BottomGradient.Visibility != Visibility.Visible))
                {
                    BottomGradient.Visibility = Visibility.Visible;
                }
            }
            if (e.VerticalOffset == 0)
            {
                if (TopGradient.Visibility != Visibility.Collapsed)
                {
                    TopGradient.Visibility = Visibility.Hidden;
                }
            }
            else if (TopGradient.Visibility != Visibility.Visible)
            {
                TopGradient.Visibility = Visibility.Visible;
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
        #endregion

        private void ProblemsList_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var scrollViewer = FindChild<ScrollViewer>(ProblemsList);
                if (scrollViewer != null)
                {
                    var scrollbar = FindChild<ScrollBar>(scrollViewer);
                    if (scrollbar != null)
                    {
                        if (Orientation.Vertical == scrollbar.Orientation && m_ScrollBarStyle != null)
                        {
                            scrollbar.Style = m_ScrollBarStyle;
                        }
                    }
                }
                // Pinning MaxHeight to the row height makes the list scroll inside the row instead
                // of growing past it.
                ProblemsList.MaxHeight = ProblemsListRow.ActualHeight;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionView ProblemsList_Loaded has exception: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        private void SolutionsList_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var scrollViewer = FindChild<ScrollViewer>(SolutionsList);
                if (scrollViewer != null)
                {
                    var scrollbar = FindChild<ScrollBar>(scrollViewer);
                    if (scrollbar != null)
                    {
                        if (Orientation.Vertical == scrollbar.Orientation && m_ScrollBarStyle != null)
                        {
                            scrollbar.Style = m_ScrollBarStyle;
                        }
                    }
                }

                SolutionsList.MaxHeight = SolutionsListRow.ActualHeight;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Log("TerraPL ProblemAndSolutionView SolutionsList_Loaded has exception: " + ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        /// <summary>
        /// Handles the Animation after the completion of the first page
        /// Hides the Stack panel from the View and stetches out the solutions columns
        /// </summary>
        private void FirstPageAnimation_Completed(object sender, EventArgs e)
        {
            // Calling this with nulls re-applies the bar style and MaxHeight after the solution
            // page has laid out.
            SolutionsList_Loaded(null, null);
            // adjust the horizom scroll bar
            ScrollViewer s = FindParent<ScrollViewer>(this);
            if (s != null)
            {
                // This reverses the Disabled setting made in SetSecondPage.
                if (s.HorizontalScrollBarVisibility != ScrollBarVisibility.Auto)
                {
                    s.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                }
            }
        }

        private void SetGradientBarToCollapse()
        {
            // Only visible bars are hidden, so collapsed ones stay collapsed.
            if (TopGradient.Visibility == Visibility.Visible)
            {
                TopGradient.Visibility = Visibility.Hidden;
            }
            if (TopGradient2.Visibility == Visibility.Visible)
            {
                TopGradient2.Visibility = Visibility.Hidden;
            }
            if (BottomGradient.Visibility == Visibility.Visible)
            {
                BottomGradient.Visibility = Visibility.Hidden;
            }
            if (BottomGradient2.Visibility == Visibility.Visible)
            {
                BottomGradient2.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (SecondPageSolution.Visibility != Visibility.Visible)
            {
                FirstPagePicture.BeginAnimation(WidthProperty, null);
            }

            DisplayProblemBottomGradient();
            DisplaySolutionBottomGradient();
            // MaxHeight has to follow the rows on every resize, or the lists keep their old
            // heights.
            ProblemsList.MaxHeight = ProblemsListRow.ActualHeight;
            SolutionsList.MaxHeight = SolutionsListRow.ActualHeight;
        }

        private void SetSolutionColumnWidth(double pageWidth = 0)
        {
            double width = 0.0;
            width = this.ActualWidth - Utilities.PROBLEM_GRID_WIDTH - Utilities.SOLUTION_MARGIN_WIDTH;
            // The solution column is never narrower than the problem grid, even if that pushes the
            // total past this control's width.
            if (width < Utilities.PROBLEM_GRID_WIDTH)
            {
                // issue list could support one column mininum reserved width
                width = Utilities.PROBLEM_GRID_WIDTH;
            }
            SecondPageSolution.Width = width;
        }

        private void UnSelectedListboxItem()
        {
            ProblemKnowledgeDecorator selectedElement = ProblemsList.SelectedItem as ProblemKnowledgeDecorator;

            if (selectedElement != null)
            {
                // The container is null when the item is not realized. The selection is then left
                // unchanged.
                ListBoxItem item = ProblemsList.ItemContainerGenerator.ContainerFromItem(selectedElement) as ListBoxItem;

                if (item != null)
                {
                    item.IsSelected = false;
                }
            }
        }

        private void SolutionsList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //If a mask window has showing , show it again to set it's width.
            if (ViewModel != null && ViewModel.mask != null && ViewModel.mask.IsVisible)
            {
                try
                {
                    //deal with problem that the added solution button feedback will not have mask
                    if (UnMaskSolutionList())
                    {
                        Rect rect = new Rect();
                        Point point = SolutionsList.PointToScreen(new Point(0, 0));
                        // The event's new size is used directly instead of ActualWidth and
                        // ActualHeight.
                        double width = e.NewSize.Width;
                        double height = e.NewSize.Height;

                        //check if it is hi-dpi  resolution
                        double deviceX = 1, deviceY = 1;
                        Utilities.GetDeviceCaps(ref deviceX, ref deviceY);

                        //calculate the point index base on device's scale
                        if (deviceX != 0 && deviceY != 0)
                        {
                            point.X = point.X / deviceX;
                            point.Y = point.Y / deviceY;
                        }

                        rect = new Rect(point, new System.Windows.Size(width, height));

                        ViewModel.mask.SetMaskWindow(rect);
                    }
                }
                catch (Exception ex)
                {
                    if (_logger != null)
                    {
                        _logger.Log("TerraPL ProblemAndSolutionView SolutionsList_SizeChanged has exception: " + ex.Message, Category.Exception, Priority.High);
                    }
                }
            }
        }

        /// <summary>
        /// determine to mask the solutionlist or not
        /// </summary>
        /// <returns></returns>
        private bool UnMaskSolutionList()
        {
            bool canUnMask = false;
            // This assumes the ListBox template is a Border wrapping the ScrollViewer. If the
            // template differs, scroll stays null, and only _scrollEnable decides.
            DependencyObject depObj = VisualTreeHelper.GetChild(SolutionsList, 0);
            ScrollViewer scroll = null;
            if (depObj != null)
            {
                depObj = VisualTreeHelper.GetChild(depObj, 0);
            }
            if (depObj != null)
            {
                scroll = depObj as ScrollViewer;
            }
            // The whole solution list gets masked when it can scroll: either _scrollEnable was set
            // by the gradient logic, or the inner ScrollViewer's viewport is shorter than its
            // content. A list that fits entirely gives false, and then only the clicked entry is
            // masked.
            if (_scrollEnable || (scroll != null && scroll.ViewportHeight != scroll.ExtentHeight))
            {
                canUnMask = true;
            }

            return canUnMask;
        }
    }
}
