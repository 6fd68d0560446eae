/*
 * Decides whether the tool library may go online. There must be a live internet link, and if that
 * link is reported as the DUN type, the first UsePayAsYouGo element in a settings XML file under
 * ProgramData must hold a true value. IsConnectionAllowed is the only public entry point, and it
 * calls the private checks only as far as needed.
 */
using System;
using System.IO;
using System.Xml;
using UpdateCheckAPI;

namespace JalreZa
{
    public class InternetConnect
    {
        private const string CONFIGURATION_FILE_NAME = @"Config\HDDSetting.config";


        private const string USE_PAY_AS_YOU_GO = "UsePayAsYouGo";
        private const string ENABLE_ADVANCE = "EnableAdvance";
        /// <summary>
        /// The path is built from the ProgramData environment variable. If that variable is unset,
        /// combining with an empty string leaves just the relative Config path, which resolves
        /// against the current directory.
        /// </summary>
        private string _configFile = Path.Combine(Environment.GetEnvironmentVariable("ProgramData") ?? string.Empty, CONFIGURATION_FILE_NAME);

        public IntPtr ParentWindowHandel { get; set; }

        public InternetConnect()
        {
            ParentWindowHandel = IntPtr.Zero;
        }

        public bool IsConnectionAllowed()
        {
            var allowConnect = false;
            if (IsInternetConnected())
            {
                if (IsOnAPayConnection())
                {
                    if (IsAllowConnectOnAPay())
                    {
                        allowConnect = true;
                    }
                    else
                    {
                        allowConnect = false;
                    }
                }
                else
                {
                    allowConnect = true;
                }
            }
            return allowConnect;
        }

        private bool IsAllowConnectOnAPay()
        {
            var isEnable = false;
            // Clearing XmlResolver stops the loader from fetching external DTDs or entities that
            // the file references.
            var xmlDocu = new XmlDocument { XmlResolver = null };
            if (File.Exists(_configFile))
            {
                xmlDocu.Load(_configFile);
                var xmlNodeList = xmlDocu.GetElementsByTagName(USE_PAY_AS_YOU_GO);
                if (xmlNodeList != null && xmlNodeList.Count > 0)
                {
                    // Only the first matching element counts. A value other than true or false
                    // makes Convert.ToBoolean throw, and nothing in this class catches that
                    // exception.
                    isEnable = Convert.ToBoolean(xmlNodeList[0].Attributes["value"].Value);
                }
            }
            return isEnable;
        }

        private bool IsInternetConnected()
        {
            return CUpdateEnvironmentCheck.IsInternetAvailable();
        }

        private bool IsOnAPayConnection()
        {
            return CUpdateEnvironmentCheck.IsInternetTypeDUN();
        }
    }

}
