/*
 * Registers per-process services and subscriptions when the module starts, and records first-boot
 * and first-manual-update markers in the registry. Initialize checks AppCore.HostProcess. The main
 * host opens and registers the high-privilege WCF host, and the admin host opens and registers the
 * IoloCommon host. The navigator subscribes StartVTProcess. The plugin host subscribes three
 * cross-module handlers and, outside audit mode, writes the markers. Each marker setter reads its
 * value through VCCommonFunc.GetRegistryValue and writes through the IHighPrivilegeCommonFunc
 * service only when that value is missing (for the two times, also when it does not parse), so the
 * first stored value stays on later starts.
 */
using System;
using System.ComponentModel.Composition;
using WelbeLio.WcfHelper;
using CommonPluginBL.WCF;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.Logger;
using WelbeLio.PubSub;
using WelbeLio.AuditMode;
using CommonPluginBL.IoloCommonWcf;
using WelbeLio.APIs;
using System.Globalization;
using MiteVel.Utilities.VCUtilities;

namespace CommonPluginBL
{
    /// <summary>
    /// The Shared policy makes MEF hand out one ModuleInit per container, so the subscribed
    /// handlers and _coll below belong to that single instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ModuleInit : IModuleInit
    {
        public void Initialize()
        {
            // IsInitialized is set before any host work, so it stays true even if a later step
            // throws out of Initialize.
            IsInitialized = true;
            if (AppCore.HostProcess == VCHostProcess.MiteVelMainHost) 	          // MiteVel.exe
            {
                HighPrivilegeCommonFuncHost highPrivilegeCommonFuncHost = new HighPrivilegeCommonFuncHost();
                highPrivilegeCommonFuncHost.Open();
                AppCore.WcfHosts.RegisterHost("HighPrivilegeCommonFunc", highPrivilegeCommonFuncHost);

            }

            if (AppCore.HostProcess == VCHostProcess.MiteVelAdminHost)           // VCAdmin.exe
            {
                IoloCommonHost ioloCommonProxyHost = new IoloCommonHost();
                ioloCommonProxyHost.Open();
                AppCore.WcfHosts.RegisterHost("IoloCommon", ioloCommonProxyHost);

                AppCore.ApplicationService.GetInstanceOf<ILogger>().Log(string.Format("registered IoloCommon"), Category.Info, Priority.Low);
            }

            if (AppCore.HostProcess == VCHostProcess.MiteVelPluginHost)          // VCPluginHost.exe
            {
                // All three handlers run on the UI thread. ParseCommandLineforAssist and
                // StartVTProcess both subscribe to CrossPluginCommandXME, so every such message
                // reaches both, and each acts only on the command it recognises.
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLineforTimer, DispatchThread.UIThread);
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(ParseCommandLineforAssist, DispatchThread.UIThread);
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(StartVTProcess, DispatchThread.UIThread);

                //判断程序是否已经进入审核模式
                IAuditMode auditMode = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
                // A missing audit-mode service is treated like audit mode, and no boot or update
                // markers are written.
                if (auditMode != null && !auditMode.IsInAuditMode())
                {
                    //获取电脑首次启动的时间
                    SetFirstBootTime();
                    //获取PC关键更新包首次更新时间
                    IManualUpdateManager manualUpdateManager = AppCore.ApplicationService.GetInstanceOf<IManualUpdateManager>();

                    if (manualUpdateManager != null)
                    {
                        // Both checks must pass: the MiteVelUpdate PreInstall option reads "true",
                        // and a manual-update package version is recorded in the registry.
                        if (manualUpdateManager.IsPreinstall() && manualUpdateManager.IsManualVersionExist())
                        {
                            // Each call checks its own registry value, so on a later start either
                            // marker can be filled in alone while the other already exists.
                            SetFirstManualUpdateTime();
                            SetFirstManualUpdateResult();
                        }
                    }
                }
            }

            if (AppCore.HostProcess == VCHostProcess.MiteVelNavigator)          // MiteVelNavigator.exe
            {
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(this.StartVTProcess, DispatchThread.UIThread);
            }

        }

        private void StartVTProcess(CrossPluginCommandXME xme)
        {
            // Only the AcceptEULA command with the -enableTask parameter starts the process, and
            // other commands on this channel are ignored. Both comparisons are ordinal and case
            // sensitive.
            if (xme != null && xme.Command.Equals("AcceptEULA") && xme.Parameter.Equals("-enableTask"))
            {
                IHighPrivilegeCommonFunc highPrivilegeCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                if (highPrivilegeCommonFunc != null)
                {
                    highPrivilegeCommonFunc.StartVTProcess();
                }
            }
        }

        /// <summary>
        /// _coll is shared by the timer and assist handlers, so both collect through the same
        /// BattInfoCollect instance.
        /// </summary>
        BattInfoCollect _coll = new BattInfoCollect();
        private void ParseCommandLineforTimer(CommandLineParametersXME xme)
        {
            foreach (var arg in xme.CommandLineParameters)
            {
                // Arguments are lowercased with the invariant culture, so "-BattInfoCollect" also
                // matches. Each occurrence of the switch triggers one collection.
                var cmd = arg.ToLowerInvariant();
                switch (cmd)
                {
                    case "-battinfocollect":
                        _coll.CollectBattInfoforTimer();
                        break;
                    default:
                        break;
                }
            }
        }

