/*
 * Resolves Windows known-folder paths for a fixed set of folder kinds. GetKnownPath maps each
 * PathEnum value to a folder GUID, sometimes appends a fixed subpath, and passes the GUID to
 * GetPathById. GetPathById calls SHGetKnownFolderPath through P/Invoke and copies the returned
 * string. An unmatched enum value yields an empty string, and a failed lookup gives an empty base
 * path.
 */
using System;
using System.Runtime.InteropServices;


namespace MiteVel.Utilities.VCUtilities.KnownPath
{
    /// <summary>
    /// Manage known path used by PELVOVAN Care
    /// </summary>
    public class KnownPathManager
    {
        /// <summary>
        /// SHGetKnownFolderPath を呼び出して、戻り値を返す
        /// </summary>
        /// <param name="rfid">フォルダを特定するための GUID</param>
        /// <param name="dwFlags">リダイレクトまたはユーザー固有のパスなどを考慮するかどうか</param>
        /// <param name="hToken">アクセストークン (通常は NULL)</param>
        /// <param name="pszPath">返されるフォルダのパス (IntPtr) ※ Marshal.PtrToStringUni で文字列に変換する</param>
        /// <returns>結果</returns>
        [System.Runtime.InteropServices.DllImport("Shell32.dll")]
        private static extern int SHGetKnownFolderPath(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)]
            System.Guid rfid,
            uint dwFlags,
            IntPtr hToken,
            out	IntPtr pszPath);

        /// <summary>
        /// The last three members are aliases that share the values of ProgramFilesX86, system32
        /// and ProgramData, so they reach the same switch cases.
        /// </summary>
        public enum PathEnum : int { ProgramFiles, ProgramFilesX86, ProgramData, windir, Temp, system32, Profile, MiteVelCommonAppDataPath, WindowsProgramFilesX86 = ProgramFilesX86, System32 = system32, CommonAppData = ProgramData };

        /// <summary>
        /// Get Know path(ProgramFiles, ProgramData) by Specified Guid
        /// </summary>
        /// <param name="pathNum">path number</param>
        /// <returns>the path of ProgramFiles or ProgramData</returns>
        public string GetKnownPath(PathEnum pathNum)
        {
            // Stays empty for a value with no case, such as (PathEnum)99.
            string returnPath = string.Empty;

            switch(pathNum)
            {
                case PathEnum.ProgramFiles:
                    returnPath = GetPathById(new System.Guid("905e63b6-c1bf-494e-b29c-65b732d3d21a"));
                    break;
                case PathEnum.ProgramFilesX86:
                    returnPath = GetPathById(new System.Guid("7C5A40EF-A0FB-4BFC-874A-C0F2E0B9FA8E"));
                    break;
                case PathEnum.ProgramData:
                    returnPath = GetPathById(new System.Guid("62AB5D82-FDC1-4DC3-A9DD-070D1D495D97"));
                    break;
                case PathEnum.windir:
                    returnPath = GetPathById(new System.Guid("F38BF404-1D43-42F2-9305-67DE0B28FC23"));
                    break;
                case PathEnum.Temp:
                    // Reuses the Profile GUID and appends the per-user temp subpath, so a profile
                    // of C:\Users\a gives C:\Users\a\AppData\Local\Temp.
                    returnPath = GetPathById(new System.Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173")) + @"\AppData\Local\Temp";
                    break;
                case PathEnum.system32:
                    returnPath = GetPathById(new System.Guid("1AC14E77-02E7-4E5D-B744-2EB1AE5198B7"));
                    break;
                case PathEnum.Profile:
                    returnPath = GetPathById(new System.Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173"));
                    break;
                case PathEnum.MiteVelCommonAppDataPath:
                    // Uses the same GUID as ProgramData and appends a fixed vendor and product
                    // subfolder.
                    returnPath = GetPathById(new System.Guid("62AB5D82-FDC1-4DC3-A9DD-070D1D495D97")) + @"\Sony Corporation\PELVOVAN Care";
                    break;
            }
            return returnPath;
        }

        /// <summary>
        /// Get the Path by rfid Guid defined in KNONFOLDERID
        /// </summary>
        /// <param name="rfid">Guid in GNOWNFOLDERID</param>
        /// <returns>Folder path</returns>
        private string GetPathById(System.Guid rfid)
        {
            IntPtr pszPath = IntPtr.Zero;
            // Flags 0 requests the default path, and a zero token means the current user. A return
            // of 0 (S_OK) means pszPath points to a shell-allocated Unicode string.
            int result = SHGetKnownFolderPath(rfid, 0, IntPtr.Zero, out pszPath);
            if(result == 0)
            {
                string path = Marshal.PtrToStringUni(pszPath);
                // PtrToStringUni has already copied the text, so the shell's buffer is released
                // with the COM task allocator.
                Marshal.FreeCoTaskMem(pszPath);
                return path;
            }
            else
            {
                // The failing HRESULT is discarded, and callers only see an empty string.
                return string.Empty;
            }
        }
    }
}
