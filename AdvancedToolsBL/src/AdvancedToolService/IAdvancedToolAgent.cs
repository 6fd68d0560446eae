using System;
using AdvancedToolsBL.ServiceInterface;
using System.ServiceModel;

namespace AdvancedToolsBL.AdvancedToolService
{
    #region IAdvancedToolAgent Members

    [ServiceContract(ConfigurationName = "AdvancedToolService.IAdvancedToolAgent")]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IAdvancedToolAgent
    {
        [OperationContract(Action = "http://tempuri.org/IAdvancedToolAgent/RestoreToRecoveryConfig", ReplyAction = "http://tempuri.org/IAdvancedToolAgent/RestoreToRecoveryConfigResponse")]
        void RestoreToRecoveryConfig();
        [OperationContract(Action = "http://tempuri.org/IAdvancedToolAgent/TryToCommunication", ReplyAction = "http://tempuri.org/IAdvancedToolAgent/TryToCommunicationResponse")]
        void TryToCommunication();
    }
    #endregion
}
