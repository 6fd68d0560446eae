// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (no package serves it): the task dialog is shown as a WinForms message box.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    [Flags]
    public enum TaskDialogStandardButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32,
        CustomButtonClicked = 256
    }

    public enum TaskDialogStandardIcon
    {
        None = 0,
        Warning = 65535,
        Error = 65534,
        Information = 65533,
        Shield = 65532
    }

    public enum TaskDialogStartupLocation
    {
        CenterScreen,
        CenterOwner
    }

    public class TaskDialog
    {
        public TaskDialogStandardIcon Icon { get; set; }
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public string InstructionText { get; set; }
        public string Caption { get; set; }
        public string Text { get; set; }
        public IntPtr OwnerWindowHandle { get; set; }
        /// <summary>
        /// StartupLocation, OwnerWindowHandle and Cancelable are never read here; the form always
        /// opens centered on screen without an owner.
        /// </summary>
        public TaskDialogStartupLocation StartupLocation { get; set; }
        public bool Cancelable { get; set; }
        public bool HyperlinksEnabled { get; set; }
        public bool? FooterCheckBoxChecked { get; set; }
        public string FooterCheckBoxText { get; set; }
        public TaskDialogControlCollection Controls { get; } = new TaskDialogControlCollection();

        /// <summary>
        /// Closing is raised only after the window or message box has closed, so setting Cancel has
        /// no effect here, unlike the Code Pack, where it keeps the dialog open.
        /// </summary>
        public event EventHandler<TaskDialogClosingEventArgs> Closing;
        public event EventHandler<TaskDialogHyperlinkClickedEventArgs> HyperlinkClick;

        private Form _form;
        private TaskDialogResult? _closeResult;

        public void Close()
        {
            if (_form != null)
                _form.Close();
        }

        public void Close(TaskDialogResult closingResult)
        {
            _closeResult = closingResult;
            Close();
        }

        public TaskDialogResult Show()
        {
            TaskDialogResult result = Controls.Count > 0 || HyperlinksEnabled || !string.IsNullOrEmpty(FooterCheckBoxText) ? ShowForm() : ShowMessageBox();
            if (Closing != null)
                Closing(this, new TaskDialogClosingEventArgs { TaskDialogResult = result });
            return result;
        }

        private TaskDialogResult ShowForm()
        {
            TaskDialogResult result = Controls.Count > 0 ? TaskDialogResult.CustomButtonClicked : TaskDialogResult.Ok;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = true };
            _form = new Form { Text = Caption, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, StartPosition = FormStartPosition.CenterScreen };
            _form.Controls.Add(panel);
            string text = string.IsNullOrEmpty(InstructionText) ? Text : InstructionText + Environment.NewLine + Environment.NewLine + Text;
            var label = new LinkLabel { AutoSize = true, MaximumSize = new System.Drawing.Size(480, 0) };
            var match = System.Text.RegularExpressions.Regex.Match(text ?? string.Empty, "<a href=\"([^\"]*)\">([^<]*)</a>");
            // Only the first anchor becomes a link; later anchors stay in the text as raw markup,
            // unlike the Code Pack's task dialog, which links each one.
            if (HyperlinksEnabled && match.Success)
            {
                label.Text = text.Substring(0, match.Index) + match.Groups[2].Value + text.Substring(match.Index + match.Length);
                label.Links.Add(match.Index, match.Groups[2].Length, match.Groups[1].Value);
                label.LinkClicked += (s, e) =>
                {
                    if (HyperlinkClick != null)
                        HyperlinkClick(this, new TaskDialogHyperlinkClickedEventArgs((string)e.Link.LinkData));
                };
            }
            else
            {
                label.Text = text;
            }
            panel.Controls.Add(label);
            // Command links show as plain buttons without their Instruction, and Default is never
            // read.
            foreach (TaskDialogCommandLink link in Controls)
            {
                var button = new Button { Text = link.Text, AutoSize = true };
                TaskDialogCommandLink current = link;
                button.Click += (s, e) => current.RaiseClick();
                panel.Controls.Add(button);
            }
            if (!string.IsNullOrEmpty(FooterCheckBoxText))
            {
                var footer = new CheckBox { Text = FooterCheckBoxText, AutoSize = true, Checked = FooterCheckBoxChecked == true };
                footer.CheckedChanged += (s, e) => FooterCheckBoxChecked = footer.Checked;
                panel.Controls.Add(footer);
            }
            if (Controls.Count == 0 && (StandardButtons & TaskDialogStandardButtons.Yes) != 0 && (StandardButtons & TaskDialogStandardButtons.No) != 0)
            {
                var yes = new Button { Text = "Yes", AutoSize = true };
                yes.Click += (s, e) => Close(TaskDialogResult.Yes);
                panel.Controls.Add(yes);
                var no = new Button { Text = "No", AutoSize = true };
                no.Click += (s, e) => Close(TaskDialogResult.No);
                panel.Controls.Add(no);
            }
            else if (Controls.Count == 0)
            {
                var ok = new Button { Text = "OK", AutoSize = true };
                ok.Click += (s, e) => _form.Close();
                panel.Controls.Add(ok);
            }
            _closeResult = null;
            _form.ShowDialog();
            _form = null;
            return _closeResult ?? result;
        }

        private TaskDialogResult ShowMessageBox()
        {
            TaskDialogStandardButtons b = StandardButtons;
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            if ((b & TaskDialogStandardButtons.Yes) != 0 && (b & TaskDialogStandardButtons.No) != 0)
                buttons = (b & TaskDialogStandardButtons.Cancel) != 0 ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo;
            else if ((b & TaskDialogStandardButtons.Retry) != 0)
                buttons = MessageBoxButtons.RetryCancel;
            else if ((b & TaskDialogStandardButtons.Cancel) != 0)
                buttons = MessageBoxButtons.OKCancel;

            MessageBoxIcon icon = MessageBoxIcon.None;
            // Shield is shown with the warning icon, since a message box has no shield icon;
            // ShowForm shows no icon at all.
            if (Icon == TaskDialogStandardIcon.Information) icon = MessageBoxIcon.Information;
            else if (Icon == TaskDialogStandardIcon.Warning || Icon == TaskDialogStandardIcon.Shield) icon = MessageBoxIcon.Warning;
            else if (Icon == TaskDialogStandardIcon.Error) icon = MessageBoxIcon.Error;

            string text = string.IsNullOrEmpty(InstructionText) ? Text : InstructionText + Environment.NewLine + Environment.NewLine + Text;
            switch (MessageBox.Show(text, Caption, buttons, icon))
            {
                case DialogResult.OK: return TaskDialogResult.Ok;
                case DialogResult.Yes: return TaskDialogResult.Yes;
                case DialogResult.No: return TaskDialogResult.No;
                case DialogResult.Retry: return TaskDialogResult.Retry;
                // With Close among the buttons, the message box's Cancel stands in for it.
                case DialogResult.Cancel: return (b & TaskDialogStandardButtons.Close) != 0 ? TaskDialogResult.Close : TaskDialogResult.Cancel;
                default: return TaskDialogResult.None;
            }
        }
    }

    public class TaskDialogCommandLink
    {
        public TaskDialogCommandLink(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public TaskDialogCommandLink(string name, string text, string instruction)
            : this(name, text)
        {
            Instruction = instruction;
        }

        public string Name { get; private set; }
        public string Text { get; set; }
        public string Instruction { get; set; }
        public bool Default { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class TaskDialogControlCollection : System.Collections.ObjectModel.Collection<TaskDialogCommandLink>
    {
    }

    public class TaskDialogClosingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public TaskDialogResult TaskDialogResult { get; set; }
    }

    public class TaskDialogHyperlinkClickedEventArgs : EventArgs
    {
        public TaskDialogHyperlinkClickedEventArgs(string linkText)
        {
            LinkText = linkText;
        }

        public string LinkText { get; private set; }
    }
}
