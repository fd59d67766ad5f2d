/*
 * Maps one alarm row as an Entity Framework entity. Scalar columns use change-tracking setters,
 * and each navigation property (location, port, connection, rack equipment, scanner, scanner port,
 * user, work order) is paired with its EntityReference. UserID and ScannerHwId read foreign keys
 * from those references' entity keys, so the related entity need not be loaded. Two methods build
 * trap detail text from the status, the category and whatever related objects are attached.
 * BuildFilter turns the category and related objects into a TrapClientFilter, loading references
 * through the alarm's context as it goes, and logs any failure instead of throwing.
 */
namespace ServerLogic.Models {
    using System;
    using System.Linq;
    using System.Data.Objects.DataClasses;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using System.ComponentModel;
    using CommonServersLib;
    using CommonServersLib.Translations;

    /// <summary>
    /// IsReference = true makes the data contract serializer keep object identity, so an alarm
    /// reached through several related entities is written once and referred to elsewhere rather
    /// than duplicated.
    /// </summary>
    [Serializable()]
    [DataContract(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "Alarm")]
    public class Alarm : EntityObject {
        
        /// <summary>
        /// Only the three non-nullable scalar columns are set here; nullable columns and every
        /// relationship stay unset, and the parameterless constructor still stamps Timestamp.
        /// </summary>
        public static Alarm CreateAlarm(int alarmID, System.DateTime date, int status) {
            Alarm alarm = new Alarm();
            alarm.AlarmID = alarmID;
            alarm.Date = date;
            alarm.Status = status;
            return alarm;
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int AlarmID {
            get {
                return _AlarmID;
            }
            set {
                // The setter returns early when the value is unchanged, so assigning the same key
                // raises no notifications; every other scalar setter below reports a change on
                // each assignment, even of an equal value.
                if (_AlarmID != value) {
                    // ReportPropertyChanging must run before the field is written and
                    // ReportPropertyChanged after it, so the context's change tracker brackets the
                    // assignment; each scalar setter keeps this order.
                    this.ReportPropertyChanging("AlarmID");
                    this._AlarmID = StructuralObject.SetValidValue(value, "AlarmID");
                    this.ReportPropertyChanged("AlarmID");
                }
            }
        }
        private int _AlarmID;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public System.DateTime Date {
            get {
                return _Date;
            }
            set {
                this.ReportPropertyChanging("Date");
                this._Date = StructuralObject.SetValidValue(value, "Date");
                this.ReportPropertyChanged("Date");
            }
        }
        private System.DateTime _Date;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string Details {
            get {
                return _Details;
            }
            set {
                this.ReportPropertyChanging("Details");
                // The true argument lets SetValidValue accept null for this string, matching
                // IsNullable=true on the attribute; Message, ResourceID and Parameters are handled
                // the same way.
                this._Details = StructuralObject.SetValidValue(value, true, "Details");
                this.ReportPropertyChanged("Details");
            }
        }
        private string _Details;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<System.DateTime> CompletionDate {
            get {
                return _CompletionDate;
            }
            set {
                this.ReportPropertyChanging("CompletionDate");
                this._CompletionDate = StructuralObject.SetValidValue(value, "CompletionDate");
                this.ReportPropertyChanged("CompletionDate");
            }
        }
        private Nullable<System.DateTime> _CompletionDate;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int Status {
            get {
                return _Status;
            }
            set {
                this.ReportPropertyChanging("Status");
                this._Status = StructuralObject.SetValidValue(value, "Status");
                this.ReportPropertyChanged("Status");
            }
        }
        private int _Status;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string Message {
            get {
                return _Message;
            }
            set {
                this.ReportPropertyChanging("Message");
                this._Message = StructuralObject.SetValidValue(value, true, "Message");
                this.ReportPropertyChanged("Message");
            }
        }
        private string _Message;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> CategoryID {
            get {
                return _CategoryID;
            }
            set {
                this.ReportPropertyChanging("CategoryID");
                this._CategoryID = StructuralObject.SetValidValue(value, "CategoryID");
                this.ReportPropertyChanged("CategoryID");
            }
        }
        private Nullable<int> _CategoryID;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string ResourceID {
            get {
                return _ResourceID;
            }
            set {
                this.ReportPropertyChanging("ResourceID");
                this._ResourceID = StructuralObject.SetValidValue(value, true, "ResourceID");
                this.ReportPropertyChanged("ResourceID");
            }
        }
        private string _ResourceID;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public string Parameters {
            get {
                return _Parameters;
            }
            set {
                this.ReportPropertyChanging("Parameters");
                this._Parameters = StructuralObject.SetValidValue(value, true, "Parameters");
                this.ReportPropertyChanged("Parameters");
            }
        }
        private string _Parameters;

        /// <summary>
        /// XmlIgnore and SoapIgnore keep the related object out of XML and SOAP serialization,
        /// while DataMember keeps it in the data contract; each navigation property below follows
        /// the same pattern.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_Location", "Location")]
        public Location Location {
            // The getter does not call Load; Value is whatever Location the FK_Alarm_Location
            // reference currently holds, and is null when none is attached.
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_Alarm_Location", "Location").Value;
            }
            // Assigning goes through the same reference that LocationReference returns, so its
            // EntityKey follows the new value; assigning null clears the relationship.
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_Alarm_Location", "Location").Value = value;
            }
        }

