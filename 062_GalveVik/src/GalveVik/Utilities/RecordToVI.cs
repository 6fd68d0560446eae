using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GalveVik.VIWrapper;
using Microsoft.Win32;

namespace GalveVik.Utilities
{
    /// <summary>
    /// Hands aggregated KT records to the improvement programme's native aggregator
    /// (viaggregator.dll): one weekly statistic per record, keyed by the record key followed by
    /// the record's values. Nothing is recorded unless the user opted in (CollectData = "1").
    /// </summary>
    public static class RecordToVI
    {
        private const string VI_DLL = "viaggregator.dll";
        private const uint FINALIZE_TIMEOUT = 10000;

        private static readonly List<string> _initializedApplications = new List<string>();

        [DllImport(VI_DLL, EntryPoint = "Initialize", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int NativeInitialize(string applicationID);

        [DllImport(VI_DLL, EntryPoint = "SubmitStat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int NativeSubmitStat(string applicationID, int keyNum, string[] keyList, uint aggregationType,
            int resolutionInSeconds, SystemTime beginTime, SystemTime endTime, int value);

        [DllImport(VI_DLL, EntryPoint = "Finalize", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int NativeFinalize(string applicationID, uint timeoutInMs);

        /// <summary>
        /// True only when HKLM\SOFTWARE\Sony Corporation\PELVOVAN Improvement\CollectData is "1".
        /// </summary>
        public static bool IsEnable()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Sony Corporation\PELVOVAN Improvement"))
                {
                    return key != null && Convert.ToString(key.GetValue("CollectData")) == "1";
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Submits the record for the period begin to end (of the given kind); false when the
        /// aggregator is not there or refuses it.
        /// </summary>
        public static bool RecordDataToVI(string key, string applicationID, string[] values, DateTime begin, DateTime end, DateTimeKind kind)
        {
            try
            {
                List<string> keyList = new List<string>();
                keyList.Add(key);
                keyList.AddRange(values);
                begin = DateTime.SpecifyKind(begin, kind);
                end = DateTime.SpecifyKind(end, kind);

                lock (_initializedApplications)
                {
                    if (!_initializedApplications.Contains(applicationID))
                    {
                        NativeInitialize(applicationID);
                        _initializedApplications.Add(applicationID);
                    }
                }
                return NativeSubmitStat(applicationID, keyList.Count, keyList.ToArray(), (uint)AggregationType.Sum,
                    (int)(end - begin).TotalSeconds, new SystemTime(begin), new SystemTime(end), 1) == 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Flushes and closes every application the records went to.
        /// </summary>
        public static void UnInitialize()
        {
            lock (_initializedApplications)
            {
                foreach (string applicationID in _initializedApplications)
                {
                    try
                    {
                        NativeFinalize(applicationID, FINALIZE_TIMEOUT);
                    }
                    catch
                    {
                    }
                }
                _initializedApplications.Clear();
            }
        }
    }
}
