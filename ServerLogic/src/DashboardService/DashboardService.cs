namespace ServerLogic.DashboardService {
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="KeepAlive", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class KeepAliveRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public string serverName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int liceseSiteId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public System.DateTime timestamp;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string connKey;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public ConnectionStatus status;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=5)]
        public ServerParams serverParams;
        
        public KeepAliveRequest() {
        }
        
        public KeepAliveRequest(string serverName, int liceseSiteId, System.DateTime timestamp, string connKey, ConnectionStatus status, ServerParams serverParams) {
            this.serverName = serverName;
            this.liceseSiteId = liceseSiteId;
            this.timestamp = timestamp;
            this.connKey = connKey;
            this.status = status;
            this.serverParams = serverParams;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="KeepAliveResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class KeepAliveResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.DateTime timestamp;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ConnectionStatus status;
        
        public KeepAliveResponse() {
        }
        
        public KeepAliveResponse(System.DateTime timestamp, ConnectionStatus status) {
            this.timestamp = timestamp;
            this.status = status;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DashboardServiceClient : System.ServiceModel.ClientBase<DashboardService>, DashboardService {
        
        public DashboardServiceClient() {
        }
        
        public DashboardServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DashboardServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DashboardServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DashboardServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        KeepAliveResponse DashboardService.KeepAlive(KeepAliveRequest request) {
            return base.Channel.KeepAlive(request);
        }
        
        public void KeepAlive(string serverName, int liceseSiteId, ref System.DateTime timestamp, string connKey, ref ConnectionStatus status, ServerParams serverParams) {
            KeepAliveRequest inValue = new KeepAliveRequest();
            inValue.serverName = serverName;
            inValue.liceseSiteId = liceseSiteId;
            inValue.timestamp = timestamp;
            inValue.connKey = connKey;
            inValue.status = status;
            inValue.serverParams = serverParams;
            KeepAliveResponse retVal = ((DashboardService)(this)).KeepAlive(inValue);
            timestamp = retVal.timestamp;
            status = retVal.status;
        }
        
        public System.Threading.Tasks.Task<KeepAliveResponse> KeepAliveAsync(KeepAliveRequest request) {
            return base.Channel.KeepAliveAsync(request);
        }
        
        public ServerConfiguration[] GetConfiguration(string serverName) {
            return base.Channel.GetConfiguration(serverName);
        }
        
        public System.Threading.Tasks.Task<ServerConfiguration[]> GetConfigurationAsync(string serverName) {
            return base.Channel.GetConfigurationAsync(serverName);
        }
        
        public int[] AlarmUpdates(string serverName, DashboardAlarm[] serverAlarm) {
            return base.Channel.AlarmUpdates(serverName, serverAlarm);
        }
        
        public System.Threading.Tasks.Task<int[]> AlarmUpdatesAsync(string serverName, DashboardAlarm[] serverAlarm) {
            return base.Channel.AlarmUpdatesAsync(serverName, serverAlarm);
        }
        
        public bool DataUpdates(string serverName, CollectionSeries[] dataStatisticList) {
            return base.Channel.DataUpdates(serverName, dataStatisticList);
        }
        
        public System.Threading.Tasks.Task<bool> DataUpdatesAsync(string serverName, CollectionSeries[] dataStatisticList) {
            return base.Channel.DataUpdatesAsync(serverName, dataStatisticList);
        }
    }
}