        /// <summary>
        /// Prevent scaffolding from generating all memebers.
        /// Will stop the visibility/usage.
        /// </summary>        
        [DataMember()]
        [BrowsableAttribute(false)]
        public EntityReference<Location> LocationReference {
            // Returns the reference object itself, whose EntityKey, IsLoaded, Load and
            // CreateSourceQuery let callers inspect or fetch the Location without touching Value.
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_Alarm_Location", "Location");
            }
            set {
                // A null value is ignored; a non-null reference is attached with
                // InitializeRelatedReference, as happens when a serialized reference is set back
                // onto the entity.
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Location>("ServerLogic.FK_Alarm_Location", "Location", value);
                }
            }
        }

        /// <summary>
        /// Depending on the category, callers treat this Port as a ContactPanelPort,
        /// SmartPanelPort, PassivePort or BasePanelPort.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_Port", "Port")]
        public Port Port {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Port>("ServerLogic.FK_Alarm_Port", "Port").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Port>("ServerLogic.FK_Alarm_Port", "Port").Value = value;
            }
        }

        /// <summary>
        /// Prevent scaffolding from generating all memebers.
        /// Will stop the visibility/usage.
        /// </summary>        
        [DataMember()]
        [BrowsableAttribute(false)]
        public EntityReference<Port> PortReference {
            // Used by BuildFilter to check IsLoaded and to query the port with its RackEquipment.
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Port>("ServerLogic.FK_Alarm_Port", "Port");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Port>("ServerLogic.FK_Alarm_Port", "Port", value);
                }
            }
        }

        /// <summary>
        /// The connection may be a PatchCord, whose own IsConnected overrides the status test in
        /// BuildFilter.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_PortConnection", "PortConnection")]
        public PortConnection PortConnection {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PortConnection>("ServerLogic.FK_Alarm_PortConnection", "PortConnection").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PortConnection>("ServerLogic.FK_Alarm_PortConnection", "PortConnection").Value = value;
            }
        }

        /// <summary>
        /// Prevent scaffolding from generating all memebers.
        /// Will stop the visibility/usage.
        /// </summary>        
        [DataMember()]
        [BrowsableAttribute(false)]
        public EntityReference<PortConnection> PortConnectionReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PortConnection>("ServerLogic.FK_Alarm_PortConnection", "PortConnection");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PortConnection>("ServerLogic.FK_Alarm_PortConnection", "PortConnection", value);
                }
            }
        }

        /// <summary>
        /// In the Discovery category, GetAlarmObjectTrapDetails casts this straight to Switch.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_RackEquipment", "RackEquipment")]
        public RackEquipment RackEquipment {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RackEquipment>("ServerLogic.FK_Alarm_RackEquipment", "RackEquipment").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RackEquipment>("ServerLogic.FK_Alarm_RackEquipment", "RackEquipment").Value = value;
            }
        }

        /// <summary>
        /// Prevent scaffolding from generating all memebers.
        /// Will stop the visibility/usage.
        /// </summary>        
        [DataMember()]
        [BrowsableAttribute(false)]
        public EntityReference<RackEquipment> RackEquipmentReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RackEquipment>("ServerLogic.FK_Alarm_RackEquipment", "RackEquipment");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<RackEquipment>("ServerLogic.FK_Alarm_RackEquipment", "RackEquipment", value);
                }
            }
        }

        /// <summary>
        /// BuildFilter takes the hardware ID from the scanner's ScannerLicense, while ScannerHwId
        /// reads ScannerHWID on the scanner fetched through RackEquipmentManager.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_Scanner", "Scanner")]
        public Scanner Scanner {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_Alarm_Scanner", "Scanner").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_Alarm_Scanner", "Scanner").Value = value;
            }
        }

        /// <summary>
        /// Prevent scaffolding from generating all memebers.
        /// Will stop the visibility/usage.
        /// </summary>        
        [DataMember()]
        [BrowsableAttribute(false)]
        public EntityReference<Scanner> ScannerReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_Alarm_Scanner", "Scanner");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Scanner>("ServerLogic.FK_Alarm_Scanner", "Scanner", value);
                }
            }
        }

        /// <summary>
        /// Used for the ScannerPort and SmartPanel categories.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_ScannerPort", "ScannerPort")]
        public ScannerPort ScannerPort {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_Alarm_ScannerPort", "ScannerPort").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_Alarm_ScannerPort", "ScannerPort").Value = value;
            }
        }

        /// <summary>
        /// Prevent scaffolding from generating all memebers.
        /// Will stop the visibility/usage.
        /// </summary>        
        [DataMember()]
        [BrowsableAttribute(false)]
        public EntityReference<ScannerPort> ScannerPortReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_Alarm_ScannerPort", "ScannerPort");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ScannerPort>("ServerLogic.FK_Alarm_ScannerPort", "ScannerPort", value);
                }
            }
        }

        /// <summary>
        /// Supplies the names appended by GetAlarmTrapDetails and the fallback for UserID.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_User", "User")]
        public User User {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ServerLogic.FK_Alarm_User", "User").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ServerLogic.FK_Alarm_User", "User").Value = value;
            }
        }

        /// <summary>
        /// Prevent scaffolding from generating all memebers.
        /// Will stop the visibility/usage.
        /// </summary>        
        [DataMember()]
        [BrowsableAttribute(false)]
        public EntityReference<User> UserReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<User>("ServerLogic.FK_Alarm_User", "User");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<User>("ServerLogic.FK_Alarm_User", "User", value);
                }
            }
        }
        
        /// <summary>
        /// Used for the WorkOrder category, whose status becomes a work-order status filter.
        /// </summary>
        [XmlIgnore()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_WorkOrder", "WorkOrder")]
        public WorkOrder WorkOrder {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<WorkOrder>("ServerLogic.FK_Alarm_WorkOrder", "WorkOrder").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<WorkOrder>("ServerLogic.FK_Alarm_WorkOrder", "WorkOrder").Value = value;
            }
        }

        /// <summary>
        /// Prevent scaffolding from generating all memebers.
        /// Will stop the visibility/usage.
        /// </summary>        
        [DataMember()]
        [BrowsableAttribute(false)]
        public EntityReference<WorkOrder> WorkOrderReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<WorkOrder>("ServerLogic.FK_Alarm_WorkOrder", "WorkOrder");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<WorkOrder>("ServerLogic.FK_Alarm_WorkOrder", "WorkOrder", value);
                }
            }
        }

        public Alarm() {
            // Every instance built with new, including through CreateAlarm, starts with the
            // current time converted to UTC.
            m_timestamp = System.DateTime.Now.ToUniversalTime();
        }

        #region Properties
        [DataMember()]        
        public Nullable<int> UserID {
            get {
                // When the reference carries a key, the ID comes from its first key value without
                // loading User; a key value of 42 becomes the string "42" and then the integer 42.
                if ((UserReference.EntityKey != null)) { 
                    return int.Parse(UserReference.EntityKey.EntityKeyValues[0].Value.ToString());
                }

                // With no key, it falls back to an attached User's UserID, otherwise null.
                return User == null ? null : (Nullable<int>)User.UserID;
            }
        }

        [DataMember()]
        public Nullable<int> ScannerHwId {
            get {
                // The scanner's ID is taken from the reference key, as in UserID, but the scanner
                // must also be known to ScannerManager.
                if ((ScannerReference.EntityKey != null)) {
                    // If ScannerManager has no scanner with that ID, the result is null rather
                    // than a hardware ID.
                    if (ScannerManager.Instance.GetScanner(int.Parse(ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString())) == null) {
                        return null;
                    }

                    // The key is parsed again, the equipment is fetched from RackEquipmentManager
                    // with false as the second argument, converted with as to Scanner, and its
                    // ScannerHWID returned.
                    return (RackEquipmentManager.GetEquipment(int.Parse(ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString()), false) as Scanner).ScannerHWID;
                }

                // Without a key it uses an attached Scanner's ScannerHWID, or null when none is
                // attached.
                return Scanner == null ? null : (Nullable<int>)Scanner.ScannerHWID;
            }
        }

        /// <summary>
        /// Timestamp has no EDM or DataMember attribute, so it is neither stored in the database
        /// nor written by the data contract serializer.
        /// </summary>
        DateTime m_timestamp;
        public DateTime Timestamp {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }
        #endregion

        /// <summary>
        /// Runs against the given context's Alarms set and returns null when no alarm has that ID.
        /// </summary>
        public static Alarm GetAlarm(int id, WebEntities context) {
            return context.Alarms.FirstOrDefault(a => a.AlarmID == id);
        }

        public string GetAlarmTrapDetails() {
            // Starts from the name of the AlarmStatus member whose value equals Status, as
            // produced by Helper.GetEnumValueName.
            string details = Helper.GetEnumValueName((AlarmStatus)this.Status);

            // The completion date is appended after a space using DateTime's default
            // current-culture format, giving text like the status name, a space and the date, then
            // ", First Last" when a user is attached.
            if ((CompletionDate != null)) {
                details += " " + CompletionDate.Value;
            }

            // Uses only an attached User; nothing here loads it, so an unloaded user leaves the
            // names out.
            if ((User != null)) { 
                details += ", " + User.FirstName + " " + User.LastName;
            }

            return details;
        }

        public string GetAlarmObjectTrapDetails() {
            // Stays empty for categories not listed below or when the needed related object is not
            // attached.
            var details = string.Empty;

            switch ((AlarmsCategory)CategoryID.Value) {
                case AlarmsCategory.Scanner:
                    if ((Scanner != null)) {
                        details = Scanner.GetScannerTrapDetails();
                    }

                    break;

                // SmartPanel and ScannerPort alarms both describe the attached ScannerPort.
                case AlarmsCategory.SmartPanel:
                case AlarmsCategory.ScannerPort:
                    if ((ScannerPort != null)) {
                        details = ScannerPort.GetScannerPortTrapDetails();
                    }

                    break;

                case AlarmsCategory.PatchCord:
                    // A port connection is preferred; only without one does a BasePanelPort supply
                    // patch-cord details.
                    if ((PortConnection != null)) {
                        details = PortConnection.GetPcTrapDetails();
                    } else if (Port != null && Port is BasePanelPort) {
                        details = ((BasePanelPort)Port).GetPcTrapDetails();
                    }

                    break;

                case AlarmsCategory.WorkOrder:
                    if ((WorkOrder != null)) {
                        details = WorkOrder.GetWoTrapDetails();
                    }

                    break;

                case AlarmsCategory.SmartPanelPort: 
                    // Only a SmartPanelPort yields details; any other port type leaves the result
                    // empty.
                    if (Port != null && Port is SmartPanelPort) {
                        details = ((SmartPanelPort)Port).GetPanelPortTrapDetails();
                    }

                    break;

                case AlarmsCategory.Discovery:
                    if (RackEquipment != null) {
                        // Direct cast, so rack equipment that is not a Switch throws
                        // InvalidCastException here.
                        details = ((Switch)RackEquipment).GetSwitchTrapDetails();
                    } else if (Location != null) {
                        // Outlet is tested before Device; a location of any other type leaves the
                        // result empty.
                        if (Location is Outlet) {
                            details = ((Outlet)Location).GetOutletTrapDetails();
                        } else if (Location is Device) {
                            details = ((Device)Location).GetDeviceTrapDetails();
                        }
                    }

                    break;
            }

            return details;
        }

        /// <summary>
        /// Builds the trap filter in two stages: the scanner hardware ID, then category-specific
        /// trap types and criteria, loading only the references each category reads.
        /// </summary>
        public TrapClientFilter BuildFilter() {
            var filter = new TrapClientFilter();

            // The whole body is in one try, so an exception at any step, such as a null ResourceID
            // or a null IsConnected, stops building and returns the filter filled so far.
            try {
                // The scanner is loaded first so the scanner ID criterion applies whatever the
                // category.
                WebEntities.LoadReference(ScannerReference);
                if (Scanner != null) {
                    WebEntities.LoadReference(Scanner.ScannerLicenseReference);
                    // The hardware ID comes from the scanner's license, which must be loaded
                    // separately before it is read.
                    filter.ScannersIds.Add(Scanner.ScannerLicense.ScannerHWID);
                }

                // A category not listed adds no trap type, leaving only the scanner ID set above.
                switch ((AlarmsCategory)CategoryID.Value) {
                    case AlarmsCategory.Scanner:
                        filter.AddTrapType(Discovery.TrapType.Scanner);                        
                        break;

                    case AlarmsCategory.ScannerPort:
                    case AlarmsCategory.SmartPanel:
                        filter.AddTrapType(Discovery.TrapType.ScannerPort);

                        // The source query result is discarded; it runs to bring the port and its
                        // BasePanel into the context so the ScannerPort property can resolve them.
                        if (!ScannerPortReference.IsLoaded) {
                            ScannerPortReference.CreateSourceQuery().Include("BasePanel").FirstOrDefault();
                        }

                        if (ScannerPort != null) {
                            // IsConnected is nullable, and .Value throws when it has no value,
                            // ending the build in the catch below.
                            filter.ScannerPortFilter.SetConnectType(ScannerPort.IsConnected.Value);
                            // For example, a ResourceID containing "Copper" sets copper hardware,
                            // while one without it sets fiber optics.
                            filter.ScannerPortFilter.SetHwType(ResourceID.Contains("Copper") ? PanelHWType.Copper : PanelHWType.FiberOptics);
                            // The port's Type goes through byte on its way to ScannerPortType.
                            filter.ScannerPortFilter.SetPanelType((ScannerPortType)(byte)ScannerPort.Type);
                        }

                        break;

                    case AlarmsCategory.ContactPort:
                        // Contact ports map to the PanelPort trap type with the ContactPort
                        // subtype.
                        filter.AddTrapType(Discovery.TrapType.PanelPort);
                        filter.PanelPortFilter.SetPanelPortType(FilterPanelPort.ContactPort);

                        if (!PortReference.IsLoaded) {
                            PortReference.CreateSourceQuery().Include("RackEquipment").FirstOrDefault();
                        }

                        // All further criteria need the port to be a ContactPanelPort; any other
                        // port adds only the trap type and subtype.
                        var contactPort = Port as ContactPanelPort;
                        if (contactPort != null) {
                            var isConnected = contactPort != null ? ((IScannedPort)contactPort).IsConnected.Value : false;

                            filter.PanelPortFilter.SetConnectType(isConnected);
                            filter.PanelPortFilter.SetHwType(ResourceID.Contains("Copper") ? PanelHWType.Copper : PanelHWType.FiberOptics);

                            // The panel type is set only when the port resolves its contact panel.
                            if (contactPort.GetContactPanel() != null) {
                                var type = (ScannerPortType)(byte)contactPort.GetContactPanel().PanelType;
                                filter.PanelPortFilter.SetPanelType(type);
                            }

                            // With an attached smart port and "StatePort" in ResourceID, its
                            // channel state is added as an OutletServerStatus name and the Outlet
                            // trap type is added, so the filter holds both PanelPort and Outlet.
                            var smartPort = contactPort.GetAttachedSmartPort();
                            if (smartPort != null && ResourceID.Contains("StatePort")) {
                                filter.ChannelStatuses.Add(((OutletServerStatus)smartPort.ChannelState).ToString());
                                filter.AddTrapType(Discovery.TrapType.Outlet);
                            }
                        }

                        break;

                    case AlarmsCategory.PatchCord:
                        filter.AddTrapType(Discovery.TrapType.PatchCord);
                        // The hardware type is set from ResourceID before, and regardless of,
                        // whether a connection exists.
                        filter.PatchCordFilter.SetHwType(ResourceID.Contains("Copper") ? PanelHWType.Copper : PanelHWType.FiberOptics);

                        var isConnected1 = false;

                        // With no key on the connection reference, the connect type is never set
                        // on the patch-cord filter.
                        if ((PortConnectionReference.EntityKey != null)) {
                            if (PortConnection == null) {
                                // Runs the source query only when PortConnection is not yet
                                // attached, to bring the connection into the context.
                                PortConnectionReference.CreateSourceQuery().FirstOrDefault();
                            }

                            // Counts as connected when the status is Attached or AttachedWO.
                            isConnected1 = PortConnection.Status == (int)PortConnection.ConnectionStatus.Attached ||
                                           PortConnection.Status == (int)PortConnection.ConnectionStatus.AttachedWO;

                            // A PatchCord's own IsConnected replaces the status test; for example,
                            // status Attached with IsConnected false gives false.
                            if (PortConnection is PatchCord) {
                                isConnected1 = ((PatchCord)PortConnection).IsConnected;
                            }

                            filter.PatchCordFilter.SetConnectType(isConnected1);
                        }

                        break;

                    case AlarmsCategory.WorkOrder:
                        filter.AddTrapType(Discovery.TrapType.WorkOrder);

                        if (!WorkOrderReference.IsLoaded) {
                            // The work order is fetched together with its PortConnection and
                            // ScannerPort when not yet loaded.
                            WorkOrderReference.CreateSourceQuery().Include("PortConnection").Include("ScannerPort").FirstOrDefault();
                        }

                        if (WorkOrder != null) {
                            // The work order's status is added as a WoStatus, through a direct
                            // cast.
                            filter.WoStatuses.Add((WoStatus)WorkOrder.Status);
                        }

                        break;

                    case AlarmsCategory.SmartPanelPort:
                        filter.AddTrapType(Discovery.TrapType.PanelPort);
                        // Smart ports also use the PanelPort trap type, distinguished by the
                        // SmartPort subtype.
                        filter.PanelPortFilter.SetPanelPortType(FilterPanelPort.SmartPort);

                        if (!PortReference.IsLoaded) {
                            PortReference.CreateSourceQuery().Include("RackEquipment").FirstOrDefault();
                        }

                        if (Port != null && Port is SmartPanelPort) {
                            var smartPort = Port as SmartPanelPort;
                            // The connected state is read through IScannedPort when the port
                            // implements it, otherwise false.
                            var isConnected = smartPort is IScannedPort ? ((IScannedPort)smartPort).IsConnected.Value : false;

                            filter.PanelPortFilter.SetConnectType(isConnected);
                            filter.PanelPortFilter.SetHwType(ResourceID.Contains("Copper") ? PanelHWType.Copper : PanelHWType.FiberOptics);

                            if (smartPort.GetSmartPanel() != null) {
                                var type = (ScannerPortType)(byte)smartPort.GetSmartPanel().PanelType;
                                filter.PanelPortFilter.SetPanelType(type);
                            }

                            // Unlike contact and passive ports, the smart port's own ChannelState
                            // is used, with no attached-port lookup.
                            if (ResourceID.Contains("StatePort")) {
                                filter.ChannelStatuses.Add(((OutletServerStatus)smartPort.ChannelState).ToString());
                                filter.AddTrapType(Discovery.TrapType.Outlet);
                            }
                        }

                        break;

                    case AlarmsCategory.Discovery:
                        filter.AddTrapType(Discovery.TrapType.Discovery);

                        // Loads rack equipment when it has a key and is unloaded; otherwise the
                        // location is loaded when it has a key and is unloaded, so an already
                        // loaded rack still lets the location load.
                        if (RackEquipmentReference.EntityKey != null && !RackEquipmentReference.IsLoaded) {
                                RackEquipmentReference.Load();
                        } else if (LocationReference.EntityKey != null && !LocationReference.IsLoaded) {
                            LocationReference.Load();
                        }

                        break;

                    // Licensing, General and ActiveDirectory alarms add only their trap type.
                    case AlarmsCategory.Licensing:
                        filter.AddTrapType(Discovery.TrapType.Licensing);
                        break;

                    case AlarmsCategory.General:
                        filter.AddTrapType(Discovery.TrapType.General);
                        break;

                    case AlarmsCategory.ActiveDirectory:
                        filter.AddTrapType(Discovery.TrapType.ActiveDirectory);
                        break;

                    case AlarmsCategory.PassivePort:
                        filter.AddTrapType(Discovery.TrapType.PanelPort);
                        // Passive ports use the PanelPort trap type with the PassivePort subtype.
                        filter.PanelPortFilter.SetPanelPortType(FilterPanelPort.PassivePort);

                        if (!PortReference.IsLoaded) {
                            PortReference.CreateSourceQuery().Include("RackEquipment").FirstOrDefault();
                        }

                        var passivePort = Port as PassivePort;
                        if (passivePort != null) {
                            // Channel status, panel type and hardware type are set only when an
                            // attached smart port exists; the connect type is never set for
                            // passive ports.
                            var smartPort = ((PassivePort)Port).GetAttachedSmartPort();
                            if (smartPort != null) {
                                if (ResourceID.Contains("StatePort")) {
                                    filter.ChannelStatuses.Add(((OutletServerStatus)smartPort.ChannelState).ToString());
                                    filter.AddTrapType(Discovery.TrapType.Outlet);
                                }

                                if (passivePort.GetPassivePanel() != null) {
                                    var type = (ScannerPortType)(byte)passivePort.GetPassivePanel().PanelType;
                                    filter.PanelPortFilter.SetPanelType(type);
                                }

                                filter.PanelPortFilter.SetHwType(ResourceID.Contains("Copper") ? PanelHWType.Copper : PanelHWType.FiberOptics);
                            }
                        }

                        break;
                }
            } catch(Exception e) {
                // Logging depends on the debug flag from ConfigurationManager; the exception is
                // not rethrown.
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
            }

            return filter;
        }
    }
}
