/*
 * Wraps a native aggregation library for statistics, events and settings, which is loaded at run
 * time from a fixed subfolder of the Program Files folder. Its exports are bound to static
 * delegate fields. Initialize takes a writer lock, loads the library and binds every export. If
 * the nine required exports are present, it marks the wrapper ready and increments a reference
 * count, and Finalize reverses this once the count reaches zero. Every other entry point takes a
 * reader lock, copies its string arguments into unmanaged UTF-16 buffers, calls its delegate only
 * if the delegate is non-null, and frees the buffers in a finally block. The int-returning calls
 * report failure as ViReturn codes instead of throwing, and IsEnabled reads a registry flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Microsoft.Win32;

namespace MetricsImprovementAPI
{
    /// <summary>
    /// All state lives in static fields, so every caller shares one loaded library, one ready flag
    /// and one reference count.
    /// </summary>
    public static class PELVOVANImprovement
    {
        /// <summary>
        /// Lock wait in milliseconds for both reader and writer locks. When 10,000 ms pass without
        /// getting the lock, ReaderWriterLock throws ApplicationException, which each method's
        /// outer catch turns into InternalFail; TriggerUpload swallows it instead.
        /// </summary>
        private const int TimeOut = 10000;

        private const string APPLICATION_ID = "PELVOVAN Care";

        /// <summary>
        /// Initialize and Finalize hold the writer lock while they replace or clear the delegate
        /// fields, and every other call holds a reader lock. Calls into the library can therefore
        /// run alongside one another but never during a load or unload.
        /// </summary>
        private static readonly ReaderWriterLock Rwlock = new ReaderWriterLock();

        private static string _applicationId = "PELVOVAN Care";

        /// <summary>
        /// The signatures below mirror the library's exports and use the Cdecl convention. Strings
        /// travel as IntPtr to caller-allocated UTF-16 buffers. Key lists travel as an IntPtr[]
        /// that marshals as a pointer to an array of string pointers, with keyNum sent as a
        /// separate count.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitStatDelegate(
            IntPtr applicationID,
            int keyNum,
            IntPtr[] keyList,
            uint aggregationType,
            int resolutionInSeconds,
            SystemTime beginTime,
            SystemTime endTime,
            int value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitStatAsyncDelegate(IntPtr applicationID, int keyNum, IntPtr[] keyList,
            uint aggregationType,
            int resolutionInSeconds, SystemTime beginTime, SystemTime endTime, int value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitEventDelegate(IntPtr applicationID, int keyNum, IntPtr[] keyList);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitEventAsyncDelegate(IntPtr applicationID, int keyNum, IntPtr[] keyList);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitEventMAIDelegate(IntPtr applicationID, int keyNum, IntPtr[] keyList,
            int resolutionInSeconds);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitEventMAIAsyncDelegate(IntPtr applicationID, int keyNum, IntPtr[] keyList,
            int resolutionInSeconds);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitSettingDelegate(
            IntPtr applicationID,
            int keyNum,
            IntPtr[] keyList,
            int value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitSettingAsyncDelegate(IntPtr applicationID, int keyNum, IntPtr[] keyList, int value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitSettingMAIDelegate(IntPtr applicationID, int keyNum,
            IntPtr[] keyList, int value, int resolutionInSeconds);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitSettingMAIAsyncDelegate(IntPtr applicationID, int keyNum,
            IntPtr[] keyList, int value, int resolutionInSeconds);

        /// <summary>
        /// MarshalAs Bool sends settingOn as a 4-byte Win32 BOOL, not a 1-byte value; the same
        /// applies to the three discrete variants below.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitSettingDiscreteDelegate(IntPtr applicationID, int keyNum,
            IntPtr[] keyList, IntPtr settingsValue, [MarshalAs(UnmanagedType.Bool)] bool settingOn);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitSettingDiscreteAsyncDelegate(IntPtr applicationID, int keyNum,
            IntPtr[] keyList, IntPtr settingsValue, [MarshalAs(UnmanagedType.Bool)] bool settingOn);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitSettingDiscreteMAIDelegate(IntPtr applicationID, int keyNum,
            IntPtr[] keyList, IntPtr settingsValue, [MarshalAs(UnmanagedType.Bool)] bool settingOn,
            int resolutionInSeconds);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int SubmitSettingDiscreteMAIAsyncDelegate(IntPtr applicationID, int keyNum,
            IntPtr[] keyList, IntPtr settingsValue, [MarshalAs(UnmanagedType.Bool)] bool settingOn,
            int resolutionInSeconds);

        /// <summary>
        /// Finalize uses this as the fallback shutdown call when the library has no Finalize
        /// export. It is also one of the nine exports that Initialize requires.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int WaitForTerminationDelegate(uint timeoutInMs);

        /// <summary>
        /// Optional export: if it is absent, Initialize still returns Ok without calling anything
        /// in the library.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int InitializeDelegate(IntPtr appId);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FinalizeDelegate(IntPtr appId, uint timeoutInms);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FlushQueueDelegate();

        /// <summary>
        /// Returns void, so TriggerUpload has no status to pass back to its caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void TriggerUploadDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int MiteVelIntelUploadDelegate(IntPtr applicationID,
            IntPtr path, IntPtr uri,
            IntPtr userAgent,
            IntPtr username,
            IntPtr password);

        /// <summary>
        /// Bound by Initialize and reset to null by Finalize. A null field is what makes the
        /// matching public method return NotInitialized without touching the library.
        /// </summary>
        private static SubmitStatDelegate _submitStatDelegate;
        private static SubmitStatAsyncDelegate _submitStatAsyncDelegate;

        private static SubmitEventDelegate _submitEventDelegate;
        private static SubmitEventAsyncDelegate _submitEventAsyncDelegate;

        /// <summary>
        /// The MAI variants are bound when the library exports them but are not in the required
        /// list. A library without them still initializes, and these methods then return
        /// NotInitialized.
        /// </summary>
        private static SubmitEventMAIDelegate _submitEventMAIDelegate;
        private static SubmitEventMAIAsyncDelegate _submitEventMAIAsyncDelegate;

        private static SubmitSettingDelegate _submitSettingDelegate;
        private static SubmitSettingAsyncDelegate _submitSettingAsyncDelegate;

        private static SubmitSettingMAIDelegate _submitSettingMAIDelegate;
        private static SubmitSettingMAIAsyncDelegate _submitSettingMAIAsyncDelegate;

        private static SubmitSettingDiscreteDelegate _submitSettingDiscreteDelegate;
        private static SubmitSettingDiscreteAsyncDelegate _submitSettingDiscreteAsync;

        private static SubmitSettingDiscreteMAIDelegate _submitSettingDiscreteMAI;
        private static SubmitSettingDiscreteMAIAsyncDelegate _submitSettingDiscreteMAIAsyncDelegate;

        private static WaitForTerminationDelegate _waitForTerminationDelegate;

        /// <summary>
        /// Initialize, Finalize, FlushQueue, TriggerUpload and MiteVelIntelUpload are likewise
        /// optional; each caller checks its field for null before use.
        /// </summary>
        private static InitializeDelegate _initializeDelegate;
        private static FinalizeDelegate _finalizeDelegate;
        private static FlushQueueDelegate _flushQueueDelegate;
        private static TriggerUploadDelegate _triggerUploadDelegate;

        private static MiteVelIntelUploadDelegate _miteVelIntelUploadDelegate;

        /// <summary>
        /// True only between an Initialize that found all nine required exports and the Finalize
        /// that brings the count to zero. While it is set, Initialize refuses to load again.
        /// </summary>
        private static bool _initialSuccess;

        /// <summary>
        /// Handle to the loaded library. Finalize clears the delegates but leaves this handle, and
        /// the next Initialize releases it before loading anew.
        /// </summary>
        private static DllInvoke _dllInvoke;
        /// <summary>
        /// Counts Initialize calls made while the wrapper is, or becomes, ready. Finalize unloads
        /// only when its decrement reaches zero. It is read and written only under the writer lock.
        /// </summary>
        private static int _refCount;

        /// <summary>
        /// Loads and binds the library under the writer lock. Returns Fail if already initialized,
        /// NotInitialized if a required export is missing, InternalFail on lock timeout or any
        /// exception, and Ok if the library has no Initialize export. Otherwise it returns whatever
        /// the library's Initialize returns.
        /// </summary>
        public static int Initialize(string appId)
        {
            int result;
            try
            {
                // Taken before the inner try, so that on a timeout the finally below, which
                // releases the lock, never runs for a lock that was not held.
                Rwlock.AcquireWriterLock(TimeOut);
                // Starts at zero so the finally can free it on every path; freeing a zero pointer
                // does nothing when an early return skips the conversion.
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    // A repeat call is rejected, but because _initialSuccess is true the finally
                    // still increments _refCount, so each repeat call needs its own Finalize.
                    // Example: two Initialize calls give a count of 2; the first Finalize returns
                    // Fail and the second unloads.
                    if (_initialSuccess)
                    {
                        return (int)ViReturn.Fail;
                    }
                    string programFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    // The path is the machine's Program Files folder plus a fixed two-level
                    // subfolder and the file name; no other location is tried.
                    string dllPath = System.IO.Path.Combine(programFilePath, System.IO.Path.Combine("Sony", System.IO.Path.Combine("PELVOVAN Improvement", "viaggregator.dll")));
                    // Releases a handle left by an earlier load, which Finalize does not release,
                    // before the new load replaces it.
                    if (_dllInvoke != null)
                    {
                        _dllInvoke.Release();
                        _dllInvoke = null;
                    }
                    _dllInvoke = new DllInvoke(dllPath);
                    // Every export is looked up here, required or optional. The null check that
                    // follows decides which missing ones are fatal.
                    _submitStatDelegate = (SubmitStatDelegate)_dllInvoke.Invoke("SubmitStat", typeof(SubmitStatDelegate));
                    _submitStatAsyncDelegate = (SubmitStatAsyncDelegate)_dllInvoke.Invoke("SubmitStatAsync", typeof(SubmitStatAsyncDelegate));
                    _submitEventDelegate = (SubmitEventDelegate)_dllInvoke.Invoke("SubmitEvent", typeof(SubmitEventDelegate));
                    _submitEventAsyncDelegate = (SubmitEventAsyncDelegate)_dllInvoke.Invoke("SubmitEventAsync", typeof(SubmitEventAsyncDelegate));
                    _submitEventMAIDelegate = (SubmitEventMAIDelegate)_dllInvoke.Invoke("SubmitEventMAI", typeof(SubmitEventMAIDelegate));
                    _submitEventMAIAsyncDelegate = (SubmitEventMAIAsyncDelegate)_dllInvoke.Invoke("SubmitEventMAIAsync", typeof(SubmitEventMAIAsyncDelegate));
                    _submitSettingDelegate = (SubmitSettingDelegate)_dllInvoke.Invoke("SubmitSetting", typeof(SubmitSettingDelegate));
                    _submitSettingAsyncDelegate = (SubmitSettingAsyncDelegate)_dllInvoke.Invoke("SubmitSettingAsync", typeof(SubmitSettingAsyncDelegate));
                    _submitSettingMAIDelegate = (SubmitSettingMAIDelegate)_dllInvoke.Invoke("SubmitSettingMAI", typeof(SubmitSettingMAIDelegate));
                    _submitSettingMAIAsyncDelegate = (SubmitSettingMAIAsyncDelegate)_dllInvoke.Invoke("SubmitSettingMAIAsync", typeof(SubmitSettingMAIAsyncDelegate));
                    _submitSettingDiscreteDelegate = (SubmitSettingDiscreteDelegate)_dllInvoke.Invoke("SubmitSettingDiscrete", typeof(SubmitSettingDiscreteDelegate));
                    _submitSettingDiscreteAsync = (SubmitSettingDiscreteAsyncDelegate)_dllInvoke.Invoke("SubmitSettingDiscreteAsync", typeof(SubmitSettingDiscreteAsyncDelegate));
                    _submitSettingDiscreteMAI = (SubmitSettingDiscreteMAIDelegate)_dllInvoke.Invoke("SubmitSettingDiscreteMAI", typeof(SubmitSettingDiscreteMAIDelegate));
                    _submitSettingDiscreteMAIAsyncDelegate = (SubmitSettingDiscreteMAIAsyncDelegate)_dllInvoke.Invoke("SubmitSettingDiscreteMAIAsync", typeof(SubmitSettingDiscreteMAIAsyncDelegate));
                    _waitForTerminationDelegate = (WaitForTerminationDelegate)_dllInvoke.Invoke("WaitForTermination", typeof(WaitForTerminationDelegate));
                    _initializeDelegate = (InitializeDelegate)_dllInvoke.Invoke("Initialize", typeof(InitializeDelegate));
                    _finalizeDelegate = (FinalizeDelegate)_dllInvoke.Invoke("Finalize", typeof(FinalizeDelegate));
                    _flushQueueDelegate = (FlushQueueDelegate)_dllInvoke.Invoke("FlushQueue", typeof(FlushQueueDelegate));
                    _triggerUploadDelegate = (TriggerUploadDelegate)_dllInvoke.Invoke("TriggerUpload", typeof(TriggerUploadDelegate));
                    _miteVelIntelUploadDelegate = (MiteVelIntelUploadDelegate)_dllInvoke.Invoke("MiteVelIntelUpload", typeof(MiteVelIntelUploadDelegate));
                    // Only these nine are required: Stat, Event, Setting and SettingDiscrete in
                    // both forms, plus WaitForTermination.
                    List<object> delegates = new List<object>
                    {
                        _submitStatDelegate,
                        _submitStatAsyncDelegate,
                        _submitEventDelegate,
                        _submitEventAsyncDelegate,

                        _submitSettingDelegate,
                        _submitSettingAsyncDelegate,

                        _submitSettingDiscreteDelegate,
                        _submitSettingDiscreteAsync,

                        _waitForTerminationDelegate
                    };

                    // When a required export comes back null, _initialSuccess stays false, so the
                    // finally does not increment _refCount and a later call can try again.
                    if (!AllItemsSet(delegates))
                    {
                        return (int)ViReturn.NotInitialized;
                    }

                    // Set before the optional native Initialize call, so the wrapper counts as
                    // ready and _refCount rises even if that call returns an error code.
                    _initialSuccess = true;

                    // initialize is optional
                    if (_initializeDelegate == null)
                    {
                        return (int)ViReturn.Ok;
                    }
                    // The UTF-16 copy of appId is freed in the finally as soon as the native call
                    // returns, so it is valid only during that call.
                    ptr = StringToIntPtr(appId);
                    result = _initializeDelegate(ptr);
                }
                finally
                {
                    // Incrementing inside the finally covers both the repeat-call return and the
                    // success paths. It runs before the lock is released, so the flag and the
                    // count change together.
                    if (_initialSuccess)
                    {
                        _refCount++;
                    }
                    FreeIntPtr(ptr);
                    Rwlock.ReleaseWriterLock();
                }
            }
            catch (Exception ex)
            {
                // Reached on lock timeout or on any exception from loading, binding or the native
                // Initialize; the result is then InternalFail.
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Drops one reference and, when none remain, shuts the library down and clears every
        /// delegate. Returns NotInitialized if the wrapper was not ready and Fail while other
        /// references remain. Otherwise it returns the result of the library's Finalize or
        /// WaitForTermination, or Ok if neither is bound.
        /// </summary>
        public static int Finalize(string appId, uint timoutInMs)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireWriterLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    if (_initialSuccess)
                    {
                        // Pre-decrement: a count of 1 becomes 0 and shutdown proceeds, while a
                        // count of 3 becomes 2 and returns Fail, leaving the library bound.
                        if (--_refCount > 0)
                        {
                            return (int)ViReturn.Fail;
                        }
                        result = (int)ViReturn.Ok;
                        ptr = StringToIntPtr(appId);
                        // Prefers the library's Finalize and falls back to WaitForTermination with
                        // the same timeout. If both are missing, result stays Ok.
                        if (_finalizeDelegate == null)
                        {
                            if (_waitForTerminationDelegate != null)
                            {
                                result = _waitForTerminationDelegate(timoutInMs);
                            }
                        }
                        else
                        {
                            result = _finalizeDelegate(ptr, timoutInMs);
                        }
                        // Clearing every field makes all later calls return NotInitialized until
                        // the next Initialize, whatever code the shutdown call returned.
                        _submitStatDelegate = null;
                        _submitStatAsyncDelegate = null;
                        _submitEventDelegate = null;
                        _submitEventAsyncDelegate = null;
                        _submitEventMAIDelegate = null;
                        _submitEventMAIAsyncDelegate = null;
                        _submitSettingDelegate = null;
                        _submitSettingAsyncDelegate = null;
                        _submitSettingMAIDelegate = null;
                        _submitSettingMAIAsyncDelegate = null;
                        _submitSettingDiscreteDelegate = null;
                        _submitSettingDiscreteAsync = null;
                        _submitSettingDiscreteMAI = null;
                        _submitSettingDiscreteMAIAsyncDelegate = null;
                        _waitForTerminationDelegate = null;
                        _initializeDelegate = null;
                        _finalizeDelegate = null;
                        _flushQueueDelegate = null;
                        _triggerUploadDelegate = null;
                        _miteVelIntelUploadDelegate = null;
                        // Clearing the flag lets the next Initialize load again; _refCount is
                        // already zero at this point.
                        _initialSuccess = false;
                    }
                }
                finally
                {

                    FreeIntPtr(ptr);
                    Rwlock.ReleaseWriterLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch below also handle corrupted-state
        /// exceptions, such as an access violation inside the native call, and return InternalFail.
        /// keyNum and the other values are passed as given; keyNum is not checked against keyList's
        /// length here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitStat(string appId, int keyNum, string[] keyList,
            uint aggregationType, int resolutionInSeconds, SystemTime beginTime, SystemTime endTime, int value)
        {
            // Stays NotInitialized when the delegate is null, so a call before Initialize or after
            // Finalize is reported, not thrown.
            int result = (int)ViReturn.NotInitialized;
            try
            {
                // A reader lock lets submissions run together while keeping Initialize and
                // Finalize from swapping delegates mid-call.
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                try
                {
                    if (_submitStatDelegate != null)
                    {
                        ptr = StringToIntPtr(appId);
                        // A null keyList becomes a null array and an empty one a zero-length
                        // array; a null entry becomes a zero pointer inside the array.
                        listPtrs = StringsToIntPtrs(keyList);
                        result = _submitStatDelegate(ptr, keyNum, listPtrs, aggregationType,
                            resolutionInSeconds, beginTime, endTime, value);
                    }
                }
                finally
                {
                    // Runs even when the delegate was null; the pointer is then zero and the array
                    // null, and both free helpers do nothing for those.
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Same flow as SubmitStat through the async export. The unmanaged copies are still freed
        /// as soon as the export returns.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitStatAsync(string applicationID, int keyNum, string[] keyList,
            uint uiAggregationType, int resolutionInSeconds, SystemTime beginTime, SystemTime endTime, int value)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                try
                {
                    if (_submitStatAsyncDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        result = _submitStatAsyncDelegate(ptr, keyNum, listPtrs, uiAggregationType,
                            resolutionInSeconds, beginTime, endTime, value);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Records an event from only the application id and key list, using the same lock,
        /// conversion and cleanup steps as SubmitStat.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitEvent(string applicationID, int keyNum, string[] keyList)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                try
                {
                    if (_submitEventDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        result = _submitEventDelegate(ptr, keyNum, listPtrs);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Async form of SubmitEvent with identical argument handling; its buffers are freed when
        /// the export returns.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitEventAsync(string applicationID, int keyNum, string[] keyList)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                try
                {
                    if (_submitEventAsyncDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        result = _submitEventAsyncDelegate(ptr, keyNum, listPtrs);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Like SubmitEvent plus resolutionInSeconds, passed through unchanged. The export is
        /// optional, so a library without it makes this return NotInitialized even after a
        /// successful Initialize.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitEventMAI(string applicationID, int keyNum, string[] keyList,
            int resolutionInSeconds)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                try
                {
                    if (_submitEventMAIDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        result = _submitEventMAIDelegate(ptr, keyNum, listPtrs, resolutionInSeconds);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Async form of SubmitEventMAI; it also returns NotInitialized when the optional export is
        /// absent.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitEventMAIAsync(string applicationID, int keyNum,
            string[] keyList, int resolutionInSeconds)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                try
                {
                    if (_submitEventMAIAsyncDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        result = _submitEventMAIAsyncDelegate(ptr, keyNum, listPtrs, resolutionInSeconds);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Records an integer setting for the key list, with the same lock, conversion and cleanup
        /// steps as SubmitStat.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitSetting(string applicationID, int keyNum,
            string[] keyList, int value)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;

                try
                {
                    if (_submitSettingDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        result = _submitSettingDelegate(ptr, keyNum, listPtrs, value);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Async form of SubmitSetting through a required export, so it is bound whenever
        /// Initialize succeeded.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitSettingAsync(string applicationID, int keyNum,
            string[] keyList, int value)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;

                try
                {
                    if (_submitSettingAsyncDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        result = _submitSettingAsyncDelegate(ptr, keyNum, listPtrs, value);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Integer setting with a resolution. The export is optional, so NotInitialized can come
        /// back after a successful Initialize.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitSettingMAI(string applicationID, int keyNum,
            string[] keyList, int value, int resolutionInSeconds)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                try
                {
                    if (_submitSettingMAIDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        result = _submitSettingMAIDelegate(ptr, keyNum, listPtrs, value, resolutionInSeconds);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Async form of SubmitSettingMAI, with the same optional-export behaviour.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitSettingMAIAsync(string applicationID, int keyNum,
            string[] keyList, int value, int resolutionInSeconds)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                try
                {
                    if (_submitSettingMAIAsyncDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        result = _submitSettingMAIAsyncDelegate(ptr, keyNum, listPtrs, value, resolutionInSeconds);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Unlike the numeric setting calls, the value here is a string, converted into a third
        /// unmanaged buffer that the finally frees with the others. A null settingsValue is passed
        /// as a zero pointer.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitSettingDiscrete(string applicationID, int keyNum,
            string[] keyList, string settingsValue, bool settingOn)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                // Starts at zero like the others, so the finally's FreeIntPtr is harmless when the
                // delegate was null.
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    if (_submitSettingDiscreteDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        valuePtr = StringToIntPtr(settingsValue);
                        result = _submitSettingDiscreteDelegate(ptr, keyNum,
                            listPtrs, valuePtr, settingOn);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    FreeIntPtr(valuePtr);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Async form of SubmitSettingDiscrete, using a required export and freeing all three
        /// buffers when the call returns.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitSettingDiscreteAsync(string applicationID, int keyNum,
            string[] keyList, string settingsValue, bool settingOn)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    if (_submitSettingDiscreteAsync != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        valuePtr = StringToIntPtr(settingsValue);
                        result = _submitSettingDiscreteAsync(ptr, keyNum, listPtrs, valuePtr, settingOn);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    FreeIntPtr(valuePtr);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Discrete setting with a resolution through an optional export. Three buffers are
        /// allocated and freed, and NotInitialized is returned when the export is absent.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitSettingDiscreteMAI(string applicationID, int keyNum,
            string[] keyList, string settingsValue,
            bool settingOn, int resolutionInSeconds)
        {
            int result = (int)ViReturn.NotInitialized;

            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    if (_submitSettingDiscreteMAI != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        valuePtr = StringToIntPtr(settingsValue);
                        result = _submitSettingDiscreteMAI(ptr, keyNum, listPtrs, valuePtr,
                            settingOn, resolutionInSeconds);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    FreeIntPtr(valuePtr);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// Async form of SubmitSettingDiscreteMAI, with the same optional-export behaviour and
        /// three-buffer cleanup.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static int SubmitSettingDiscreteMAIAsync(string applicationID, int keyNum,
            string[] keyList, string settingsValue,
            bool settingOn, int resolutionInSeconds)
        {
            int result = (int)ViReturn.NotInitialized;
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                IntPtr ptr = IntPtr.Zero;
                IntPtr[] listPtrs = null;
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    if (_submitSettingDiscreteMAIAsyncDelegate != null)
                    {
                        ptr = StringToIntPtr(applicationID);
                        listPtrs = StringsToIntPtrs(keyList);
                        valuePtr = StringToIntPtr(settingsValue);
                        result = _submitSettingDiscreteMAIAsyncDelegate(ptr, keyNum, listPtrs, valuePtr,
                            settingOn, resolutionInSeconds);
                    }
                }
                finally
                {
                    FreeIntPtr(ptr);
                    FreeIntPtrs(listPtrs);
                    FreeIntPtr(valuePtr);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }


        /// <summary>
        /// Calls the optional FlushQueue export under the reader lock. Returns NotInitialized both
        /// before Initialize and when the loaded library lacks the export.
        /// </summary>
        public static int FlushQueue()
        {
            int result = (int)ViReturn.NotInitialized;

            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                try
                {
                    if (_flushQueueDelegate != null)
                    {
                        result = _flushQueueDelegate();
                    }
                }
                finally
                {
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        /// <summary>
        /// The bare catch swallows lock timeouts and any other exception, so the caller gets no
        /// sign of whether the export was called.
        /// </summary>
        public static void TriggerUpload()
        {
            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                try
                {
                    if (_triggerUploadDelegate != null)
                    {
                        _triggerUploadDelegate();
                    }
                }
                finally
                {
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch { }
        }

        /// <summary>
        /// Converts all six strings, with null ones becoming zero pointers, and passes them to the
        /// optional export. Each buffer, including the password copy, is freed in the finally once
        /// the call returns.
        /// </summary>
        public static int MiteVelIntelUpload(string applicationId, string path, string uri,
            string userAgent, string userName, string password)
        {
            int result = (int)ViReturn.NotInitialized;

            try
            {
                Rwlock.AcquireReaderLock(TimeOut);
                // All six start at zero so the finally can free them unconditionally, even when
                // the delegate was null and nothing was allocated.
                IntPtr appIdPtr = IntPtr.Zero;
                IntPtr pathPtr = IntPtr.Zero;
                IntPtr uriPtr = IntPtr.Zero;
                IntPtr userAgentPtr = IntPtr.Zero;
                IntPtr userNamePtr = IntPtr.Zero;
                IntPtr passwordPtr = IntPtr.Zero;
                try
                {
                    if (_miteVelIntelUploadDelegate != null)
                    {
                        appIdPtr = StringToIntPtr(applicationId);
                        pathPtr = StringToIntPtr(path);
                        uriPtr = StringToIntPtr(uri);
                        userAgentPtr = StringToIntPtr(userAgent);
                        userNamePtr = StringToIntPtr(userName);
                        passwordPtr = StringToIntPtr(password);
                        result = _miteVelIntelUploadDelegate(appIdPtr, pathPtr, uriPtr, userAgentPtr,
                            userNamePtr, passwordPtr);
                    }
                }
                finally
                {
                    FreeIntPtr(appIdPtr);
                    FreeIntPtr(pathPtr);
                    FreeIntPtr(uriPtr);
                    FreeIntPtr(userAgentPtr);
                    FreeIntPtr(userNamePtr);
                    FreeIntPtr(passwordPtr);
                    Rwlock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                result = (int)ViReturn.InternalFail;
            }

            return result;
        }

        public static void SetApplicationId(string appId)
        {
            _applicationId = appId;
        }

        /// <summary>
        /// Reads CollectData under a fixed HKEY_LOCAL_MACHINE key and returns true only when its
        /// text is exactly "1". Both a string "1" and a DWORD 1 qualify, since ToString on the
        /// boxed value gives "1".
        /// </summary>
        public static bool IsEnabled()
        {
            string value = String.Empty;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Sony Corporation\PELVOVAN Improvement");
                if (key != null)
                {
                    // If the key exists but CollectData does not, GetValue returns null and
                    // ToString throws. The empty catch leaves value empty, so the result is false;
                    // a missing key or an access error also gives false.
                    value = key.GetValue("CollectData").ToString();
                }
            }
            catch
            {

            }
            // String.Equals here is ordinal and case-sensitive, so values such as "01" or " 1"
            // give false.
            return value != null && value.Equals("1");
        }

        /// <summary>
        /// Copies the string as null-terminated UTF-16 into the unmanaged heap, and a null string
        /// yields IntPtr.Zero. The caller owns the buffer and must pass it to FreeIntPtr.
        /// </summary>
        private static IntPtr StringToIntPtr(string sourceString)
        {
            IntPtr ptr = Marshal.StringToHGlobalUni(sourceString);
            return ptr;
        }

        /// <summary>
        /// Frees a buffer from StringToIntPtr. A zero pointer is ignored, which the finally blocks
        /// rely on when nothing was allocated.
        /// </summary>
        private static void FreeIntPtr(IntPtr ptr)
        {
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// Each string gets its own allocation, and null input gives a null array that the native
        /// side receives as a null pointer. The resulting array must go to FreeIntPtrs.
        /// </summary>
        private static IntPtr[] StringsToIntPtrs(IList<string> strings)
        {
            if (strings == null)
            {
                return null;
            }
            IntPtr[] results = new IntPtr[strings.Count];
            for (int i = 0; i < results.Length; i++)
            {
                // ReSharper disable once RedundantAssignment
                results[i] = Marshal.StringToHGlobalUni(strings[i]);
            }
            return results;
        }

        /// <summary>
        /// Frees every element; copying into a List serves only to reach ForEach. Zero entries,
        /// from null strings, are ignored by FreeHGlobal.
        /// </summary>
        private static void FreeIntPtrs(IEnumerable<IntPtr> ptrs)
        {
            if (ptrs == null)
            {
                return;
            }
            var list = new List<IntPtr>(ptrs);
            list.ForEach(Marshal.FreeHGlobal);
        }

        /// <summary>
        /// True when no element is null. FindIndex returns -1 when nothing matches, so an empty
        /// list also gives true.
        /// </summary>
        private static bool AllItemsSet(List<object> delegates)
        {
            return delegates.FindIndex(e => e == null) == -1;
        }

        /// <summary>
        /// Codes the wrapper returns itself are Ok when no optional Initialize or shutdown export
        /// is called, Fail for a rejected repeat Initialize or a Finalize that leaves references,
        /// NotInitialized for an unbound delegate, and InternalFail for caught exceptions. Library
        /// results pass through unchanged, so callers may see other values.
        /// </summary>
        public enum ViReturn
        {
            Ok = 0,
            Fail = 1,
            NotInitialized = -2147221504,
            CollectionNotAllowed = -2147217408,
            InvalidParameter = -2147213312,
            MaxStat = -2147209216,
            InternalFail = -2147205120
        }
    }
}
