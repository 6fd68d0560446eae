/*
 * Makes sure the DHCP client and DNS client services are enabled and running. Startup mode is read
 * and changed through WMI Win32_Service objects, while status checks and starting use
 * ServiceController. A disabled service is first switched to Automatic and then started if it
 * isn't already running. Errors inside the try blocks are caught and reported as false or an empty
 * string rather than thrown.
 */
using System;
using System.Management;
using System.ServiceProcess;
using NetworkDiagnosticsBL.Entities;

namespace NetworkDiagnosticsBL
{
  internal class ServiceOperation
  {
    /// <summary>
    /// Indexed by casting ServiceStartupType to int, so this order must line up with the enum's
    /// values. The strings are the mode names passed to WMI ChangeStartMode and compared with
    /// StartMode.
    /// </summary>
    private static String[] StartupTypeName = { "Automatic", "Manual", "Disabled" };

    public static bool StartDHCPService()
    {
      bool rtn = false;
      try
      {
        string strServiceDHCP = "Dhcp";
        // Only a Disabled service has its mode changed; Manual is left alone. If enabling fails,
        // the method stops here with false.
        if (GetStartupType(strServiceDHCP) == StartupTypeName[(int)ServiceStartupType.Disabled])
        {
          if (!SetStartupType(strServiceDHCP, ServiceStartupType.Automatic))
          {
            return false;
          }
        }

        // An already running service counts as success; otherwise the result is whatever
        // StartService reports.
        if (!IsServiceRunning(strServiceDHCP))
        {
          rtn = StartService(strServiceDHCP);
        }
        else
        {
          rtn = true;
        }
      }
      catch
      {
      }
      return rtn;
    }

    public static bool StartDNSService()
    {
      bool rtn = false;
      try
      {
        string strServiceDNS = "Dnscache";
        // Same sequence as for DHCP, applied to the DNS client cache service.
        if (GetStartupType(strServiceDNS) == StartupTypeName[(int)ServiceStartupType.Disabled])
        {
          if (!SetStartupType(strServiceDNS, ServiceStartupType.Automatic))
          {
            return false;
          }
        }

        if (!IsServiceRunning(strServiceDNS))
        {
          rtn = StartService(strServiceDNS);
        }
        else
        {
          rtn = true;
        }
      }
      catch
      {
      }
      return rtn;
    }

    public static bool IsServiceRunning(String serviceName)
    {
      bool rtn = false;
      ServiceController serviceController = new ServiceController(serviceName);

      try
      {
        // Reading Status for a service that doesn't exist or can't be queried throws, which is
        // caught and reported as not running.
        if (ServiceControllerStatus.Running == serviceController.Status)
        {
          rtn = true;
        }
      }
      catch 
      {
      }

      return rtn;
    }

    /// <summary>
    /// Starts only from Stopped, so any pending state returns false. Waits up to 30 seconds for
    /// Running; a service that stops again or takes longer returns false.
    /// </summary>
    public static bool StartService(String serviceName)
    {
      bool rtn = false;
      ServiceController serviceController = new ServiceController(serviceName);

      try
      {
        if (ServiceControllerStatus.Stopped == serviceController.Status)
        {
          serviceController.Start();
          // WaitForStatus throws once the 30 seconds pass, and the catch turns that into false.
          // Refresh re-reads the status before the final check.
          serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
          serviceController.Refresh();
          rtn = ServiceControllerStatus.Running == serviceController.Status;
        }
      }
      catch
      {
      }
      return rtn;
    }

    public static string GetStartupType(String serviceName)
    {
      string startupType = string.Empty;
      try
      {
        if (null == serviceName)
        {
          return startupType;
        }
        // Builds a WMI object path for the named service. Reading StartMode fetches the instance;
        // a missing service or a null property throws, which yields an empty string.
        String ModuleService1 = "Win32_Service.Name='" + serviceName + "'";
        ManagementPath myManagementPath = new ManagementPath(ModuleService1);
        ManagementObject myManagementObject = new ManagementObject(myManagementPath);
        startupType = myManagementObject["StartMode"].ToString();
      }
      catch
      {
      }
      return startupType;
    }

    public static bool SetStartupType(String serviceName, ServiceStartupType startupType)
    {
      bool rtnValue = false;
      try
      {
        if (null == serviceName)
        {
          return rtnValue;
        }

        String ModuleService1 = "Win32_Service.Name='" + serviceName + "'";
        ManagementPath myManagementPath = new ManagementPath(ModuleService1);
        ManagementObject myManagementObject = new ManagementObject(myManagementPath);
        // ChangeStartMode takes the mode name as its only argument and returns a numeric code
        // where 0 means success; any other code, or an exception, gives false.
        Object[] MethodParm = { StartupTypeName[(int)startupType] };

        Object result = myManagementObject.InvokeMethod("ChangeStartMode", MethodParm);

        if (0 == System.Convert.ToInt32(result))
        {
          rtnValue = true;
        }
      }
      catch
      {
      }
      return rtnValue;

    }
  }
}
