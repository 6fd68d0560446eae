/*
 * Static helpers for the toast program: resolving known Windows folders through
 * SHGetKnownFolderPath, mapping configuration strings to toast image paths and duration values,
 * and starting other executables. LaunchTargetProcess starts a program only after
 * VerifyDigitalSignature accepts its certificate, while LaunchTargetProcessWithNoDigitalSignature
 * starts it with no check. Both launchers hide the window and redirect standard output, and when
 * asked to wait they read all output before waiting for exit.
 */
using System.Diagnostics;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace VCDesktopToast
{
    public class Utility
    {
        /// <summary>
        /// Returns an HRESULT; on success pszPath points to a native string the caller must free
        /// with FreeCoTaskMem, as GetPathById does.
        /// </summary>
        [DllImportAttribute("Shell32.dll", EntryPoint = "SHGetKnownFolderPath")]
        private static extern int SHGetKnownFolderPath(
        [MarshalAs(UnmanagedType.LPStruct)]Guid rfid,
        uint dwFlags,
        IntPtr hToken,
        out IntPtr pszPath);

        /// <summary>
        /// Each value maps to one fixed known-folder GUID in GetKnownPath.
        /// </summary>
        public enum PathEnum
        {
            ProgramFiles,
            ProgramFilesX86,
            ProgramData,
            windir,
            Temp,
            system32
        }

        /// <summary>
        /// A failed lookup in GetPathById returns an empty string, as does a value matching no
        /// case; callers that append a suffix then get a path starting with a backslash, which
        /// Windows resolves from the current drive's root.
        /// </summary>
        public static string GetKnownPath(PathEnum pathNum)
        {
            string ret = string.Empty;
            switch (pathNum)
            {
                case PathEnum.ProgramFiles:
                    ret = GetPathById(new Guid("905e63b6-c1bf-494e-b29c-65b732d3d21a"));
                    break;
                case PathEnum.ProgramFilesX86:
                    ret = GetPathById(new Guid("7C5A40EF-A0FB-4BFC-874A-C0F2E0B9FA8E"));
                    break;
                case PathEnum.ProgramData:
                    ret = GetPathById(new Guid("62AB5D82-FDC1-4DC3-A9DD-070D1D495D97"));
                    break;
                case PathEnum.windir:
                    ret = GetPathById(new Guid("F38BF404-1D43-42F2-9305-67DE0B28FC23"));
                    break;
                case PathEnum.Temp:
                    // Temp appends a fixed \AppData\Local\Temp suffix to whatever folder this GUID
                    // resolves to.
                    ret = GetPathById(new Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173")) + "\\AppData\\Local\\Temp";
                    break;
                case PathEnum.system32:
                    ret = GetPathById(new Guid("1AC14E77-02E7-4E5D-B744-2EB1AE5198B7"));
                    break;
            }
            return ret;
        }

        public static string GetImagePathFromNicationType(string typeName)
        {
            string imageRelativePath = "file:///" + System.IO.Path.GetFullPath(@"Assets\information_Toast.png");

            switch (typeName)
            {
                case "Normal":
                case "Information":
                    imageRelativePath = "file:///" + System.IO.Path.GetFullPath(@"Assets\information_Toast.png");
                    break;
                case "Error":
                    imageRelativePath = "file:///" + System.IO.Path.GetFullPath(@"Assets\Error_Toast.png");
                    break;
                case "Help":
                    imageRelativePath = "file:///" + System.IO.Path.GetFullPath(@"Assets\question_Toast.png");
                    break;
                case "Warning":
                case "Critical":
                    imageRelativePath = "file:///" + System.IO.Path.GetFullPath(@"Assets\warning_Toast.png");
                    break;
            }

            return imageRelativePath;
        }

        /// <summary>
        /// Maps configuration names to the two duration values the toast XML accepts: only Short
        /// gives short, while Long, Infinite and any unknown or null name give long. Matching is
        /// case-sensitive, so short maps to long.
        /// </summary>
        public static string GetToastDurationFromString(string durationName)
        {
            string duration = "long";
            switch (durationName)
            {
                case "Long":
                case "Infinite":
                    duration = "long";
                    break;
                case "Short":
                    duration = "short";
                    break;
            }

            return duration;
        }

        /// <summary>
        /// Returns false if the signature check fails, starting throws, or, when waiting, the exit
        /// code is non-zero; without wait it returns true as soon as the process has started.
        /// </summary>
        public static bool LaunchTargetProcess(string fullPath, string workDirectory, string command, bool wait)
        {
            bool result = true;
            try
            {
                using (Process pro = new Process())
                {
                    if (!VerifyDigitalSignature(fullPath))
                    {
                        return false;
                    }

                    ProcessStartInfo proInfo = new ProcessStartInfo(fullPath);
                    proInfo.WorkingDirectory = workDirectory;
                    proInfo.Arguments = command;
                    // RedirectStandardOutput is only allowed when UseShellExecute is false.
                    proInfo.UseShellExecute = false;
                    proInfo.RedirectStandardOutput = true;
                    proInfo.CreateNoWindow = true;
                    proInfo.WindowStyle = ProcessWindowStyle.Normal;
                    pro.StartInfo = proInfo;
                    pro.Start();
                    if (wait)
                    {
                        // Output is drained before WaitForExit so a child that fills the pipe
                        // buffer cannot stall while this process waits on it.
                        pro.StandardOutput.ReadToEnd();
                        pro.WaitForExit();
                        if (pro.ExitCode != 0)
                        {
                            result = false;
                        }
                    }
                }

            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Same launch steps with no signature check and no result; every exception is swallowed,
        /// so a missing executable fails silently.
        /// </summary>
        public static void LaunchTargetProcessWithNoDigitalSignature(string name, string workDirectory, string command, bool wait)
        {
            try
            {
                using (Process pro = new Process())
                {
                    // Path.Combine returns name unchanged when it is already absolute, as the path
                    // InstallShortcut passes is.
                    var fullPath = System.IO.Path.Combine(workDirectory, name);
                    ProcessStartInfo proInfo = new ProcessStartInfo(fullPath);
                    proInfo.WorkingDirectory = workDirectory;
                    proInfo.Arguments = command;
                    proInfo.UseShellExecute = false;
                    proInfo.RedirectStandardOutput = true;
                    proInfo.CreateNoWindow = true;
                    proInfo.WindowStyle = ProcessWindowStyle.Normal;
                    pro.StartInfo = proInfo;
                    pro.Start();
                    if (wait)
                    {
                        pro.StandardOutput.ReadToEnd();
                        pro.WaitForExit();
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// True only when the file carries a certificate whose subject contains a fixed vendor
        /// name, ignoring case; an unsigned file or any read error gives false.
        /// </summary>
        private static bool VerifyDigitalSignature(string fileName)
        {
            bool result = false;

            try
            {
                var cert = X509Certificate.CreateFromSignedFile(fileName);

                if (cert != null && !string.IsNullOrEmpty(cert.Subject) && cert.Subject.IndexOf("sony", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    result = true;
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Copies the UTF-16 string the shell returned into a managed string before freeing the
        /// native buffer; any non-zero result gives an empty string.
        /// </summary>
        private static string GetPathById(Guid rfid)
        {
            IntPtr pszPath = IntPtr.Zero;
            if (SHGetKnownFolderPath(rfid, 0, IntPtr.Zero, out pszPath) == 0)
            {
                string path = Marshal.PtrToStringUni(pszPath);
                Marshal.FreeCoTaskMem(pszPath);
                return path;
            }

            return string.Empty;
        }
    }
}
