/*
 * Maps a user row for the Entity Framework and carries it over WCF data contracts. Scalar
 * properties hold name, login, contact details, alarm delivery flags and two binary blobs.
 * Navigation properties reach the user's domain, permission group, logs, work orders and alarms
 * through the entity's RelationshipManager. Each scalar setter wraps its field write in
 * ReportPropertyChanging and ReportPropertyChanged so the object context's change tracker sees the
 * edit. Filter is a typed view over the Filtering bytes, encoded and decoded by TrapClientFilter,
 * and GetUserById resolves a user from a WebEntities context using the key built by
 * BuildEntityKey.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using CommonServersLib.Translations;

namespace ServerLogic.Models
{
    /// <summary>
    /// IsReference=true makes the data contract serializer write a User once per object graph and
    /// refer back to it when the same instance is reached again.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="User")]
    [Serializable()]
    [DataContract(IsReference=true)]
    public class User : EntityObject
    {
        
        #region Factory Method
        
        /// <summary>
        /// Create a new User object.
        /// </summary>
        /// <param name="userID">Initial value of the UserID property.</param>
        /// <param name="firstName">Initial value of the FirstName property.</param>
        /// <param name="lastName">Initial value of the LastName property.</param>
        /// <param name="login">Initial value of the Login property.</param>
        /// <param name="showAlarm">Initial value of the ShowAlarm property.</param>
        /// <param name="sendEmail">Initial value of the SendEmail property.</param>
        /// <param name="sendSMS">Initial value of the SendSMS property.</param>
        /// <param name="isActiveDirectoryUser">Initial value of the IsActiveDirectoryUser property.</param>
        public static User CreateUser(int userID, string firstName, string lastName, string login, bool showAlarm, bool sendEmail, bool sendSMS, bool isActiveDirectoryUser)
        {
            // Values go through the property setters, so they get the same null checks and change
            // reporting as later edits; Password, Description, Picture, Email, Phone, Active and
            // Filtering stay null, and the constructor sets Timestamp.
            return new User
            {
                UserID = userID,
                FirstName = firstName,
                LastName = lastName,
                Login = login,
                ShowAlarm = showAlarm,
                SendEmail = sendEmail,
                SendSMS = sendSMS,
                IsActiveDirectoryUser = isActiveDirectoryUser
            };
        }

        #endregion

        #region Primitive Properties
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember]
        public int UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                // Only assigns when the value differs, so reassigning the current key raises no
                // change notifications on this entity key property.
                if (_UserID != value)
                {
                    // Changing must come before the write and Changed after it, so the tracker can
                    // note the original value and then mark the property modified; every scalar
                    // setter here uses this order.
                    this.ReportPropertyChanging("UserID");
                    _UserID = StructuralObject.SetValidValue(value, "UserID");
                    this.ReportPropertyChanged("UserID");
                }
            }
        }
        private int _UserID;
        
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public string FirstName
        {
            get
            {
                return _FirstName;
            }
            set
            {
                // Unlike UserID there is no equality check, so assigning the current value still
                // reports a change to the tracker.
                this.ReportPropertyChanging("FirstName");
                // With isNullable false, SetValidValue throws a ConstraintException for null, so
                // FirstName, LastName and Login cannot be set to null; an empty string passes.
                _FirstName = StructuralObject.SetValidValue(value, false, "FirstName");
                this.ReportPropertyChanged("FirstName");
            }
        }
        private string _FirstName;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public string LastName
        {
            get
            {
                return _LastName;
            }
            set
            {
                this.ReportPropertyChanging("LastName");
                _LastName = StructuralObject.SetValidValue(value, false, "LastName");
                this.ReportPropertyChanged("LastName");
            }
        }
        private string _LastName;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public string Login
        {
            get
            {
                return _Login;
            }
            set
            {
                this.ReportPropertyChanging("Login");
                _Login = StructuralObject.SetValidValue(value, false, "Login");
                this.ReportPropertyChanged("Login");
            }
        }
        private string _Login;
    
        /// <summary>
        /// Password is internal, so only this assembly can read or write it, and it is kept out of
        /// the data contract.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [IgnoreDataMember]
        internal string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                this.ReportPropertyChanging("Password");
                // Passing true lets Password be cleared to null, matching IsNullable=true on its
                // mapping.
                _Password = StructuralObject.SetValidValue(value, true, "Password");
                this.ReportPropertyChanged("Password");
            }
        }
        private string _Password;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, true, "Description");
                this.ReportPropertyChanged("Description");
            }
        }
        private string _Description;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public byte[] Picture
        {
            get
            {
                // Binary properties are read through GetValidValue rather than by returning the
                // field directly; Filtering is read the same way.
                return StructuralObject.GetValidValue(_Picture);
            }
            set
            {
                this.ReportPropertyChanging("Picture");
                _Picture = StructuralObject.SetValidValue(value, true, "Picture");
                this.ReportPropertyChanged("Picture");
            }
        }
        private Byte[] _Picture;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                this.ReportPropertyChanging("Email");
                _Email = StructuralObject.SetValidValue(value, true, "Email");
                this.ReportPropertyChanged("Email");
            }
        }
        private string _Email;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public string Phone
        {
            get
            {
                return _Phone;
            }
            set
            {
                this.ReportPropertyChanging("Phone");
                _Phone = StructuralObject.SetValidValue(value, true, "Phone");
                this.ReportPropertyChanged("Phone");
            }
        }
        private string _Phone;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public bool ShowAlarm
        {
            get
            {
                return _ShowAlarm;
            }
            set
            {
                this.ReportPropertyChanging("ShowAlarm");
                // Value types cannot be null, so this SetValidValue overload takes no isNullable
                // flag; the other bool setters use it too.
                _ShowAlarm = StructuralObject.SetValidValue(value, "ShowAlarm");
                this.ReportPropertyChanged("ShowAlarm");
            }
        }
        private bool _ShowAlarm;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public bool SendEmail
        {
            get
            {
                return _SendEmail;
            }
            set
            {
                this.ReportPropertyChanging("SendEmail");
                _SendEmail = StructuralObject.SetValidValue(value, "SendEmail");
                this.ReportPropertyChanged("SendEmail");
            }
        }
        private bool _SendEmail;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public bool SendSMS
        {
            get
            {
                return _SendSMS;
            }
            set
            {
                this.ReportPropertyChanging("SendSMS");
                _SendSMS = StructuralObject.SetValidValue(value, "SendSMS");
                this.ReportPropertyChanged("SendSMS");
            }
        }
        private bool _SendSMS;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public Nullable<bool> Active
        {
            get
            {
                // Active has three states: true, false, or null when the column holds no value.
                return _Active;
            }
            set
            {
                this.ReportPropertyChanging("Active");
                _Active = StructuralObject.SetValidValue(value, "Active");
                this.ReportPropertyChanged("Active");
            }
        }
        private Nullable<bool> _Active;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public byte[] Filtering
        {
            get
            {
                // Filter decodes these bytes, so writing Filtering directly also changes what
                // Filter returns.
                return StructuralObject.GetValidValue(_Filtering);
            }
            set
            {
                this.ReportPropertyChanging("Filtering");
                _Filtering = StructuralObject.SetValidValue(value, true, "Filtering");
                this.ReportPropertyChanged("Filtering");
            }
        }
        private Byte[] _Filtering;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public bool IsActiveDirectoryUser
        {
            get
            {
                return _IsActiveDirectoryUser;
            }
            set
            {
                this.ReportPropertyChanging("IsActiveDirectoryUser");
                _IsActiveDirectoryUser = StructuralObject.SetValidValue(value, "IsActiveDirectoryUser");
                this.ReportPropertyChanged("IsActiveDirectoryUser");
            }
        }
        private bool _IsActiveDirectoryUser;

        #endregion

        #region Navigation Properties
        
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_User_Domain", "Domain")]
        public Domain Domain
        {
            get
            {
                // Value is the Domain at the other end of FK_User_Domain, found by relationship
                // name and the Domain role; assigning it re-points that relationship in the
                // context.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Domain>("ServerLogic.FK_User_Domain", "Domain").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Domain>("ServerLogic.FK_User_Domain", "Domain").Value = value;
            }
        }
        
        [Browsable(false)]
        [DataMember]
        public EntityReference<Domain> DomainReference
        {
            get
            {
                // Exposes the EntityReference itself, so callers can call Load or read its
                // EntityKey without going through the Domain object.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Domain>("ServerLogic.FK_User_Domain", "Domain");
            }
            set
            {
                // A null assignment is ignored; a non-null reference is attached through
                // InitializeRelatedReference, which is how deserialization of this DataMember
                // restores it.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Domain>("ServerLogic.FK_User_Domain", "Domain", value);
                }
            }
        }
        
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Log_User", "Log")]
        public EntityCollection<Log> Logs
        {
            get
            {
                // Returns the related collection for FK_Log_User; adding or removing items changes
                // that relationship in the context.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Log>("ServerLogic.FK_Log_User", "Log");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Log>("ServerLogic.FK_Log_User", "Log", value);
                }
            }
        }
        
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_User_PermGroup", "PermGroup")]
        public PermGroup PermGroup
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PermGroup>("ServerLogic.FK_User_PermGroup", "PermGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PermGroup>("ServerLogic.FK_User_PermGroup", "PermGroup").Value = value;
            }
        }
        
        [Browsable(false)]
        [DataMember]
        public EntityReference<PermGroup> PermGroupReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PermGroup>("ServerLogic.FK_User_PermGroup", "PermGroup");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PermGroup>("ServerLogic.FK_User_PermGroup", "PermGroup", value);
                }
            }
        }
        
        /// <summary>
        /// WorkOrders and WorkOrders1 both hold WorkOrder entities but follow different
        /// relationships: this one FK_WorkOrder_UserAssigned, and WorkOrders1
        /// FK_WorkOrder_UserCreated.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_WorkOrder_UserAssigned", "WorkOrder")]
        public EntityCollection<WorkOrder> WorkOrders
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<WorkOrder>("ServerLogic.FK_WorkOrder_UserAssigned", "WorkOrder");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<WorkOrder>("ServerLogic.FK_WorkOrder_UserAssigned", "WorkOrder", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_WorkOrder_UserCreated", "WorkOrder")]
        public EntityCollection<WorkOrder> WorkOrders1
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<WorkOrder>("ServerLogic.FK_WorkOrder_UserCreated", "WorkOrder");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<WorkOrder>("ServerLogic.FK_WorkOrder_UserCreated", "WorkOrder", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_User", "Alarm")]
        public EntityCollection<Alarm> Alarms
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Alarm>("ServerLogic.FK_Alarm_User", "Alarm");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Alarm>("ServerLogic.FK_Alarm_User", "Alarm", value);
                }
            }
        }
        /// <summary>
        /// Returning false tells serializers and designers that follow the
        /// ShouldSerialize&lt;Name&gt; convention to skip Alarms. WorkOrders, WorkOrders1 and Logs
        /// get matching methods below. All four still carry DataMember, and the data contract
        /// serializer does not use this convention.
        /// </summary>
        public bool ShouldSerializeAlarms()
        {
            return false;
        }

        public bool ShouldSerializeWorkOrders()
        {
            return false;
        }

        public bool ShouldSerializeWorkOrders1()
        {
            return false;
        }

        public bool ShouldSerializeLogs()
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Stamps creation time in UTC; DateTime.Now.ToUniversalTime() gives the same instant as
        /// DateTime.UtcNow.
        /// </summary>
        public User()
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Timestamp has no DataMember, so the data contract does not send it; the receiving side
        /// gets its own value from OnDeserialized.
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        /// <summary>
        /// Data contract and binary deserialization build the object without running the
        /// constructor. This callback therefore sets m_timestamp to the time the copy was received,
        /// replacing whatever the field held.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        private DateTime m_timestamp;

        [DataMember]
        public TrapClientFilter Filter
        {
            get
            {
                // The getter always decodes Filtering, which the setter writes.
                return TrapClientFilter.DeserializeFilter(Filtering);
            }
            set
            {
                // A null filter clears Filtering to null; otherwise the filter's serialized bytes
                // replace it, and the Filtering setter reports the change.
                Filtering = value != null ? value.SerializeFilter() : null;
            }
        }

        /// <summary>
        /// Gets User given userId
        /// </summary>
        public static User GetUserById(int userId, WebEntities context)
        {
            object user;
            // For userId 7 this key names the Users set with UserID 7.
            EntityKey userKey = BuildEntityKey(userId);
            // TryGetObjectByKey first looks for an object with this key already attached to the
            // context, and otherwise queries the store.
            if (!context.TryGetObjectByKey(userKey, out user))
            {
                // A missing user becomes an InvalidOperationException whose message is the
                // translated User_NotExists text formatted with userId.
                throw new InvalidOperationException(
                        string.Format(TranslationManager.GetException("User_NotExists"), userId));
            }
            return (User)user;
        }
        public static EntityKey BuildEntityKey(int userId)
        {
            // Names the entity set as WebEntities.Users and the key member as UserID; GetUserById
            // looks users up with this key.
            return WebEntities.BuildEntityKey(userId, "WebEntities.Users", "UserID");
        }
    }
}
