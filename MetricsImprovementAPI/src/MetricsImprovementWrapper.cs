/*
 * Forwards metric submissions (stats, events and settings) to PELVOVANImprovement and reports
 * whether collection is switched on through a machine-wide registry value. Each typed overload
 * fixes the key count by its signature, builds the key array in argument order and calls exactly
 * one PELVOVANImprovement method, so the choice of overload alone decides which inner method runs.
 * The class has no fields, so calls share no state here. Nothing in this class enforces a call
 * order, such as Initialize first, Finalize last or checking IsEnabled before submitting.
 */
namespace MetricsImprovementAPI
{
    using System;
    using System.Runtime.ExceptionServices;
    using Microsoft.Win32;
    using System.Runtime.CompilerServices;
    
    /// <summary>
    /// Static facade over PELVOVANImprovement. Each overload packs one to five separate key strings
    /// into an array and passes the array length as the key count. Every method returns the int
    /// result of the inner call unchanged.
    /// </summary>
    public static class MetricsImprovementWrapper
    {
        /// <summary>
        /// Reads the collection switch under HKLM and returns true only when the stored value's
        /// text is exactly "1". An integer 1 stringifies to "1" and passes, while 0, "true" or " 1"
        /// give false. In a 32-bit process on 64-bit Windows, the standard registry redirection
        /// makes this read the 32-bit view of the key.
        /// </summary>
        public static bool IsEnabled()
        {
            // Starts empty so that any path that fails to read a value ends as false.
            string collectDate = string.Empty;

            // Every failure in this block is swallowed. A missing key leaves readKey null. A
            // missing value makes GetValue return null, so ToString throws and the exception is
            // caught. Access errors are caught as well. Each of these cases leaves collectDate
            // empty.
            try
            {
                RegistryKey readKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Sony Corporation\PELVOVAN Improvement");
                if (readKey != null)
                {
                    collectDate = readKey.GetValue("CollectData").ToString();
                }
            }
            catch
            {
            }

            // Equals here is ordinal and case-sensitive. A binary registry value stringifies to
            // its type name and so also yields false.
            return ((collectDate != null) && (collectDate.Equals("1")));
        }

