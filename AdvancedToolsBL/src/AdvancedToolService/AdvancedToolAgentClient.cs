namespace AdvancedToolsBL.AdvancedToolService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AdvancedToolAgentClient : System.ServiceModel.ClientBase<IAdvancedToolAgent>, IAdvancedToolAgent {
        
        public AdvancedToolAgentClient() {
        }
        
        public AdvancedToolAgentClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AdvancedToolAgentClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AdvancedToolAgentClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AdvancedToolAgentClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void RestoreToRecoveryConfig() {
            base.Channel.RestoreToRecoveryConfig();
        }
        
        public void TryToCommunication() {
            base.Channel.TryToCommunication();
        }
    }
}
