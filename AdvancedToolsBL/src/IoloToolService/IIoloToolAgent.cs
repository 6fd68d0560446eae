using System;
using WelbeLio.WcfHelper;
using System.ServiceModel;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using MiteVel.Utilities.VCUtilities.FileSecurity;

namespace AdvancedToolsBL.IoloToolService
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "IoloToolService.IIoloToolAgent")]
    public interface IIoloToolAgent
    {
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/StartScan", ReplyAction = "http://tempuri.org/IIoloToolAgent/StartScanResponse")]
        void StartScan(int item);
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/StartClean", ReplyAction = "http://tempuri.org/IIoloToolAgent/StartCleanResponse")]
        void StartClean(int item);
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/StopScan", ReplyAction = "http://tempuri.org/IIoloToolAgent/StopScanResponse")]
        void StopScan();
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/StopClean", ReplyAction = "http://tempuri.org/IIoloToolAgent/StopCleanResponse")]
        void StopClean();
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/GetProgress", ReplyAction = "http://tempuri.org/IIoloToolAgent/GetProgressResponse")]
        int GetProgress();
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/GetItemText", ReplyAction = "http://tempuri.org/IIoloToolAgent/GetItemTextResponse")]
        string GetItemText();
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/IsDoneScanning", ReplyAction = "http://tempuri.org/IIoloToolAgent/IsDoneScanningResponse")]
        bool IsDoneScanning();
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/GetResult", ReplyAction = "http://tempuri.org/IIoloToolAgent/GetResultResponse")]
        string GetResult();

        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/GetCleanResult", ReplyAction = "http://tempuri.org/IIoloToolAgent/GetCleanResultResponse")]
        string GetCleanResult();
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/GetResultNumber", ReplyAction = "http://tempuri.org/IIoloToolAgent/GetResultNumberResponse")]
        int GetResultNumber();
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/RunRescueList", ReplyAction = "http://tempuri.org/IIoloToolAgent/RunRescueListResponse")]
        void RunRescueList();
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/GetAuslogicXML", ReplyAction = "http://tempuri.org/IIoloToolAgent/GetAuslogicXMLResponse")]
        string GetAuslogicXML();
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/RescueItem", ReplyAction = "http://tempuri.org/IIoloToolAgent/RescueItemResponse")]
        void RescueItem(int index);
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/DeleteRescueItem", ReplyAction = "http://tempuri.org/IIoloToolAgent/DeleteRescueItemResponse")]
        void DeleteRescueItem(int index);
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/SetListChanged", ReplyAction = "http://tempuri.org/IIoloToolAgent/SetListChangedResponse")]
        void SetListChanged(bool changed);
        [OperationContract(Action = "http://tempuri.org/IIoloToolAgent/TryToCommunication", ReplyAction = "http://tempuri.org/IIoloToolAgent/TryToCommunicationResponse")]
        void TryToCommunication();
    }
}
