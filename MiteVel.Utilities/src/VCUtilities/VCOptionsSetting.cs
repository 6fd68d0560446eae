/*
 * Reads and writes a fixed set of unsigned 32-bit option values kept under one key of the local
 * machine registry, in both directions through its 64-bit view. The constructor fills a table that
 * maps each SettingEnum member to a registry value name and a fallback value. Reading uses the raw
 * advapi32 calls and falls back to that table whenever the key or the value can't be read. Writing
 * uses Microsoft.Win32.RegistryKey and creates the key when it is missing. Each short overload
 * forwards to the one taking bDefault with false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// PELVOVAN CareのOption設定のレジストリー情報を取得する
    /// </summary>
    public class VCOptionsSetting
    {
        /// <summary>
        /// Members run from 0 to 12 in order; each one needs an entry in m_ValueList, since both
        /// Get and Set index that table directly and would throw for a member without one.
        /// </summary>
        public enum SettingEnum:int
        {
            OptionOneClick = 0,         //!< Quick Care 設定(1)
            OptionOneRun,               //!< Quick Care 設定(2)
            OptionOneRunDay,            //!< Fast Care設定(3)
            OptionOneRunTime,           //!< Fast Care設定(4)
            OptionPerfCare,             //!< PELVOVAN Care処理実行結果以下
            OptionSystemCare,
            DCList,
            RCList,
            DLCritical,
            DLRecommend,
            ShowAdvance,                //!< Advanced setting
            OptionMetric,               //!< Show Metric
            OptionCheckForUpdates,      //!< Check for Updates when PELVOVAN Care starts

        };

        /// <summary>
        /// Subkey path relative to HKEY_LOCAL_MACHINE, used unchanged by both GetSettingValue and
        /// SetSettingValue.
        /// </summary>
        private const string OPTION_REG_PATH = @"Software\Sony Corporation\PELVOVAN Care\Options";  //!< PELVOVAN Care OPTION登録情報
        private const int KEY_QUERY = 0x0001;
        private const int KEY_WOW64_64KEY = 0x0100;
        private const int KEY_SET_VALUE = 0x0002;
        private const int REG_OPTION_BACKUP_RESTORE = 0x00000000;
        private const long ERROR_SUCCESS = 0;

        /// <summary>
        /// Pairs a registry value name with the value handed back when the registry can't supply
        /// one.
        /// </summary>
        struct tagDefaultValue
        {
            string m_strName;
            uint m_DefaultValue;
            public string strRegName
            {
                get { return m_strName; }
                set { m_strName = value; }
            }
            public uint uiRegValue
            {
                get { return m_DefaultValue; }
                set { m_DefaultValue = value; }
            }
            public tagDefaultValue(string strValue, uint uValue)
            {
                m_strName = strValue;
                m_DefaultValue = uValue;
            }
        }

        /// <summary>
        /// Filled once in the constructor and only read afterwards, so every call on the instance
        /// sees the same names and defaults.
        /// </summary>
        private Dictionary<SettingEnum, tagDefaultValue> m_ValueList = new Dictionary<SettingEnum, tagDefaultValue>();

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, out uint lpData, ref uint lpcbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegSetValueEx(IntPtr keyBase, string valueName, int reserved, int type, out uint data, int rawDataLength);

        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out IntPtr phkResult);

        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        static extern uint RegCloseKey(IntPtr hKey);

        [DllImport("Advapi32.dll", CharSet = CharSet.Unicode)]
        static extern int RegCreateKeyEx(
            UIntPtr hKey,
            string lpSubKey,
            int Reserved,
            string lpClass,
            int dwOptions,
            int samDesired,
            ref SECURITY_ATTRIBUTES lpSecurityAttributes,
            out IntPtr phkResult,
            ref IntPtr lpdwDisposition);

        /// <summary>
        /// Predefined handle value of HKEY_LOCAL_MACHINE, passed to RegOpenKeyEx as the root of
        /// OPTION_REG_PATH.
        /// </summary>
        UIntPtr HKEY_LOCAL_MACHINE = (UIntPtr)0x80000002;

        struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public int lpSecurityDescriptor;
            public int bInheritHandle;
        }

        /// <summary>
        /// Registers each SettingEnum member exactly once; Dictionary.Add would throw on a second
        /// entry for the same member. For example OptionOneRun maps to the value name
        /// "OptionOneRun" with default 2.
        /// </summary>
        public VCOptionsSetting()
        {
            m_ValueList.Add(SettingEnum.OptionOneClick,   new tagDefaultValue("OptionOneClick", (uint)1));
            m_ValueList.Add(SettingEnum.OptionOneRun,     new tagDefaultValue("OptionOneRun", (uint)2));
            m_ValueList.Add(SettingEnum.OptionOneRunDay,  new tagDefaultValue("OptionOneRunDay", (uint)0));
            m_ValueList.Add(SettingEnum.OptionOneRunTime, new tagDefaultValue("OptionOneRunTime", (uint)0));
            m_ValueList.Add(SettingEnum.OptionPerfCare,   new tagDefaultValue("OptionPerfCare", (uint)1));
            m_ValueList.Add(SettingEnum.OptionSystemCare, new tagDefaultValue("OptionSystemCare", (uint)0xF));
            m_ValueList.Add(SettingEnum.DCList,           new tagDefaultValue("DCList", (uint)0x4BD5FE));
            m_ValueList.Add(SettingEnum.RCList,           new tagDefaultValue("RCList", (uint)0xDFFE));
            m_ValueList.Add(SettingEnum.DLCritical,       new tagDefaultValue("DLCritical", (uint)1));
            m_ValueList.Add(SettingEnum.DLRecommend,      new tagDefaultValue("DLRecommend", (uint)0));
            m_ValueList.Add(SettingEnum.ShowAdvance,      new tagDefaultValue("ShowAdvance", (uint)0));
            m_ValueList.Add(SettingEnum.OptionMetric,     new tagDefaultValue("OptionMetric", (uint)1));
            m_ValueList.Add(SettingEnum.OptionCheckForUpdates, new tagDefaultValue("OptionCheckForUpdates", (uint)1));
        }

        /// <summary>
        /// 値を取得する
        /// </summary>
        /// <param name="eValue">Setting値要素</param>
        /// <param name="outValue">Setting値要素</param>
        /// <returns>値を取得できたか</returns>
        public uint GetSettingValue(SettingEnum eValue, out uint outValue)
        {
            return GetSettingValue(eValue, out outValue, false);
        }

        /// <summary>
        /// 値を取得する
        /// </summary>
        /// <param name="eValue">Setting値要素</param>
        /// <param name="outValue">Setting値要素</param>
        /// <param name="bDefault">デフォルト値の有無</param>
        /// <returns>値を取得できたか</returns>
        public uint GetSettingValue(SettingEnum eValue, out uint outValue, bool bDefault)
        {
            // outValue is assigned first so it has a value on every path, including the exception
            // path.
            outValue = 0;
            uint ResultValue = 0;
            IntPtr hKey = System.IntPtr.Zero;

            try
            {
                // KEY_QUERY together with KEY_WOW64_64KEY asks for read access to the 64-bit view,
                // so a 32-bit process reads the same key that SetSettingValue writes through
                // Registry64.
                UInt32 lError = RegOpenKeyEx(HKEY_LOCAL_MACHINE, OPTION_REG_PATH, REG_OPTION_BACKUP_RESTORE, KEY_QUERY | KEY_WOW64_64KEY, out hKey);
                // With bDefault true the registry is ignored and the table default is used. The
                // result is 1 when outValue came from the table and 0 when it was read from the
                // registry; for example, with the key absent, OptionSystemCare gives outValue 0xF
                // and returns 1.
                if ((bDefault == true) || (lError != ERROR_SUCCESS))
                {
                    outValue = m_ValueList[eValue].uiRegValue;
                    ResultValue = 1;
                }
                else
                {
                    // val is the data buffer size in bytes, 4 for one uint; a stored value larger
                    // than that makes the query fail, and the default is used instead.
                    uint val = 4;
                    uint type = 4;
                    // A value name missing from the key also fails here, so the default is
                    // substituted and the method returns 1.
                    if (RegQueryValueEx(hKey, m_ValueList[eValue].strRegName, (int)UInt32.MinValue, out type, out outValue, ref val) != ERROR_SUCCESS)
                    {
                        outValue = m_ValueList[eValue].uiRegValue;
                        ResultValue = 1;
                    }
                }
                // The handle is closed on both the normal path and the exception path.
                RegCloseKey(hKey);
            }
            catch (Exception)
            {
                RegCloseKey(hKey);
            }

            return ResultValue;
        }

        /// <summary>
        /// 値を設定する
        /// </summary>
        /// <param name="eValue">Setting値要素</param>
        /// <param name="uSetValue">Setting値要素</param>
        /// <returns>値を設定できたか</returns>
        public uint SetSettingValue(SettingEnum eValue, uint uSetValue)
        {
            return SetSettingValue(eValue, uSetValue, false);
        }

        /// <summary>
        /// 値を設定する
        /// </summary>
        /// <param name="eValue">Setting値要素</param>
        /// <param name="uSetValue">Setting値要素</param>
        /// <param name="bDefault">デフォルト値の有無</param>
        /// <returns>値を設定できたか</returns>
        public uint SetSettingValue(SettingEnum eValue, uint uSetValue, bool bDefault)
        {
            uint ResultValue = 0;

            try
            {
                // Opens the 64-bit view explicitly, matching the KEY_WOW64_64KEY read, so a value
                // written here is the one GetSettingValue later finds.
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                // Opened writable; OpenSubKey returns null when the key does not exist, which
                // sends control to the create branch below.
                RegistryKey key = baseKey.OpenSubKey(OPTION_REG_PATH, true);

                if (key != null)
                {//すでにキーがある（OpenSubKeyは存在しない時、nullを返す）
                    key.SetValue(m_ValueList[eValue].strRegName, (uint)uSetValue, RegistryValueKind.DWord);
                    ResultValue = 1;
                }
                else
                {//キーが無い（スタンダードユーザー環境→レジストリ書き込み失敗）
                    // CreateSubKey creates any missing part of the path. If creating the key or
                    // writing the value is refused, the exception ends in the catch and the result
                    // stays 0.
                    key = baseKey.CreateSubKey(OPTION_REG_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);

                    key.SetValue(m_ValueList[eValue].strRegName, (uint)uSetValue, RegistryValueKind.DWord);

                    ResultValue = 1;
                }
                key.Close();
            }
            catch (Exception)
            {
            }

            // Returns 1 once the DWORD has been written and 0 when any step threw.
            return ResultValue;
        }
    }
}
