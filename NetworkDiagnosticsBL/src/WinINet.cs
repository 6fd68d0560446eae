using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// The user's Internet proxy settings as WinINet keeps them in the registry: the flags and
    /// addresses of the default connection (Connections\DefaultConnectionSettings), with
    /// ProxyEnable, ProxyServer and AutoConfigURL beside them. After a change WinINet is told to
    /// reload them.
    /// </summary>
    internal class WinINet
    {
        public enum PROXYSETTINGS
        {
            PROXY_TYPE_DIRECT = 0x00000001,
            PROXY_TYPE_PROXY = 0x00000002,
            PROXY_TYPE_AUTO_PROXY_URL = 0x00000004,
            PROXY_TYPE_AUTO_DETECT = 0x00000008
        }

        public struct ProxySettings
        {
            public bool hasValueForAutoConfigURL;
            public bool hasValueForProxyServer;
            public bool isAutoConfigScriptEnable;
            public bool isAutoDetectEnable;
            public bool isProxyServerEnable;
        }

        private const string INTERNET_SETTINGS_PATH = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const string CONNECTIONS_PATH = INTERNET_SETTINGS_PATH + @"\Connections";
        private const string DEFAULT_CONNECTION = "DefaultConnectionSettings";
        private const int CONNECTION_SETTINGS_VERSION = 0x46;
        private const int INTERNET_OPTION_REFRESH = 37;
        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public bool queryProxySetting(out ProxySettings proxySettings)
        {
            proxySettings = new ProxySettings();
            try
            {
                int flags;
                string proxyServer;
                string autoConfigUrl;
                ReadSettings(out flags, out proxyServer, out autoConfigUrl);

                proxySettings.isProxyServerEnable = (flags & (int)PROXYSETTINGS.PROXY_TYPE_PROXY) != 0;
                proxySettings.isAutoConfigScriptEnable = (flags & (int)PROXYSETTINGS.PROXY_TYPE_AUTO_PROXY_URL) != 0;
                proxySettings.isAutoDetectEnable = (flags & (int)PROXYSETTINGS.PROXY_TYPE_AUTO_DETECT) != 0;
                proxySettings.hasValueForProxyServer = !string.IsNullOrEmpty(proxyServer);
                proxySettings.hasValueForAutoConfigURL = !string.IsNullOrEmpty(autoConfigUrl);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the PROXYSETTINGS flags of the default connection; the addresses are kept.
        /// </summary>
        public bool setProxySettings(int type)
        {
            try
            {
                int flags;
                string proxyServer;
                string autoConfigUrl;
                byte[] settings = ReadSettings(out flags, out proxyServer, out autoConfigUrl);
                if (settings == null)
                {
                    settings = BuildSettings(proxyServer, autoConfigUrl);
                }

                BitConverter.GetBytes(BitConverter.ToInt32(settings, 4) + 1).CopyTo(settings, 4);
                BitConverter.GetBytes(type).CopyTo(settings, 8);

                using (RegistryKey connections = Registry.CurrentUser.CreateSubKey(CONNECTIONS_PATH))
                {
                    connections.SetValue(DEFAULT_CONNECTION, settings, RegistryValueKind.Binary);
                }

                using (RegistryKey internetSettings = Registry.CurrentUser.CreateSubKey(INTERNET_SETTINGS_PATH))
                {
                    internetSettings.SetValue("ProxyEnable", (type & (int)PROXYSETTINGS.PROXY_TYPE_PROXY) != 0 ? 1 : 0, RegistryValueKind.DWord);
                    if ((type & (int)PROXYSETTINGS.PROXY_TYPE_AUTO_PROXY_URL) != 0 && !string.IsNullOrEmpty(autoConfigUrl))
                    {
                        internetSettings.SetValue("AutoConfigURL", autoConfigUrl);
                    }
                    else
                    {
                        internetSettings.DeleteValue("AutoConfigURL", false);
                    }
                }
            }
            catch
            {
                return false;
            }

            NotifySettingsChanged();
            return true;
        }

        /// <summary>
        /// The default connection's settings blob (null when absent) with its flags and addresses;
        /// without a blob the flags come from ProxyEnable and AutoConfigURL.
        /// </summary>
        private static byte[] ReadSettings(out int flags, out string proxyServer, out string autoConfigUrl)
        {
            byte[] settings = null;
            flags = (int)PROXYSETTINGS.PROXY_TYPE_DIRECT;
            proxyServer = string.Empty;
            autoConfigUrl = string.Empty;

            using (RegistryKey connections = Registry.CurrentUser.OpenSubKey(CONNECTIONS_PATH))
            {
                if (connections != null)
                {
                    settings = connections.GetValue(DEFAULT_CONNECTION) as byte[];
                }
            }

            if (settings != null && settings.Length >= 12)
            {
                int offset = 8;
                flags = BitConverter.ToInt32(settings, offset);
                offset += 4;
                proxyServer = ReadString(settings, ref offset);
                ReadString(settings, ref offset);
                autoConfigUrl = ReadString(settings, ref offset);
                return settings;
            }

            using (RegistryKey internetSettings = Registry.CurrentUser.OpenSubKey(INTERNET_SETTINGS_PATH))
            {
                if (internetSettings != null)
                {
                    proxyServer = Convert.ToString(internetSettings.GetValue("ProxyServer", string.Empty));
                    autoConfigUrl = Convert.ToString(internetSettings.GetValue("AutoConfigURL", string.Empty));
                    if (Convert.ToInt32(internetSettings.GetValue("ProxyEnable", 0)) != 0)
                    {
                        flags |= (int)PROXYSETTINGS.PROXY_TYPE_PROXY;
                    }
                    if (!string.IsNullOrEmpty(autoConfigUrl))
                    {
                        flags |= (int)PROXYSETTINGS.PROXY_TYPE_AUTO_PROXY_URL;
                    }
                }
            }
            return null;
        }

        private static string ReadString(byte[] settings, ref int offset)
        {
            if (offset + 4 > settings.Length)
            {
                return string.Empty;
            }
            int length = BitConverter.ToInt32(settings, offset);
            offset += 4;
            if (length <= 0 || offset + length > settings.Length)
            {
                return string.Empty;
            }
            string value = Encoding.ASCII.GetString(settings, offset, length);
            offset += length;
            return value;
        }

        private static byte[] BuildSettings(string proxyServer, string autoConfigUrl)
        {
            byte[] proxy = Encoding.ASCII.GetBytes(proxyServer ?? string.Empty);
            byte[] url = Encoding.ASCII.GetBytes(autoConfigUrl ?? string.Empty);
            byte[] settings = new byte[12 + 4 + proxy.Length + 4 + 4 + url.Length];
            int offset = 0;
            BitConverter.GetBytes(CONNECTION_SETTINGS_VERSION).CopyTo(settings, offset);
            offset += 8;
            offset += 4;
            BitConverter.GetBytes(proxy.Length).CopyTo(settings, offset);
            offset += 4;
            proxy.CopyTo(settings, offset);
            offset += proxy.Length;
            offset += 4;
            BitConverter.GetBytes(url.Length).CopyTo(settings, offset);
            offset += 4;
            url.CopyTo(settings, offset);
            return settings;
        }

        private static void NotifySettingsChanged()
        {
            try
            {
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
            }
            catch (DllNotFoundException)
            {
            }
        }
    }
}
