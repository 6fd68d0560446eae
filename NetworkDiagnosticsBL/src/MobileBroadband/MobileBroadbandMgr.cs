/*
 * Wraps the Windows Mobile Broadband COM API to inspect and control a WWAN device: whether one
 * exists, its radio state, signal strength, cellular class and activation, and connecting or
 * disconnecting it. Each helper creates a fresh manager object from a CLSID and uses only the
 * first interface, connection or profile it returns. ConnectToWWANNetwork registers an event sink,
 * asks for a profile connection, and then waits up to ten seconds on the shared wait handle. The
 * sink sets that handle from OnConnectComplete and stores the finished connection in
 * Global.g_IMbnConnection, which the method then reads. Most public methods catch exceptions
 * inside their try blocks and report failure as false or zero.
 */
using System;
using System.Linq;
using System.Management;
using System.Threading;
using System.Xml;
using NetworkDiagnosticsAPI.Entities;


namespace NetworkDiagnosticsBL.MobileBroadband
{
    /// <summary>
    /// This class is for Mobile broadband test and repair
    /// </summary>
    internal class MobileBroadbandMgr
    {
        /// <summary>
        /// Shared with every MbnConnectionEventsSink this class creates. AutoReset means a single
        /// WaitOne consumes a single Set, so each wait needs a fresh completion signal.
        /// </summary>
        private EventWaitHandle _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Connect to WWAN Nework
        /// Do it before connect network.
        /// </summary>
        public bool ConnectToWWANNetwork()
        {
            // Stays false on every early exit. Only an already activated connection, or an
            // activated connection seen after the completion event, sets it to true.
            bool bRet = false;
            // Declared outside the try together with cookie so that the finally block can detach
            // the sink, even when a later step throws.
            MbnApi.IConnectionPoint connectionPoint = null;
            uint cookie = 0;
            try
            {
                MbnApi.IMbnConnection mbnConnection = null;
                // Takes the first connection from a connection manager. If there are no
                // connections, the method returns false before anything is registered.
                bool bMbnConnectionRet = GetMbnConnection(ref mbnConnection);
                if (!bMbnConnectionRet)
                {
                    return bRet;
                }

                // A connection that is already activated returns true at once, with no sink,
                // profile lookup or connect request.
                if (IsConnected(ref mbnConnection))
                {
                    bRet = true;
                    return bRet;
                }

                // A separate manager instance is created here because the connection point for
                // connection events is found on the manager, not on the connection object.
                MbnApi.MbnConnectionManager mbnConnectionMgr =
                    (MbnApi.MbnConnectionManager)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("BDFEE05C-4418-11DD-90ED-001C257CCFF1")));
                if (null == mbnConnectionMgr)
                {
                    return bRet;
                }
                MbnApi.IConnectionPointContainer icpc = mbnConnectionMgr as MbnApi.IConnectionPointContainer;
                if (null == icpc)
                {
                    return bRet;
                }
                Guid guid = typeof(MbnApi.IMbnConnectionEvents).GUID;
                // The IID of IMbnConnectionEvents selects the connection point through which
                // OnConnectComplete callbacks are delivered.
                icpc.FindConnectionPoint(ref guid, out connectionPoint);
                if (null == connectionPoint)
                {
                    return bRet;
                }
                MbnConnectionEventsSink eventSink = new MbnConnectionEventsSink(_eventWaitHandle);
                // Advise has to come before Connect so the completion callback can't be missed.
                // The cookie it returns is what Unadvise needs in the finally block.
                connectionPoint.Advise(eventSink, out cookie);
                // The name comes from the first profile of the first interface. A null or empty
                // name stops the method before any connect request, and the finally block still
                // unadvises the sink.
                string profileName = GetProfileName();
                if (null == profileName || string.Empty == profileName)
                {
                    return bRet;
                }
                uint pRequestID;
                // Profile mode connects using the profile name; the request ID returned here is
                // not used afterwards.
                mbnConnection.Connect(MbnApi.MBN_CONNECTION_MODE.MBN_CONNECTION_MODE_PROFILE, profileName, out pRequestID);

