namespace ServerLogic.SiteLicenseService {
    
    // Event arguments of the asynchronous LicenseServiceClient calls. LicensingManager.SiteActionCompleted
    // reads Result by reflection as the first declared public property, so each class declares no other.
    
    /// <summary>
    /// Outcome of SetNewLicenseAsync; Result is its only declared property.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SetNewLicenseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public SetNewLicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    /// <summary>
    /// Outcome of ValidateAsync; Result is its only declared property.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ValidateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public ValidateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ServerLicense Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((ServerLicense)(this.results[0]));
            }
        }
    }
    
    /// <summary>
    /// Outcome of AddServerAsync; Result is its only declared property.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AddServerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public AddServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ServerLicense Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((ServerLicense)(this.results[0]));
            }
        }
    }
    
    /// <summary>
    /// Outcome of AddScannerAsync; Result is its only declared property.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AddScannerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public AddScannerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ServerLicense Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((ServerLicense)(this.results[0]));
            }
        }
    }
    
    /// <summary>
    /// Outcome of AddOfflinePanelAsync; Result is its only declared property.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AddOfflinePanelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public AddOfflinePanelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ServerLicense Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((ServerLicense)(this.results[0]));
            }
        }
    }
    
    /// <summary>
    /// Outcome of UpdateOfflinePanelAsync; Result is its only declared property.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UpdateOfflinePanelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public UpdateOfflinePanelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ServerLicense Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((ServerLicense)(this.results[0]));
            }
        }
    }
    
    /// <summary>
    /// Outcome of AddScannerPortAsync; Result is its only declared property.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AddScannerPortCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public AddScannerPortCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ServerLicense Result {
            get {
                base.RaiseExceptionIfNecessary();
                return ((ServerLicense)(this.results[0]));
            }
        }
    }
}
