/*
 * Defines the abstract persisted work order that Entity Framework maps through EntityObject. Its
 * scalar setters report each write to the change tracker, and its navigation properties go through
 * the RelationshipManager. For serialization, the related entities and raw dates are hidden from
 * XML, and clients get key ids, UTC dates and the concrete type name instead. Subclasses supply
 * completion, cancel and update checks. SetStatus pushes each status change onto the linked
 * PortConnection and refreshes cached channels. Update, FindToComplete and GetWoTrapDetails build
 * on those pieces to re-schedule orders, close them from port events and describe them in traps.
 */
namespace ServerLogic.Models
{
    using ServerLogic.Security;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml.Serialization;
    using CommonServersLib.Translations;

    /// <summary>
    /// DataContractSerializer can only rebuild a concrete subclass from a member typed as the
    /// abstract WorkOrder if that subclass is listed as a KnownType, so each new subclass needs its
    /// own entry here. IsReference=true makes the serializer keep object identity, so an entity
    /// reached twice in the graph is written once and cycles don't loop.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="WorkOrder")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [KnownType(typeof(WorkOrderFF_OutletDevice))]
    [KnownType(typeof(WorkOrderFF_EndDevicePanel))]
    [KnownType(typeof(WorkOrderFF_SmartPatchCord))]
    [KnownType(typeof(WorkOrderBB_PanelOutlet))]
    [KnownType(typeof(WorkOrderBB_PanelPanel))]
    [KnownType(typeof(ScannerPortPanelWorkOrder))]
    [KnownType(typeof(WorkOrderFB_EndDevicePanel))]
    [KnownType(typeof(WorkOrderFF_PanelPanel))]
    public abstract class WorkOrder : EntityObject
    {
        /// <summary>
        /// FindToComplete calls this with isNew false when the port event came from discovery, and
        /// saves the context right after it returns.
        /// </summary>
        public abstract void MakeDone(WebEntities context, bool isNew);

        /// <summary>
        /// Update calls this with the default cancelMixed=false before it applies new dates to an
        /// order that is not Done, and then sets the order back to Prospective.
        /// </summary>
        public abstract void MakeCancel(WebEntities context, bool cancelMixed = false);

        /// <summary>
        /// FindToComplete passes on the outlet status it was given, with isNew false, when the
        /// event did not come from discovery; in that branch FindToComplete does not call
        /// SaveChanges itself.
        /// </summary>
        public abstract void CheckToComplete(OutletStatus? status, WebEntities context, bool isNew);

        /// <summary>
        /// Update asks this only when the start or due date changes, and throws WO_UpdateFailed if
        /// it returns false. CanUpdatePortToPortWorkOrder below is a ready-made check for
        /// port-to-port orders.
        /// </summary>
        public abstract bool CanBeUpdated(WebEntities context);

        #region Primitive Properties

        /// <summary>
        /// Entity key of the order. Unlike the other scalar setters, this one skips change
        /// reporting when the new value equals the current one.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int WoID
        {
            get
            {
                return _WoID;
            }
            set
            {
                if (_WoID != value)
                {
                    // The Changing/Changed pair has to bracket the field write so the state
                    // manager can record the old value and mark the property modified; writing
                    // _WoID directly would go unnoticed by SaveChanges.
                    ReportPropertyChanging("WoID");
                    _WoID = StructuralObject.SetValidValue(value, "WoID");
                    ReportPropertyChanged("WoID");
                }
            }
        }
        private int _WoID;
    
