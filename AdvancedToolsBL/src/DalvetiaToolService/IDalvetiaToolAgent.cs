using System;
using System.ServiceModel;
using WelbeLio.WcfHelper;
using WelbeLio.App;
using AdvancedToolsAPI;
using AdvancedToolsBL.ServiceInterface;
using MiteVel.Utilities.VCUtilities;

using MiteVel.Utilities.VCUtilities.FileSecurity;

namespace AdvancedToolsBL.DalvetiaToolService
{
    [ServiceContract(ConfigurationName = "DalvetiaToolService.IDalvetiaToolAgent")]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IDalvetiaToolAgent
    {
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/CreateToolsInstance", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/CreateToolsInstanceResponse")]
        void CreateToolsInstance();
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/GetSubTest", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/GetSubTestResponse")]
        string GetSubTest(int index);
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/GetDeviceCount", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/GetDeviceCountResponse")]
        int GetDeviceCount();
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/SelectDeviceForTesting", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/SelectDeviceForTestingResponse")]
        void SelectDeviceForTesting(int index);
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/RunScript", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/RunScriptResponse")]
        int RunScript(int testFunction);
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/AbortTests", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/AbortTestsResponse")]
        void AbortTests();
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/InitializeSTXConn", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/InitializeSTXConnResponse")]
        int InitializeSTXConn(string[] commandLineArgs);
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/GetDevicesModels", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/GetDevicesModelsResponse")]
        string[] GetDevicesModels();
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/GetDevicesSerialNumbers", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/GetDevicesSerialNumbersResponse")]
        string[] GetDevicesSerialNumbers();
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/ProcessRunningTests", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/ProcessRunningTestsResponse")]
        void ProcessRunningTests();
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/GetTestResult", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/GetTestResultResponse")]
        int GetTestResult(int index);
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/GetTestPercentage", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/GetTestPercentageResponse")]
        int GetTestPercentage(int index);
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/SetRepairEvent", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/SetRepairEventResponse")]
        void SetRepairEvent();
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/TryToCommunication", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/TryToCommunicationResponse")]
        void TryToCommunication();

        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/IS_SSD", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/IS_SSDResponse")]
        bool IS_SSD(UInt32 index, ref Boolean bIsSSD);

        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/SetHDDReportNum", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/SetHDDReportNumResponse")]
        void SetHDDReportNum(string strValue);
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/GetHDDReportNum", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/GetHDDReportNumResponse")]
        string GetHDDReportNum();
        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/GetHDDInfo", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/GetHDDInfoResponse")]
        string[] GetHDDInfo();

        [OperationContract(Action = "http://tempuri.org/IDalvetiaToolAgent/AbortCurrentHWTest", ReplyAction = "http://tempuri.org/IDalvetiaToolAgent/AbortCurrentHWTestResponse")]
        bool AbortCurrentHWTest();
    }
}
