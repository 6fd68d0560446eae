/*
 * Holds a topic, its description and a command for one filter entry. Instances are not shared, so
 * each import gets its own.
 */
using System.ComponentModel.Composition;
namespace SolvePL.ViewModel
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class FilterActionItem
    {
        #region Public Fields

        public System.Windows.Input.ICommand ExecuteTopic { get; set; }

        public string Topic { get; set; }

        public string Description { get; set; }

        #endregion  

        #region Constructor

        public FilterActionItem()
        {
            // The command takes a string parameter and passes it to ExecuteTopicCommand.
            ExecuteTopic = new WelbeLio.BaseClasses.DelegateCommand<string>(ExecuteTopicCommand);
        }

        #endregion

        #region Private Methods

        private void ExecuteTopicCommand(string param)
        {
        }

        #endregion
    }
}
