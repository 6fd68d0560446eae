/*
 * Sets out how hardware diagnostics are listed, run and aborted. Each run reports its result
 * through HWDiagFinishEvent. The interface also reads battery health per battery type. Its second
 * part is the Dalvetia HDD test: IsEnoughSpace can be checked first, and StartDalvetiaHDDDiag is
 * then given the short or long mode. Progress, status text and dialog requests come through their
 * own events until DalvetiaFinishEvent ends the run. That report number can then be handed to
 * ExportDalvetiaReportToHTML.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelbeLio;
using HighPrivilegeCommonFunc = WelbeLio.HighPrivilegeCommonFunc;

namespace AdvancedToolsAPI
{
    /// <summary>
    /// The mixed-case names are aliases, so Pass equals PASSED, which is 0.
    /// </summary>
    public enum HWDiagTestResult
    {
        PASSED,
        FAILED,
        ABORTED,
        Pass = PASSED,
        Fail = FAILED,
        Cancel = ABORTED
    }

    /// <summary>
    /// UNKNOWN takes the next value, 19. Each alias below equals its target, so HDD and HD are both
    /// 12 and ESUPPORT_SEARCH and UNKNOWN are both 19.
    /// </summary>
    public enum HWDiagName
    {
        CPU = 0,      //0
        VIDEO,        //1
        CDROM,        //2
        DVDROM,       //3
        MEMORYSTICK,  //4
        USB,          //5
        PCMCIA,       //6
        LAN,          //7
        MEMORY,       //8
        BDROM,        //9
        BATTERY,      //10
        CPUFD,        //11
        HD,           //12
        HD_ADVANCE,   //13
        WEBRADIO,     //14
        ODD,          //15
        MEDIAINFO,    //16
        SD,           //17
        CALIBRATIONTOOL,  //18
        UNKNOWN,
        HDD = HD,
        HDD_ADVANCE = HD_ADVANCE,
        MEMORY_STICK = MEMORYSTICK,
        USB_DIAGNOSTIC = USB,
        EXPRESS_CARD_SLOT = PCMCIA,
        BDDVD_DRIVE = BDROM,
        CPU_FAN_DIAGNOSTICS = CPUFD,
        SD_CARD_SLOT = SD,
        ESUPPORT_SEARCH = UNKNOWN
    }

    public delegate void HWDiagFinishEventHandle(HWDiagTestResult HWDiagResult);

    public interface IHardwareDiagnostic
    {
        /// <summary>
        /// Both lists are passed by ref, so an implementation may replace the caller's collections
        /// rather than only fill them.
        /// </summary>
        List<HWDiagName> GetHardwareDiagnosticTools(ref ObservableCollection<Diagnostics> normallist, ref ObservableCollection<Diagnostics> advancedList);
        void ExecuteHardwareDiagnosticTool(HWDiagName tool);
        /// <summary>
        /// This overload picks the tool by a Diagnostics entry, the one above by HWDiagName.
        /// </summary>
        void ExecuteHardwareDiagnosticTool(Diagnostics tool);
        bool AbortCurrentHWTest();

        event HWDiagFinishEventHandle HWDiagFinishEvent;

        /// <summary>
        /// Keyed by the WelbeLio battery type, so a result has at most one status per type.
        /// </summary>
        Dictionary<HighPrivilegeCommonFunc.BatteryType, HighPrivilegeCommonFunc.BatterHealthStatusEnum> GetBatteryHealth();

        // for Dalvetia diagnostics
        bool IsEnoughSpace();
        /// <summary>
        /// The Dalvetia test reports through the events below and ends with DalvetiaFinishEvent.
        /// </summary>
        void StartDalvetiaHDDDiag(bool isShortTest);
        void AbortDalvetiaDiagnostic();
        event DalvetiaFinishEventHandle DalvetiaFinishEvent;
        event ProgressbarEventHandle SetProgressbarEvent;
        event StatusTextEventHandle SetStatusTextEvent;
        event ShowDlgBoxEventHandle ShowDlgBoxEvent;
        /// <summary>
        /// dalvetiaReport is an int, while DalvetiaFinishEvent passes the report number as a string.
        /// </summary>
        bool ExportDalvetiaReportToHTML(int dalvetiaReport, string fileName);
    }
}
