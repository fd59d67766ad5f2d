/*
 * Holds one SMTP server setting as an Entity Framework entity: server address, account
 * credentials, an optional port, an SSL flag, and an optional sender address and display name.
 * Each mapped setter wraps its assignment in ReportPropertyChanging and ReportPropertyChanged so
 * the ObjectContext change tracker sees the edit. SetValidValue enforces the nullability declared
 * in each EdmScalarProperty attribute. CreateSmtpConfig fills only the required columns, and
 * GetSmtpConfig looks a row up by key in a WebEntities context. Timestamp sits outside the mapping
 * and is reset to the current UTC time on construction and after deserialization.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Maps the class to the SmtpConfig entity type of the ServerLogic model; IsReference=true
    /// makes the data contract serializer keep object identity, so an instance referenced twice in
    /// a graph is written once.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="SmtpConfig")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class SmtpConfig : EntityObject
    {
        /// <summary>
        /// Sets only the non-nullable columns, so SmtpPort, FromAddress and FromDisplayName stay
        /// null until assigned; a null for any of the three strings makes its setter throw, because
        /// SetValidValue is called with isNullable false.
        /// </summary>
        public static SmtpConfig CreateSmtpConfig(int id, string serverAddress, string accountUsername, string accountPassword, bool enableSsl)
        {
            return new SmtpConfig
            {
                Id = id,
                ServerAddress = serverAddress,
                AccountUsername = accountUsername,
                AccountPassword = accountPassword,
                EnableSsl = enableSsl
            };
        }

        private int _Id;
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Assigning the key its current value does nothing and reports no change; only a
                // different value goes through SetValidValue and the change notifications.
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
    
        private string _ServerAddress;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string ServerAddress
        {
            get
            {
                return _ServerAddress;
            }
            set
            {
                this.ReportPropertyChanging("ServerAddress");
                // With isNullable false, a null server address is rejected here, after
                // ReportPropertyChanging but before the field changes.
                _ServerAddress = StructuralObject.SetValidValue(value, false, "ServerAddress");
                this.ReportPropertyChanged("ServerAddress");
            }
        }
    
        private string _AccountUsername;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string AccountUsername
        {
            get
            {
                return _AccountUsername;
            }
            set
            {
                this.ReportPropertyChanging("AccountUsername");
                _AccountUsername = StructuralObject.SetValidValue(value, false, "AccountUsername");
                this.ReportPropertyChanged("AccountUsername");
            }
        }
    
        private string _AccountPassword;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string AccountPassword
        {
            get
            {
                return _AccountPassword;
            }
            set
            {
                this.ReportPropertyChanging("AccountPassword");
                _AccountPassword = StructuralObject.SetValidValue(value, false, "AccountPassword");
                this.ReportPropertyChanged("AccountPassword");
            }
        }
    
        private Nullable<int> _SmtpPort;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> SmtpPort
        {
            get
            {
                return _SmtpPort;
            }
            set
            {
                this.ReportPropertyChanging("SmtpPort");
                _SmtpPort = StructuralObject.SetValidValue(value, "SmtpPort");
                this.ReportPropertyChanged("SmtpPort");
            }
        }
    
        private bool _EnableSsl;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool EnableSsl
        {
            get
            {
                return _EnableSsl;
            }
            set
            {
                this.ReportPropertyChanging("EnableSsl");
                _EnableSsl = StructuralObject.SetValidValue(value, "EnableSsl");
                this.ReportPropertyChanged("EnableSsl");
            }
        }
    
        private string _FromAddress;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string FromAddress
        {
            get
            {
                return _FromAddress;
            }
            set
            {
                this.ReportPropertyChanging("FromAddress");
                // isNullable is true, so null is accepted and stored as given.
                _FromAddress = StructuralObject.SetValidValue(value, true, "FromAddress");
                this.ReportPropertyChanged("FromAddress");
            }
        }
    
        private string _FromDisplayName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string FromDisplayName
        {
            get
            {
                return _FromDisplayName;
            }
            set
            {
                this.ReportPropertyChanging("FromDisplayName");
                _FromDisplayName = StructuralObject.SetValidValue(value, true, "FromDisplayName");
                this.ReportPropertyChanged("FromDisplayName");
            }
        }

        /// <summary>
        /// Neither an EdmScalarProperty nor a DataMember, so this value is not saved to the
        /// database and is not carried by data contract serialization; each process sets its own.
        /// </summary>
        private DateTime m_timestamp;
        public DateTime Timestamp
        {
            get
            {
                return m_timestamp;
            }
            set
            {
                m_timestamp = value;
            }
        }

        public SmtpConfig()
        {
            // Every new instance, including one the framework builds when loading a row, starts
            // with the current time converted to UTC.
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// The data contract serializer does not run the constructor, so without this hook a
        /// deserialized instance would keep DateTime.MinValue; instead it gets the receiver's
        /// current UTC time.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        public static SmtpConfig GetSmtpConfig(int id, WebEntities context)
        {
            // Returns null when no row has the given Id.
            return context.SmtpConfigs.FirstOrDefault(s => s.Id == id);
        }
    }
}