                // Waits at most 10000 ms. On a timeout bRet stays false, even if the device
                // finishes connecting later.
                if (_eventWaitHandle.WaitOne(10000))
                {
                    // Checks the connection handed over by the sink, not the local mbnConnection.
                    // If the callback passed null, IsConnected returns false.
                    if (IsConnected(ref Global.g_IMbnConnection)) bRet = true;
                }
            }
            catch
            {
            }
            finally
            {
                // Runs on every exit once a connection point was found, detaching the sink. The
                // global slot is then cleared so the next call starts with no leftover connection.
                if (null != connectionPoint)
                    connectionPoint.Unadvise(cookie);

                //clear the pIMbnConnection object reference
                Global.g_IMbnConnection = null;
            }

            return bRet;
        }
       

        /// <summary>
        /// Get the Signal Strength of MobileBroadband
        /// </summary>
        /// <returns>Signal Strength of WWAN device</returns>
        public uint GetSignalStrength()
        {
            // Zero is returned when there is no interface and when any exception occurs, the same
            // value a real zero reading would give.
            uint uiSignalStrength = 0;
            try
            {
                MbnApi.IMbnInterface mbnInterface = null;
                bool bRet = GetMbnInterface(ref mbnInterface);
                if (!bRet)
                {
                    return uiSignalStrength;
                }

                // Takes the IUnknown of the interface object and wraps it again. The cast to
                // IMbnSignal then makes the runtime query for that interface, and an unsupported
                // interface throws into the catch.
                IntPtr pUnknown = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(mbnInterface);
                if (IntPtr.Zero == pUnknown)
                {
                    return uiSignalStrength;
                }
                MbnApi.IMbnSignal mbnSignal = (MbnApi.IMbnSignal)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(pUnknown);
                if (null == mbnSignal)
                {
                    return uiSignalStrength;
                }
                uiSignalStrength = mbnSignal.GetSignalStrength();
            }
            catch
            {
            }

            return uiSignalStrength;
        }

        /// <summary>
        /// Disconnect Mobile Broadband
        /// </summary>
        public bool DisconnectMobileBroadband()
        {
            // Creating the manager sits outside the try, so a failure here reaches the caller
            // instead of returning false.
            bool bRet = false;
            MbnApi.MbnConnectionManager mbnConnectionMgr =
                (MbnApi.MbnConnectionManager)Activator.CreateInstance(
                Type.GetTypeFromCLSID(new Guid("BDFEE05C-4418-11DD-90ED-001C257CCFF1")));
            MbnApi.IMbnConnectionManager mbnConnectionMgrInterface = (MbnApi.IMbnConnectionManager)mbnConnectionMgr;
            try
            {
                MbnApi.IMbnConnection[] connections
                    = (MbnApi.IMbnConnection[])mbnConnectionMgrInterface.GetConnections();

                MbnApi.MBN_ACTIVATION_STATE mbnActiveState;
                string contextState = string.Empty;
                uint pRequestID;
                // Every activated connection gets a disconnect request, not just the first. True
                // means at least one request was issued; nothing waits for the disconnect to
                // finish.
                foreach (MbnApi.IMbnConnection conn in connections)
                {
                    conn.GetConnectionState(out mbnActiveState, out contextState);
                    if (MbnApi.MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED == mbnActiveState)
                    {
                        conn.Disconnect(out pRequestID);
                        bRet = true;
                    }
                }
            }
            catch (Exception)
            {
                // An exception part way through the loop still returns true if an earlier
                // connection had already been asked to disconnect.
                return bRet;
            }
            return bRet;
        }

        /// <summary>
        /// Get the Cellular Device Type,GSM,CDMA or Other type
        /// </summary>
        /// <param name="cellularDevType">Return value of cellular device type</param>
        /// <returns>return true if get value success,or return false</returns>
        public bool GetCellularDeviceType(out CellularDeviceType cellularDevType)
        {
            bool bRet = false;
            // Defaults to OTHER with false. Only CDMA and GSM classes give true, so any other
            // class and a missing interface both come back as OTHER and false.
            cellularDevType = CellularDeviceType.OTHER;
            try
            {
                MbnApi.IMbnInterface mbnInterface = null;
                bool bInterfaceRet = GetMbnInterface(ref mbnInterface);
                if (!bInterfaceRet)
                {
                    return bRet;
                }

                // The cellularClass field of the first interface's capability structure decides
                // the result.
                MbnApi.MBN_INTERFACE_CAPS mbnInterfaceCap = mbnInterface.GetInterfaceCapability();

                if (mbnInterfaceCap.cellularClass == MbnApi.MBN_CELLULAR_CLASS.MBN_CELLULAR_CLASS_CDMA)
                {
                    cellularDevType = CellularDeviceType.CDMA;
                    bRet = true;
                }
                else if (mbnInterfaceCap.cellularClass == MbnApi.MBN_CELLULAR_CLASS.MBN_CELLULAR_CLASS_GSM)
                {
                    cellularDevType = CellularDeviceType.GSM;
                    bRet = true;
                }
                else
                    cellularDevType = CellularDeviceType.OTHER;
            }
            catch
            {
            }

            return bRet;
        }

        /// <summary>
        /// Check if WWAN Device is Activated
        /// </summary>
        /// <returns></returns>
        public bool IsWWANActivated()
        {
            // This method has no try, so COM errors from the interface lookup or from
            // GetSubscriberInformation reach the caller.
            bool bRet = false;
            MbnApi.IMbnInterface mbnInterface = null;
            bool bInterfaceRet = GetMbnInterface(ref mbnInterface);
            if (!bInterfaceRet)
            {
                return bRet;
            }
            MbnApi.IMbnSubscriberInformation mbnSubscriberInfo = mbnInterface.GetSubscriberInformation();
            // Missing subscriber information counts as not activated.
            if (null != mbnSubscriberInfo)
            {
                Array telephoneNumbers = (Array)mbnSubscriberInfo.TelephoneNumbers;
                // An empty number list counts as activated. Otherwise at least one number that
                // passes the prefix checks below is needed.
                if (telephoneNumbers.Length == 0)
                {
                    bRet = true;
                    return bRet;
                }
                else
                {
                    for (int i = 0; i < telephoneNumbers.Length; i++)
                    {
                        // Numbers of any length are compared by prefix only. Example:
                        // "+1425..." fails both prefix checks and marks the device activated;
                        // "0012..." and "+0012..." are skipped.
                        if (!(telephoneNumbers.GetValue(i)).ToString().StartsWith("00", StringComparison.Ordinal))
                        {
                            if (!(telephoneNumbers.GetValue(i)).ToString().StartsWith("+00", StringComparison.Ordinal))
                            {
                                bRet = true;
                                break;
                            }
                        }
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Get Mobile Broadband Interface
        /// </summary>
        private bool GetMbnInterface(ref MbnApi.IMbnInterface mbnInterface)
        {
            // The ref argument is only assigned on success, so callers that start from null still
            // hold null after a false return.
            bool bRet = false;
            // A new interface manager is created on each call. Creating it is outside the try, so
            // a failure there reaches the caller.
            MbnApi.IMbnInterfaceManager mbnInterfaceMgr =
                (MbnApi.IMbnInterfaceManager)(MbnApi.MbnInterfaceManager)Activator.CreateInstance(
                Type.GetTypeFromCLSID(new Guid("BDFEE05B-4418-11DD-90ED-001C257CCFF1")));
            try
            {
                if (null == mbnInterfaceMgr)
                {
                    return bRet;
                }
                Array mbnInterfaces = mbnInterfaceMgr.GetInterfaces();
                // When there are several WWAN interfaces, only index 0 is used; an empty array
                // leaves bRet false.
                if (mbnInterfaces.Length > 0)
                {
                    mbnInterface = (MbnApi.IMbnInterface)mbnInterfaces.GetValue(0);
                    bRet = true;
                }
            }
            catch
            {
            }

            return bRet;
        }

        /// <summary>
        /// Get Mobile Broadband Connection
        /// </summary>
        private bool GetMbnConnection(ref MbnApi.IMbnConnection mbnConnection)
        {
            // Same pattern as GetMbnInterface, applied to connections: the first connection is
            // used, and any exception inside the try gives false.
            bool bRet = false;
            MbnApi.IMbnConnectionManager mbnConectionMgr =
                (MbnApi.IMbnConnectionManager)(MbnApi.MbnConnectionManager)Activator.CreateInstance(
                Type.GetTypeFromCLSID(new Guid("BDFEE05C-4418-11DD-90ED-001C257CCFF1")));
            try
            {
                if (null == mbnConectionMgr)
                {
                    return bRet;
                }
                Array mbnConnections = mbnConectionMgr.GetConnections();
                if (mbnConnections.Length > 0)
                {
                    mbnConnection = (MbnApi.IMbnConnection)mbnConnections.GetValue(0);
                    bRet = true;
                }
            }
            catch
            {
            }

            return bRet;
        }

        /// <summary>
        /// Get Mobile Broadband Profile
        /// </summary>
        private bool GetMbnConnectionProfile(ref MbnApi.IMbnConnectionProfile mbnConnectionProfile)
        {
            bool bRet = false;
            // The profile manager is created outside the try. A null manager skips the body and
            // returns false.
            MbnApi.IMbnConnectionProfileManager mbnConnectionProfileMgr =
                (MbnApi.IMbnConnectionProfileManager)(MbnApi.MbnConnectionProfileManager)Activator.CreateInstance(
                Type.GetTypeFromCLSID(new Guid("BDFEE05A-4418-11DD-90ED-001C257CCFF1")));
            try
            {
                if (null != mbnConnectionProfileMgr)
                {
                    MbnApi.IMbnInterface mbnInterface = null;
                    //Use the first mbn interface
                    bool bRetInterface = GetMbnInterface(ref mbnInterface);
                    if (!bRetInterface)
                    {
                        return bRet;
                    }
                    // Profiles are listed for the first interface only, and the first profile in
                    // that list is returned.
                    Array mbnProfiles = mbnConnectionProfileMgr.GetConnectionProfiles(mbnInterface);
                    //get the first profile
                    if (mbnProfiles.Length > 0)
                    {
                        mbnConnectionProfile = (MbnApi.IMbnConnectionProfile)mbnProfiles.GetValue(0);
                        bRet = true;
                    }
                }
            }
            catch
            {
            }

            return bRet;
        }

        /// <summary>
        /// Get the profile name queried from the stub component
        /// </summary>
        /// <returns>The name of the profile</returns>
        private string GetProfileName()
        {
            // Returns an empty string when no profile is found, which ConnectToWWANNetwork treats
            // as a reason to stop.
            string profileName = string.Empty;
            MbnApi.IMbnConnectionProfile connectionProf = null;
            bool bSuccess = GetMbnConnectionProfile(ref connectionProf);
            if (!bSuccess)
                return profileName;
            XmlDocument doc = new XmlDocument();
            // Parsing is not wrapped here, so XML errors, or a document with no Name element,
            // throw out of this method into the caller's catch.
            doc.LoadXml(connectionProf.GetProfileXmlData());
            // Takes the first element named Name anywhere in the profile XML, at whatever depth it
            // appears.
            profileName = doc.GetElementsByTagName("Name")[0].InnerText.ToString();
            return profileName;
        }

        /// <summary>
        /// IsConnected
        /// </summary>
        /// <returns></returns>
        private bool IsConnected(ref MbnApi.IMbnConnection mbnConnection)
        {
            bool bRet = false;
            // A null connection counts as not connected. This covers the case where the completion
            // callback stored null in the global slot.
            if (null == mbnConnection)
            {
                return bRet;
            }
            MbnApi.MBN_ACTIVATION_STATE mbnActiveState;
            string contextState = string.Empty;
            mbnConnection.GetConnectionState(out mbnActiveState, out contextState);
            // Only the ACTIVATED state gives true; every other activation state, including
            // transitional ones, gives false.
            if (mbnActiveState == MbnApi.MBN_ACTIVATION_STATE.MBN_ACTIVATION_STATE_ACTIVATED)
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Check if WWAN device exists
        /// </summary>
        /// <returns></returns>
        public bool IsWWANDeviceExist()
        {//use MbnApi.dll to remove wmi access
            bool bRet = false;
            try
            {
                MbnApi.IMbnInterface mbnInterface = null;
                bool success = GetMbnInterface(ref mbnInterface);
                if (success)
                {
                    // The device counts as present when the first interface reports a non-null
                    // deviceID; an empty string still counts.
                    if (null != mbnInterface.GetInterfaceCapability().deviceID)
                    {
                        bRet = true;
                    }
                }
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Queries the first interface for IMbnRadio and compares the software radio state with ON.
        /// The hardware radio state is not consulted, and any failure along the way gives false.
        /// </summary>
        public bool IsWWANSoftwareRadioOn()
        {
            bool condition = false;
            // Starts as IntPtr.Zero and receives the raw pointer returned by QueryInterface.
            IntPtr ptr = new IntPtr();
            try
            {
                MbnApi.IMbnInterface mbnInterface = null;
                bool success = GetMbnInterface(ref mbnInterface);
                if (success)
                {
                    MbnApi.IMbnRadio radio = null;
                    // The IID passed to QueryInterface. The returned pointer is wrapped and cast
                    // with as, so if the interface is missing, this chain throws into the catch.
                    Guid guidObj = Guid.Parse("{DCCCCAB6-201F-4BBB-AAEE-338E368AF6FA}");
                    System.Runtime.InteropServices.Marshal.QueryInterface(
                        System.Runtime.InteropServices.Marshal.GetComInterfaceForObject(mbnInterface, typeof(MbnApi.IMbnInterface)),
                        ref guidObj, out ptr);
                    radio = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(ptr) as MbnApi.IMbnRadio;

                    if (radio.SoftwareRadioState == MbnApi.MBN_RADIO.MBN_RADIO_ON)
                        condition = true;
                }
            }
            catch
            {
                condition = false;
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(ptr))
                {
                    System.Runtime.InteropServices.Marshal.Release(ptr);
                }
            }
            return condition;
        }
        /// <summary>
        /// Uses the same IMbnRadio lookup as IsWWANSoftwareRadioOn, then asks for the radio to be
        /// switched on. It returns without waiting for the change, and callers get no result or
        /// error.
        /// </summary>
        public void TurnOnWWANSoftwareRadio()
        {
            uint state = 0;
            IntPtr ptr = new IntPtr();
            try
            {
                MbnApi.IMbnInterface mbnInterface = null;
                bool success = GetMbnInterface(ref mbnInterface);
                if (success)
                {
                    MbnApi.IMbnRadio radio = null;
                    Guid guidObj = Guid.Parse("{DCCCCAB6-201F-4BBB-AAEE-338E368AF6FA}");
                    System.Runtime.InteropServices.Marshal.QueryInterface(
                        System.Runtime.InteropServices.Marshal.GetComInterfaceForObject(mbnInterface, typeof(MbnApi.IMbnInterface)),
                        ref guidObj, out ptr);
                    radio = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(ptr) as MbnApi.IMbnRadio;
                    // The out value is the request ID of the asynchronous radio change, which is
                    // ignored.
                    radio.SetSoftwareRadioState(MbnApi.MBN_RADIO.MBN_RADIO_ON, out state);
                }
            }
            catch
            {
            }
            finally
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(ptr))
                {
                    System.Runtime.InteropServices.Marshal.Release(ptr);
                }
            }
        }
    }
}