        /// <summary>
        /// Holds a WoStatus value as an int, and the code compares it with casts such as
        /// (int)WoStatus.Current. Writing it directly changes only this column; SetStatus is the
        /// path that also updates the linked PortConnection.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // There is no equality check, so every assignment, even one that repeats the
                // current value, goes through change reporting.
                ReportPropertyChanging("Status");
                _Status = StructuralObject.SetValidValue(value, "Status");
                ReportPropertyChanged("Status");
            }
        }
        private int _Status;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> StatusInScanner
        {
            get
            {
                return _StatusInScanner;
            }
            set
            {
                ReportPropertyChanging("StatusInScanner");
                _StatusInScanner = StructuralObject.SetValidValue(value, "StatusInScanner");
                ReportPropertyChanged("StatusInScanner");
            }
        }
        private Nullable<int> _StatusInScanner;
    
        /// <summary>
        /// Non-nullable, so a new order needs a real start date. XML serialization skips this
        /// property (ShouldSerializeStartDate) and sends StartDateUTC instead.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime StartDate
        {
            get
            {
                return _StartDate;
            }
            set
            {
                ReportPropertyChanging("StartDate");
                _StartDate = StructuralObject.SetValidValue(value, "StartDate");
                ReportPropertyChanged("StartDate");
            }
        }
        private global::System.DateTime _StartDate;
    
        /// <summary>
        /// Nullable. When DueDate is null, the lifted comparison DueDate &lt; StartDate in Update
        /// is false, so an order with no due date always passes the date-order check.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> DueDate
        {
            get
            {
                return _DueDate;
            }
            set
            {
                ReportPropertyChanging("DueDate");
                _DueDate = StructuralObject.SetValidValue(value, "DueDate");
                ReportPropertyChanged("DueDate");
            }
        }
        private Nullable<global::System.DateTime> _DueDate;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.DateTime> CompletionDate
        {
            get
            {
                return _CompletionDate;
            }
            set
            {
                ReportPropertyChanging("CompletionDate");
                _CompletionDate = StructuralObject.SetValidValue(value, "CompletionDate");
                ReportPropertyChanged("CompletionDate");
            }
        }
        private Nullable<global::System.DateTime> _CompletionDate;
    
        /// <summary>
        /// Read as a nullable bool. SetStatus tests IsConnect == true, so null takes the disconnect
        /// branch there. In FindToComplete's IsConnect == isConnect filter, a null value matches
        /// neither true nor false.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> IsConnect
        {
            get
            {
                return _IsConnect;
            }
            set
            {
                ReportPropertyChanging("IsConnect");
                _IsConnect = StructuralObject.SetValidValue(value, "IsConnect");
                ReportPropertyChanged("IsConnect");
            }
        }
        private Nullable<bool> _IsConnect;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> FullDisconnect
        {
            get
            {
                return _FullDisconnect;
            }
            set
            {
                ReportPropertyChanging("FullDisconnect");
                _FullDisconnect = StructuralObject.SetValidValue(value, "FullDisconnect");
                ReportPropertyChanged("FullDisconnect");
            }
        }
        private Nullable<bool> _FullDisconnect;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Details
        {
            get
            {
                return _Details;
            }
            set
            {
                ReportPropertyChanging("Details");
                // The extra true argument allows null, matching IsNullable=true on the column; the
                // value types above use the overload without it.
                _Details = StructuralObject.SetValidValue(value, true, "Details");
                ReportPropertyChanged("Details");
            }
        }
        private string _Details;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> IsSystemWo
        {
            get
            {
                return _IsSystemWo;
            }
            set
            {
                ReportPropertyChanging("IsSystemWo");
                _IsSystemWo = StructuralObject.SetValidValue(value, "IsSystemWo");
                ReportPropertyChanged("IsSystemWo");
            }
        }
        private Nullable<bool> _IsSystemWo;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// XmlIgnore and SoapIgnore keep the full Scanner entity out of XML and SOAP output, and
        /// ShouldSerializeScanner does the same for serializers that honour that pattern; ScannerID
        /// carries its key instead.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_WorkOrder_Scanner", "Scanner")]
        public Scanner Scanner
        {
            get
            {
                // Value is the related object only once it is in the context. Code in this class
                // treats a null Value with a non-null EntityKey on the reference as not yet
                // loaded, and loads it explicitly.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_WorkOrder_Scanner", "Scanner").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_WorkOrder_Scanner", "Scanner").Value = value;
            }
        }
        /// <summary>
        /// The reference object carries the foreign key (EntityKey) even when the Scanner itself is
        /// not loaded, which the ScannerID getter relies on. Its setter, like the other reference
        /// setters here, ignores null.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Scanner> ScannerReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_WorkOrder_Scanner", "Scanner");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Scanner>("ServerLogic.FK_WorkOrder_Scanner", "Scanner", value);
                }
            }
        }

        /// <summary>
        /// Only ScannerPortPanelWorkOrder orders go through this reference. GetWorkOrder and
        /// SetStatus send every other type down the PortConnection path.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_WorkOrder_ScannerPort", "ScannerPort")]
        public ScannerPort ScannerPort
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_WorkOrder_ScannerPort", "ScannerPort").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_WorkOrder_ScannerPort", "ScannerPort").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<ScannerPort> ScannerPortReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_WorkOrder_ScannerPort", "ScannerPort");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ScannerPort>("ServerLogic.FK_WorkOrder_ScannerPort", "ScannerPort", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_WorkOrder_UserAssigned", "User")]
        public User AssignedUser
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ServerLogic.FK_WorkOrder_UserAssigned", "User").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ServerLogic.FK_WorkOrder_UserAssigned", "User").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<User> AssignedUserReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ServerLogic.FK_WorkOrder_UserAssigned", "User");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<User>("ServerLogic.FK_WorkOrder_UserAssigned", "User", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_WorkOrder_UserCreated", "User")]
        public User CreatedUser
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ServerLogic.FK_WorkOrder_UserCreated", "User").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ServerLogic.FK_WorkOrder_UserCreated", "User").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<User> CreatedUserReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ServerLogic.FK_WorkOrder_UserCreated", "User");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<User>("ServerLogic.FK_WorkOrder_UserCreated", "User", value);
                }
            }
        }

        /// <summary>
        /// For every order type except ScannerPortPanelWorkOrder, the link to the two ports being
        /// connected or disconnected. SetStatus, GetWorkOrder and CanUpdatePortToPortWorkOrder all
        /// dereference it.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_WorkOrder_PortConnection", "PortConnection")]
        public PortConnection PortConnection
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PortConnection>("ServerLogic.FK_WorkOrder_PortConnection", "PortConnection").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PortConnection>("ServerLogic.FK_WorkOrder_PortConnection", "PortConnection").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<PortConnection> PortConnectionReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PortConnection>("ServerLogic.FK_WorkOrder_PortConnection", "PortConnection");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PortConnection>("ServerLogic.FK_WorkOrder_PortConnection", "PortConnection", value);
                }
            }
        }

        /// <summary>
        /// Alarms pointing at this order through FK_Alarm_WorkOrder. The setter only initializes
        /// the collection from a non-null value, so assigning null leaves the current collection in
        /// place.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_WorkOrder", "Alarm")]
        public EntityCollection<Alarm> Alarms
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Alarm>("ServerLogic.FK_Alarm_WorkOrder", "Alarm");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Alarm>("ServerLogic.FK_Alarm_WorkOrder", "Alarm", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// XmlSerializer and component designers honour the ShouldSerialize&lt;Property&gt;
        /// pattern. Returning false hides the Alarms collection there; this method has no effect on
        /// DataContractSerializer.
        /// </summary>
        public bool ShouldSerializeAlarms()
        {
            return false;
        }

        public bool ShouldSerializeAssignedUser()
        {
            return false;
        }

        /// <summary>
        /// Gives clients the assigned user's id without loading the User. It reads the foreign key
        /// from the reference's EntityKey first, so no query runs; if the key is missing but an
        /// entity is attached, it takes UserID from that entity; otherwise it returns null.
        /// </summary>
        [DataMember]
        public int? AssignedToUserID
        {
            get
            {
                if (AssignedUserReference.EntityKey != null)
                {
                    // This assumes a single-part integer key. For example, a key value of 42
                    // becomes "42" through ToString and parses back to 42; a composite key would
                    // silently use only its first part.
                    return Int32.Parse(AssignedUserReference.EntityKey.EntityKeyValues[0].Value.ToString());
                }

                // This branch covers a related User that is set in memory while the reference has
                // no EntityKey.
                if (this.AssignedUser != null)
                {
                    return this.AssignedUser.UserID;
                }

                return null;
            }
        }

        public bool ShouldSerializeCreatedUser()
        {
            return false;
        }

        /// <summary>
        /// Same key-first, entity-second lookup as AssignedToUserID, applied to the creator.
        /// </summary>
        [DataMember]
        public int? CreatedUserID
        {
            get
            {
                if (CreatedUserReference.EntityKey != null)
                {
                    return Int32.Parse(CreatedUserReference.EntityKey.EntityKeyValues[0].Value.ToString());
                }

                if (this.CreatedUser != null)
                {
                    return this.CreatedUser.UserID;
                }

                return null;
            }
        }

        public bool ShouldSerializeScanner()
        {
            return false;
        }

        /// <summary>
        /// Same pattern, except that the fallback reads the scanner's EquipID rather than a
        /// property named after the scanner.
        /// </summary>
        [DataMember]
        public int? ScannerID
        {
            get
            {
                if (ScannerReference.EntityKey != null)
                {
                    return Int32.Parse(ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString());
                }

                if (this.Scanner != null)
                {
                    return this.Scanner.EquipID;
                }

                return null;
            }
        }

        public bool ShouldSerializePortConnection()
        {
            return false;
        }

        /// <summary>
        /// Same pattern for the port connection. It is null for orders that use ScannerPort
        /// instead.
        /// </summary>
        [DataMember]
        public int? PortConnectionId
        {
            get
            {
                if (PortConnectionReference.EntityKey != null)
                {
                    return Int32.Parse(PortConnectionReference.EntityKey.EntityKeyValues[0].Value.ToString());
                }

                if (this.PortConnection != null)
                {
                    return this.PortConnection.Id;
                }

                return null;
            }
        }

        public bool ShouldSerializeScannerPort()
        {
            return false;
        }

        /// <summary>
        /// Same pattern for the scanner port, which only scanner-port-panel orders use.
        /// </summary>
        [DataMember]
        public int? ScannerPortId
        {
            get
            {
                if (ScannerPortReference.EntityKey != null)
                {
                    return Int32.Parse(ScannerPortReference.EntityKey.EntityKeyValues[0].Value.ToString());
                }

                if (this.ScannerPort != null)
                {
                    return this.ScannerPort.ScannerPortID;
                }

                return null;
            }
        }

        public bool ShouldSerializeStartDate()
        {
            return false;
        }

        /// <summary>
        /// Sent in place of StartDate. ToUniversalTime treats a value whose Kind is Unspecified as
        /// local time, so on a server two hours ahead of UTC a stored 10:00 goes out as 08:00. A
        /// value already marked Utc is returned unchanged.
        /// </summary>
        [DataMember]
        public DateTime StartDateUTC
        {
            get
            {
                return this.StartDate.ToUniversalTime();
            }
        }

        public bool ShouldSerializeDueDate()
        {
            return false;
        }

        [DataMember]
        public DateTime? DueDateUTC
        {
            get
            {
                // Only a present value is converted; otherwise the getter returns the null DueDate
                // itself.
                if (this.DueDate.HasValue)
                {
                    return this.DueDate.Value.ToUniversalTime();
                }

                return this.DueDate;
            }
        }

        public bool ShouldSerializeCompletionDate()
        {
            return false;
        }

        [DataMember]
        public DateTime? CompletionDateUTC
        {
            get
            {
                // Same null-preserving conversion as DueDateUTC, so an order that is not finished
                // goes out with a null completion date.
                if (this.CompletionDate.HasValue)
                {
                    return this.CompletionDate.Value.ToUniversalTime();
                }

                return this.CompletionDate;
            }
        }

        /// <summary>
        /// The runtime class name, for example "WorkOrderBB_PanelPanel", which lets clients tell
        /// the subclasses apart. GetWoTrapDetails switches on these same strings, so renaming a
        /// subclass changes both.
        /// </summary>
        [DataMember]
        public string WoType
        {
            get
            {
                return this.GetType().Name;
            }
        }

        /// <summary>
        /// Held in memory only. The backing field has no Edm or DataMember attribute, and under
        /// DataContractAttribute only DataMember members are serialized, so the value is never
        /// stored or sent. It is set to the current UTC time at construction and after
        /// deserialization.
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

        /// <summary>
        /// Entity Framework materialization uses this parameterless constructor.
        /// DataContractSerializer does not run constructors, which is why OnDeserialized sets the
        /// timestamp again.
        /// </summary>
        public WorkOrder()
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Builds a new order from the caller's choices. The isConnect flag and details are copied
        /// straight in; the users come from UserManager or from a lookup in the given context.
        /// </summary>
        public WorkOrder(bool isConnect, int createdUser, int assignedUser, string details, WebEntities context, bool isSystemWo = false)
        {
            this.IsConnect      = isConnect;

            // if this is a system wo, then set the created user to the admin
            this.CreatedUser    = isSystemWo ? UserManager.GetAdminUser() : UserManager.GetCurrentUser(context);
            
            // A system order is both created and assigned as the admin user. Otherwise the
            // assigned user is looked up by id in the same context as the current user, so both
            // related entities belong to that context.
            this.AssignedUser   = isSystemWo ? UserManager.GetAdminUser() : User.GetUserById(assignedUser, context); 
            this.Details        = details;
        }

        /// <summary>
        /// Closes an open order on a port after a port event. It opens and disposes its own
        /// context, so the caller's context sees none of these changes. It takes the first order on
        /// the port that is still open (Prospective, Current or PastDue), has exactly the given
        /// runtime type and has the same connect direction. A discovery event marks that order Done
        /// and saves; any other event is handed to CheckToComplete.
        /// </summary>
        protected static void FindToComplete(Port port, Type type, bool isConnect, OutletStatus? status, bool discoveryTrigger)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                WorkOrder wo        = null;

                port.LoadParent();
                // GetType() == type is an exact match, so an order of a subclass of type is
                // skipped. If several orders match, the first one returned by GetPortWorkOrders
                // wins.
                wo = WorkOrdersManager.Instance.GetPortWorkOrders(port.PortId, context).FirstOrDefault(wo1 => (wo1.Status == (int)WoStatus.Prospective || wo1.Status == (int)WoStatus.Current || wo1.Status == (int)WoStatus.PastDue) && wo1.GetType() == type && wo1.IsConnect == isConnect);

                if (wo != null)
                {
                    if (discoveryTrigger)
                    {
                        wo.MakeDone(context, false);
                        context.SaveChanges();
                        return;
                    }

                    wo.CheckToComplete(status, context, false);
                }
            }       
        }

        /// <summary>
        /// A port-to-port order may be changed only if it is executable, still open (Current,
        /// Prospective or PastDue), and neither end port has another active order of the same type.
        /// Returns false rather than throwing in every failing case.
        /// </summary>
        protected bool CanUpdatePortToPortWorkOrder()
        {
            // Without a foreign key there is no connection to check, and returning here also
            // avoids calling Load on an empty reference.
            if (this.PortConnectionReference.EntityKey == null)
            {
                return false;
            }

            // This parses as (this is IExecutableWo) == false, so any order type that does not
            // implement IExecutableWo can never be updated.
            if (this is IExecutableWo == false)
            {
                return false;
            }

            // The connection is loaded only when it is not yet in the context; both port checks
            // below dereference PortConnection.Port1 and Port2.
            if (this.PortConnection == null)
            {
                this.PortConnectionReference.Load();
            }

            if (this.Status != (int)WoStatus.Current && this.Status != (int)WoStatus.Prospective && this.Status != (int)WoStatus.PastDue)
            {
                return false;
            }

            // Another order counts as a conflict only if it has a different WoID and exactly the
            // same runtime type; an active order of another type on the same port does not block.
            if (this.PortConnection.Port1.GetActiveWorkOrders().FirstOrDefault(wo => wo.WoID != this.WoID && wo.GetType() == this.GetType()) != null) 
            {
                return false;
            }

            if (this.PortConnection.Port2.GetActiveWorkOrders().FirstOrDefault(wo => wo.WoID != this.WoID && wo.GetType() == this.GetType()) != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// DataContractSerializer calls this after building the object, which resets the in-memory
        /// timestamp to the moment of deserialization.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Runs the query and disposes its own context before returning, and loads no related
        /// entities. The returned order is therefore cut off from that context, and its references
        /// can't be loaded through it afterward.
        /// </summary>
        public static WorkOrder GetWorkOrderNoRef(int id)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.WorkOrders.FirstOrDefault(wo => wo.WoID == id);
            }
        }

        public static WorkOrder GetWorkOrder(int id, WebEntities context)
        {
            // AssignedUser is loaded with the order in the same query; the other references are
            // loaded further down, depending on the order type.
            var wo = context.WorkOrders.Include("AssignedUser").FirstOrDefault(wo1 => wo1.WoID == id);
            if (wo == null)
            {
                // The lookup can miss an order that another context has just written. This
                // refreshes the WorkOrders set from the store, with store values winning over
                // local ones, and runs the query once more.
                context.Refresh(RefreshMode.StoreWins, context.WorkOrders);
                wo = context.WorkOrders.Include("AssignedUser").FirstOrDefault(wo1 => wo1.WoID == id);
            }

            // A null wo is returned as is, with nothing to load.
            if (wo == null)
            {
                return null;
            }

            // Scanner-port-panel orders only need their scanner port. Every other type is expected
            // to have a port connection, because the loads below dereference PortConnection and
            // both of its ports without null checks.
            if (wo is ScannerPortPanelWorkOrder)
            {
                wo.ScannerPortReference.Load();
            }
            else
            {
                wo.PortConnectionReference.Load();
                wo.PortConnection.Port1Reference.Load();
                wo.PortConnection.Port1.RackEquipmentReference.Load();
                wo.PortConnection.Port2Reference.Load();
                wo.PortConnection.Port2.RackEquipmentReference.Load();
            }

            return wo;
        }

        /// <summary>
        /// Copies user changes from an edited copy onto this tracked order. Details are always
        /// copied. The assigned user is replaced only when the reference differs. Dates go through
        /// validation, CanBeUpdated, cancellation and re-scheduling only when the start date or due
        /// date differs; a Done order passes the checks but keeps its old dates.
        /// </summary>
        public void Update(WebEntities context, WorkOrder workOrder, User assignedUser)
        {
            if (this.AssignedUser != assignedUser)
            {
                this.AssignedUser = assignedUser;
            }

            this.Details = workOrder.Details;

            if (this.DueDate != workOrder.DueDate || this.StartDate != workOrder.StartDate)
            {
                // Rejects a due date earlier than the start date, for example a due date two days
                // before the new start. Equal dates pass, and so does a null due date, because the
                // lifted comparison is false.
                if (workOrder.DueDate < workOrder.StartDate)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("WO_InvalidDates"));
                }

                if (!CanBeUpdated(context))
                {
                    // The translated message is expected to hold a {0} placeholder for the order
                    // id.
                    throw new InvalidOperationException(String.Format(TranslationManager.GetException("WO_UpdateFailed"), WoID));
                }

                if (this.Status != (int)WoStatus.Done)
                {
                    // The order is cancelled before the new dates are copied, so MakeCancel still
                    // sees the old dates. SetStatus(Prospective) then sets the order, and a
                    // disconnected port connection, back to waiting on the new schedule.
                    this.MakeCancel(context);

                    this.DueDate = workOrder.DueDate;
                    this.StartDate = workOrder.StartDate;

                    this.SetStatus(WoStatus.Prospective);
                }
            }
        }

        /// <summary>
        /// Records a change for this order with ChangeMonitor. It then records an Update for the
        /// linked port connection, and for the scanner port, if either exists. Each link is loaded
        /// first when only its key is known.
        /// </summary>
        public void SetChanges(WebEntities context, ChangeStatus status)
        {
            ChangeMonitor.Instance.SetChange(context, this, status);

            if (this.PortConnection == null && PortConnectionReference.EntityKey != null)
            {
                // Running the reference's source query brings the connection, with Port1 and
                // Port2, into the context, and relationship fix-up then fills PortConnection. That
                // is why the null check below can see it.
                this.PortConnectionReference.CreateSourceQuery().Include("Port1").Include("Port2").ToList();
            }

            if (this.PortConnection != null)
            {
                // changing the main attributes
                ChangeMonitor.Instance.SetChange(context, this.PortConnection, ChangeStatus.Update);                
            }

            if (this.ScannerPort == null && ScannerPortReference.EntityKey != null)
            {
                // Same fix-up approach for the scanner port, without extra includes.
                this.ScannerPortReference.CreateSourceQuery().ToList();
            }

            if (this.ScannerPort != null)
            {
                // changing the main attributes
                ChangeMonitor.Instance.SetChange(context, this.ScannerPort, ChangeStatus.Update);
            }
        }

        /// <summary>
        /// Goes through SetStatus so that the port connection status and the channel cache follow
        /// the move to Current.
        /// </summary>
        public void MakeCurrent(WebEntities context)
        {
            this.SetStatus(WoStatus.Current);
        }

        /// <summary>
        /// Looks up a display name under "WorkOrder_" plus the class name, for example
        /// "WorkOrder_WorkOrderBB_PanelPanel". When the lookup returns null, the raw class name is
        /// used instead.
        /// </summary>
        public string GetWoTypeName()
        {
            string name = Helper.GetStringName("WorkOrder_" + GetType().Name);

            if (name == null)
            {
                name = GetType().Name;
            }

            return name;
        }

        /// <summary>
        /// Builds a trap text of the form "&lt;work order category&gt;: &lt;end A&gt; , &lt;end
        /// B&gt;", loading on demand whatever each order type needs for its two ends. The switch is
        /// on the class name, so an unlisted type produces only the category prefix.
        /// </summary>
        public string GetWoTrapDetails()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(Helper.GetEnumValueName(AlarmsCategory.WorkOrder) + ": ");

            if (this.PortConnectionReference.EntityKey != null && this.PortConnection == null)
            {
                this.PortConnectionReference.CreateSourceQuery().Include("Port1").Include("Port2").ToList();
            }

            // LoadParent is called on both ports, so any connection loaded here must have both
            // Port1 and Port2 present.
            if (this.PortConnection != null)
            {
                this.PortConnection.Port1.LoadParent();
                this.PortConnection.Port2.LoadParent();
            }

            switch (this.GetType().Name)
            {
                // Outlet first, then device. The separator is always appended, so a missing port
                // leaves an empty side, for example "…: , <device text>".
                case "WorkOrderFF_OutletDevice":
                    WorkOrderFF_OutletDevice wo_FF_OutDev = (WorkOrderFF_OutletDevice)this;

                    DevicePort dPort = wo_FF_OutDev.GetDevicePort();
                    if (dPort != null)
                    {
                        dPort.LocationReference.Load();
                    }

                    OutletPort oPort = wo_FF_OutDev.GetOutletPort();
                    if (oPort != null)
                    {
                        oPort.LocationReference.Load();
                    }

                    if (oPort != null)
                    {
                        sb.Append(oPort.GetWoTrapDetails(includePortInfo: true));
                    }
                    sb.Append(" , ");
                    if (dPort != null)
                    {
                        sb.Append(dPort.GetWoTrapDetails(includePortInfo: true));
                    }
                    break;
                // Panel first, then outlet. The panel port's text is built with a plain false
                // argument, while the outlet and the other cases pass includePortInfo: true.
                case "WorkOrderBB_PanelOutlet":
                    WorkOrderBB_PanelOutlet woBBPanelOutlet = (WorkOrderBB_PanelOutlet)this;

                    BasePanelPort basePanelPort = woBBPanelOutlet.GetPanelPort();
                    if (basePanelPort != null)
                    {
                        basePanelPort.RackEquipmentReference.Load();
                    }

                    OutletPort outletPort = woBBPanelOutlet.GetOutletPort();
                    if (outletPort != null)
                    {
                        outletPort.LocationReference.Load();
                    }

                    if (basePanelPort != null)
                    {
                        sb.Append(basePanelPort.GetWoTrapDetails(false));
                    }

                    sb.Append(" , ");

                    if (outletPort != null)
                    {
                        sb.Append(outletPort.GetWoTrapDetails(includePortInfo: true));
                    }
                    break;
                // The scanner port is fetched together with its BasePanel when only the key is
                // known. If the panel is still missing, it is fetched on its own. Either side
                // falls back to a translated "unknown" text.
                case "ScannerPortPanelWorkOrder":
                    if (this.ScannerPortReference.EntityKey != null && this.ScannerPort == null)
                    {
                        this.ScannerPortReference.CreateSourceQuery().Include("BasePanel").ToList();
                    }

                    if (this.ScannerPort != null && this.ScannerPort.BasePanel == null)
                    {
                        this.ScannerPort.BasePanelReference.CreateSourceQuery().ToList();
                    }

                    if (this.ScannerPort != null)
                    {
                        sb.AppendFormat("{0} {1} ", Helper.GetEnumValueName(EquipPortType.ScannerPort), this.ScannerPort.PortNum);
                    }
                    else
                    {
                        sb.Append(TranslationManager.GetTrap("Trap_UnknownScannerPort"));
                    }

                    sb.Append(" , ");

                    if (this.ScannerPort != null && this.ScannerPort.BasePanel != null)
                    {
                        // PanelType and EquipType are stored as ints and cast to their enums here
                        // only so that a display name can be looked up.
                        sb.AppendFormat("{0} {1} '{2}'", Helper.GetEnumValueName((ScannerPortType)this.ScannerPort.BasePanel.PanelType), Helper.GetEnumValueName((EquipmentType)this.ScannerPort.BasePanel.EquipType), this.ScannerPort.BasePanel.EquipName);
                    }
                    else
                    {
                        sb.Append(TranslationManager.GetTrap("Trap_UnknownPanel"));
                    }
                    break;
                // PP port first, then CC port. Nothing is appended, not even the separator, unless
                // both ports exist. A port without a smart panel shows its number and type through
                // the Trap_PC_UknownPort format.
                case "WorkOrderFF_SmartPatchCord":
                    WorkOrderFF_SmartPatchCord woFFSC   = (WorkOrderFF_SmartPatchCord)this;

                    SmartPanelPort ccPortSWorkOrder     = woFFSC.GetCCPort();
                    SmartPanelPort ppPortSWorkOrder     = woFFSC.GetPPPort();

                    if (ppPortSWorkOrder != null && ccPortSWorkOrder != null)
                    {
                        WebEntities.LoadReference(ppPortSWorkOrder.RackEquipmentReference);
                        WebEntities.LoadReference(ccPortSWorkOrder.RackEquipmentReference);

                        if (ppPortSWorkOrder.GetSmartPanel() != null)
                        {
                            sb.Append(ppPortSWorkOrder.GetWoTrapDetails(includePortInfo: true));
                        }
                        else
                        {
                            sb.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"), ppPortSWorkOrder.PortNum, Helper.GetEnumValueName(ScannerPortType.PP));
                        }

                        sb.Append(" , ");

                        if (ccPortSWorkOrder.GetSmartPanel() != null)
                        {
                            sb.Append(ccPortSWorkOrder.GetWoTrapDetails(includePortInfo: true));
                        }
                        else
                        {
                            sb.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"), ccPortSWorkOrder.PortNum, Helper.GetEnumValueName(ScannerPortType.CC));
                        }
                    }
                    break;
                // Same layout as the smart patch cord case. Here a port counts as known when its
                // RackEquipment loads, rather than when it has a smart panel.
                case "WorkOrderFF_PanelPanel":
                    WorkOrderFF_PanelPanel woFFPP   = (WorkOrderFF_PanelPanel)this;

                    BasePanelPort ccPanelPortFF     = woFFPP.GetCCPort();
                    BasePanelPort ppPanelPortFF     = woFFPP.GetPPPort();

                    if (ppPanelPortFF != null && ccPanelPortFF != null)
                    {
                        WebEntities.LoadReference(ppPanelPortFF.RackEquipmentReference);
                        WebEntities.LoadReference(ccPanelPortFF.RackEquipmentReference);

                        if (ppPanelPortFF.RackEquipment != null)
                        {
                            sb.Append(ppPanelPortFF.GetWoTrapDetails(includePortInfo: true));
                        }
                        else
                        {
                            sb.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"), ppPanelPortFF.PortNum, Helper.GetEnumValueName(ScannerPortType.PP));
                        }

                        sb.Append(" , ");

                        if (ccPanelPortFF.RackEquipment != null)
                        {
                            sb.Append(ccPanelPortFF.GetWoTrapDetails(includePortInfo: true));
                        }
                        else
                        {
                            sb.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"), ccPanelPortFF.PortNum, Helper.GetEnumValueName(ScannerPortType.CC));
                        }
                    }
                    break;
                // The end device comes first and the panel second, which is the reverse of
                // WorkOrderFF_EndDevicePanel. Each side has separate fallbacks for a missing port
                // and for a port without rack equipment.
                case "WorkOrderFB_EndDevicePanel":
                    WorkOrderFB_EndDevicePanel woFBED   = (WorkOrderFB_EndDevicePanel)this;

                    BasePanelPort panelPortFB           = woFBED.GetPanelPort();

                    RackEndDevicePort endDevicePortFB   = woFBED.GetEndDevicePort();

                    if (panelPortFB != null)
                    {
                        WebEntities.LoadReference(panelPortFB.RackEquipmentReference);
                    }
                    if (endDevicePortFB != null)
                    {
                        WebEntities.LoadReference(endDevicePortFB.RackEquipmentReference);
                    }

                    if (endDevicePortFB != null)
                    {
                        if (endDevicePortFB.RackEquipment != null)
                        {
                            sb.Append(endDevicePortFB.GetWoTrapDetails(includePortInfo: true));
                        }
                        else
                        {
                            sb.AppendFormat(TranslationManager.GetTrap("Trap_UnknownSwitch"), endDevicePortFB.PortNum);
                        }
                    }
                    else
                    {
                        sb.Append(TranslationManager.GetTrap("Trap_UnknownSwitchPort"));
                    }

                    sb.Append(" , ");

                    if (panelPortFB != null)
                    {
                        if (panelPortFB.RackEquipment != null)
                        {
                            sb.Append(panelPortFB.GetWoTrapDetails(includePortInfo: true));
                        }
                        else
                        {
                            sb.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"), panelPortFB.PortNum, Helper.GetEnumValueName(ScannerPortType.CC));
                        }
                    }
                    else
                    {
                        sb.Append(TranslationManager.GetTrap("Trap_UnknownPanelPort"));
                    }
                    break;
                // Panel first, then end device, each with its own unknown-panel or unknown-server
                // fallback.
                case "WorkOrderFF_EndDevicePanel":
                    WorkOrderFF_EndDevicePanel woFFED    = (WorkOrderFF_EndDevicePanel)this;

                    BasePanelPort panelPortFF           = woFFED.GetPanelPort();
                    RackEndDevicePort endDevicePortFF   = woFFED.GetEndDevicePort();

                    if (panelPortFF != null)
                    {
                        WebEntities.LoadReference(panelPortFF.RackEquipmentReference);
                    }
                    if (endDevicePortFF != null)
                    {
                        WebEntities.LoadReference(endDevicePortFF.RackEquipmentReference);
                    }

                    if (panelPortFF != null)
                    {
                        if (panelPortFF.RackEquipment != null)
                        {
                            sb.Append(panelPortFF.GetWoTrapDetails(includePortInfo: true));
                        }
                        else
                        {
                            sb.AppendFormat(TranslationManager.GetTrap("Trap_UnknownPanel"), panelPortFF.PortNum);
                        }
                    }
                    else
                    {
                        sb.Append(TranslationManager.GetTrap("Trap_UnknownPanelPort"));
                    }

                    sb.Append(" , ");

                    if (endDevicePortFF != null)
                    {
                        if (endDevicePortFF.RackEquipment != null)
                        {
                            sb.Append(endDevicePortFF.GetWoTrapDetails(includePortInfo: true));
                        }
                        else
                        {
                            sb.AppendFormat(TranslationManager.GetTrap("Trap_UnknownServer"), endDevicePortFF.PortNum);
                        }
                    }
                    else
                    {
                        sb.Append(TranslationManager.GetTrap("Trap_UnknownServerPort"));
                    }

                    break;
                // Port 2 is described before port 1. The loop adds nothing between entries, so the
                // two texts are appended one straight after the other.
                case "WorkOrderBB_PanelPanel":
                    WorkOrderBB_PanelPanel woBBPP = (WorkOrderBB_PanelPanel)this;

                    List<BasePanelPort> panelPorts = new List<BasePanelPort>();
                    panelPorts.Add(woBBPP.GetPanelPort2());
                    panelPorts.Add(woBBPP.GetPanelPort1());

                    foreach (BasePanelPort bPort in panelPorts)
                    {
                        if (bPort != null)
                        {
                            bPort.RackEquipmentReference.Load();

                            if (bPort.RackEquipment != null)
                            {
                                sb.Append(bPort.GetWoTrapDetails(includePortInfo: true));
                            }
                            else if (bPort is SmartPanelPort)
                            {
                                // For a smart panel port with no rack equipment, the label comes
                                // from the panel's own PanelType. A plain panel port just gets the
                                // unknown-panel text with its number.
                                sb.AppendFormat(TranslationManager.GetTrap("Trap_PC_UknownPort"), bPort.PortNum, Helper.GetEnumValueName((ScannerPortType)bPort.GetPanel().PanelType));
                            }
                            else
                            {
                                sb.AppendFormat(TranslationManager.GetTrap("Trap_UnknownPanel"), bPort.PortNum);
                            }
                        }
                        else
                        {
                            sb.Append(TranslationManager.GetTrap("Trap_UnknownPanelPort"));
                        }
                    }
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the new status and returns whether the value actually changed. For orders other
        /// than scanner-port-panel ones, it also moves the PortConnection status to match, using
        /// the order's direction and whether both port sides are Close. When the connection status
        /// changes, it reloads the ports and refreshes their cached channels. PortConnection must
        /// be loaded before the call.
        /// </summary>
        public bool SetStatus(WoStatus newStatus)
        {
            bool changed = this.Status != (int)newStatus;

            // The status is assigned even when unchanged, so change reporting runs on every call.
            this.Status = (int)newStatus;

            // scanner panel wo
            if (this is ScannerPortPanelWorkOrder)
            {
                // These orders use ScannerPort rather than PortConnection, so there is no
                // connection status to keep in step.
                return changed;
            }

            bool portsDisconnected = false;

            // Captured before the switch so that the end of the method can tell whether the
            // connection status changed.
            int oldPortConnectionStatus = this.PortConnection.Status;

            // ports disconnected from each other
            if (this.PortConnection.Port1Side == (int)Port.Side.Close && this.PortConnection.Port2Side == (int)Port.Side.Close)
            {
                portsDisconnected = true;
            }

            switch ((WoStatus)this.Status)
            {
                // A Prospective order marks the connection as waiting only when both sides are
                // Close: AttachedWO for a connect order, DetachedWO otherwise. If the ports are
                // not both Close, the status is left as it is.
                case WoStatus.Prospective:
                    if (portsDisconnected)
                    {
                        this.PortConnection.Status = (this.IsConnect == true ? (int)PortConnection.ConnectionStatus.AttachedWO : (int)PortConnection.ConnectionStatus.DetachedWO);
                    }
                    break;
                // Once Current, a connection whose sides are not both Close shows the final state
                // the order aims at, Attached or Detached.
                case WoStatus.Current:
                    if (!portsDisconnected)
                    {
                        this.PortConnection.Status = (this.IsConnect == true ? (int)PortConnection.ConnectionStatus.Attached : (int)PortConnection.ConnectionStatus.Detached);
                    }
                    break;
                // Done forces the final state unless the connection is already Attached or
                // Detached. For example, a connect order on a connection in AttachedWO moves it to
                // Attached.
                case WoStatus.Done:
                    if (this.PortConnection.Status != (int)PortConnection.ConnectionStatus.Attached && this.PortConnection.Status != (int)PortConnection.ConnectionStatus.Detached)
                    {
                        this.PortConnection.Status  = (this.IsConnect == true ? (int)PortConnection.ConnectionStatus.Attached : (int)PortConnection.ConnectionStatus.Detached);
                    }
                    break;
                // Cancelling resolves a waiting status. If both sides are still Close, the
                // connection goes to the opposite of the order's aim: a connect order leaves it
                // Detached. Otherwise it goes to the aim, so a connect order leaves it Attached. A
                // connection already Attached or Detached is untouched.
                case WoStatus.Cancelled:
                    if (this.PortConnection.Status != (int)PortConnection.ConnectionStatus.Attached && this.PortConnection.Status != (int)PortConnection.ConnectionStatus.Detached)
                    {
                        if (portsDisconnected)
                        {
                            this.PortConnection.Status = (this.IsConnect == true ? (int)PortConnection.ConnectionStatus.Detached : (int)PortConnection.ConnectionStatus.Attached);
                        }
                        else
                        {
                            this.PortConnection.Status = (this.IsConnect == true ? (int)PortConnection.ConnectionStatus.Attached : (int)PortConnection.ConnectionStatus.Detached);
                        }
                    }
                    break;
            }

            // Recomputed on every status change, so leaving PastDue always clears the past-due
            // flag.
            this.PortConnection.IsWoPastDue = (this.Status == (int)WoStatus.PastDue);

            // Only a change in connection status triggers the reload and cache refresh; a change
            // to IsWoPastDue alone does not. Both ports are loaded first so that they can be
            // passed to UpdateCachedChannels.
            if (oldPortConnectionStatus != this.PortConnection.Status)
            {
                this.PortConnection.LoadPorts();
                ChannelManager.Instance.UpdateCachedChannels(new List<Port>() { this.PortConnection.Port1, this.PortConnection.Port2 });
            }

            return changed;
        }
    }
}
