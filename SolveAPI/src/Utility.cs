/*
 * Offers shared helpers: a per-type cache of ITemplate instances guarded by one lock, the
 * application base directory, a task dialog built from a bit mask of buttons, and Windows role
 * checks for guest and administrator.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using System.IO;

using Microsoft.WindowsAPICodePack.Dialogs;
using SolveAPI.Entities;
using System.Threading;

namespace SolveAPI
{
    public static class Utility
    {
        /// <summary>
        /// Keyed by the exact requested type, so it holds at most one instance per type.
        /// </summary>
        private static readonly Dictionary<Type, ITemplate> _templates = new Dictionary<Type, ITemplate>();

        public static T GetTemplate<T>() where T : ITemplate, new()
        {
            T template;
            lock (locker)
            {
                // first see if the necessary type exists
                if (!_templates.ContainsKey(typeof(T)))
                {
                    // For a reference type default(T) is null, so a new instance is built; for a
                    // value type the default value itself is stored.
                    template = default(T) == null ? new T() : default(T);		// create an instance of this type
                    _templates.Add(typeof(T), template);						// store the instance so we don't need to create another
                }
                return (T)_templates[typeof(T)];
            }
        }

        public static T GetFirstMatchTemplate<T>() where T : ITemplate, new()
        {
            lock (locker)
            {
                // Matches subtypes too, so an instance cached under a derived type's key can be
                // returned; throws if nothing matches.
                foreach (var item in _templates.Values)
                    if (item is T)
                        return (T)item;		// return the first item which matches the type

                throw new Exception("No instances of this type exists.");
            }
        }

        public static string DoaminRootDirectory()
        {
            string strParentDir = AppDomain.CurrentDomain.BaseDirectory;
            UriBuilder uri = new UriBuilder(strParentDir);
            // UriBuilder escapes characters such as spaces, so they are unescaped before
            // GetDirectoryName trims the last segment.
            string path = Uri.UnescapeDataString(uri.Path);

            return Path.GetDirectoryName(path);
        }

        public static TaskDialogResult ShowTaskDialog(
            string caption, string content, string instruction, int buttonSet, TaskDialogStandardIcon icon, Window parentWindow = null)
        {
            TaskDialog dialog = new TaskDialog();
            TaskDialogStandardButtons buttons = TaskDialogStandardButtons.None;
            // Bits map to buttons: 0x1 Ok, 0x2 Yes, 0x4 No, 0x8 Cancel, 0x10 Retry, 0x20 Close;
            // e.g. 0x6 gives Yes and No.
            if ((buttonSet & 0x00000001) == 0x00000001)
                buttons = buttons | TaskDialogStandardButtons.Ok;
            if ((buttonSet & 0x00000008) == 0x00000008)
                buttons = buttons | TaskDialogStandardButtons.Cancel;
            if ((buttonSet & 0x00000002) == 0x00000002)
                buttons = buttons | TaskDialogStandardButtons.Yes;
            if ((buttonSet & 0x00000004) == 0x00000004)
                buttons = buttons | TaskDialogStandardButtons.No;
            if ((buttonSet & 0x00000020) == 0x00000020)
                buttons = buttons | TaskDialogStandardButtons.Close;
            if ((buttonSet & 0x00000010) == 0x00000010)
                buttons = buttons | TaskDialogStandardButtons.Retry;

            dialog.Icon = icon;
            dialog.StandardButtons = buttons;
            dialog.InstructionText = instruction;
            dialog.Caption = caption;
            dialog.Text = content;
            // Without a parent, the application's main window owns the dialog, which is centred on
            // it.
            dialog.OwnerWindowHandle = new WindowInteropHelper(parentWindow != null ? parentWindow : Application.Current.MainWindow).Handle;
            dialog.StartupLocation = TaskDialogStartupLocation.CenterOwner;
            return dialog.Show();
        }

        private static object locker = new Object();

        public static bool IsGuest()
        {
            bool isGuest = false;
            var domain = Thread.GetDomain();
            // Setting the policy makes Thread.CurrentPrincipal a WindowsPrincipal, so the cast
            // below holds; the policy applies to the whole app domain.
            domain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            WindowsPrincipal principal = (WindowsPrincipal)Thread.CurrentPrincipal;
            isGuest = principal.IsInRole(WindowsBuiltInRole.Guest);
            return isGuest;
        }

        public static bool IsRunningAsAdministor()
        {
            bool isAdmin = false;
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // Checks the token the process runs with, so under UAC an unelevated administrator
            // account reports false.
            isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            return isAdmin;
        }
    }
}
