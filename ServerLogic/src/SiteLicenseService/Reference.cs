namespace ServerLogic.SiteLicenseService {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Architecture", Namespace="http://schemas.datacontract.org/2004/07/SiteLicenseServer")]
    public enum Architecture : byte {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CrossConnect = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InterConnect = 1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseResponseResult", Namespace="http://schemas.datacontract.org/2004/07/SiteLicenseServer")]
    public enum LicenseResponseResult : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ack = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NAckNoLicense = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NAckScannerLimit = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NAckServerLimit = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NAckSiteLicenseExpired = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NAckSiteLicenseCorrupted = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NAckChannelLimit = 6,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ScannerPortType", Namespace="http://schemas.datacontract.org/2004/07/SiteLicenseServer")]
    public enum ScannerPortType : byte {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PP = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CC = 1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SiteLicenseService.LicenseService")]
    public interface LicenseService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/SetNewLicense", ReplyAction="http://tempuri.org/LicenseService/SetNewLicenseResponse")]
        bool SetNewLicense(string licenseData);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/SetNewLicense", ReplyAction="http://tempuri.org/LicenseService/SetNewLicenseResponse")]
        System.IAsyncResult BeginSetNewLicense(string licenseData, System.AsyncCallback callback, object asyncState);
        
        bool EndSetNewLicense(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/Validate", ReplyAction="http://tempuri.org/LicenseService/ValidateResponse")]
        ServerLicense Validate(string serverName, string serverVersion, System.Collections.Generic.Dictionary<int, SiteLicenseManagerPort[]> scannersWithPorts, SiteLicenseManagerAuthorizedPanel[] panels);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/Validate", ReplyAction="http://tempuri.org/LicenseService/ValidateResponse")]
        System.IAsyncResult BeginValidate(string serverName, string serverVersion, System.Collections.Generic.Dictionary<int, SiteLicenseManagerPort[]> scannersWithPorts, SiteLicenseManagerAuthorizedPanel[] panels, System.AsyncCallback callback, object asyncState);
        
        ServerLicense EndValidate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/AddServer", ReplyAction="http://tempuri.org/LicenseService/AddServerResponse")]
        ServerLicense AddServer(string serverName, string serverVersion);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/AddServer", ReplyAction="http://tempuri.org/LicenseService/AddServerResponse")]
        System.IAsyncResult BeginAddServer(string serverName, string serverVersion, System.AsyncCallback callback, object asyncState);
        
        ServerLicense EndAddServer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/AddScanner", ReplyAction="http://tempuri.org/LicenseService/AddScannerResponse")]
        ServerLicense AddScanner(string serverName, string serverVersion, int scannerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/AddScanner", ReplyAction="http://tempuri.org/LicenseService/AddScannerResponse")]
        System.IAsyncResult BeginAddScanner(string serverName, string serverVersion, int scannerId, System.AsyncCallback callback, object asyncState);
        
        ServerLicense EndAddScanner(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/AddOfflinePanel", ReplyAction="http://tempuri.org/LicenseService/AddOfflinePanelResponse")]
        ServerLicense AddOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/AddOfflinePanel", ReplyAction="http://tempuri.org/LicenseService/AddOfflinePanelResponse")]
        System.IAsyncResult BeginAddOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel, System.AsyncCallback callback, object asyncState);
        
        ServerLicense EndAddOfflinePanel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/UpdateOfflinePanel", ReplyAction="http://tempuri.org/LicenseService/UpdateOfflinePanelResponse")]
        ServerLicense UpdateOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/UpdateOfflinePanel", ReplyAction="http://tempuri.org/LicenseService/UpdateOfflinePanelResponse")]
        System.IAsyncResult BeginUpdateOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel, System.AsyncCallback callback, object asyncState);
        
        ServerLicense EndUpdateOfflinePanel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/RemoveServer", ReplyAction="http://tempuri.org/LicenseService/RemoveServerResponse")]
        void RemoveServer(string serverName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/RemoveServer", ReplyAction="http://tempuri.org/LicenseService/RemoveServerResponse")]
        System.IAsyncResult BeginRemoveServer(string serverName, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveServer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/RemoveScanner", ReplyAction="http://tempuri.org/LicenseService/RemoveScannerResponse")]
        void RemoveScanner(int scannerId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/RemoveScanner", ReplyAction="http://tempuri.org/LicenseService/RemoveScannerResponse")]
        System.IAsyncResult BeginRemoveScanner(int scannerId, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveScanner(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/RemoveOfflinePanel", ReplyAction="http://tempuri.org/LicenseService/RemoveOfflinePanelResponse")]
        void RemoveOfflinePanel(int panelId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/RemoveOfflinePanel", ReplyAction="http://tempuri.org/LicenseService/RemoveOfflinePanelResponse")]
        System.IAsyncResult BeginRemoveOfflinePanel(int panelId, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveOfflinePanel(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/RemoveOfflinePanelsOfServer", ReplyAction="http://tempuri.org/LicenseService/RemoveOfflinePanelsOfServerResponse")]
        void RemoveOfflinePanelsOfServer(string serverName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/RemoveOfflinePanelsOfServer", ReplyAction="http://tempuri.org/LicenseService/RemoveOfflinePanelsOfServerResponse")]
        System.IAsyncResult BeginRemoveOfflinePanelsOfServer(string serverName, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveOfflinePanelsOfServer(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/AddScannerPort", ReplyAction="http://tempuri.org/LicenseService/AddScannerPortResponse")]
        ServerLicense AddScannerPort(string serverName, string serverVersion, int scannerId, ScannerPortType portType, int portNum, int numOfPortsInPanel);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/AddScannerPort", ReplyAction="http://tempuri.org/LicenseService/AddScannerPortResponse")]
        System.IAsyncResult BeginAddScannerPort(string serverName, string serverVersion, int scannerId, ScannerPortType portType, int portNum, int numOfPortsInPanel, System.AsyncCallback callback, object asyncState);
        
        ServerLicense EndAddScannerPort(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LicenseService/RemoveScannerPort", ReplyAction="http://tempuri.org/LicenseService/RemoveScannerPortResponse")]
        void RemoveScannerPort(string serverName, int scannerId, ScannerPortType portType, int portNum);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LicenseService/RemoveScannerPort", ReplyAction="http://tempuri.org/LicenseService/RemoveScannerPortResponse")]
        System.IAsyncResult BeginRemoveScannerPort(string serverName, int scannerId, ScannerPortType portType, int portNum, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveScannerPort(System.IAsyncResult result);
    }
}
