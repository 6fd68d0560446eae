/*
 * Shared view model for the list page's bottom-right image. It takes the pen-support flag from
 * ListViewSupport once at construction. It shows the image except in snap view, and re-checks
 * whenever Windows reports a Desktop or Icon preference change.
 */
using System.ComponentModel.Composition;
using System.Security.Principal;
using Microsoft.Win32;
using MiteVel.Utilities;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.UserAccessControl;

namespace SolvePL.ViewModel
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ListImageViewModel : BaseViewModel
    {
        [Import]
        private ListViewSupport _penSupport;
        private bool _isSupportPen;

        /// <summary>
        /// True unless the window is in snap view; ChangeLayout sets it.
        /// </summary>
        private bool _isImageVisiblity;

        public bool IsSupportPen
        {
            get
            {
                return _isSupportPen;
            }

            set
            {
                _isSupportPen = value;
                OnPropertyChanged("IsSupportPen");
            }
        }

        public bool IsImageVisiblity
        {
            get
            {
                return _isImageVisiblity;
            }

            set
            {
                _isImageVisiblity = value;
                OnPropertyChanged("IsImageVisiblity");
            }
        }

        /// <summary>
        /// Imports are not yet set inside the constructor, so ListViewSupport is resolved from the
        /// service locator before its pen flag is copied; later changes to that flag are not picked
        /// up.
        /// </summary>
        public ListImageViewModel()
        {
            if (_penSupport == null)
                _penSupport = AppCore.ApplicationService.GetInstanceOf<ListViewSupport>();

            IsSupportPen = _penSupport.IsSupportPen;

            ChangeLayout();

            // Subscribes to a static system event, and the handler re-runs the snap-view check
            // after the display changes.
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(DisplaySettingsChanged);
        }

        private void DisplaySettingsChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Other preference categories leave the layout as it is.
            if (e.Category == UserPreferenceCategory.Desktop ||
                e.Category == UserPreferenceCategory.Icon)
            {
                ChangeLayout();
            }
        }

        private void ChangeLayout()
        {
            if (MiteVel.Utilities.VCUtilities.WindowSizeManager.IsSnapView())
            {
                IsImageVisiblity = false;
            }
            else
            {
                IsImageVisiblity = true;
            }
        }
    }
}
