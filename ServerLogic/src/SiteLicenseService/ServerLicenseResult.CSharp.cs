#pragma warning restore 1591

namespace ServerLogic.SiteLicenseService
{
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Serialization;
    using System;
    using System.Runtime.Serialization;
    using System.ComponentModel;
    using System.Text;

    using System.Security.Cryptography;
    using System.IO;
    using System.Data.Linq;
    using ServerLogic.Utility;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServerLicense", Namespace="http://schemas.datacontract.org/2004/07/SiteLicenseServer")]
    public class ServerLicense : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        private const int SALT_SIZE = 16;

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ServerLogic.SiteLicenseService.SiteLicenseManagerAuthorizedPanel[] AuthorizedPanelsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DashboardKeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DataCenterKeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsServerOnlineModeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime LicenseExpirationDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ServerLogic.SiteLicenseService.LicenseResponseResult ResultField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int RetryPeriodField;
        
        private ServerLogic.SiteLicenseService.LicenseLocalResult m_localResult;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] SaltField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] SignatureField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SiteIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime SiteLicenseExpirationDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SiteVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime TimeStampField;
        
        public LicenseLocalResult LocalResult
        {
            get
            {
                return m_localResult;
            }
            set
            {
                m_localResult = value;
            }
        }
        #region License serialization

        /// <summary>
        /// Serializes a license
        /// </summary>
        public byte[] SerializeLicense()
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            var ms = new MemoryStream();
            formatter.Serialize(ms, this);
            var binary = new Binary(ms.ToArray());
            return binary.ToArray();
        }
        /// <summary>
        /// Deserializes a license
        /// </summary>
        /// <param name="license">The object to deserialize</param>
        /// <returns>deserialized license</returns>
        public static ServerLicense DeserializeLicense(byte[] license)
        {
            if (license != null && license.Count() > 0)
            {
                var ms = new MemoryStream(license);
                ms.Position = 0;
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                return (ServerLicense)formatter.Deserialize(ms);
            }
            else
                return null;
        }

        #endregion

        #region License verification
        /// <summary>
        /// Takes the license fields and recalculates the signature to verify it has not been changed.
        /// </summary>
        public bool Verify()
        {
            var algorithm = new AesCryptoServiceProvider();
            var ivBytes = new byte[SALT_SIZE];
            Array.Copy(BitConverter.GetBytes(TimeStamp.Ticks), ivBytes, 8);
            Array.Copy(BitConverter.GetBytes(LicenseExpirationDate.Ticks), 0, ivBytes, 8, 8);
            var encryptor = (algorithm).CreateEncryptor(Salt, ivBytes);
            var encryptedPasswordStream = new MemoryStream();
            var cryptoStream = new CryptoStream(encryptedPasswordStream, encryptor,
                CryptoStreamMode.Write);
            var data = Encoding.UTF8.GetBytes(LicensingManager.GetComputerName());
            cryptoStream.Write(data, 0, data.Length);
            cryptoStream.FlushFinalBlock();
            var key = encryptedPasswordStream.ToArray();
            encryptedPasswordStream.Close();
            cryptoStream.Close();
            string siteVersion = ConfigWrapper.Instance.Read("ServerVersion");
            var ms = new MemoryStream();
            ms.Write(BitConverter.GetBytes((int)Result), 0, 4);
            ms.Write(BitConverter.GetBytes(TimeStamp.Ticks), 0, 8);
            ms.Write(BitConverter.GetBytes(LicenseExpirationDate.Ticks), 0, 8);
            ms.Write(BitConverter.GetBytes(SiteLicenseExpirationDate.Ticks), 0, 8);
            ms.Write(BitConverter.GetBytes(RetryPeriod), 0, 4);
            ms.Write(Encoding.UTF8.GetBytes(siteVersion), 0, Encoding.UTF8.GetBytes(siteVersion).Length);
            ms.Write(Salt, 0, Salt.Length);
            var data2 = ms.ToArray();
            ms.Close();
            var myHmacsha1 = (new HMACSHA1(key));
            if (CompareByteArrays(myHmacsha1.ComputeHash(data2), Signature))
                return true;
            return false;
        }

        static bool CompareByteArrays(byte[] b1, byte[] b2)
        {
            if (b1 == null || b2 == null || b1.Length != b2.Length)
            {
                return false;
            }
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        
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
        public ServerLogic.SiteLicenseService.SiteLicenseManagerAuthorizedPanel[] AuthorizedPanels {
            get {
                return this.AuthorizedPanelsField;
            }
            set {
                if ((object.ReferenceEquals(this.AuthorizedPanelsField, value) != true)) {
                    this.AuthorizedPanelsField = value;
                    this.RaisePropertyChanged("AuthorizedPanels");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DashboardKey {
            get {
                return this.DashboardKeyField;
            }
            set {
                if ((object.ReferenceEquals(this.DashboardKeyField, value) != true)) {
                    this.DashboardKeyField = value;
                    this.RaisePropertyChanged("DashboardKey");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DataCenterKey {
            get {
                return this.DataCenterKeyField;
            }
            set {
                if ((object.ReferenceEquals(this.DataCenterKeyField, value) != true)) {
                    this.DataCenterKeyField = value;
                    this.RaisePropertyChanged("DataCenterKey");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsServerOnlineMode {
            get {
                return this.IsServerOnlineModeField;
            }
            set {
                if ((this.IsServerOnlineModeField.Equals(value) != true)) {
                    this.IsServerOnlineModeField = value;
                    this.RaisePropertyChanged("IsServerOnlineMode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime LicenseExpirationDate {
            get {
                return this.LicenseExpirationDateField;
            }
            set {
                if ((this.LicenseExpirationDateField.Equals(value) != true)) {
                    this.LicenseExpirationDateField = value;
                    this.RaisePropertyChanged("LicenseExpirationDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ServerLogic.SiteLicenseService.LicenseResponseResult Result {
            get {
                return this.ResultField;
            }
            set {
                if ((this.ResultField.Equals(value) != true)) {
                    this.ResultField = value;
                    this.RaisePropertyChanged("Result");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int RetryPeriod {
            get {
                return this.RetryPeriodField;
            }
            set {
                if ((this.RetryPeriodField.Equals(value) != true)) {
                    this.RetryPeriodField = value;
                    this.RaisePropertyChanged("RetryPeriod");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Salt {
            get {
                return this.SaltField;
            }
            set {
                if ((object.ReferenceEquals(this.SaltField, value) != true)) {
                    this.SaltField = value;
                    this.RaisePropertyChanged("Salt");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Signature {
            get {
                return this.SignatureField;
            }
            set {
                if ((object.ReferenceEquals(this.SignatureField, value) != true)) {
                    this.SignatureField = value;
                    this.RaisePropertyChanged("Signature");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SiteID {
            get {
                return this.SiteIDField;
            }
            set {
                if ((this.SiteIDField.Equals(value) != true)) {
                    this.SiteIDField = value;
                    this.RaisePropertyChanged("SiteID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime SiteLicenseExpirationDate {
            get {
                return this.SiteLicenseExpirationDateField;
            }
            set {
                if ((this.SiteLicenseExpirationDateField.Equals(value) != true)) {
                    this.SiteLicenseExpirationDateField = value;
                    this.RaisePropertyChanged("SiteLicenseExpirationDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SiteVersion {
            get {
                return this.SiteVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.SiteVersionField, value) != true)) {
                    this.SiteVersionField = value;
                    this.RaisePropertyChanged("SiteVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime TimeStamp {
            get {
                return this.TimeStampField;
            }
            set {
                if ((this.TimeStampField.Equals(value) != true)) {
                    this.TimeStampField = value;
                    this.RaisePropertyChanged("TimeStamp");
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
