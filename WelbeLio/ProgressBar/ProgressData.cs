/*
 * Keeps a progress bar's state in bindable properties. MEF makes one shared instance, so every
 * importer of IProgressData drives the same bar. Each setter hands its field by reference and the
 * property's name to the base class's Set, so renaming a property means changing that string too.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using WelbeLio.BaseClasses;

namespace WelbeLio.ProgressBar
{
    /// <summary>
    /// The shell's one progress bar: a task sets its values, the main window shows them while
    /// IsVisible is set, and its cancel button runs CancelCommand, which raises CancelRequested.
    /// </summary>
    [Export(typeof(IProgressData))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProgressData : BaseViewModel, IProgressData
    {
        private bool _isVisible;
        private bool _enableCancelButton;
        private bool _isIndeterminateProgress;
        private int _progress;
        private string _title;
        private string _description;
        private bool _inOCC;
        private string _toolBranding;

        public ProgressData()
        {
            // The command is built once here, so views binding to CancelCommand keep one instance;
            // running it calls OnCancelRequested.
            CancelCommand = new DelegateCommand(OnCancelRequested);
        }

        public event EventHandler CancelRequested;

        public ICommand CancelCommand { get; private set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { Set("IsVisible", ref _isVisible, value); }
        }

        public bool EnableCancelButton
        {
            get { return _enableCancelButton; }
            set { Set("EnableCancelButton", ref _enableCancelButton, value); }
        }

        public bool IsIndeterminateProgress
        {
            get { return _isIndeterminateProgress; }
            set { Set("IsIndeterminateProgress", ref _isIndeterminateProgress, value); }
        }

        public int Progress
        {
            get { return _progress; }
            set { Set("Progress", ref _progress, value); }
        }

        public string Title
        {
            get { return _title; }
            set { Set("Title", ref _title, value); }
        }

        public string Description
        {
            get { return _description; }
            set { Set("Description", ref _description, value); }
        }

        public bool InOCC
        {
            get { return _inOCC; }
            set { Set("InOCC", ref _inOCC, value); }
        }

        public string ToolBranding
        {
            get { return _toolBranding; }
            set { Set("ToolBranding", ref _toolBranding, value); }
        }

        private void OnCancelRequested()
        {
            // Copying the handler to a local first means an unsubscribe on another thread between
            // the check and the call cannot leave a null delegate to invoke.
            EventHandler handler = CancelRequested;
            if (handler != null)
            {
                // The sender is this shared instance and no event data is passed.
                handler(this, EventArgs.Empty);
            }
        }
    }
}
