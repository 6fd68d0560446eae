namespace AdvancedToolsBL.IoloToolService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class IoloToolAgentClient : System.ServiceModel.ClientBase<IIoloToolAgent>, IIoloToolAgent {
        
        public IoloToolAgentClient() {
        }
        
        public IoloToolAgentClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public IoloToolAgentClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IoloToolAgentClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IoloToolAgentClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void StartScan(int item) {
            base.Channel.StartScan(item);
        }
        
        public void StartClean(int item) {
            base.Channel.StartClean(item);
        }
        
        public void StopScan() {
            base.Channel.StopScan();
        }
        
        public void StopClean() {
            base.Channel.StopClean();
        }
        
        public int GetProgress() {
            return base.Channel.GetProgress();
        }
        
        public string GetItemText() {
            return base.Channel.GetItemText();
        }
        
        public bool IsDoneScanning() {
            return base.Channel.IsDoneScanning();
        }
        
        public string GetResult() {
            return base.Channel.GetResult();
        }
        
        public string GetCleanResult() {
            return base.Channel.GetCleanResult();
        }
        
        public int GetResultNumber() {
            return base.Channel.GetResultNumber();
        }
        
        public void RunRescueList() {
            base.Channel.RunRescueList();
        }
        
        public string GetAuslogicXML() {
            return base.Channel.GetAuslogicXML();
        }
        
        public void RescueItem(int index) {
            base.Channel.RescueItem(index);
        }
        
        public void DeleteRescueItem(int index) {
            base.Channel.DeleteRescueItem(index);
        }
        
        public void SetListChanged(bool changed) {
            base.Channel.SetListChanged(changed);
        }
        
        public void TryToCommunication() {
            base.Channel.TryToCommunication();
        }
    }
}
