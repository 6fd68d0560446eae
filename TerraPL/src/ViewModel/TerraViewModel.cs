/*
 * Chooses between a landscape and a portrait problem-and-solution view by comparing the primary
 * screen's pixel height with its width, and exposes the chosen view through TerraActiveWindow for
 * binding. The choice is made in the constructor and again on each RotateScreenXME message, which
 * also refreshes the chosen view's mask. The other methods pass selection, highlighting, paging
 * and resize requests to one or both views. ActiveWindow holds the quick link control taken from
 * the application service.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Solution.ServiceCore.Synchronization;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Logger;
using WelbeLio.UserAccessControl;
using WelbeLio.Localization;
using WelbeLio.PubSub;
using TerraPL.View;
namespace TerraPL.ViewModel
{
    [Export]
    public class TerraViewModel : BaseHubViewModel
    {
        private IQuickLinkControl _quickLinkControl = null;
        private readonly ProblemAndSolutionView _problemAndSolution;
        private readonly ProblemAndSolutionPortraitView _problemAndSolutionPortrait;
        private bool _executingFixAction = false;
        private ActionSynchronizationObject<FixActionKnowledge> _synchronizationObject;
        private TerraPL.Controls.TerraUIContentControl _terraControl;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILocalizationService _localizationService;

        /// <summary>
        /// Raises a change notification on every set, even when the same instance is assigned
        /// again.
        /// </summary>
        public IQuickLinkControl ActiveWindow
        {
            get { return _quickLinkControl; }
            set
            {
                _quickLinkControl = value;
                OnPropertyChanged("ActiveWindow");
            }
        }

        public TerraPL.Controls.TerraUIContentControl TerraActiveWindow
        {
            get { return _terraControl; }
            set
            {
                _terraControl = value;                
                OnPropertyChanged("TerraActiveWindow");              
            }
        }

        #region Import/constructors

        /// <summary>
        /// Both views come in through MEF. The constructor subscribes to rotation messages on the
        /// UI thread and then picks the first layout from the current screen shape.
        /// </summary>
        [ImportingConstructor]
        public TerraViewModel(ProblemAndSolutionView problemComponent, ProblemAndSolutionPortraitView problemComponentPortrait)
            : base("SOLUTION_CENTER_HUB")
        {
            ActiveWindow = AppCore.ApplicationService.GetInstanceOf<IQuickLinkControl>();
            _problemAndSolution = problemComponent;
            _problemAndSolutionPortrait = problemComponentPortrait;

            CrossModuleCommunication<RotateScreenXME>.Subscribe(new Action<RotateScreenXME>(this.RotateScreenEvent),
                                                                DispatchThread.UITHREAD);
          
                   
           SetTerraLayout();
          
            // MEF fills member imports only after the importing constructor returns, so the field
            // is still null here and the service is fetched directly. A later import or
            // recomposition may replace it.
            if (_localizationService == null)
            {
                this._localizationService =
                    AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }
        
            
        }
        
        #endregion
        public void SetHightLightIssue(string issueId)
        {
            if (_problemAndSolution != null)
            {
                _problemAndSolution.SetHightLightIssue(issueId);
            }
        }

        public void SetTroubleShooterLink()
        {
            // The control is fetched again and reassigned, which raises ActiveWindow's change
            // notification, before the link is set on it.
            ActiveWindow = AppCore.ApplicationService.GetInstanceOf<IQuickLinkControl>();
            _quickLinkControl.SetTroubleShooterLink();
        }

        public void SetSolutionCenterPage()
        {
            if (_problemAndSolution != null)
            {
                
                // After the view returns to its first page, the layout is chosen again from the
                // current screen shape. Nothing happens when the landscape view is null.
                _problemAndSolution.SetFirstPage();
                SetTerraLayout();
            }
        }

        public void SelectProblem(ProblemKnowledge problem)
        {
            // Problems are selected only in the landscape view, and solutions only in the portrait
            // view.
            _problemAndSolution.SelectProblem(problem, false);
        }

        public void SelectSolution(SolutionKnowledge solution)
        {
            _problemAndSolutionPortrait.SelectSolution(solution, false, false);
        }

        public void PageSizeChanged(double width)
        {
            // Only the landscape view is given the new width, but both views recompute their masks
            // for the page change.
            _problemAndSolution.PageSizeChanged(width);
            _problemAndSolution.SetMaskForPageChange();
            _problemAndSolutionPortrait.SetMaskForPageChange();
        }

        void RotateScreenEvent(RotateScreenXME xme)
        {
            try
            {
                AppCore.UIDispatcher.Invoke(new Action(
                    () =>
                        {
                            // Orientation comes from the primary screen's pixel bounds: 1080 wide
                            // by 1920 high counts as portrait, and equal sides count as landscape.
                            int current_height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                            int current_width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

                            if (current_height > current_width)
                            {
                                // portrait
                                _problemAndSolutionPortrait.SetPage();                              
                                _problemAndSolutionPortrait.SetMaskForScreenChange();
                                this.TerraActiveWindow = _problemAndSolutionPortrait;
                            }
                            else
                            {
                                // When maskPortrait on the landscape view's view model exists and
                                // is visible, the landscape view moves to its second page before
                                // its mask is refreshed. Each link in that chain is null-checked
                                // first.
                                if(this._problemAndSolution.ViewModel!=null&&
                                    this._problemAndSolution.ViewModel.maskPortrait!=null && 
                                    this._problemAndSolution.ViewModel.maskPortrait.IsVisible == true)
                                {
                                    this._problemAndSolution.SetSecondPage();
                                }
                                _problemAndSolution.SetMaskForScreenChange();
                                this.TerraActiveWindow = _problemAndSolution;
                            }
                            
                        })
                    , null);
            }
            catch (Exception ex)
            {
                // Only the message of an exception that reaches this point is logged, at high
                // priority, and the exception is not rethrown.
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log(String.Format("TerraPL TerraViewModel RotateScreenEvent has exception: {0}", ex.Message),
                                         Category.Exception, Priority.High);

            }
        }

        void SetTerraLayout()
        {
            int current_height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            int current_width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

            // Unlike RotateScreenEvent, this path refreshes neither view's mask and calls SetPage
            // only on the portrait view.
            if (current_height > current_width)
            {
                // portrait
                _problemAndSolutionPortrait.SetPage();                            
                this.TerraActiveWindow = _problemAndSolutionPortrait;
            }
            else
            {
                
                this.TerraActiveWindow = _problemAndSolution;
            }
        }
    }
}