        /// <summary>
        /// Zero-key stat: sends a key count of 0 with a null array rather than an empty one. The
        /// enum is cast to uint, so the inner call receives its underlying number unchanged.
        /// Because SystemTime converts implicitly from long, callers may pass tick counts for
        /// beginTime and endTime; these become UTC fields before this call.
        /// </summary>
        public static int SubmitStat(string appId,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStat(appId, 0, null, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// One key: key1 becomes index 0 of a fresh array and the count is the literal 1. In every
        /// fixed overload, count and array length therefore agree.
        /// </summary>
        public static int SubmitStat(string appId,
                                     string key1,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStat(appId, 1, new string[] { key1 }, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// Two keys keep their argument order as { key1, key2 }. Null strings are placed in the
        /// array as given, because nothing here checks them.
        /// </summary>
        public static int SubmitStat(string appId,
                                     string key1,
                                     string key2,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStat(appId, 2, new string[] { key1, key2 }, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// Example: SubmitStat("app", "a", "b", "c", agg, 60, begin, end, 7) sends count 3, keys
        /// ["a", "b", "c"], resolution 60 and value 7.
        /// </summary>
        public static int SubmitStat(string appId,
                                     string key1,
                                     string key2,
                                     string key3,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStat(appId, 3, new string[] { key1, key2, key3 }, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// The AggregationType argument comes after the keys, so the number of strings before it
        /// picks the overload. Here, appId plus four strings selects this four-key form.
        /// </summary>
        public static int SubmitStat(string appId,
                                     string key1,
                                     string key2,
                                     string key3,
                                     string key4,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStat(appId, 4, new string[] { key1, key2, key3, key4 }, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// Five keys is the largest fixed form. SubmitStat has no array-taking overload, so a stat
        /// with more keys cannot be sent through this name.
        /// </summary>
        public static int SubmitStat(string appId,
                                     string key1,
                                     string key2,
                                     string key3,
                                     string key4,
                                     string key5,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStat(appId, 5, new string[] { key1, key2, key3, key4, key5 }, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// Asynchronous counterpart of the zero-key SubmitStat. Packing is identical (count 0, null
        /// array, enum cast to uint), but the call goes to PELVOVANImprovement.SubmitStatAsync. The
        /// wrapper adds no waiting or result checking of its own.
        /// </summary>
        public static int SubmitStatAsync(string appId,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStatAsync(appId, 0, null, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// One-key async stat. Only the target method differs from the matching SubmitStat
        /// overload, so any change to key packing belongs in both families.
        /// </summary>
        public static int SubmitStatAsync(string appId,
                                     string key1,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStatAsync(appId, 1, new string[] { key1 }, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// Two-key async stat, sent as { key1, key2 } with count 2.
        /// </summary>
        public static int SubmitStatAsync(string appId,
                                     string key1,
                                     string key2,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStatAsync(appId, 2, new string[] { key1, key2 }, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// Three-key async stat. beginTime and endTime are passed as 16-byte SystemTime values.
        /// </summary>
        public static int SubmitStatAsync(string appId,
                                     string key1,
                                     string key2,
                                     string key3,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStatAsync(appId, 3, new string[] { key1, key2, key3 }, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// Four-key async stat with count 4 and keys in argument order.
        /// </summary>
        public static int SubmitStatAsync(string appId,
                                     string key1,
                                     string key2,
                                     string key3,
                                     string key4,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStatAsync(appId, 4, new string[] { key1, key2, key3, key4 }, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// Five-key async stat. For more keys or a prebuilt array, use the raw overload below.
        /// </summary>
        public static int SubmitStatAsync(string appId,
                                     string key1,
                                     string key2,
                                     string key3,
                                     string key4,
                                     string key5,
                                     AggregationType aggregationType,
                                     int resolutionInSeconds,
                                     SystemTime beginTime,
                                     SystemTime endTime,
                                     int value)
        {
            return PELVOVANImprovement.SubmitStatAsync(appId, 5, new string[] { key1, key2, key3, key4, key5 }, (uint)aggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// Raw form: keyNum and keyList go through exactly as given, so keeping the count in step
        /// with the array length is the caller's job. For example, keyNum 2 with a three-element
        /// array is passed on unchanged. uiAggregationType is already a uint, so no enum cast
        /// happens here.
        /// </summary>
        public static int SubmitStatAsync(string applicationID, int keyNum, string[] keyList, uint uiAggregationType, int resolutionInSeconds, SystemTime beginTime, SystemTime endTime, int value)
        {
            return PELVOVANImprovement.SubmitStatAsync(applicationID, keyNum, keyList, uiAggregationType, resolutionInSeconds, beginTime, endTime, value);
        }

        /// <summary>
        /// Zero-key event: count 0 with a null array, the same convention as the zero-key stat
        /// overloads.
        /// </summary>
        public static int SubmitEvent(string appId)
        {
            return PELVOVANImprovement.SubmitEvent(appId, 0, null);
        }

        /// <summary>
        /// One-key event, forwarded to PELVOVANImprovement.SubmitEvent with count 1.
        /// </summary>
        public static int SubmitEvent(string appId,
                                      string key1)
        {
            return PELVOVANImprovement.SubmitEvent(appId, 1, new string[] { key1 });
        }

        /// <summary>
        /// Example: SubmitEvent("app", "a", "b") yields count 2 and keys ["a", "b"].
        /// </summary>
        public static int SubmitEvent(string appId,
                                      string key1,
                                      string key2)
        {
            return PELVOVANImprovement.SubmitEvent(appId, 2, new string[] { key1, key2 });
        }

        /// <summary>
        /// Three keys, kept in argument order.
        /// </summary>
        public static int SubmitEvent(string appId,
                                      string key1,
                                      string key2,
                                      string key3)
        {
            return PELVOVANImprovement.SubmitEvent(appId, 3, new string[] { key1, key2, key3 });
        }

        /// <summary>
        /// Four keys, kept in argument order, with count 4.
        /// </summary>
        public static int SubmitEvent(string appId,
                                      string key1,
                                      string key2,
                                      string key3,
                                      string key4)
        {
            return PELVOVANImprovement.SubmitEvent(appId, 4, new string[] { key1, key2, key3, key4 });
        }

        /// <summary>
        /// Five keys, the most any fixed SubmitEvent overload takes.
        /// </summary>
        public static int SubmitEvent(string appId,
                                      string key1,
                                      string key2,
                                      string key3,
                                      string key4,
                                      string key5)
        {
            return PELVOVANImprovement.SubmitEvent(appId, 5, new string[] { key1, key2, key3, key4, key5 });
        }

        /// <summary>
        /// Zero-key event routed to SubmitEventAsync instead of SubmitEvent; packing is unchanged.
        /// </summary>
        public static int SubmitEventAsync(string appId)
        {
            return PELVOVANImprovement.SubmitEventAsync(appId, 0, null);
        }

        /// <summary>
        /// One-key async event. It mirrors the one-key SubmitEvent apart from the target method.
        /// </summary>
        public static int SubmitEventAsync(string appId,
                                      string key1)
        {
            return PELVOVANImprovement.SubmitEventAsync(appId, 1, new string[] { key1 });
        }

        /// <summary>
        /// Two-key async event with array { key1, key2 }.
        /// </summary>
        public static int SubmitEventAsync(string appId,
                                      string key1,
                                      string key2)
        {
            return PELVOVANImprovement.SubmitEventAsync(appId, 2, new string[] { key1, key2 });
        }

        /// <summary>
        /// Three-key async event with count 3.
        /// </summary>
        public static int SubmitEventAsync(string appId,
                                      string key1,
                                      string key2,
                                      string key3)
        {
            return PELVOVANImprovement.SubmitEventAsync(appId, 3, new string[] { key1, key2, key3 });
        }

        /// <summary>
        /// Four-key async event with count 4.
        /// </summary>
        public static int SubmitEventAsync(string appId,
                                      string key1,
                                      string key2,
                                      string key3,
                                      string key4)
        {
            return PELVOVANImprovement.SubmitEventAsync(appId, 4, new string[] { key1, key2, key3, key4 });
        }

        /// <summary>
        /// Five-key async event. Callers with a prebuilt array can use the raw SubmitEventAsync
        /// further down.
        /// </summary>
        public static int SubmitEventAsync(string appId,
                                      string key1,
                                      string key2,
                                      string key3,
                                      string key4,
                                      string key5)
        {
            return PELVOVANImprovement.SubmitEventAsync(appId, 5, new string[] { key1, key2, key3, key4, key5 });
        }

        /// <summary>
        /// A trailing int switches the target from SubmitEvent to SubmitEventMAI. Overload
        /// resolution picks this form only when the second argument is an int: SubmitEvent("app",
        /// 60) lands here, while SubmitEvent("app", "60") is the plain one-key event.
        /// </summary>
        public static int SubmitEvent(string appId, int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAI(appId, 0, null, resolutionInSeconds);
        }

        /// <summary>
        /// One key plus resolution. SubmitEvent("app", "k", 60) comes here, while
        /// SubmitEvent("app", "k", "60") is the plain two-key event.
        /// </summary>
        public static int SubmitEvent(string appId,
                                      string key1,
                                      int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAI(appId, 1, new string[] { key1 }, resolutionInSeconds);
        }

        /// <summary>
        /// Two keys with resolution: count 2, array { key1, key2 }, and resolutionInSeconds passed
        /// unchanged.
        /// </summary>
        public static int SubmitEvent(string appId,
                                      string key1,
                                      string key2,
                                      int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAI(appId, 2, new string[] { key1, key2 }, resolutionInSeconds);
        }

        /// <summary>
        /// Three keys with resolution, forwarded to SubmitEventMAI.
        /// </summary>
        public static int SubmitEvent(string appId,
                                      string key1,
                                      string key2,
                                      string key3,
                                      int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAI(appId, 3, new string[] { key1, key2, key3 }, resolutionInSeconds);
        }

        /// <summary>
        /// Four keys with resolution, forwarded to SubmitEventMAI.
        /// </summary>
        public static int SubmitEvent(string appId,
                                      string key1,
                                      string key2,
                                      string key3,
                                      string key4,
                                      int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAI(appId, 4, new string[] { key1, key2, key3, key4 }, resolutionInSeconds);
        }

        /// <summary>
        /// Five keys with resolution, the largest fixed interval-event form.
        /// </summary>
        public static int SubmitEvent(string appId,
                                      string key1,
                                      string key2,
                                      string key3,
                                      string key4,
                                      string key5,
                                      int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAI(appId, 5, new string[] { key1, key2, key3, key4, key5 }, resolutionInSeconds);
        }

        /// <summary>
        /// Async form of the keyless interval event: calls SubmitEventMAIAsync with count 0 and a
        /// null array.
        /// </summary>
        public static int SubmitEventAsync(string appId, int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAIAsync(appId, 0, null, resolutionInSeconds);
        }

        /// <summary>
        /// One key plus resolution, sent to SubmitEventMAIAsync. A string in place of the int would
        /// instead select the two-key plain async event.
        /// </summary>
        public static int SubmitEventAsync(string appId,
                                      string key1,
                                      int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAIAsync(appId, 1, new string[] { key1 }, resolutionInSeconds);
        }

        /// <summary>
        /// Two keys plus resolution, async.
        /// </summary>
        public static int SubmitEventAsync(string appId,
                                      string key1,
                                      string key2,
                                      int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAIAsync(appId, 2, new string[] { key1, key2 }, resolutionInSeconds);
        }

        /// <summary>
        /// Three keys plus resolution, async.
        /// </summary>
        public static int SubmitEventAsync(string appId,
                                      string key1,
                                      string key2,
                                      string key3,
                                      int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAIAsync(appId, 3, new string[] { key1, key2, key3 }, resolutionInSeconds);
        }

        /// <summary>
        /// Four keys plus resolution, async.
        /// </summary>
        public static int SubmitEventAsync(string appId,
                                      string key1,
                                      string key2,
                                      string key3,
                                      string key4,
                                      int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAIAsync(appId, 4, new string[] { key1, key2, key3, key4 }, resolutionInSeconds);
        }

        /// <summary>
        /// Five keys plus resolution, async. For other counts use the raw overload below.
        /// </summary>
        public static int SubmitEventAsync(string appId,
                                      string key1,
                                      string key2,
                                      string key3,
                                      string key4,
                                      string key5,
                                      int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAIAsync(appId, 5, new string[] { key1, key2, key3, key4, key5 }, resolutionInSeconds);
        }

        /// <summary>
        /// Raw interval form: keyNum, keyList and resolutionInSeconds are forwarded untouched, as
        /// in the raw SubmitStatAsync, with no check that the count matches the array.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitEventMAIAsync(string applicationID, int keyNum, string[] keyList, int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitEventMAIAsync(applicationID, keyNum, keyList, resolutionInSeconds);
        }

        /// <summary>
        /// No zero-key SubmitSetting form exists; every setting overload requires at least key1.
        /// Here the int value follows the keys and goes to PELVOVANImprovement.SubmitSetting.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        int value)
        {
            return PELVOVANImprovement.SubmitSetting(appId, 1, new string[] { key1 }, value);
        }

        /// <summary>
        /// SubmitSetting("app", "k1", "k2", 5) lands here as two keys with value 5.
        /// SubmitSetting("app", "k1", 5, 60) instead selects the one-key form with a resolution.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        int value)
        {
            return PELVOVANImprovement.SubmitSetting(appId, 2, new string[] { key1, key2 }, value);
        }

        /// <summary>
        /// Three keys and an int value, with count 3.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        int value)
        {
            return PELVOVANImprovement.SubmitSetting(appId, 3, new string[] { key1, key2, key3 }, value);
        }

        /// <summary>
        /// Four keys and an int value, with count 4.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        int value)
        {
            return PELVOVANImprovement.SubmitSetting(appId, 4, new string[] { key1, key2, key3, key4 }, value);
        }

        /// <summary>
        /// Five keys and an int value, the largest plain setting form.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string key5,
                                        int value)
        {
            return PELVOVANImprovement.SubmitSetting(appId, 5, new string[] { key1, key2, key3, key4, key5 }, value);
        }

        /// <summary>
        /// Async one-key setting, forwarded to SubmitSettingAsync with count 1 and the value
        /// unchanged.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        int value)
        {
            return PELVOVANImprovement.SubmitSettingAsync(appId, 1, new string[] { key1 }, value);
        }

        /// <summary>
        /// Async two-key setting.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        int value)
        {
            return PELVOVANImprovement.SubmitSettingAsync(appId, 2, new string[] { key1, key2 }, value);
        }

        /// <summary>
        /// Async three-key setting.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        int value)
        {
            return PELVOVANImprovement.SubmitSettingAsync(appId, 3, new string[] { key1, key2, key3 }, value);
        }

        /// <summary>
        /// Async four-key setting.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        int value)
        {
            return PELVOVANImprovement.SubmitSettingAsync(appId, 4, new string[] { key1, key2, key3, key4 }, value);
        }

        /// <summary>
        /// Async five-key setting.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string key5,
                                        int value)
        {
            return PELVOVANImprovement.SubmitSettingAsync(appId, 5, new string[] { key1, key2, key3, key4, key5 }, value);
        }

        /// <summary>
        /// A trailing pair of ints (value, resolutionInSeconds) selects SubmitSettingMAI.
        /// SubmitSetting("app", "k1", 5, 60) lands here as one key with value 5 and resolution 60.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        int value,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingMAI(appId, 1, new string[] { key1 }, value, resolutionInSeconds);
        }

        /// <summary>
        /// SubmitSetting("app", "a", "b", 5, 60) gives count 2, value 5 and resolution 60. Dropping
        /// the 60 selects the plain two-key setting instead.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        int value,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingMAI(appId, 2, new string[] { key1, key2 }, value, resolutionInSeconds);
        }

        /// <summary>
        /// Three keys with value and resolution, in that order.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        int value,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingMAI(appId, 3, new string[] { key1, key2, key3 }, value, resolutionInSeconds);
        }

        /// <summary>
        /// Four keys with value and resolution.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        int value,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingMAI(appId, 4, new string[] { key1, key2, key3, key4 }, value, resolutionInSeconds);
        }

        /// <summary>
        /// Five keys with value and resolution.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string key5,
                                        int value,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingMAI(appId, 5, new string[] { key1, key2, key3, key4, key5 }, value, resolutionInSeconds);
        }

        /// <summary>
        /// Async one-key setting with resolution, sent to SubmitSettingMAIAsync.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        int value,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingMAIAsync(appId, 1, new string[] { key1 }, value, resolutionInSeconds);
        }

        /// <summary>
        /// Async two-key setting with resolution.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        int value,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingMAIAsync(appId, 2, new string[] { key1, key2 }, value, resolutionInSeconds);
        }

        /// <summary>
        /// Async three-key setting with resolution.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        int value,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingMAIAsync(appId, 3, new string[] { key1, key2, key3 }, value, resolutionInSeconds);
        }

        /// <summary>
        /// Async four-key setting with resolution.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        int value,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingMAIAsync(appId, 4, new string[] { key1, key2, key3, key4 }, value, resolutionInSeconds);
        }

        /// <summary>
        /// Async five-key setting with resolution.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string key5,
                                        int value,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingMAIAsync(appId, 5, new string[] { key1, key2, key3, key4, key5 }, value, resolutionInSeconds);
        }

        /// <summary>
        /// Discrete setting: a string value followed by a bool selects SubmitSettingDiscrete. The
        /// last string before the bool is always the value, never a key.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string value,
                                        bool isOn)
        {
            return PELVOVANImprovement.SubmitSettingDiscrete(appId, 1, new string[] { key1 }, value, isOn);
        }

        /// <summary>
        /// SubmitSetting("app", "k1", "k2", "on", true) lands here as two keys with value "on".
        /// Dropping one string would make "k2" the value of a one-key setting.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string value,
                                        bool isOn)
        {
            return PELVOVANImprovement.SubmitSettingDiscrete(appId, 2, new string[] { key1, key2 }, value, isOn);
        }

        /// <summary>
        /// Three keys, then the string value and isOn flag.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string value,
                                        bool isOn)
        {
            return PELVOVANImprovement.SubmitSettingDiscrete(appId, 3, new string[] { key1, key2, key3 }, value, isOn);
        }

        /// <summary>
        /// Four keys, then the string value and isOn flag.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string value,
                                        bool isOn)
        {
            return PELVOVANImprovement.SubmitSettingDiscrete(appId, 4, new string[] { key1, key2, key3, key4 }, value, isOn);
        }

        /// <summary>
        /// Five keys, then the string value and isOn flag.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string key5,
                                        string value,
                                        bool isOn)
        {
            return PELVOVANImprovement.SubmitSettingDiscrete(appId, 5, new string[] { key1, key2, key3, key4, key5 }, value, isOn);
        }

        /// <summary>
        /// Async discrete setting with one key, sent to SubmitSettingDiscreteAsync.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string value,
                                        bool isOn)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteAsync(appId, 1, new string[] { key1 }, value, isOn);
        }

        /// <summary>
        /// Async discrete setting with two keys.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string value,
                                        bool isOn)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteAsync(appId, 2, new string[] { key1, key2 }, value, isOn);
        }

        /// <summary>
        /// Async discrete setting with three keys.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string value,
                                        bool isOn)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteAsync(appId, 3, new string[] { key1, key2, key3 }, value, isOn);
        }

