using System.ComponentModel.Composition;
using System.Windows.Input;
using SolveAPI;
using SolveAPI.Entities;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.PubSub;
using WelbeLio.StateManager;

namespace SolvePL.ViewModel
{
    /// <summary>
    /// ViewModel for the troubleshooter topic items in the application
    /// Each item that will be shown in the Home page or other main troubleshooter pages will be represented by a TopicActionItem
    /// </summary>
    /// Created for LBL: A4 (No Work Item)
    /// <seealso cref="IViewModel"/>
    /// <seealso cref="IItem"/>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TopicActionItem
    {
        /// <summary>
        /// Back end services that will be provided by SolveBL.dll
        /// </summary>
        [Import(typeof(ISolve))]
        private ISolve _solve;

        /// <summary>
        /// ICommand to execute when the troubleshooter item is clicked
        /// </summary>
        /// Created for LBL: A5 (No Work Item)
        /// <remarks>
        /// Every button that will be displayed on the UI is linked to an Execute(X)Command, this is what will be triggered
        ///</remarks>
        public ICommand ExecuteTopic { get; set; }

        /// <summary>
        /// Second entry point with different routing; see ExecuteTopicCommand2.
        /// </summary>
        public ICommand ExecuteTopic2 { get; set; }

        /// <summary>
        /// Assigned by the list view model right after creation; both commands dereference it, so
        /// it must be set before either runs.
        /// </summary>
        public TroubleshootersBaseViewModel ViewModel;

        /// <summary>
        /// Access the Troubleshooter properties that are defined from the server
        /// </summary>
        public TroubleshooterEntity TroubleshooterEntity { get; set; }

        /// <summary>
        /// Helper property to expose the Troubleshooter's Topic (Name)
        /// </summary>
        public string Topic
        {
            // TroubleshooterEntity must be set before these helpers are read, or they throw.
            get { return TroubleshooterEntity.Name; }
        }

        /// <summary>
        /// Helper property to expose the Troubleshooter's Description
        /// </summary>
        public string Description
        {
            get { return TroubleshooterEntity.Description; }
        }

        /// <summary>
        /// Helper property to expose the Troubleshooter's Action (The action that will be run to display the requested info once the troubleshooter is executed)
        /// </summary>
        public string Action
        {
            get { return TroubleshooterEntity.Action; }
        }

        public bool ElevationRequired
        {
            get { return TroubleshooterEntity.RequiresElevation; }
        }

        /// <summary>
        /// Initializes the TopicActionItem with the solveBackEnd
        /// </summary>
        /// <param name="solve">provided by the backend</param>
        /// <remarks>
        /// Created for LBL: A5
        /// </remarks>
        [ImportingConstructor]
        public TopicActionItem(ISolve solve)
        {
            // The first command is created with LockType.Block, while the second command uses the
            // default.
            ExecuteTopic = new DelegateCommand<string>(ExecuteTopicCommand, LockType.Block);
            ExecuteTopic2 = new DelegateCommand<string>(ExecuteTopicCommand2);
            _solve = solve;
        }

        /// <summary>
        /// Cconvenience method used to execute the codeaction tied to this item's troubleshooterentity
        /// 
        /// </summary>
        /// <remarks>
        /// Created for LBL: A5 
        /// </remarks>
        private void ExecuteTopicCommand(string param)
        {
            // Param is stored on the shared base view model before execution, so
            // ExecuteTopicCommand2 later branches on the value set by the last call to this
            // command.
            ViewModel.Param = param;
            // Clears the post list before each run so results from an earlier troubleshooter are
            // not carried over.
            _solve.ClearPostList();
            _solve.ExecuteTroubleshooterAsync(TroubleshooterEntity, ViewModel.OnCompleted, false);
        }

        private void ExecuteTopicCommand2(string param)
        {
            // An empty param does nothing; a null param throws here.
            if (!param.Equals(""))
            {
                // Branches on the stored ViewModel.Param, not on param: web or NoList prefixes
                // close the list and run without a completion callback, and anything else hides
                // the UI and runs with OnCompleted2 and the flag set to true.
                if (ViewModel.Param.StartsWith("web") || ViewModel.Param.StartsWith("NoList"))
                {
                    CrossModuleCommunication<UIEvent>.Publish(new UIEvent() { EventTarget = "NotListed_Close" });
                    _solve.ExecuteTroubleshooterAsync(TroubleshooterEntity, null, false);
                }
                else
                {
                    CrossModuleCommunication<UIEvent>.Publish(new UIEvent() { EventTarget = "hide" });
                    _solve.ExecuteTroubleshooterAsync(TroubleshooterEntity, ViewModel.OnCompleted2, true);
                }
            }
        }
    }

    /// <summary>
    /// Glorified data container to represent a troubleshooter extension
    /// Extensions can be added though a troubleshooter's XML file
    /// </summary>
    /// Created for LBL: n/a
    /// <seealso cref="IItem"/>
    public class TroubleshooterExtensionItem
    {
        public string Topic { get; set; }

        public string Description { get; set; }

        public ICommand ExecuteTopic { get; set; }
    }
}
