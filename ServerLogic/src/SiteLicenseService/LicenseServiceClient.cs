namespace ServerLogic.SiteLicenseService {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LicenseServiceClient : System.ServiceModel.ClientBase<LicenseService>, LicenseService {
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginSetNewLicenseDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndSetNewLicenseDelegate;
        
        private System.Threading.SendOrPostCallback onSetNewLicenseCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginValidateDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndValidateDelegate;
        
        private System.Threading.SendOrPostCallback onValidateCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginAddServerDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndAddServerDelegate;
        
        private System.Threading.SendOrPostCallback onAddServerCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginAddScannerDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndAddScannerDelegate;
        
        private System.Threading.SendOrPostCallback onAddScannerCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginAddOfflinePanelDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndAddOfflinePanelDelegate;
        
        private System.Threading.SendOrPostCallback onAddOfflinePanelCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginUpdateOfflinePanelDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndUpdateOfflinePanelDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateOfflinePanelCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginRemoveServerDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndRemoveServerDelegate;
        
        private System.Threading.SendOrPostCallback onRemoveServerCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginRemoveScannerDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndRemoveScannerDelegate;
        
        private System.Threading.SendOrPostCallback onRemoveScannerCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginRemoveOfflinePanelDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndRemoveOfflinePanelDelegate;
        
        private System.Threading.SendOrPostCallback onRemoveOfflinePanelCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginRemoveOfflinePanelsOfServerDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndRemoveOfflinePanelsOfServerDelegate;
        
        private System.Threading.SendOrPostCallback onRemoveOfflinePanelsOfServerCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginAddScannerPortDelegate;
        
        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndAddScannerPortDelegate;
        
        private System.Threading.SendOrPostCallback onAddScannerPortCompletedDelegate;

        private System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate onBeginRemoveScannerPortDelegate;

        private System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate onEndRemoveScannerPortDelegate;

        private System.Threading.SendOrPostCallback onRemoveScannerPortCompletedDelegate;

        public LicenseServiceClient() {
        }
        
        public LicenseServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LicenseServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<SetNewLicenseCompletedEventArgs> SetNewLicenseCompleted;
        
        public event System.EventHandler<ValidateCompletedEventArgs> ValidateCompleted;
        
        public event System.EventHandler<AddServerCompletedEventArgs> AddServerCompleted;
        
        public event System.EventHandler<AddScannerCompletedEventArgs> AddScannerCompleted;
        
        public event System.EventHandler<AddOfflinePanelCompletedEventArgs> AddOfflinePanelCompleted;
        
        public event System.EventHandler<UpdateOfflinePanelCompletedEventArgs> UpdateOfflinePanelCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveServerCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveScannerCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveOfflinePanelCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveOfflinePanelsOfServerCompleted;
        
        public event System.EventHandler<AddScannerPortCompletedEventArgs> AddScannerPortCompleted;

        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveScannerPortCompleted;
        
        public bool SetNewLicense(string licenseData) {
            return base.Channel.SetNewLicense(licenseData);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSetNewLicense(string licenseData, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSetNewLicense(licenseData, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndSetNewLicense(System.IAsyncResult result) {
            return base.Channel.EndSetNewLicense(result);
        }
        
        private System.IAsyncResult OnBeginSetNewLicense(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string licenseData = ((string)(inValues[0]));
            return this.BeginSetNewLicense(licenseData, callback, asyncState);
        }
        
        private object[] OnEndSetNewLicense(System.IAsyncResult result) {
            bool retVal = this.EndSetNewLicense(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSetNewLicenseCompleted(object state) {
            if ((this.SetNewLicenseCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.SetNewLicenseCompleted(this, new SetNewLicenseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SetNewLicenseAsync(string licenseData) {
            this.SetNewLicenseAsync(licenseData, null);
        }
        
        public void SetNewLicenseAsync(string licenseData, object userState) {
            if ((this.onBeginSetNewLicenseDelegate == null)) {
                this.onBeginSetNewLicenseDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginSetNewLicense);
            }
            if ((this.onEndSetNewLicenseDelegate == null)) {
                this.onEndSetNewLicenseDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndSetNewLicense);
            }
            if ((this.onSetNewLicenseCompletedDelegate == null)) {
                this.onSetNewLicenseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetNewLicenseCompleted);
            }
            base.InvokeAsync(this.onBeginSetNewLicenseDelegate, new object[] {
                        licenseData}, this.onEndSetNewLicenseDelegate, this.onSetNewLicenseCompletedDelegate, userState);
        }
        
        public ServerLicense Validate(string serverName, string serverVersion,
                        System.Collections.Generic.Dictionary<int, SiteLicenseManagerPort[]> scannersWithPorts,
                        SiteLicenseManagerAuthorizedPanel[] panels) {
            return base.Channel.Validate(serverName, serverVersion, scannersWithPorts, panels);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginValidate(string serverName, string serverVersion,
                        System.Collections.Generic.Dictionary<int, SiteLicenseManagerPort[]> scannersWithPorts,
                        SiteLicenseManagerAuthorizedPanel[] panels, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginValidate(serverName, serverVersion, scannersWithPorts, panels, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServerLicense EndValidate(System.IAsyncResult result) {
            return base.Channel.EndValidate(result);
        }
        
        private System.IAsyncResult OnBeginValidate(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serverName = ((string)(inValues[0]));
            string serverVersion = ((string)(inValues[1]));
            System.Collections.Generic.Dictionary<int, SiteLicenseManagerPort[]> scannersWithPorts = ((System.Collections.Generic.Dictionary<int, SiteLicenseManagerPort[]>)(inValues[2]));
            SiteLicenseManagerAuthorizedPanel[] panels = ((SiteLicenseManagerAuthorizedPanel[])(inValues[3]));
            return this.BeginValidate(serverName, serverVersion, scannersWithPorts, panels, callback, asyncState);
        }
        
        private object[] OnEndValidate(System.IAsyncResult result) {
            ServerLicense retVal = this.EndValidate(result);
            return new object[] {
                    retVal};
        }
        
        private void OnValidateCompleted(object state) {
            if ((this.ValidateCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.ValidateCompleted(this, new ValidateCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ValidateAsync(string serverName, string serverVersion, System.Collections.Generic.Dictionary<int, SiteLicenseManagerPort[]> scannersWithPorts, SiteLicenseManagerAuthorizedPanel[] panels) {
            this.ValidateAsync(serverName, serverVersion, scannersWithPorts, panels, null);
        }
        
        public void ValidateAsync(string serverName, string serverVersion,
                        System.Collections.Generic.Dictionary<int, SiteLicenseManagerPort[]> scannersWithPorts,
                        SiteLicenseManagerAuthorizedPanel[] panels, object userState) {
            if ((this.onBeginValidateDelegate == null)) {
                this.onBeginValidateDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginValidate);
            }
            if ((this.onEndValidateDelegate == null)) {
                this.onEndValidateDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndValidate);
            }
            if ((this.onValidateCompletedDelegate == null)) {
                this.onValidateCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnValidateCompleted);
            }
            base.InvokeAsync(this.onBeginValidateDelegate, new object[] {
                        serverName,
                        serverVersion,
                        scannersWithPorts,
                        panels}, this.onEndValidateDelegate, this.onValidateCompletedDelegate, userState);
        }
        
        public ServerLicense AddServer(string serverName, string serverVersion) {
            return base.Channel.AddServer(serverName, serverVersion);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAddServer(string serverName, string serverVersion, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddServer(serverName, serverVersion, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServerLicense EndAddServer(System.IAsyncResult result) {
            return base.Channel.EndAddServer(result);
        }
        
        private System.IAsyncResult OnBeginAddServer(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serverName = ((string)(inValues[0]));
            string serverVersion = ((string)(inValues[1]));
            return this.BeginAddServer(serverName, serverVersion, callback, asyncState);
        }
        
        private object[] OnEndAddServer(System.IAsyncResult result) {
            ServerLicense retVal = this.EndAddServer(result);
            return new object[] {
                    retVal};
        }
        
        private void OnAddServerCompleted(object state) {
            if ((this.AddServerCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.AddServerCompleted(this, new AddServerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AddServerAsync(string serverName, string serverVersion) {
            this.AddServerAsync(serverName, serverVersion, null);
        }
        
        public void AddServerAsync(string serverName, string serverVersion, object userState) {
            if ((this.onBeginAddServerDelegate == null)) {
                this.onBeginAddServerDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginAddServer);
            }
            if ((this.onEndAddServerDelegate == null)) {
                this.onEndAddServerDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndAddServer);
            }
            if ((this.onAddServerCompletedDelegate == null)) {
                this.onAddServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddServerCompleted);
            }
            base.InvokeAsync(this.onBeginAddServerDelegate, new object[] {
                        serverName,
                        serverVersion}, this.onEndAddServerDelegate, this.onAddServerCompletedDelegate, userState);
        }
        
        public ServerLicense AddScanner(string serverName, string serverVersion, int scannerId) {
            return base.Channel.AddScanner(serverName, serverVersion, scannerId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAddScanner(string serverName, string serverVersion, int scannerId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddScanner(serverName, serverVersion, scannerId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServerLicense EndAddScanner(System.IAsyncResult result) {
            return base.Channel.EndAddScanner(result);
        }
        
        private System.IAsyncResult OnBeginAddScanner(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serverName = ((string)(inValues[0]));
            string serverVersion = ((string)(inValues[1]));
            int scannerId = ((int)(inValues[2]));
            return this.BeginAddScanner(serverName, serverVersion, scannerId, callback, asyncState);
        }
        
        private object[] OnEndAddScanner(System.IAsyncResult result) {
            ServerLicense retVal = this.EndAddScanner(result);
            return new object[] {
                    retVal};
        }
        
        private void OnAddScannerCompleted(object state) {
            if ((this.AddScannerCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.AddScannerCompleted(this, new AddScannerCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AddScannerAsync(string serverName, string serverVersion, int scannerId) {
            this.AddScannerAsync(serverName, serverVersion, scannerId, null);
        }
        
        public void AddScannerAsync(string serverName, string serverVersion, int scannerId, object userState) {
            if ((this.onBeginAddScannerDelegate == null)) {
                this.onBeginAddScannerDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginAddScanner);
            }
            if ((this.onEndAddScannerDelegate == null)) {
                this.onEndAddScannerDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndAddScanner);
            }
            if ((this.onAddScannerCompletedDelegate == null)) {
                this.onAddScannerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddScannerCompleted);
            }
            base.InvokeAsync(this.onBeginAddScannerDelegate, new object[] {
                        serverName,
                        serverVersion,
                        scannerId}, this.onEndAddScannerDelegate, this.onAddScannerCompletedDelegate, userState);
        }
        
        public ServerLicense AddOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel) {
            return base.Channel.AddOfflinePanel(serverName, serverVersion, panel);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAddOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddOfflinePanel(serverName, serverVersion, panel, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServerLicense EndAddOfflinePanel(System.IAsyncResult result) {
            return base.Channel.EndAddOfflinePanel(result);
        }
        
        private System.IAsyncResult OnBeginAddOfflinePanel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serverName = ((string)(inValues[0]));
            string serverVersion = ((string)(inValues[1]));
            SiteLicenseManagerAuthorizedPanel panel = ((SiteLicenseManagerAuthorizedPanel)(inValues[2]));
            return this.BeginAddOfflinePanel(serverName, serverVersion, panel, callback, asyncState);
        }
        
        private object[] OnEndAddOfflinePanel(System.IAsyncResult result) {
            ServerLicense retVal = this.EndAddOfflinePanel(result);
            return new object[] {
                    retVal};
        }
        
        private void OnAddOfflinePanelCompleted(object state) {
            if ((this.AddOfflinePanelCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.AddOfflinePanelCompleted(this, new AddOfflinePanelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AddOfflinePanelAsync(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel) {
            this.AddOfflinePanelAsync(serverName, serverVersion, panel, null);
        }
        
        public void AddOfflinePanelAsync(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel, object userState) {
            if ((this.onBeginAddOfflinePanelDelegate == null)) {
                this.onBeginAddOfflinePanelDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginAddOfflinePanel);
            }
            if ((this.onEndAddOfflinePanelDelegate == null)) {
                this.onEndAddOfflinePanelDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndAddOfflinePanel);
            }
            if ((this.onAddOfflinePanelCompletedDelegate == null)) {
                this.onAddOfflinePanelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddOfflinePanelCompleted);
            }
            base.InvokeAsync(this.onBeginAddOfflinePanelDelegate, new object[] {
                        serverName,
                        serverVersion,
                        panel}, this.onEndAddOfflinePanelDelegate, this.onAddOfflinePanelCompletedDelegate, userState);
        }
        
        public ServerLicense UpdateOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel) {
            return base.Channel.UpdateOfflinePanel(serverName, serverVersion, panel);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateOfflinePanel(serverName, serverVersion, panel, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServerLicense EndUpdateOfflinePanel(System.IAsyncResult result) {
            return base.Channel.EndUpdateOfflinePanel(result);
        }
        
        private System.IAsyncResult OnBeginUpdateOfflinePanel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serverName = ((string)(inValues[0]));
            string serverVersion = ((string)(inValues[1]));
            SiteLicenseManagerAuthorizedPanel panel = ((SiteLicenseManagerAuthorizedPanel)(inValues[2]));
            return this.BeginUpdateOfflinePanel(serverName, serverVersion, panel, callback, asyncState);
        }
        
        private object[] OnEndUpdateOfflinePanel(System.IAsyncResult result) {
            ServerLicense retVal = this.EndUpdateOfflinePanel(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUpdateOfflinePanelCompleted(object state) {
            if ((this.UpdateOfflinePanelCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.UpdateOfflinePanelCompleted(this, new UpdateOfflinePanelCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateOfflinePanelAsync(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel) {
            this.UpdateOfflinePanelAsync(serverName, serverVersion, panel, null);
        }
        
        public void UpdateOfflinePanelAsync(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel, object userState) {
            if ((this.onBeginUpdateOfflinePanelDelegate == null)) {
                this.onBeginUpdateOfflinePanelDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginUpdateOfflinePanel);
            }
            if ((this.onEndUpdateOfflinePanelDelegate == null)) {
                this.onEndUpdateOfflinePanelDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndUpdateOfflinePanel);
            }
            if ((this.onUpdateOfflinePanelCompletedDelegate == null)) {
                this.onUpdateOfflinePanelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateOfflinePanelCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateOfflinePanelDelegate, new object[] {
                        serverName,
                        serverVersion,
                        panel}, this.onEndUpdateOfflinePanelDelegate, this.onUpdateOfflinePanelCompletedDelegate, userState);
        }
        
        public void RemoveServer(string serverName) {
            base.Channel.RemoveServer(serverName);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveServer(string serverName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoveServer(serverName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveServer(System.IAsyncResult result) {
            base.Channel.EndRemoveServer(result);
        }
        
        private System.IAsyncResult OnBeginRemoveServer(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serverName = ((string)(inValues[0]));
            return this.BeginRemoveServer(serverName, callback, asyncState);
        }
        
        private object[] OnEndRemoveServer(System.IAsyncResult result) {
            this.EndRemoveServer(result);
            return null;
        }
        
        private void OnRemoveServerCompleted(object state) {
            if ((this.RemoveServerCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.RemoveServerCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveServerAsync(string serverName) {
            this.RemoveServerAsync(serverName, null);
        }
        
        public void RemoveServerAsync(string serverName, object userState) {
            if ((this.onBeginRemoveServerDelegate == null)) {
                this.onBeginRemoveServerDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginRemoveServer);
            }
            if ((this.onEndRemoveServerDelegate == null)) {
                this.onEndRemoveServerDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndRemoveServer);
            }
            if ((this.onRemoveServerCompletedDelegate == null)) {
                this.onRemoveServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveServerCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveServerDelegate, new object[] {
                        serverName}, this.onEndRemoveServerDelegate, this.onRemoveServerCompletedDelegate, userState);
        }
        
        public void RemoveScanner(int scannerId) {
            base.Channel.RemoveScanner(scannerId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveScanner(int scannerId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoveScanner(scannerId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveScanner(System.IAsyncResult result) {
            base.Channel.EndRemoveScanner(result);
        }
        
        private System.IAsyncResult OnBeginRemoveScanner(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int scannerId = ((int)(inValues[0]));
            return this.BeginRemoveScanner(scannerId, callback, asyncState);
        }
        
        private object[] OnEndRemoveScanner(System.IAsyncResult result) {
            this.EndRemoveScanner(result);
            return null;
        }
        
        private void OnRemoveScannerCompleted(object state) {
            if ((this.RemoveScannerCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.RemoveScannerCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveScannerAsync(int scannerId) {
            this.RemoveScannerAsync(scannerId, null);
        }
        
        public void RemoveScannerAsync(int scannerId, object userState) {
            if ((this.onBeginRemoveScannerDelegate == null)) {
                this.onBeginRemoveScannerDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginRemoveScanner);
            }
            if ((this.onEndRemoveScannerDelegate == null)) {
                this.onEndRemoveScannerDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndRemoveScanner);
            }
            if ((this.onRemoveScannerCompletedDelegate == null)) {
                this.onRemoveScannerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveScannerCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveScannerDelegate, new object[] {
                        scannerId}, this.onEndRemoveScannerDelegate, this.onRemoveScannerCompletedDelegate, userState);
        }
        
        public void RemoveOfflinePanel(int panelId) {
            base.Channel.RemoveOfflinePanel(panelId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveOfflinePanel(int panelId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoveOfflinePanel(panelId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveOfflinePanel(System.IAsyncResult result) {
            base.Channel.EndRemoveOfflinePanel(result);
        }
        
        private System.IAsyncResult OnBeginRemoveOfflinePanel(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int panelId = ((int)(inValues[0]));
            return this.BeginRemoveOfflinePanel(panelId, callback, asyncState);
        }
        
        private object[] OnEndRemoveOfflinePanel(System.IAsyncResult result) {
            this.EndRemoveOfflinePanel(result);
            return null;
        }
        
        private void OnRemoveOfflinePanelCompleted(object state) {
            if ((this.RemoveOfflinePanelCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.RemoveOfflinePanelCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveOfflinePanelAsync(int panelId) {
            this.RemoveOfflinePanelAsync(panelId, null);
        }
        
        public void RemoveOfflinePanelAsync(int panelId, object userState) {
            if ((this.onBeginRemoveOfflinePanelDelegate == null)) {
                this.onBeginRemoveOfflinePanelDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginRemoveOfflinePanel);
            }
            if ((this.onEndRemoveOfflinePanelDelegate == null)) {
                this.onEndRemoveOfflinePanelDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndRemoveOfflinePanel);
            }
            if ((this.onRemoveOfflinePanelCompletedDelegate == null)) {
                this.onRemoveOfflinePanelCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveOfflinePanelCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveOfflinePanelDelegate, new object[] {
                        panelId}, this.onEndRemoveOfflinePanelDelegate, this.onRemoveOfflinePanelCompletedDelegate, userState);
        }
        
        public void RemoveOfflinePanelsOfServer(string serverName) {
            base.Channel.RemoveOfflinePanelsOfServer(serverName);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveOfflinePanelsOfServer(string serverName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoveOfflinePanelsOfServer(serverName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveOfflinePanelsOfServer(System.IAsyncResult result) {
            base.Channel.EndRemoveOfflinePanelsOfServer(result);
        }
        
        private System.IAsyncResult OnBeginRemoveOfflinePanelsOfServer(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serverName = ((string)(inValues[0]));
            return this.BeginRemoveOfflinePanelsOfServer(serverName, callback, asyncState);
        }
        
        private object[] OnEndRemoveOfflinePanelsOfServer(System.IAsyncResult result) {
            this.EndRemoveOfflinePanelsOfServer(result);
            return null;
        }
        
        private void OnRemoveOfflinePanelsOfServerCompleted(object state) {
            if ((this.RemoveOfflinePanelsOfServerCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.RemoveOfflinePanelsOfServerCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveOfflinePanelsOfServerAsync(string serverName) {
            this.RemoveOfflinePanelsOfServerAsync(serverName, null);
        }
        
        public void RemoveOfflinePanelsOfServerAsync(string serverName, object userState) {
            if ((this.onBeginRemoveOfflinePanelsOfServerDelegate == null)) {
                this.onBeginRemoveOfflinePanelsOfServerDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginRemoveOfflinePanelsOfServer);
            }
            if ((this.onEndRemoveOfflinePanelsOfServerDelegate == null)) {
                this.onEndRemoveOfflinePanelsOfServerDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndRemoveOfflinePanelsOfServer);
            }
            if ((this.onRemoveOfflinePanelsOfServerCompletedDelegate == null)) {
                this.onRemoveOfflinePanelsOfServerCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveOfflinePanelsOfServerCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveOfflinePanelsOfServerDelegate, new object[] {
                        serverName}, this.onEndRemoveOfflinePanelsOfServerDelegate, this.onRemoveOfflinePanelsOfServerCompletedDelegate, userState);
        }
        
        public ServerLicense AddScannerPort(string serverName, string serverVersion, int scannerId, ScannerPortType portType, int portNum, int numOfPortsInPanel) {
            return base.Channel.AddScannerPort(serverName, serverVersion, scannerId, portType, portNum, numOfPortsInPanel);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAddScannerPort(string serverName, string serverVersion, int scannerId, ScannerPortType portType, int portNum, int numOfPortsInPanel, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddScannerPort(serverName, serverVersion, scannerId, portType, portNum, numOfPortsInPanel, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ServerLicense EndAddScannerPort(System.IAsyncResult result) {
            return base.Channel.EndAddScannerPort(result);
        }
        
        private System.IAsyncResult OnBeginAddScannerPort(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serverName = ((string)(inValues[0]));
            string serverVersion = ((string)(inValues[1]));
            int scannerId = ((int)(inValues[2]));
            ScannerPortType portType = ((ScannerPortType)(inValues[3]));
            int portNum = ((int)(inValues[4]));
            int numOfPortsInPanel = ((int)(inValues[5]));
            return this.BeginAddScannerPort(serverName, serverVersion, scannerId, portType, portNum, numOfPortsInPanel, callback, asyncState);
        }
        
        private object[] OnEndAddScannerPort(System.IAsyncResult result) {
            ServerLicense retVal = this.EndAddScannerPort(result);
            return new object[] {
                    retVal};
        }
        
        private void OnAddScannerPortCompleted(object state) {
            if ((this.AddScannerPortCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.AddScannerPortCompleted(this, new AddScannerPortCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AddScannerPortAsync(string serverName, string serverVersion, int scannerId, ScannerPortType portType, int portNum, int numOfPortsInPanel) {
            this.AddScannerPortAsync(serverName, serverVersion, scannerId, portType, portNum, numOfPortsInPanel, null);
        }
        
        public void AddScannerPortAsync(string serverName, string serverVersion, int scannerId, ScannerPortType portType, int portNum, int numOfPortsInPanel, object userState) {
            if ((this.onBeginAddScannerPortDelegate == null)) {
                this.onBeginAddScannerPortDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginAddScannerPort);
            }
            if ((this.onEndAddScannerPortDelegate == null)) {
                this.onEndAddScannerPortDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndAddScannerPort);
            }
            if ((this.onAddScannerPortCompletedDelegate == null)) {
                this.onAddScannerPortCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddScannerPortCompleted);
            }
            base.InvokeAsync(this.onBeginAddScannerPortDelegate, new object[] {
                        serverName,
                        serverVersion,
                        scannerId,
                        portType,
                        portNum,
                        numOfPortsInPanel}, this.onEndAddScannerPortDelegate, this.onAddScannerPortCompletedDelegate, userState);
        }
        
        public void RemoveScannerPort(string serverName, int scannerId, ScannerPortType portType, int portNum) {
            base.Channel.RemoveScannerPort(serverName, scannerId, portType, portNum);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveScannerPort(string serverName, int scannerId, ScannerPortType portType, int portNum, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoveScannerPort(serverName, scannerId, portType, portNum, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveScannerPort(System.IAsyncResult result) {
            base.Channel.EndRemoveScannerPort(result);
        }
        
        private System.IAsyncResult OnBeginRemoveScannerPort(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string serverName = ((string)(inValues[0]));
            int scannerId = ((int)(inValues[1]));
            ScannerPortType portType = ((ScannerPortType)(inValues[2]));
            int portNum = ((int)(inValues[3]));
            return this.BeginRemoveScannerPort(serverName, scannerId, portType, portNum, callback, asyncState);
        }
        
        private object[] OnEndRemoveScannerPort(System.IAsyncResult result) {
            this.EndRemoveScannerPort(result);
            return null;
        }
        
        private void OnRemoveScannerPortCompleted(object state) {
            if ((this.RemoveScannerPortCompleted != null)) {
                System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LicenseService>.InvokeAsyncCompletedEventArgs)(state));
                this.RemoveScannerPortCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveScannerPortAsync(string serverName, int scannerId, ScannerPortType portType, int portNum) {
            this.RemoveScannerPortAsync(serverName, scannerId, portType, portNum, null);
        }
        
        public void RemoveScannerPortAsync(string serverName, int scannerId, ScannerPortType portType, int portNum, object userState) {
            if ((this.onBeginRemoveScannerPortDelegate == null)) {
                this.onBeginRemoveScannerPortDelegate = new System.ServiceModel.ClientBase<LicenseService>.BeginOperationDelegate(this.OnBeginRemoveScannerPort);
            }
            if ((this.onEndRemoveScannerPortDelegate == null)) {
                this.onEndRemoveScannerPortDelegate = new System.ServiceModel.ClientBase<LicenseService>.EndOperationDelegate(this.OnEndRemoveScannerPort);
            }
            if ((this.onRemoveScannerPortCompletedDelegate == null)) {
                this.onRemoveScannerPortCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveScannerPortCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveScannerPortDelegate, new object[] {
                        serverName,
                        scannerId,
                        portType,
                        portNum}, this.onEndRemoveScannerPortDelegate, this.onRemoveScannerPortCompletedDelegate, userState);
        }
    }
}