        /// <summary>
        /// Async discrete setting with four keys.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string value,
                                        bool isOn)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteAsync(appId, 4, new string[] { key1, key2, key3, key4 }, value, isOn);
        }

        /// <summary>
        /// Async discrete setting with five keys.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string key5,
                                        string value,
                                        bool isOn)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteAsync(appId, 5, new string[] { key1, key2, key3, key4, key5 }, value, isOn);
        }

        /// <summary>
        /// A trailing int after the bool selects SubmitSettingDiscreteMAI. SubmitSetting("app",
        /// "k", "on", true, 60) sends one key, value "on", isOn true and resolution 60.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string value,
                                        bool isOn,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteMAI(appId, 1, new string[] { key1 }, value, isOn, resolutionInSeconds);
        }

        /// <summary>
        /// Two keys, then value, flag and resolution.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string value,
                                        bool isOn,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteMAI(appId, 2, new string[] { key1, key2 }, value, isOn, resolutionInSeconds);
        }

        /// <summary>
        /// Three keys, then value, flag and resolution.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string value,
                                        bool isOn,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteMAI(appId, 3, new string[] { key1, key2, key3 }, value, isOn, resolutionInSeconds);
        }

        /// <summary>
        /// Four keys, then value, flag and resolution.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string value,
                                        bool isOn,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteMAI(appId, 4, new string[] { key1, key2, key3, key4 }, value, isOn, resolutionInSeconds);
        }

        /// <summary>
        /// Five keys, then value, flag and resolution.
        /// </summary>
        public static int SubmitSetting(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string key5,
                                        string value,
                                        bool isOn,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteMAI(appId, 5, new string[] { key1, key2, key3, key4, key5 }, value, isOn, resolutionInSeconds);
        }

        /// <summary>
        /// Async discrete setting with resolution and one key, sent to
        /// SubmitSettingDiscreteMAIAsync.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string value,
                                        bool isOn,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteMAIAsync(appId, 1, new string[] { key1 }, value, isOn, resolutionInSeconds);
        }

        /// <summary>
        /// Async discrete setting with resolution and two keys.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string value,
                                        bool isOn,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteMAIAsync(appId, 2, new string[] { key1, key2 }, value, isOn, resolutionInSeconds);
        }

        /// <summary>
        /// Async discrete setting with resolution and three keys.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string value,
                                        bool isOn,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteMAIAsync(appId, 3, new string[] { key1, key2, key3 }, value, isOn, resolutionInSeconds);
        }

        /// <summary>
        /// Async discrete setting with resolution and four keys.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string value,
                                        bool isOn,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteMAIAsync(appId, 4, new string[] { key1, key2, key3, key4 }, value, isOn, resolutionInSeconds);
        }

        /// <summary>
        /// Async discrete setting with resolution and five keys.
        /// </summary>
        public static int SubmitSettingAsync(string appId,
                                        string key1,
                                        string key2,
                                        string key3,
                                        string key4,
                                        string key5,
                                        string value,
                                        bool isOn,
                                        int resolutionInSeconds)
        {
            return PELVOVANImprovement.SubmitSettingDiscreteMAIAsync(appId, 5, new string[] { key1, key2, key3, key4, key5 }, value, isOn, resolutionInSeconds);
        }

        /// <summary>
        /// Forwards all six strings unchanged, including the password, and returns
        /// PELVOVANImprovement's int as is. Nothing here checks the path or uri first.
        /// </summary>
        public static int MiteVelIntelUpload(
            string applicationId,
            string path,
            string uri,
            string userAgent,
            string userName,
            string password)
        {
            return PELVOVANImprovement.MiteVelIntelUpload(applicationId, path, uri, userAgent, userName, password);
        }

        /// <summary>
        /// Raw async event: keyNum and keyList are passed untouched, so a mismatched count reaches
        /// the inner call as given.
        /// </summary>
        public static int SubmitEventAsync(string applicationID, int keyNum, string[] keyList)
        {
            return PELVOVANImprovement.SubmitEventAsync(applicationID, keyNum, keyList);
        }

        /// <summary>
        /// Passes appId straight to PELVOVANImprovement.Initialize and returns its result.
        /// </summary>
        public static int Initialize(string appId)
        {
            return PELVOVANImprovement.Initialize(appId);
        }

        /// <summary>
        /// This is an ordinary static method that only shares the Finalize name; it is not a
        /// finalizer. The uint timeout is forwarded unchanged together with appId.
        /// </summary>
        public static int Finalize(string appId, uint timoutInMs)
        {
            return PELVOVANImprovement.Finalize(appId, timoutInMs);
        }
    }
}
