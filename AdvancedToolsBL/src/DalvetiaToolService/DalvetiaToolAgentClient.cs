namespace AdvancedToolsBL.DalvetiaToolService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class DalvetiaToolAgentClient : System.ServiceModel.ClientBase<IDalvetiaToolAgent>, IDalvetiaToolAgent {
        
        public DalvetiaToolAgentClient() {
        }
        
        public DalvetiaToolAgentClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DalvetiaToolAgentClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DalvetiaToolAgentClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DalvetiaToolAgentClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void CreateToolsInstance() {
            base.Channel.CreateToolsInstance();
        }
        
        public string GetSubTest(int index) {
            return base.Channel.GetSubTest(index);
        }
        
        public int GetDeviceCount() {
            return base.Channel.GetDeviceCount();
        }
        
        public void SelectDeviceForTesting(int index) {
            base.Channel.SelectDeviceForTesting(index);
        }
        
        public int RunScript(int testFunction) {
            return base.Channel.RunScript(testFunction);
        }
        
        public void AbortTests() {
            base.Channel.AbortTests();
        }
        
        public int InitializeSTXConn(string[] commandLineArgs) {
            return base.Channel.InitializeSTXConn(commandLineArgs);
        }
        
        public string[] GetDevicesModels() {
            return base.Channel.GetDevicesModels();
        }
        
        public string[] GetDevicesSerialNumbers() {
            return base.Channel.GetDevicesSerialNumbers();
        }
        
        public void ProcessRunningTests() {
            base.Channel.ProcessRunningTests();
        }
        
        public int GetTestResult(int index) {
            return base.Channel.GetTestResult(index);
        }
        
        public int GetTestPercentage(int index) {
            return base.Channel.GetTestPercentage(index);
        }
        
        public void SetRepairEvent() {
            base.Channel.SetRepairEvent();
        }
        
        public void TryToCommunication() {
            base.Channel.TryToCommunication();
        }
        
        public bool IS_SSD(uint index, ref bool bIsSSD) {
            return base.Channel.IS_SSD(index, ref bIsSSD);
        }
        
        public void SetHDDReportNum(string strValue) {
            base.Channel.SetHDDReportNum(strValue);
        }
        
        public string GetHDDReportNum() {
            return base.Channel.GetHDDReportNum();
        }
        
        public string[] GetHDDInfo() {
            return base.Channel.GetHDDInfo();
        }
        
        public bool AbortCurrentHWTest() {
            return base.Channel.AbortCurrentHWTest();
        }
    }
}
