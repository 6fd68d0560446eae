/*
 * Maps each PathEnum member to a folder from Environment.GetFolderPath, and returns an empty
 * string for any other value.
 */
using System;
using System.ComponentModel.Composition;

namespace WelbeLio.KnownPath
{
    /// <summary>
    /// Folders shared by all users.
    /// </summary>
    [Export]
    public class KnownPathManager
    {
        public enum PathEnum
        {
            commonAppData,
            CommonDesktop,
            AppData,
            WindowsRoot,
            SystemRoot
        }

        public string GetKnownPath(PathEnum path)
        {
            switch (path)
            {
                case PathEnum.commonAppData:
                    return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                case PathEnum.CommonDesktop:
                    return Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
                // ApplicationData is the current user's roaming folder, so this one case differs
                // per user.
                case PathEnum.AppData:
                    return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                case PathEnum.WindowsRoot:
                    return Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                // Resolves to the System directory inside Windows, not to the Windows directory
                // itself, which WindowsRoot returns.
                case PathEnum.SystemRoot:
                    return Environment.GetFolderPath(Environment.SpecialFolder.System);
                // Reached only by a cast number outside the enum, such as (PathEnum)7, which gives
                // an empty string instead of an exception.
                default:
                    return string.Empty;
            }
        }
    }
}
