namespace ServerLogic.SiteLicenseService {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SiteLicenseManager.AuthorizedPanel", Namespace="http://schemas.datacontract.org/2004/07/SiteLicenseServer")]
    [System.SerializableAttribute()]
    public partial class SiteLicenseManagerAuthorizedPanel : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ServerLogic.SiteLicenseService.Architecture ArchitectureField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IDInLicenseField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IDInServerField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int NumOfPortsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ServerLogic.SiteLicenseService.ScannerPortType TypeField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ServerLogic.SiteLicenseService.Architecture Architecture {
            get {
                return this.ArchitectureField;
            }
            set {
                if ((this.ArchitectureField.Equals(value) != true)) {
                    this.ArchitectureField = value;
                    this.RaisePropertyChanged("Architecture");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IDInLicense {
            get {
                return this.IDInLicenseField;
            }
            set {
                if ((this.IDInLicenseField.Equals(value) != true)) {
                    this.IDInLicenseField = value;
                    this.RaisePropertyChanged("IDInLicense");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IDInServer {
            get {
                return this.IDInServerField;
            }
            set {
                if ((this.IDInServerField.Equals(value) != true)) {
                    this.IDInServerField = value;
                    this.RaisePropertyChanged("IDInServer");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int NumOfPorts {
            get {
                return this.NumOfPortsField;
            }
            set {
                if ((this.NumOfPortsField.Equals(value) != true)) {
                    this.NumOfPortsField = value;
                    this.RaisePropertyChanged("NumOfPorts");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ServerLogic.SiteLicenseService.ScannerPortType Type {
            get {
                return this.TypeField;
            }
            set {
                if ((this.TypeField.Equals(value) != true)) {
                    this.TypeField = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
