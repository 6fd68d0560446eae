/*
 * Shared MEF part holding one pen-support flag; it raises no change notification, so readers copy
 * its value instead of binding to it.
 */
using WelbeLio.App;
using System.ComponentModel.Composition;

namespace SolvePL.ViewModel
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ListViewSupport
    {
        private bool _isSupportPen;
        public bool IsSupportPen
        {
            get
            {
                return _isSupportPen;
            }

            set
            {
                _isSupportPen = value;
            }
        }
    }
}
