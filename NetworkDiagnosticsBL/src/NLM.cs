/*
 * Wraps the Windows Network List Manager COM object so callers get connectivity-change events and
 * can classify the network behind a given adapter. The constructor creates the manager and
 * registers this instance as the sink for two COM connection points. The manager then calls the
 * interface methods below, which raise InternetConnectivityChanged and NetworkStatusChanged.
 * Dispose(true) unsubscribes both points and releases the COM object.
 * GetNetworkCategoryByAdapterID finds the connected network that uses an adapter and reads its
 * category; for a private network it refines the answer by searching registry value names for the
 * network id.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using NETWORKLIST;
using NetworkDiagnosticsAPI.Entities;
using Microsoft.Win32;

namespace NetworkDiagnosticsBL
{
  internal class NLM : INetworkListManagerEvents, INetworkEvents, IDisposable
  {
    #region Inner variable
    /// <summary>
    /// These are the connection points found on the manager, kept so that Unadvise can later be
    /// called on the same point.
    /// </summary>
    private IConnectionPoint nlmICP;
    private IConnectionPoint netICP;
    private readonly INetworkListManager nlmgr;

    /// <summary>
    /// Cookies returned by Advise; zero means not subscribed, which the Unadvise helpers test so
    /// they don't unsubscribe twice.
    /// </summary>
    private int nlmCookie = 0;
    private int netCookie = 0;
    #endregion

    #region  Event
    public event EventHandler<ConnectivityChangedArgs> InternetConnectivityChanged;
    public event EventHandler NetworkStatusChanged;
    #endregion

    #region Constructor / Destructor
    /// <summary>
    /// Both subscriptions are made here, so events can start arriving as soon as the constructor
    /// returns.
    /// </summary>
    public NLM()
    {
      // 3.1 Get NetworkListManager object.
      this.nlmgr = (INetworkListManager)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));


      // 3.2 Register for network list manager events.
      AdviseforNetworklistManagerEvent();
      AdviseforNetworkEvent();
    }

    /// <summary>
    /// The finalizer passes false, and every cleanup step sits under the disposing check, so only
    /// an explicit Dispose unsubscribes and releases the manager.
    /// </summary>
    ~NLM()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // Both connection points are unadvised while the manager object is still alive, and only
      // then is its runtime wrapper released. FinalReleaseComObject drops every reference count on
      // the wrapper, so nlmgr can't be used after this.
      if (disposing)
      {
        // 3.3.2 Unregister for connectivity change notifications.
        UnAdviseforNetworklistManagerEvent();
      // 3.4.2 Unregister for connectivity change notifications.
      UnAdviseforNetworkEvent();

      Marshal.FinalReleaseComObject(nlmgr);
    }
    }
    #endregion

    #region Interface Method
    /// <summary>
    /// The manager calls this through INetworkListManagerEvents. The new connectivity flags are
    /// ignored; the event argument reports the manager's IsConnectedToInternet value as read at the
    /// time of the callback.
    /// </summary>
    public void ConnectivityChanged(NLM_CONNECTIVITY newConnectivity)
    {
      // The Internet connectivity has changed. 
      if (InternetConnectivityChanged != null)
      {
        ConnectivityChangedArgs args = new ConnectivityChangedArgs();
        args.IsConnected = this.nlmgr.IsConnectedToInternet;
        InternetConnectivityChanged(this,args);
      }
    }

    /// <summary>
    /// Each INetworkEvents callback ignores its arguments and raises the same NetworkStatusChanged
    /// event, so subscribers must query the current state themselves.
    /// </summary>
    public void NetworkAdded(Guid networkId)
    {
    TriggerEvent(this.NetworkStatusChanged);
    }

    public void NetworkConnectivityChanged(Guid networkId, NLM_CONNECTIVITY newConnectivity)
    {
    TriggerEvent(this.NetworkStatusChanged);
    }

    public void NetworkDeleted(Guid networkId)
    {
    TriggerEvent(this.NetworkStatusChanged);
    }

    public void NetworkPropertyChanged(Guid networkId, NLM_NETWORK_PROPERTY_CHANGE Flags)
    {
    TriggerEvent(this.NetworkStatusChanged);
    }
    #endregion

    #region Private Method

    /// <summary>
    /// Advise network events (INetworkListManagerEvents)
    /// </summary>
    private void AdviseforNetworklistManagerEvent()
    {
      // Advise registers this object as the sink, and the manager then calls it back through the
      // INetworkListManagerEvents methods. The returned cookie identifies the subscription for
      // Unadvise.
      IConnectionPointContainer icpc = (IConnectionPointContainer)this.nlmgr;
      Guid iidNetworkListManagerEvents = typeof(INetworkListManagerEvents).GUID;
      icpc.FindConnectionPoint(ref iidNetworkListManagerEvents, out nlmICP);
      nlmICP.Advise(this, out nlmCookie);
    }

    /// <summary>
    /// Unadvise network events (INetworkListManagerEvents)
    /// </summary>
    private void UnAdviseforNetworklistManagerEvent()
    {
      // Skipping when the cookie is zero makes this a no-op if never subscribed or already
      // unsubscribed, so Dispose can run more than once.
      if (nlmCookie != 0)
      {
        nlmICP.Unadvise(nlmCookie);
      }
      nlmCookie = 0;
    }

    /// <summary>
    /// Advise network events (INetworkEvents)
    /// </summary>
    private void AdviseforNetworkEvent()
    {
      IConnectionPointContainer icpc = (IConnectionPointContainer)this.nlmgr;
      Guid iidNetworkEvents = typeof(INetworkEvents).GUID;
      icpc.FindConnectionPoint(ref iidNetworkEvents, out this.netICP);
      netICP.Advise(this, out netCookie);
    }

    /// <summary>
    /// Unadvise network events (INetworkEvents)
    /// </summary>
    private void UnAdviseforNetworkEvent()
    {
      if (netCookie != 0)
      {
        netICP.Unadvise(netCookie);
      }
      netCookie = 0;
    }

    private IEnumNetworks GetConnectedNetworks()
    {
      // Only currently connected networks are enumerated, so an adapter whose network is
      // disconnected finds no match.
      return this.nlmgr.GetNetworks(NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED);
    }

    private INetwork GetNetworkByAdapterID(string AdapterID)
    {
      Guid guid;

      // An id that isn't a parseable GUID returns null, which the public caller turns into
      // Unknown.
      if (!Guid.TryParse(AdapterID, out guid))
      {
        return null;
      }

      IEnumNetworks ID = GetConnectedNetworks();

      // Scans every connection of every connected network and returns the first network that has a
      // connection on the given adapter; returns null when none matches.
      foreach (INetwork i in ID)              //INetwork Object
      {
        IEnumNetworkConnections seek = i.GetNetworkConnections();

        foreach (INetworkConnection j in seek)  //INetworkConnection Object
        {
          if (j.GetAdapterId() == guid)
          {
            return i;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Registry paths under HKLM whose value names are searched for a private network's id; Home is
    /// checked before Work.
    /// </summary>
    private static string strHomePath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\HomeGroup\NetworkLocations\Home";
    private static string strWorkPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\HomeGroup\NetworkLocations\Work";

    private void TriggerEvent(EventHandler Event)
    {
      if (Event != null)
      {
        // Handlers receive null instead of an EventArgs, so they must not dereference the
        // argument.
        Event(this, null);
      }
    }

    /// <summary>
    /// Opens the key under HKEY_LOCAL_MACHINE and returns true if any value name contains
    /// subKeyName, comparing both in lower case. Because this is a substring match, a value named
    /// "{A1B2...}" matches the id "a1b2..." that Guid.ToString produces. A missing key, or any
    /// exception such as denied access, gives false; the key is closed in finally on every path.
    /// </summary>
    public static bool IsRegeditItemExist(string strPath, string subKeyName)
    {
      bool bRtn = false;
      RegistryKey rKey = null;
      try
      {
        rKey = Registry.LocalMachine.OpenSubKey(strPath);
        if (null == rKey)
          return false;

        String[] keyValueNames = rKey.GetValueNames();
        foreach (String keyName in keyValueNames)
        {
          if (keyName.ToLowerInvariant().Contains(subKeyName.ToLowerInvariant()))
          {
            bRtn = true;
            break;
          }
        }
      }
      catch
      {
      }
      finally
      {
        if (null != rKey)
          rKey.Close();
      }
      return bRtn;
    }

    private NetworkDiagnosticsAPI.Entities.NetworkCategory GetPrivateCategoryType(string networkId)
    {
      NetworkDiagnosticsAPI.Entities.NetworkCategory rtn = NetworkDiagnosticsAPI.Entities.NetworkCategory.Unknown;
      // Home takes priority: Work is checked only when the id is absent from the Home key. An id
      // found in neither key is reported as WorkgroupNetwork rather than Unknown.
      bool hasKeyHomePath = IsRegeditItemExist(strHomePath, networkId);
      if (hasKeyHomePath)
      {
        rtn = NetworkDiagnosticsAPI.Entities.NetworkCategory.HomeNetwork;
      }
      else
      {
        bool hasKeyWorkPath = IsRegeditItemExist(strWorkPath, networkId);

        if (hasKeyWorkPath)
        {
          rtn = NetworkDiagnosticsAPI.Entities.NetworkCategory.OfficeNetwork;
        }
        else
        {
          rtn = NetworkDiagnosticsAPI.Entities.NetworkCategory.WorkgroupNetwork;
        }
      }
      return rtn;
    }
    #endregion

    #region Public method
    /// <summary>
    /// Get network type by adapter id
    /// </summary>
    /// <param name="AdapterID"></param>
    /// <returns>
    /// 0:Unknown
    /// 1:Public Network
    /// 2:Home Network
    /// 3:Office Network
    /// 4:Workgroup Network
    /// </returns>
    public NetworkDiagnosticsAPI.Entities.NetworkCategory GetNetworkCategoryByAdapterID(string AdapterID)
    {
      // Returns Unknown when the id doesn't parse or no connected network uses the adapter.
      INetwork network = GetNetworkByAdapterID(AdapterID);
      NetworkDiagnosticsAPI.Entities.NetworkCategory rtn = NetworkDiagnosticsAPI.Entities.NetworkCategory.Unknown;

      if (network == null)
      {
        return rtn;
      }
      Guid networkid = network.GetNetworkId();
      NLM_NETWORK_CATEGORY type = network.GetCategory();

      switch (type)
      {
        case NLM_NETWORK_CATEGORY.NLM_NETWORK_CATEGORY_PUBLIC:
          rtn = NetworkDiagnosticsAPI.Entities.NetworkCategory.PublicNetwork;
          break;
        case NLM_NETWORK_CATEGORY.NLM_NETWORK_CATEGORY_PRIVATE:
          // The network id is passed in Guid.ToString's default form (lower case, hyphenated, no
          // braces), which IsRegeditItemExist matches as a lower-cased substring of value names.
          rtn = GetPrivateCategoryType(networkid.ToString());
          break;
        // Any other category, such as a domain-authenticated network, maps to Unknown.
        default:
          rtn = NetworkDiagnosticsAPI.Entities.NetworkCategory.Unknown;
          break;
      }
      return rtn;
    }
    #endregion
  }
}
