namespace ServerLogic.DashboardService {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DashboardService.DashboardService")]
    public interface DashboardService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DashboardService/KeepAlive", ReplyAction="http://tempuri.org/DashboardService/KeepAliveResponse")]
        KeepAliveResponse KeepAlive(KeepAliveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DashboardService/KeepAlive", ReplyAction="http://tempuri.org/DashboardService/KeepAliveResponse")]
        System.Threading.Tasks.Task<KeepAliveResponse> KeepAliveAsync(KeepAliveRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DashboardService/GetConfiguration", ReplyAction="http://tempuri.org/DashboardService/GetConfigurationResponse")]
        ServerConfiguration[] GetConfiguration(string serverName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DashboardService/GetConfiguration", ReplyAction="http://tempuri.org/DashboardService/GetConfigurationResponse")]
        System.Threading.Tasks.Task<ServerConfiguration[]> GetConfigurationAsync(string serverName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DashboardService/AlarmUpdates", ReplyAction="http://tempuri.org/DashboardService/AlarmUpdatesResponse")]
        int[] AlarmUpdates(string serverName, DashboardAlarm[] serverAlarm);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DashboardService/AlarmUpdates", ReplyAction="http://tempuri.org/DashboardService/AlarmUpdatesResponse")]
        System.Threading.Tasks.Task<int[]> AlarmUpdatesAsync(string serverName, DashboardAlarm[] serverAlarm);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DashboardService/DataUpdates", ReplyAction="http://tempuri.org/DashboardService/DataUpdatesResponse")]
        bool DataUpdates(string serverName, CollectionSeries[] dataStatisticList);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/DashboardService/DataUpdates", ReplyAction="http://tempuri.org/DashboardService/DataUpdatesResponse")]
        System.Threading.Tasks.Task<bool> DataUpdatesAsync(string serverName, CollectionSeries[] dataStatisticList);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="HistoryType", Namespace="http://schemas.datacontract.org/2004/07/DashboardServer.Web")]
    public enum HistoryType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Hour = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Day = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Week = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Month = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TemplateType", Namespace="http://schemas.datacontract.org/2004/07/DashboardServer.Web")]
    public enum TemplateType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Alarm = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WO = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Device = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SmartPort = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Channel = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Scanner = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScannerPort = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SwitchPort = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PassivePort = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContactPort = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServerPort = 10,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GraphCategory", Namespace="http://schemas.datacontract.org/2004/07/DashboardServer.Web.DataObjects")]
    public enum GraphCategory : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PanelSide = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScannerPortType = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConnectType = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GraphValue", Namespace="http://schemas.datacontract.org/2004/07/DashboardServer.Web.DataObjects")]
    public enum GraphValue : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlarmState = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScannerStatus = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ScannerPortStatus = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SmartPortStatus = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WoStatus = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ChannelStatus = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeviceType = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SwitchPortStatus = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PassivePortStatus = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContactPortStatus = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServerPortStatus = 10,
    }
}
