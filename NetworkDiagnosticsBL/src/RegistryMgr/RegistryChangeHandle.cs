/*
 * Watches a registry key for changes on a background thread and, after each change, reports a
 * hardware switch state read from a fixed HKLM value. The constructor only stores the root key,
 * notify filter and subkey. StartMonitor starts a thread that loops: it opens the key, arms a
 * one-shot asynchronous change notification on an auto-reset event, and blocks until the event
 * fires. StopMonitor aborts the thread. Errors from starting or from the loop are reported through
 * RegErrorHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using NetworkDiagnosticsAPI.Entities;

namespace NetworkDiagnosticsBL.RegistryMgr
{
  /// <summary>
  /// Notification filter bits for RegNotifyChangeKeyValue. They can be OR'ed together: NAME |
  /// LAST_SET = 1 | 4 = 5 watches both subkey changes and value writes.
  /// </summary>
  public class RegChangeNotifyFilter
  {
    public static long REG_NOTIFY_CHANGE_NAME { get { return 1L; } }
    public static long REG_NOTIFY_CHANGE_ATTRIBUTES { get { return 2L; } }
    public static long REG_NOTIFY_CHANGE_LAST_SET { get { return 4L; } }
    public static long REG_NOTIFY_CHANGE_SECURITY { get { return 8L; } }
  }

  /// <summary>
  /// Predefined root key handle values, passed as the regRootKey constructor argument.
  /// </summary>
  public class RegRootKey
  {
    public static long HKEY_CLASSES_ROOT { get { return 2147483648L; } }
    public static long HKEY_CURRENT_USER { get { return 2147483649L; } }
    public static long HKEY_LOCAL_MACHINE { get { return 2147483650L; } }
    public static long HKEY_USERS { get { return 2147483651L; } }
    public static long HKEY_CURRENT_CONFIG { get { return 2147483653L; } }
  }

  public class RegistryMonitor
  {
    #region Dll function
    [DllImport("advapi32.dll")]
    private static extern long RegNotifyChangeKeyValue(IntPtr hKey, bool bWatchSubtree,
                                      int dwNotifyFilter, IntPtr hEvent, bool fAsynchronus);
    [DllImport("advapi32.dll")]
    private static extern long RegOpenKey(IntPtr hKey, string lpSubKey, out IntPtr phkResult);

    [DllImport("advapi32.dll")]
    private static extern long RegCloseKey(IntPtr hKey);
    #endregion

    #region Inner variable
    public event EventHandler<WHSwitchStateArgs> RegChangeHandle;
    public event System.IO.ErrorEventHandler RegErrorHandle;

    private long _regRootKey = 0;
    private long _regFilter = 0;
    private string _regSubKey = string.Empty;

    private IntPtr _monitorKey = IntPtr.Zero;
    private Thread _notifyThread = null;
    /// <summary>
    /// Auto-reset, so after WaitOne returns the event is unsignaled again, ready for the next
    /// notification.
    /// </summary>
    private System.Threading.EventWaitHandle _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);


    private const string strHWSwitchKey = "HWSwitchState";
    private const string strHWSwitchPath = @"SOFTWARE\Sony Corporation\VAIO Smart Network\HWSwitch";
    /// <summary>
    /// Sentinel left in the state string when the value or its key can't be read; StartMonitor
    /// compares against it.
    /// </summary>
    private const string strNotExistKey = "Key Not Exist!";
    #endregion

    #region Constructor / Destructor
    public RegistryMonitor(long regRootKey, long regFilter, string regSubKey)
    {
      this._regRootKey = regRootKey;
      this._regFilter = regFilter;
      this._regSubKey = regSubKey;
    }

    /// <summary>
    /// Only closes the watched key handle. The monitor thread reopens the key on every loop, so
    /// this does not stop monitoring; StopMonitor does.
    /// </summary>
    public void Dispose()
    {
      if (IntPtr.Zero != _monitorKey)
      {
        RegCloseKey(_monitorKey);
        _monitorKey = IntPtr.Zero;
      }
    }
    #endregion

    #region Method
    /// <summary>
    /// Start to monitor the change
    /// </summary>
    public void StartMonitor()
    {
      // The lock serializes StartMonitor and StopMonitor so only one monitor thread can exist. If
      // the switch value can't be read, monitoring silently doesn't start. A second start is
      // rejected by the exception below, which callers see only through RegErrorHandle.
      lock (this)
      {
        try
        {
          string strValue;
          ReadHWSwitchState(out strValue);//value not exist, return;
          if (strValue == strNotExistKey)
          {
            return;
          }

          if (IsMonitoring)
          {
            throw new System.InvalidOperationException("Monitoring...");
          }
          _notifyThread = new Thread(new ThreadStart(ThreadHandle));
          // Marked as background so a running monitor doesn't keep the process alive.
          _notifyThread.IsBackground = true;
          _notifyThread.Start();
        }
        catch (Exception ex)
        {
          if (null != RegErrorHandle)
          {
            RegErrorHandle(this, new System.IO.ErrorEventArgs(ex));
          }
        }
      }
    }

    /// <summary>
    /// Stop to monitor the change
    /// </summary>
    public void StopMonitor()
    {
      lock (this)
      {
        if (IsMonitoring)
        {
          // Abort raises ThreadAbortException in ThreadHandle, which catches it silently. Clearing
          // the field also ends the while loop and lets StartMonitor run again.
          _notifyThread.Abort();
          _notifyThread = null;
        }
      }
    }

    /// <summary>
    /// Is monitor running
    /// </summary>
    private bool IsMonitoring
    {
      get { return _notifyThread != null; }
    }
    #endregion

    #region Private Method

    /// <summary>
    /// Monitor code
    /// </summary>
    private void ThreadHandle()
    {
      try
      {
        // The loop runs until _notifyThread is cleared. Each pass closes the previous handle,
        // reopens the key and re-arms the notification, because one RegNotifyChangeKeyValue call
        // signals the event for only one change.
        while (IsMonitoring)
        {
          if (IntPtr.Zero != _monitorKey)
          {
            RegCloseKey(_monitorKey);
          }
          // The long root key is cast to int unchecked, keeping its 32 low bits: 2147483650
          // becomes -2147483646, and IntPtr sign-extends that to the handle value.
          RegOpenKey(new IntPtr((int)_regRootKey), this._regSubKey, out _monitorKey);
          // With fAsynchronous true the call returns at once. The event is signaled on the next
          // change matching the filter, either in the key itself or, since bWatchSubtree is true,
          // in any subkey.
          RegNotifyChangeKeyValue(this._monitorKey, true, (int)_regFilter, _eventWaitHandle.SafeWaitHandle.DangerousGetHandle(), true);

          _eventWaitHandle.WaitOne();

          if (null != RegChangeHandle)
          {
            string strValue;
            // The state is always read from the fixed HKLM value, whatever key is being watched.
            // The comparison ignores case; anything other than "on" or "off", including the
            // not-exist sentinel, is reported as Unknown.
            ReadHWSwitchState(out strValue);
            //Check value "Off" or "On"
            WHSwitchStateArgs args = new WHSwitchStateArgs();
            if (strValue.ToLowerInvariant() == "on")
            {
              args.State = WHSwitchState.On;
            }
            else if (strValue.ToLowerInvariant() == "off")
            {
              args.State = WHSwitchState.Off;
            }
            else
            {
              args.State = WHSwitchState.Unknown;
            }
            RegChangeHandle(this, args);
          }
        }
      }
      catch (ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        if (null != RegErrorHandle)
        {
          RegErrorHandle(this, new System.IO.ErrorEventArgs(ex));
        }
        // Clearing the field after an error lets StartMonitor start a new thread.
        this._notifyThread = null;
      }
    }

    private void ReadHWSwitchState(out string strValue)
    {
      RegistryKey rKey = null;
      // Set in advance so any failure leaves the sentinel. A missing key returns early; a missing
      // value makes GetValue return null, so ToString throws and the catch keeps the sentinel.
      strValue = strNotExistKey;
      try
      {
        rKey = Registry.LocalMachine.OpenSubKey(strHWSwitchPath);
        if (null == rKey)
          return;

          strValue= rKey.GetValue(strHWSwitchKey).ToString();
            rKey.Close();
      }
      catch
      {
        if (null != rKey)
          rKey.Close();
      }
    }
    #endregion
  }

}