        private object _thisLock = new object();
        private void ParseCommandLineforAssist(CrossPluginCommandXME xme)
        {
            switch (xme.Command)
            {
                case "MiteVelNavigation":
                    // The lock makes concurrent assist-button collections on this instance run one
                    // at a time. The timer path calls _coll without taking it.
                    lock (_thisLock)
                    {
                        _coll.CollectBattInfoforAssistBtn();
                    }
                    break;
                default:
                    break;
            }
        }
        public void ConfigureLocalization()
        {

        }

        public bool IsInitialized { get; set; }


        #region  获取电脑启动时间
        /// <summary>
        /// 获取电脑启动时间
        /// </summary>
        private bool GetFirstBootTime(out DateTime dateTime)
        {
            bool result = false;
            // DateTime.Now is the fallback when nothing usable is stored, and SetFirstBootTime
            // writes that local time as the first boot.
            dateTime = DateTime.Now;
            string firstBoot = string.Empty;

            try
            {
                firstBoot = VCCommonFunc.GetRegistryValue("FirstBoot");
            }
            catch { }
            // Only ArgumentNullException and FormatException are caught here. Any other exception
            // from parsing leaves the method and reaches the caller's outer catch.
            if (!string.IsNullOrEmpty(firstBoot))
            {
                try
                {
                    // en-US parsing reads back the year/month/day hour:minute:second text that
                    // SetFirstBootTime writes, whatever the machine culture is.
                    dateTime = DateTime.Parse(firstBoot, new CultureInfo("en-US"));
                    result = true;
                }
                catch (ArgumentNullException)
                {
                    result = false;
                }
                catch (FormatException)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// 写入电脑第一次启动时间
        /// </summary>
        private void SetFirstBootTime()
        {
            try
            {
                DateTime dateTime;
                bool isSetSuccesfully = GetFirstBootTime(out dateTime);
                // A false result covers both a missing value and one that does not parse, so an
                // unparseable value is overwritten with the current time.
                if (!isSetSuccesfully)
                {
                    try
                    {
                        //更新FirstBootFlag值为True
                        VCCommonFunc.Instance.FirstBootFlag = true;
                        // Each part after the year is zero-padded, so month 4, hour 9 and minute 7
                        // become "04", "09" and "07". The time is local, with no offset.
                        string firstBoot = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
                        IHighPrivilegeCommonFunc highPrivilegeCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        // If the service is missing, FirstBootFlag is still set but nothing is
                        // stored, so the next start tries again.
                        if (highPrivilegeCommonFunc != null)
                        {
                            highPrivilegeCommonFunc.SetRegistryValue("FirstBoot", firstBoot);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
        #endregion

        #region  获取电脑PC关键更新包首次更新时间
        /// <summary>
        /// 获取PC关键更新包首次更新时间
        /// </summary>
        private bool GetFirstUpdateTime(out DateTime dateTime)
        {
            bool result = false;
            // Unlike the boot time, the fallback here is UTC, so a newly written LastManualUpdate
            // holds a UTC time in the same text format.
            dateTime = DateTime.UtcNow;
            string firstUpdate = string.Empty;

            try
            {
                firstUpdate = VCCommonFunc.GetRegistryValue("LastManualUpdate");
            }
            catch { }
            if (!string.IsNullOrEmpty(firstUpdate))
            {
                try
                {
                    dateTime = DateTime.Parse(firstUpdate, new CultureInfo("en-US"));
                    result = true;
                }
                catch (ArgumentNullException)
                {
                    result = false;
                }
                catch (FormatException)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// 写入电脑第一次手动更新时间
        /// </summary>
        private void SetFirstManualUpdateTime()
        {
            try
            {
                DateTime dateTime;
                bool isSetSuccesfully = GetFirstUpdateTime(out dateTime);
                if (!isSetSuccesfully)
                {
                    try
                    {
                        string firstUpdate = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
                        IHighPrivilegeCommonFunc highPrivilegeCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        if (highPrivilegeCommonFunc != null)
                        {
                            highPrivilegeCommonFunc.SetRegistryValue("LastManualUpdate", firstUpdate);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
         /// 获取PC关键更新包首次更新结果
         /// </summary>
        private bool GetFirstUpdateResult(out string result)
        {
            bool ifSucceeded = false;
            result = string.Empty;

            try
            {
                result = VCCommonFunc.GetRegistryValue("LastManualUpdateResult");

                // Any non-empty value counts as already recorded. Its content is not checked.
                if (!string.IsNullOrEmpty(result))
                {
                    ifSucceeded = true;
                }
            }
            catch { }

            return ifSucceeded;
        }

        /// <summary>
        /// 写入电脑第一次手动更新结果
        /// </summary>
        private void SetFirstManualUpdateResult()
        {
            try
            {
                string result = string.Empty;
                // When no value exists, the text written is "0". This method does not replace an
                // existing value.
                int resultSucceeded = 0;
                bool isSetSuccesfully = GetFirstUpdateResult(out result);
                if (!isSetSuccesfully)
                {
                    try
                    {
                        IHighPrivilegeCommonFunc highPrivilegeCommonFunc = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        if (highPrivilegeCommonFunc != null)
                        {
                            highPrivilegeCommonFunc.SetRegistryValue("LastManualUpdateResult", resultSucceeded.ToString());
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        #endregion

    }


}
