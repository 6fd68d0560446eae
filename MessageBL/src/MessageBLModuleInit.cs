/*
 * Sets up the message module when a host loads it. The service host first copies a message XML
 * file from the install folder to the data path. The tray, service and main shell hosts then
 * subscribe to command-line events. A -autocheckmessage switch runs a time gate before asking
 * MessageBL to check for new messages. That gate reads the last check time from the registry, adds
 * an interval taken from a COM agent and a random hour offset kept in instance state, and records
 * the new time whenever a check is due. A -refreshmessagepage switch publishes a refresh event
 * instead.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using WelbeLio.PubSub;

namespace MessageBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class MessageBLModuleInit : IModuleInit
    {
        #region Instance Variable Declaration
        #region Instance GET/SET
        /// <summary>
        /// Target path of the deployed message XML; DeployMessageXml both writes this file and
        /// reads it back to decide whether to overwrite it.
        /// </summary>
        private string _strMessageXMLPath = VCPathManager.VCMessageXmlFilePath;
        #endregion
        /// <summary>
        /// Random hour offset in the range -6 to 6 that shifts the due time. It is zero until the
        /// first due check and is rerolled only after a due check, and because the part is shared
        /// it lasts as long as the composition container keeps this instance.
        /// </summary>
        private int _timeHourAlpha = 0;
        /// <summary>
        /// Interval in days from GetAutoUpdateInterval, refreshed whenever a stored time exists and
        /// is not later than now; it is 0 when the agent cannot be reached.
        /// </summary>
        private int _updateInterval = 0;
        /// <summary>
        /// Fixed culture, so the stored slash-separated date text parses the same way whatever the
        /// user's regional settings are.
        /// </summary>
        private readonly CultureInfo _culture = new CultureInfo("en-US");
        #region Imports
        [Import]
        private ILocalizationService _localizationService;
        /// <summary>
        /// SaveCurrentExcuteTime skips the registry write when this is null, so the last check time
        /// is then never recorded.
        /// </summary>
        [Import]
        private IHighPrivilegeCommonFunc _commonFunc = null; 
        #endregion
        #region CONST Defines

        /// <summary>
        /// Registry value name for the last check time; it is read through VCCommonFunc and written
        /// through _commonFunc.
        /// </summary>
        private const string REG_KEY_MESSAGE = "LastCheckMessage";


        #endregion
        #endregion

        #region IModuleInit 成員

        public void Initialize()
        {
            // Set before the host test, so every host reports itself initialized even when it
            // subscribes to nothing.
            IsInitialized = true;
            // The tray, the service and the shell (sent -refreshmessagepage) react to command lines;
            // other hosts only set IsInitialized.
            if (AppCore.HostProcess == VCHostProcess.VCTray || AppCore.HostProcess == VCHostProcess.VCService || AppCore.HostProcess == VCHostProcess.MainHost) //Service, tray and shell app will subscribe to registration command events
            {
                if (AppCore.HostProcess == VCHostProcess.VCService)
                {
                    // Only the service deploys the XML, and it does so before subscribing, so the
                    // file is in place before any command line is handled.
                    DeployMessageXml();
                }

                // ParseCommandLine runs on the default dispatch thread for every command-line
                // event published after this point.
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(xme => ParseCommandLine(xme), DispatchThread.Default);

            }

        }

        public void ConfigureLocalization()
        {
        }

        private bool _isInitialized;
        public bool IsInitialized
        {
            get { return _isInitialized; }
            set { _isInitialized = value; }
        }

        #endregion

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // Every entry is examined case-insensitively, so several switches in one array are
            // each handled in order; unknown entries are ignored.
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string param = xme.CommandLineParameters[i];
                switch (param.ToLowerInvariant())
                {

                    case "-autocheckmessage":
                        // Blanks the consumed switch in the shared array, so anything reading the
                        // same array afterwards no longer sees it; the refresh switch is left in
                        // place.
                        xme.CommandLineParameters[i] = String.Empty;
                        CheckMessage();
                        break;
                    case "-refreshmessagepage":
                        //这个属于通知型通信  软件开启时发出通知到UI去刷新新消息点的图片
                        RefreshMessageXME refreshMessageXME = new RefreshMessageXME();
                        refreshMessageXME.EventTarget = "RefreshMessagePage";
                        CrossModuleCommunication<RefreshMessageXME>.Publish(refreshMessageXME);
                        break;

                }
            }
        }

        private void CheckMessage()
        {

            if (IsTimeToCheck())
            {
                // The MessageBL instance is resolved only when a check is due, so calls that are
                // not yet due do no further work.
                MessageBL messageBL = AppCore.ApplicationService.GetInstanceOf<MessageBL>();
                messageBL.StartCheckingForNewMessages();
            }

        }

        /// <summary>
        /// 初始化最后一次自动检查信息的时间 
        /// </summary>
        private bool IsTimeToCheck()
        {
            // A missing registry value counts as due. A stored time later than now is treated as a
            // clock that was set back: it is overwritten with now and reported as not due.
            // Otherwise the check is due once now passes the stored time plus the interval in
            // days, shifted by _timeHourAlpha hours.
            bool bRet = false;

            #region 判断是否应该自动检查信息

            // 自动检查更新信息的时间已存在注册表中。

            /// <summary>
            /// the last check message date time yyyy/mm/dd hh:MM:ss
            /// </summary>
            string strLastCheckMessageDateTime=string.Empty;
            DateTime dtLastCheckMessageDateTime=new DateTime();
            dtLastCheckMessageDateTime = default(DateTime);

            DateTime curDate = DateTime.Now;

            // Text written earlier by SaveCurrentExcuteTime, in the form year/month/day
            // hour:minute:second.
            strLastCheckMessageDateTime = VCCommonFunc.GetRegistryValue(REG_KEY_MESSAGE);

            #region Checking For New Message

            if (string.IsNullOrEmpty(strLastCheckMessageDateTime))//上次检查为NULL
            {
                this.SaveCurrentExcuteTime(curDate);
                bRet = true;
            }
            else//上次检查不为NULL
            {
                
                dtLastCheckMessageDateTime = Convert.ToDateTime(strLastCheckMessageDateTime, _culture);

                if (curDate < dtLastCheckMessageDateTime)//校时并且修改最后一次检查信息的时间
                {
                    // bRet stays false, so no check runs this time; the next call measures the
                    // interval from this new time.
                    this.SaveCurrentExcuteTime(curDate);
                }
                else//未校时
                {   
                    //用户更改Check Updates时间
                    _updateInterval = GetAutoUpdateInterval();
                    
                    if (_timeHourAlpha > 0)
                    {
                        // A positive offset adds hours: with 7 days and an offset of 3, the check
                        // is due after the stored time plus 7 days 3 hours.
                        TimeSpan timeSpan = new TimeSpan(_updateInterval, _timeHourAlpha, 0, 0);
                        if (curDate > dtLastCheckMessageDateTime.Add(timeSpan))
                        {
                            bRet = true;
                        }
                    }
                    else
                    {
                        TimeSpan timeSpanInc = new TimeSpan(_updateInterval, 0, 0, 0);
                        // With an offset of 0 or less, -_timeHourAlpha is a non-negative hour
                        // count that is subtracted. With 7 days and an offset of -4, the check is
                        // due at the stored time plus 7 days minus 4 hours, the same as adding the
                        // offset directly.
                        TimeSpan timeSpanReduce = new TimeSpan(0, -_timeHourAlpha, 0, 0);
                        if (curDate > (dtLastCheckMessageDateTime.Add(timeSpanInc) - timeSpanReduce))
                        {
                            bRet = true;
                        }
                    }
                }


            }
            #endregion

            if (bRet)
            {
                // Records now on every due path, including the empty-value path, which already
                // saved it above.
                this.SaveCurrentExcuteTime(curDate);

                int randomHourAlpha = 0;
                Random g_rand = new Random();
                randomHourAlpha = g_rand.Next(Int32.MaxValue);
                // Next(Int32.MaxValue) yields 0 to MaxValue-1; % 13 maps that to 0..12 and - 6 to
                // -6..6. For example, 20 % 13 = 7 gives 1. The new offset applies only from the
                // next call.
                _timeHourAlpha = randomHourAlpha % 13 - 6;
            }

            #endregion

            return bRet;
        }

        /// <summary>
        /// 保存当前检查新闻的时间
        /// </summary>
        private void SaveCurrentExcuteTime(DateTime currentTime)
        {
            //只能有管理员权限的软件调用
            try
            {
                // Month, day, hour (24-hour clock), minute and second are padded to two digits,
                // matching what Convert.ToDateTime with en-US reads back in IsTimeToCheck.
                string strDateTime = string.Format("{0}/{1:D2}/{2:D2} {3:D2}:{4:D2}:{5:D2}", currentTime.Year, currentTime.Month,
                                                   currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second);

                if (_commonFunc != null) 
                {
                	_commonFunc.SetRegistryValue(REG_KEY_MESSAGE, strDateTime);     
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// 将安装目录下的message.xml复制到mitevelprogramdata目录下
        /// </summary>
        private void DeployMessageXml()
        {
            string strSourceFilePath = string.Empty;

            try
            {
                // %ProgramFiles% is expanded for the current process, so the source resolves under
                // that process's program-files folder.
                strSourceFilePath = Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\Sony\VAIO Care\Message.xml");

                // A missing target is filled from the install copy; this branch never overwrites
                // an existing file.
                if (!File.Exists(_strMessageXMLPath) && File.Exists(strSourceFilePath))
                {
                    File.Copy(strSourceFilePath, _strMessageXMLPath);
                }
                else if (File.Exists(_strMessageXMLPath) && File.Exists(strSourceFilePath))
                {
                    // DecryptFile returns an empty string on failure, so LoadXml then throws and
                    // the catch below leaves the existing file untouched.
                    string strOut = Utilities.DecryptFile(_strMessageXMLPath);
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser fetches no external DTDs or entities while
                    // loading the decrypted text.
                    doc.XmlResolver = null;
                    doc.LoadXml(strOut);
                    XmlElement le = doc.DocumentElement;
                    string strName = le.Name.ToLowerInvariant();
                    // The existing file is replaced, with overwrite set to true, only when its
                    // root element's lowercased name matches this literal.
                    if (strName.Equals("unnamed"))
                    {
                        File.Copy(strSourceFilePath, _strMessageXMLPath, true);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 本地化
        /// </summary>
        private string GetL10nResource(string key)
        {
            // A missing resource yields the key in square brackets, so an absent entry shows up
            // visibly instead of returning null.
            object localizedddResource = _localizationService.GetLocalizedResource("MessageBL", key) ?? string.Format("[{0}]", key);
            return localizedddResource.ToString();
        }

        /// <summary>
        /// 获取自动更新检查时间
        /// </summary>
        private int GetAutoUpdateInterval()
        {
            // Returns 0 when the COM class is not registered, cannot be created or throws during
            // the call; otherwise it returns the value the agent writes back.
            int interval = 0;
            object vuLinkVar = null;
            try
            {
                Guid vuLinkGuid = new Guid("FF400668-95B6-41CA-922E-125E5482B0B7");
                Type vuLinkType = Type.GetTypeFromCLSID(vuLinkGuid);

                if (null != vuLinkType)
                {
                    vuLinkVar = Activator.CreateInstance(vuLinkType);
                    if (null == vuLinkVar)
                    {
                        return interval;
                    }
                }
                else
                {
                    return interval;
                }

                string strRetData = string.Empty;
                // args holds one boxed int. The modifier marks argument 0 as by-reference, so the
                // late-bound COM call writes its result back into args[0].
                object[] args = new object[] { 0 };
                ParameterModifier[] pds = new ParameterModifier[1];
                pds[0] = new ParameterModifier(1);
                pds[0][0] = true;
                vuLinkType.InvokeMember("GetAutoUpdateInterval",
                               BindingFlags.InvokeMethod,
                               null,
                               vuLinkVar,
                               args, pds, null, null);
                // A value that is not a boxed int throws here, and the catch blocks return 0.
                interval = (int)args[0];
            }
            catch (COMException)
            {
                return interval;
            }
            catch (Exception)
            {
                return interval;
            }
            finally
            {
                // Releases the agent on both success and failure; the early returns above happen
                // only while vuLinkVar is still null.
                if (vuLinkVar != null)
                {
                    Marshal.ReleaseComObject(vuLinkVar);
                    vuLinkVar = null;
                }
            }

            return interval;
        }
    }
}
