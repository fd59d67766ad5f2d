/*
 * Entity Framework entity for one scanner port. It holds the scalar state the scanner reports
 * about the panel behind the port, plus links to its scanner, panel, work orders, temporary
 * reports and alarms. Besides lookups, it carries the attach and detach flow. AttachBasePanel
 * validates a panel against the port, registers a command with the license site, queues it through
 * ScannerManager, saves the link and may then activate the panel. The detach methods clear port
 * state, patch cords and work orders before DisattachPanelFromScanner sends the detach command and
 * drops the link. Some methods save a caller's WebEntities context while others open their own
 * WebEntityWrapper, so their changes are tracked by different contexts.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ComponentModel;
using CommonServersLib.Translations;
using System.Data;
using ServerLogic.SiteLicenseService;

namespace ServerLogic.Models
{
    /// <summary>
    /// Entity mapped to the ScannerPort entity type, keyed by ScannerPortID; IsReference on the
    /// data contract lets a serialized graph share one copy of an object reached more than once.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="ScannerPort")]
    public class ScannerPort : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new ScannerPort object.
        /// </summary>
        public static ScannerPort CreateScannerPort(int scannerPortID, int portNum, int type, int boxType)
        {
            // Only the four non-nullable columns are set; every nullable status field, such as
            // IsConnected or PanelHWID, starts as null, and no scanner or panel is linked.
            ScannerPort scannerPort = new ScannerPort();
            scannerPort.ScannerPortID = scannerPortID;
            scannerPort.PortNum = portNum;
            scannerPort.Type = type;
            scannerPort.BoxType = boxType;
            return scannerPort;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// Entity key. Unlike the other scalar setters, this one reports a change only when the
        /// value differs. The others report every assignment, even of an unchanged value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int ScannerPortID
        {
            get
            {
                return _ScannerPortID;
            }
            set
            {
                if (_ScannerPortID != value)
                {
                    ReportPropertyChanging("ScannerPortID");
                    _ScannerPortID = StructuralObject.SetValidValue(value, "ScannerPortID");
                    ReportPropertyChanged("ScannerPortID");
                }
            }
        }
        private int _ScannerPortID;
        private int _PortNum;
    
        /// <summary>
        /// AttachBasePanel and the scanner commands use this number directly, while CheckPanelID
        /// compares PortNum - 1 with the port field of PanelHWID, so numbering there starts at 1.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int PortNum
        {
            get
            {
                return _PortNum;
            }
            set
            {
                ReportPropertyChanging("PortNum");
                _PortNum = StructuralObject.SetValidValue(value, "PortNum");
                ReportPropertyChanged("PortNum");
            }
        }
        private int _Type;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int Type
        {
            get
            {
                return _Type;
            }
            set
            {
                ReportPropertyChanging("Type");
                _Type = StructuralObject.SetValidValue(value, "Type");
                ReportPropertyChanged("Type");
            }
        }
        private Nullable<bool> _IsActive;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<bool> IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                ReportPropertyChanging("IsActive");
                _IsActive = StructuralObject.SetValidValue(value, "IsActive");
                ReportPropertyChanged("IsActive");
            }
        }
        private Nullable<bool> _IsConnected;
    
        /// <summary>
        /// Three-valued: AttachBasePanel blocks only on an explicit false (real attachment) or an
        /// explicit true (work order), so null passes both checks.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<bool> IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                ReportPropertyChanging("IsConnected");
                _IsConnected = StructuralObject.SetValidValue(value, "IsConnected");
                ReportPropertyChanged("IsConnected");
            }
        }
        private Nullable<bool> _IsAttached;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<bool> IsAttached
        {
            get
            {
                return _IsAttached;
            }
            set
            {
                ReportPropertyChanging("IsAttached");
                _IsAttached = StructuralObject.SetValidValue(value, "IsAttached");
                ReportPropertyChanged("IsAttached");
            }
        }
        private Nullable<int> _PanelHWID;
    
        /// <summary>
        /// Packed value decoded by CheckPanelID: bits 0–17 a scanner hardware ID, bits 18–22 a
        /// zero-based port number, bit 23 the port type.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> PanelHWID
        {
            get
            {
                return _PanelHWID;
            }
            set
            {
                ReportPropertyChanging("PanelHWID");
                _PanelHWID = StructuralObject.SetValidValue(value, "PanelHWID");
                ReportPropertyChanged("PanelHWID");
            }
        }
        private Nullable<int> _PanelHW;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> PanelHW
        {
            get
            {
                return _PanelHW;
            }
            set
            {
                ReportPropertyChanging("PanelHW");
                _PanelHW = StructuralObject.SetValidValue(value, "PanelHW");
                ReportPropertyChanged("PanelHW");
            }
        }
        private Nullable<int> _PanelFW;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> PanelFW
        {
            get
            {
                return _PanelFW;
            }
            set
            {
                ReportPropertyChanging("PanelFW");
                _PanelFW = StructuralObject.SetValidValue(value, "PanelFW");
                ReportPropertyChanged("PanelFW");
            }
        }
        private Nullable<bool> _LedStatus;
    
        /// <summary>
        /// SendLedCommand reads this flag on sibling ports before it will turn on another LED of
        /// the same port type.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<bool> LedStatus
        {
            get
            {
                return _LedStatus;
            }
            set
            {
                ReportPropertyChanging("LedStatus");
                _LedStatus = StructuralObject.SetValidValue(value, "LedStatus");
                ReportPropertyChanged("LedStatus");
            }
        }
        private Nullable<int> _PanelVersion;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> PanelVersion
        {
            get
            {
                return _PanelVersion;
            }
            set
            {
                ReportPropertyChanging("PanelVersion");
                _PanelVersion = StructuralObject.SetValidValue(value, "PanelVersion");
                ReportPropertyChanged("PanelVersion");
            }
        }
        private Nullable<int> _PanelHWType;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> PanelHWType
        {
            get
            {
                return _PanelHWType;
            }
            set
            {
                ReportPropertyChanging("PanelHWType");
                _PanelHWType = StructuralObject.SetValidValue(value, "PanelHWType");
                ReportPropertyChanged("PanelHWType");
            }
        }
        private Nullable<int> _PanelNumOfPort;
    
        /// <summary>
        /// Port count reported for the panel; AttachBasePanel compares it with the panel's
        /// NumOfPorts unless attaching as a work order.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> PanelNumOfPort
        {
            get
            {
                return _PanelNumOfPort;
            }
            set
            {
                ReportPropertyChanging("PanelNumOfPort");
                _PanelNumOfPort = StructuralObject.SetValidValue(value, "PanelNumOfPort");
                ReportPropertyChanged("PanelNumOfPort");
            }
        }
        private int _BoxType;
    
        /// <summary>
        /// Selects the connector and cassette rules applied in VerifyScannerPortAndPanelMatching.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int BoxType
        {
            get
            {
                return _BoxType;
            }
            set
            {
                ReportPropertyChanging("BoxType");
                _BoxType = StructuralObject.SetValidValue(value, "BoxType");
                ReportPropertyChanged("BoxType");
            }
        }

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// Reads and writes go through the relationship manager; assigning null removes the link,
        /// which is how DisattachPanelFromScanner detaches the panel.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_ScannerPort_BasePanel", "BasePanel")]
        public BasePanel BasePanel
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BasePanel>("ServerLogic.FK_ScannerPort_BasePanel", "BasePanel").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BasePanel>("ServerLogic.FK_ScannerPort_BasePanel", "BasePanel").Value = value;
            }
        }

        /// <summary>
        /// The setter ignores null, so the reference object itself is never cleared; its EntityKey
        /// is what PanelID below reads without loading the panel.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<BasePanel> BasePanelReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<BasePanel>("ServerLogic.FK_ScannerPort_BasePanel", "BasePanel");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<BasePanel>("ServerLogic.FK_ScannerPort_BasePanel", "BasePanel", value);
                }
            }
        }
    
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_ScannerPort_Scanner", "Scanner")]
        public Scanner Scanner
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_ScannerPort_Scanner", "Scanner").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_ScannerPort_Scanner", "Scanner").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember()]
        public EntityReference<Scanner> ScannerReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_ScannerPort_Scanner", "Scanner");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Scanner>("ServerLogic.FK_ScannerPort_Scanner", "Scanner", value);
                }
            }
        }
    
        /// <summary>
        /// The getter always hands back the relationship manager's collection; the setter only
        /// initializes it when given a non-null collection.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_WorkOrder_ScannerPort", "WorkOrder")]
        public EntityCollection<WorkOrder> WorkOrders
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<WorkOrder>("ServerLogic.FK_WorkOrder_ScannerPort", "WorkOrder");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<WorkOrder>("ServerLogic.FK_WorkOrder_ScannerPort", "WorkOrder", value);
                }
            }
        }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern, so XML serializers and designers that honor
        /// it skip WorkOrders; the other ShouldSerialize methods here do the same for their
        /// properties.
        /// </summary>
        public bool ShouldSerializeWorkOrders() { return false; }
    
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_TempReport_ScannerPort", "TempReport")]
        public EntityCollection<TempReport> TempReports
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<TempReport>("ServerLogic.FK_TempReport_ScannerPort", "TempReport");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<TempReport>("ServerLogic.FK_TempReport_ScannerPort", "TempReport", value);
                }
            }
        }

        public bool ShouldSerializeTempReports() { return false; }
    
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_ScannerPort", "Alarm")]
        public EntityCollection<Alarm> Alarms
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Alarm>("ServerLogic.FK_Alarm_ScannerPort", "Alarm");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Alarm>("ServerLogic.FK_Alarm_ScannerPort", "Alarm", value);
                }
            }
        }

        public bool ShouldSerializeAlarms() { return false; }

        #endregion

        #region Non-mapped Properties

        public bool ShouldSerializeScanner() { return false; }
        
        /// <summary>
        /// Prefers the foreign key held in ScannerReference, parsing the first key value through
        /// its string form, so the ID is available without loading the scanner. Otherwise it falls
        /// back to a loaded Scanner's EquipID, and returns null when neither exists. Example: a key
        /// value of 12 gives 12 even while Scanner is null.
        /// </summary>
        [DataMember()]
        public int? ScannerID 
        { 
            get 
            {
                if (ScannerReference.EntityKey != null)
                {
                    return int.Parse(ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString());
                }
                else if (this.Scanner != null)
                {
                    return Scanner.EquipID;
                }
                else
                {
                    return null;
                }
            } 
        }

        public bool ShouldSerializeBasePanel() { return false; }
                
        /// <summary>
        /// Same lookup order as ScannerID, applied to the panel link; null means the port has
        /// neither a panel key nor a loaded panel.
        /// </summary>
        [DataMember()]
        public int? PanelID 
        { 
            get 
            {
                if (BasePanelReference.EntityKey != null)
                {
                    return int.Parse(BasePanelReference.EntityKey.EntityKeyValues[0].Value.ToString());
                }
                else if (this.BasePanel != null)
                {
                    return BasePanel.EquipID;
                }
                else
                {
                    return null;
                }
            } 
        }

        /// <summary>
        /// Formats PanelFW through GetDecorated2DigitsVersion; a null firmware value is passed as 0
        /// by GetValueOrDefault.
        /// </summary>
        [DataMember()]
        public string DecoratedPanelFW
        {
            get
            {
                return Scanner.GetDecorated2DigitsVersion(this.PanelFW.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Same formatting for PanelHW, with null likewise passed as 0.
        /// </summary>
        [DataMember()]
        public string DecoratedPanelHW
        {
            get 
            {
                return Scanner.GetDecorated2DigitsVersion(this.PanelHW.GetValueOrDefault()); 
            }
        }

        /// <summary>
        /// Not a data member, so it is never sent. It is set to the current UTC time both when the
        /// object is constructed and when it is deserialized.
        /// </summary>
        public DateTime Timestamp { set; get; }

        /// <summary>
        /// Opens a fresh context on every read and reports whether any work order linked to this
        /// port has the Current status. The answer is true or false, never null, and reflects the
        /// database rather than unsaved changes in a caller's context.
        /// </summary>
        [DataMember()]
        public bool? IsWO
        {
            get
            {
                using (WebEntityWrapper wrapper = new WebEntityWrapper())
                {
                    WebEntities context = wrapper.Context;
                    List<ScannerPort> l = context.ScannerPorts.ToList();
                    return context.WorkOrders.Where(wo => wo.ScannerPort.ScannerPortID == this.ScannerPortID
                        && wo.Status == (int)WoStatus.Current).FirstOrDefault() != null;
                }
            }
        }
        
        #endregion

        public ScannerPort() : base()
        {
            Timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// DataContract deserialization does not run the constructor, so this callback is what
        /// gives a deserialized port its Timestamp; without it the value would stay at DateTime's
        /// default.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Checks that panelHWID of panel connected is matching to port Num and port Type
        /// </summary>
        public bool CheckPanelID()
        {
            // A null PanelHWID returns false without touching the scanner. Example: 9175045 is (1
            // << 23) | (3 << 18) | 5, so self is 5, port is 3 and type is 1. That matches a port
            // with PortNum 4 and Type 1 on a scanner whose license has ScannerHWID 5.
            if (this.PanelHWID != null)
            {
                int self = this.PanelHWID.Value & 0x3ffff; // bits 17 - 0
                int port = (this.PanelHWID.Value >>18) & 0x1f; // bits 22 - 18
                int type = (this.PanelHWID.Value >> 23) & 0x1; // bit 23
                // Loaded in this order because the license is reached through the scanner; the
                // port must have a scanner with a license, since both are dereferenced below.
                WebEntities.LoadReference(this.ScannerReference);
                WebEntities.LoadReference(this.Scanner.ScannerLicenseReference);
                if(self == this.Scanner.ScannerLicense.ScannerHWID && port == (this.PortNum - 1) && type == this.Type)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a scanner port.
        /// </summary>
        /// <param name="portNum">The scanner port number.</param>
        /// <param name="portType">The scanner port type.</param>
        /// <param name="scannerEquipID">The scanner that owns the port.</param>
        /// <param name="context"></param>
        /// <returns>The requested port.</returns>
        public static ScannerPort GetScannerPort(int portNum, int portType, int scannerEquipID, WebEntities context)
        {
            // Number, type and the owning scanner's EquipID must all match; returns null when none
            // does, and loads BasePanel on a hit.
            ScannerPort scannerPort = context.ScannerPorts
                .Include("BasePanel")
                .FirstOrDefault(p => p.PortNum == portNum && p.Type == portType && p.Scanner.EquipID == scannerEquipID);
            return scannerPort;
        }

        /// <summary>
        /// Gets a scanner port.
        /// </summary>
        /// <param name="portID">The port Id.</param>
        /// <param name="context"></param>
        /// <returns>The requested port that was found.</returns>
        public static ScannerPort GetScannerPort(int portID, WebEntities context)
        {
            // Uses the caller's context, so the port stays tracked there for the caller to change
            // and save; BasePanel and WorkOrders are loaded eagerly.
            ScannerPort scannerPort = context.ScannerPorts.Include("BasePanel").Include("WorkOrders")
                .FirstOrDefault(p => p.ScannerPortID == portID);
            return scannerPort;
        }

        /// <summary>
        /// Gets scanner port without including related entities.
        /// </summary>
        /// <param name="portID"></param>
        /// <returns></returns>
        public static ScannerPort GetScannerPortNoRef(int portID)
        {
            // The wrapper and its context are disposed when this returns, so the port comes back
            // with no related entities loaded.
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.ScannerPorts.FirstOrDefault(p => p.ScannerPortID == portID);
            }
        }

        /// <summary>
        /// Gets scanner port and include entities of base panel and work orders.
        /// </summary>
        /// <param name="portID"></param>
        /// <returns></returns>
        public static ScannerPort GetScannerPort(int portID)
        {
            // Include loads BasePanel and WorkOrders before the wrapper is disposed on return, so
            // both are readable on the result afterwards.
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.ScannerPorts.Include("BasePanel").Include("WorkOrders")
                    .FirstOrDefault(p => p.ScannerPortID == portID);
            }
        }

        public string GetScannerPortTrapDetails()
        {
            // Builds a description from the port type's enum name plus either the panel kind and
            // quoted panel name, or the default port word and PortNum. Example: a port with no
            // panel and PortNum 3 yields the port type name, the lower-cased default port name and
            // 3, separated by spaces.
            string scannerPortTrapDetails = "";
            if (this.BasePanel != null && this.BasePanel is SmartPanel)
            {
                SmartPanel smartPanel = this.BasePanel as SmartPanel;
                scannerPortTrapDetails = String.Format("{0} {1} '{2}'", ((ScannerPortType)Type).GetEnumValueName(), EquipmentType.SmartPanel.GetEnumValueName().ToLower(), smartPanel.EquipName);
            }
            else if (this.BasePanel != null && this.BasePanel is ContactPanel)
            {
                ContactPanel contactPanel = this.BasePanel as ContactPanel;
                scannerPortTrapDetails = String.Format("{0} {1} '{2}'", ((ScannerPortType)Type).GetEnumValueName(), EquipmentType.ContactPanel.GetEnumValueName().ToLower(), contactPanel.EquipName);
            }
            else
            { 
                scannerPortTrapDetails = String.Format("{0} {1} {2}", ((ScannerPortType)Type).GetEnumValueName(), EquipPortType.DefaultPort.GetEnumValueName().ToLower(), this.PortNum);
            }
            return scannerPortTrapDetails;
        }

        /// <summary>
        /// Attach a BasePanel to the ScannerPort.
        /// </summary>
        /// <param name="panelID">The BasePanel Id.</param>
        /// <param name="isWorkOrder"></param>
        /// <param name="isActive">An indicator if the panel will be activated.</param>
        /// <param name="context"></param>
        public void AttachBasePanel(int panelID, bool isWorkOrder, bool isActive, WebEntities context)
        {
            // A port with IsConnected false can only be prepared as a work order, and a connected
            // port cannot get a work order.
            if (this.IsConnected == false && !isWorkOrder)
            {
                throw new InvalidOperationException(TranslationManager.GetException("ScannerPort_CannotAttachDisconnected"));
            }
            if (this.IsConnected == true && isWorkOrder)
            {
                throw new InvalidOperationException(TranslationManager.GetException("ScannerPort_CannotCreateWO"));
            }

            // Do basic validation checks
            WebEntities.LoadReference(BasePanelReference);
            // The reference is loaded first so a link stored only as a key is also seen; a port
            // already holding a panel is rejected.
            if (this.BasePanel != null)
            {
                throw new InvalidOperationException(String.Format(TranslationManager.GetException("ScannerPort_AttachedAlready"), ((ScannerPortType)Type).ToString(), PortNum));
            }

            // Looks the panel up in the caller's context among rack equipment of any BasePanel
            // subtype.
            var panel = context.RackEquipment.OfType<BasePanel>().FirstOrDefault(p => p.EquipID == panelID);
            if (panel != null)
            {
                // Runs the query for the panel's scanner port together with its scanner, bringing
                // them into this context so the panel.ScannerPort check below sees a link held by
                // another port.
                List<ScannerPort> list = panel.ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
            }
            if (panel == null)
            {
                // A missing panel is reported with an ArgumentNullException carrying the
                // translated message and the panel ID.
                throw new ArgumentNullException(string.Format(TranslationManager.GetException("Panel_NotExists"), panelID));
            }
            if (panel.ScannerPort != null)
            {
                throw new InvalidOperationException(TranslationManager.GetException("Panel_AttachedAlready"));
            }
            // The port's Type and the panel's PanelType must be the same code; both are shown as
            // ScannerPortType names in the message.
            if (Type != panel.PanelType)
            {
                throw new InvalidOperationException(String.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), ((ScannerPortType)Type).ToString(), ((ScannerPortType)panel.PanelType).ToString()));
            }

            // Cassettes are loaded here, before VerifyScannerPortAndPanelMatching, which counts
            // them.
            panel.Cassettes.Load();
            if(panel.Cassettes != null && panel.Cassettes != null)
            {
                // Rejects the panel when any cassette's type name contains "mpotompo" ignoring
                // case, or when any cassette has a front MPO count above zero.
                if (panel.Cassettes.FirstOrDefault(c => ((CassetteType)c.Type).ToString().ToLower().Contains("mpotompo") || c.NumOfMPOsFront > 0) != null)
                {
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), TranslationManager.GetCaption("SCANNER"), TranslationManager.GetCaption("MPO")));
                }
            }

            if (!isWorkOrder)
            {
                // Hardware type, version and box checks are skipped for work orders.
                VerifyScannerPortAndPanelMatching(panel);
            }

            // verify that scanner ports are matching to panel ports if not in work order.
            if (((panel.SupportsPatchCords == true) || (panel.SupportsOutletScan == true)) && (PanelNumOfPort != panel.NumOfPorts) && !isWorkOrder)
            {
                // Panels supporting patch cords or outlet scan need an exact count match; other
                // panels need the reported count to be at least the panel's. Example: a 24-port
                // panel without either flag passes with 24 or 48 and fails with 16. A null
                // PanelNumOfPort fails the exact test because null != 24, but passes the other
                // because null < 24 is false.
                throw new InvalidOperationException(String.Format(TranslationManager.GetException("Panel_CannotAttachWrongPortsNumber"), panel.NumOfPorts.ToString(), PanelNumOfPort.ToString()));
            }
            else if (((panel.SupportsPatchCords == false) && (panel.SupportsOutletScan == false)) && (PanelNumOfPort < panel.NumOfPorts) && !isWorkOrder)
            {
                throw new InvalidOperationException(String.Format(TranslationManager.GetException("Panel_CannotAttachWrongPortsNumber"), panel.NumOfPorts.ToString(), PanelNumOfPort.ToString()));
            }
            // The scanner is loaded here because the architecture rules below and the attach
            // command both need it.
            WebEntities.LoadReference(this.ScannerReference);

            // An interconnect scanner refuses cross-connect panels. A cross-connect scanner
            // refuses only interconnect panels whose PanelType is CC, and every other pairing
            // passes.
            if (this.Scanner.Architecture == (int)ConnectType.InterConnect)
            {
                if (panel.Architecture == (int)ConnectType.CrossConnect)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("Panel_CannotAttachCrossToInter"));
                }
            }
            if (this.Scanner.Architecture == (int)ConnectType.CrossConnect)
            {
                if (panel.Architecture == (int)ConnectType.InterConnect && panel.PanelType == (int)ScannerPortType.CC)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("Panel_CannotAttachInterCCtoCross"));
                }
            }

            // A real attachment must first be accepted by the license site. Any answer other than
            // Ack throws before the panel is linked or anything is saved, and only after that is
            // the command queued for the scanner.
            if (!isWorkOrder)
            {
                // try to add new scanner port attach command
                WebEntities.LoadReference(this.Scanner.ScannerLicenseReference);
                // The true flag marks an attach; SendDisattachCommand builds the same command type
                // with false. Architecture.Value requires the panel to have an architecture set.
                ScannerPortAttachCommand command = new ScannerPortAttachCommand(this.PortNum, (ScannerPortType)Type, true, (ConnectType)panel.Architecture.Value, Scanner,panel.NumOfPorts);
                if (command.AddToLicenseSite((EquipmentType)panel.EquipType) != LicenseResponseResult.Ack)
                {
                    throw new InvalidOperationException(TranslationManager.GetAlarm("Alarm_LicenseError_PanelsLimit"));
                }
                // send command
                ScannerManager.Instance.AddCommand(command, Scanner.EquipID);
            }

            // make attachment
            this.BasePanel = panel;
            // Runs after this.BasePanel is assigned, because SetScannerIdToPatchCords reads the
            // panel through it. It applies only to smart panels on real attachments while the
            // licensing server is online.
            if ((panel is SmartPanel) && !isWorkOrder && LicensingManager.Instance.IsServerOnlineMode())
            {
                this.SetScannerIdToPatchCords(panel);
            }

            // Both the port and the panel are marked changed before a single save, so the link and
            // the panel are recorded together.
            ChangeMonitor.Instance.SetChange(context, this, ChangeStatus.Update);
            ChangeMonitor.Instance.SetChange(context, panel, ChangeStatus.Update);
            context.SaveChanges();

            // After saving, version 1 interconnect panels also get their switch port changes
            // updated through the context; the byte casts compare the raw codes.
            if ((byte)panel.PanelVersion == 1 && (byte)panel.Architecture == (byte)ConnectType.InterConnect)
            {
                context.UpdatePanelSwitchPortsChanges(panel.EquipID);
            }

            // try to activate panel
            if (!isWorkOrder && isActive)
            {
                // Activation comes last, after the save, and uses its own context, so it sees the
                // committed link; work orders never activate.
                this.ActivatePanel(true);
            }
        }

        public void SetScannerIdToPatchCords(BasePanel basePanel)
        {
            // Does nothing for panels without patch cord support; below, it acts only when both
            // the scanner and the panel are cross-connect.
            if (!basePanel.SupportsPatchCords) { return; }
            SmartPanel smartPanel = basePanel as SmartPanel;

            // Works in a fresh context, separate from the one the caller saves.
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                List<PatchCord> patchCords = new List<PatchCord>();

                if (this.Scanner.Architecture == (int)ConnectType.CrossConnect)
                {
                    if (smartPanel.Architecture == (int)ConnectType.CrossConnect)
                    {
                        // Cords come from this.BasePanel rather than the argument, so the port's
                        // panel must already be set.
                        patchCords = PortConnectionManager.GetPanelPatchCords(this.BasePanel.EquipID, context);
                        // Cords with no scanner key are claimed for this scanner and saved first.
                        foreach (var x in patchCords.Where(pc => pc.ScannerReference.EntityKey == null))
                        {
                            x.Scanner = this.Scanner;
                        }
                        context.SaveChanges();

                        // Then cords tied to another scanner are deleted by ID, while cords just
                        // claimed now carry this scanner and are kept. Example: of cord A with no
                        // scanner, B with this scanner and C with another, A is assigned, B is
                        // kept and C is deleted.
                        PortConnectionManager.DeletePatchCordByIds(patchCords
                            .Where(pc => pc.ScannerReference.EntityKey != null && pc.Scanner.EquipID != this.Scanner.EquipID)
                            .ToDictionary(pc => pc.Id).Keys.ToList());
                    }
                }
            }
        }

        public void DisattachPanelFromScanner(bool isWorkOrder, WebEntities context)
        {
            // The detach command goes out first, while BasePanel is still set, because
            // SendDisattachCommand takes the panel's architecture and port count from it.
            if (!isWorkOrder)
            {
                SendDisattachCommand();
            }

            // For a contact panel still linked to a port and wired cross-connect, each of its
            // ports is removed from auto detection before the link is dropped.
            if (this.BasePanel is ContactPanel)
            {
                if (this.BasePanel.ScannerPort != null)
                {
                    if (this.BasePanel.Architecture == (int)ConnectType.CrossConnect)
                    {
                        foreach (Port port in this.BasePanel.Ports)
                        {
                            ServerLogic.Managers.AutoDetectionManager.Instance.RemovePort(port);
                        }
                    }
                }
            }

            // Assigning null removes the relationship; the change is marked and saved in the
            // caller's context.
            this.BasePanel = null;
            ChangeMonitor.Instance.SetChange(context, this, ChangeStatus.Update);
            context.SaveChanges();
        }

        /// <summary>
        /// Detaches current panel from the ScannerPort.
        /// </summary>
        /// <param name="isWorkOrder"></param>
        /// <param name="context"></param>
        public void DisattachPanel(bool isWorkOrder, WebEntities context)
        {
            // Only smart panels get the port and cord cleanup below; any other panel, or none,
            // goes straight to DisattachPanelFromScanner.
            WebEntities.LoadReference(BasePanelReference);
            if (this.BasePanel != null)
            {
                if (this.BasePanel is SmartPanel)
                {
                    // Reloads the panel with its ports in the caller's context so their updates
                    // are saved with it.
                    SmartPanel panel = context.RackEquipment.OfType<SmartPanel>().Include("Ports")
                        .Where(p => p.EquipID == this.BasePanel.EquipID).FirstOrDefault();
                    if (panel != null)
                    {
                        foreach (SmartPanelPort port in panel.Ports)
                        {
                            // Copper ports lose their channel state and scanner status, and
                            // scanned ports that are connected have port use turned off through
                            // the context.
                            if (port is CopperPort)
                            {
                                port.ChannelState = (int)OutletServerStatus.Undefined;
                                (port as CopperPort).ScannerStatus = null;
                            }
                            if (port is IScannedPort)
                            {
                                if ((port as IScannedPort).IsConnected == true)
                                {
                                    context.PanelPortUpdatePortUse(port.PortId, (port as IScannedPort).EnablePortUse, false);
                                }
                            }
                            // Every port's LED is cleared and marked changed; one save after the
                            // loop covers them all.
                            port.LedStatus = false;
                            ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                        }
                        context.SaveChanges();

                        // Each patch cord on the panel is loaded with its ports and then detached.
                        List<PatchCord> patchCords = PortConnectionManager.GetPanelPatchCords(this.BasePanel.EquipID, context);
                        foreach (PatchCord patchCord in patchCords)
                        {
                            patchCord.LoadPorts();
                            // The cords are detached as plain detaches, not as work orders.
                            PortConnectionManager.DetachPorts(patchCord, context, isWo: false);
                        }
                        // Work orders on the panel and on this port are combined into one list and
                        // deleted in one call.
                        WorkOrdersManager.DeleteWorkOrders(WorkOrdersManager.Instance.GetWorkOrdersByRackEquipment(this.BasePanel.EquipID, context).Concat(WorkOrdersManager.Instance.GetScannerPortWorkOrders(this.ScannerPortID, context)).ToList(), context);

                        if (panel != null)
                        {
                            ChangeMonitor.Instance.SetChange(context, panel, ChangeStatus.Update);
                            context.SaveChanges();
                        }
                    }
                }
            }

            // Runs last, after the cleanup has been saved.
            DisattachPanelFromScanner(isWorkOrder, context);
        }

        public void DisattachContactPanel(bool isWorkOrder, WebEntities context)
        {
            // Contact panel counterpart of DisattachPanel: it clears port use and LEDs and also
            // marks each port's front attached port as changed, but detaches no patch cords.
            WebEntities.LoadReference(BasePanelReference);
            if (this.BasePanel != null)
            {
                if (this.BasePanel is ContactPanel)
                {
                    ContactPanel panel = context.RackEquipment.OfType<ContactPanel>().Include("Ports")
                        .Where(p => p.EquipID == this.BasePanel.EquipID).FirstOrDefault();
                    if (panel != null)
                    {
                        foreach (ContactPanelPort port in panel.Ports)
                        {
                            if (port != null)
                            {
                                // Every ContactPanelPort is cast to IScannedPort here; connected
                                // ones have port use turned off.
                                if (((IScannedPort)port).IsConnected == true)
                                {
                                    context.PanelPortUpdatePortUse(port.PortId, ((IScannedPort)port).EnablePortUse, false);
                                }
                            }
                            port.LedStatus = false;
                            ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                            ChangeMonitor.Instance.SetChange(context, port.GetAttachedPort(Port.Side.Front), ChangeStatus.Update);
                        }
                        context.SaveChanges();
                        WorkOrdersManager.DeleteWorkOrders(WorkOrdersManager.Instance.GetWorkOrdersByRackEquipment(this.BasePanel.EquipID, context).Concat(WorkOrdersManager.Instance.GetScannerPortWorkOrders(this.ScannerPortID, context)).ToList(), context);

                        if (panel != null)
                        {
                            ChangeMonitor.Instance.SetChange(context, panel, ChangeStatus.Update);
                            context.SaveChanges();
                        }
                    }
                }
            }

            DisattachPanelFromScanner(isWorkOrder, context);
        }

        public void SendDisattachCommand()
        {
            // Cross-connect is used when there is no panel, or when the panel is neither a smart
            // nor a contact panel.
            ConnectType connectType = ConnectType.CrossConnect;
            // Loads the scanner with its license into the context; the code below reads it through
            // this.Scanner.
            Scanner scanner = this.ScannerReference.CreateSourceQuery().Include("ScannerLicense").FirstOrDefault();
            WebEntities.LoadReference(BasePanelReference);
            if (this.BasePanel != null)
            {
                if (this.BasePanel is SmartPanel)
                {
                    connectType = (ConnectType)(this.BasePanel as SmartPanel).Architecture.Value;
                }
                else if (this.BasePanel is ContactPanel)
                {
                    connectType = (ConnectType)(this.BasePanel as ContactPanel).Architecture.Value;
                }
            }

            if (this.Scanner != null)
            {
                // The false flag marks a detach. Without a panel, a port count of 24 and an
                // equipment type code of 9 are sent.
                var rc = new ScannerPortAttachCommand(this.PortNum, (ScannerPortType)Type, false, connectType, this.Scanner, (this.BasePanel == null) ? 24 : this.BasePanel.NumOfPorts);
                // Unlike attach, the license site's answer is not checked, so the command is
                // queued whatever it returns.
                rc.AddToLicenseSite((EquipmentType)((this.BasePanel == null) ? 9 : this.BasePanel.EquipType));

                ScannerManager.Instance.AddCommand(rc, this.Scanner.EquipID);
            }
        }

        public bool SendLedCommand(bool isLedOn)
        {
            // Loads the scanner with all its ports so the sibling check below can read LedStatus
            // on every port.
            List<Scanner> scanners = this.ScannerReference.CreateSourceQuery().Include("ScannerPorts.Scanner").ToList();

            if (this.Scanner == null)
                return false;

            // Turning on is refused while any port of the same type on this scanner, this one
            // included, has its LED on; turning off is always sent. LedStatus is not changed here.
            if (this.Scanner.ScannerPorts.FirstOrDefault(p => p.LedStatus == true && (int)p.Type == Type) != null && isLedOn == true)
                return false;

            var rc = new SetScannerPortLedCommand(this.PortNum, (ScannerPortType)Type, isLedOn);
            ScannerManager.Instance.AddCommand(rc, this.Scanner.EquipID);

            // True means a command was queued, not that the LED changed.
            return true;
        }

        /// <summary>
        /// Activate/Deactivate the panel attached to the port in scanner.
        /// </summary>
        /// <param name="isActive">false - deactivate.</param>
        public void ActivatePanel(bool isActive)
        {
            // Uses its own context and returns without sending anything if the port has no panel
            // or the panel is not found.
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                WebEntities.LoadReference(this.BasePanelReference);
                if (this.BasePanel == null)
                {
                    return;
                }
                BasePanel panel = context.RackEquipment.OfType<BasePanel>().Include("Ports")
                    .Where(p => p.EquipID == this.BasePanel.EquipID).FirstOrDefault();
                if (panel == null)
                {
                    return;
                }
                WebEntities.LoadReference(this.ScannerReference);
                // The table sent to the scanner has one row per panel port holding port number,
                // outlet scan flag, port use flag and PoE type; deactivation sends it empty.
                DataTable dataTable = new DataTable("panel_ports");
                dataTable.Columns.Add("port_num");
                dataTable.Columns.Add("outlet_scan");
                dataTable.Columns.Add("port_use");
                dataTable.Columns.Add("poe_type");
                int portNumIndx = 0, channelIndx = 1, portUseIndx = 2, poeTypeIndx = 3;

                if (isActive)
                {
                    // Rows are created for ports 1 to NumOfPorts with everything off, then filled
                    // by port at row index PortNum - 1. Each port number must therefore lie
                    // between 1 and NumOfPorts. Example: on a 24-port panel, port 5 updates row 4.
                    for (int i = 0; i < panel.NumOfPorts; i++)
                    {
                        DataRow row = dataTable.NewRow();
                        row[portNumIndx] = i + 1;
                        row[channelIndx] = false;
                        row[portUseIndx] = false;
                        row[poeTypeIndx] = 0;
                        dataTable.Rows.Add(row);
                    }
                    if (panel.SupportsOutletScan == true)
                    {
                        foreach (SmartPanelPort port in panel.Ports)
                        {
                            DataRow row = dataTable.NewRow();
                            dataTable.Rows[port.PortNum - 1][portNumIndx] = port.PortNum;
                            // The PoE type comes from the switch port attached to this panel port,
                            // if there is one.
                            SwitchPort switchPort = port.GetAttachedSwitchPort(true);
                            if (switchPort != null)
                            {
                                dataTable.Rows[port.PortNum - 1][poeTypeIndx] = switchPort.PoeType;
                            }
                            if (port is CopperPort)
                            {
                                // A copper port gets its channel scan flag, and its scanner status
                                // reset to undefined, when it has a switch port, a front
                                // connection that is not a patch cord, or any back connection.
                                if ((switchPort != null) || 
                                    ((port.GetPortConnection(Port.Side.Front) != null) && !(port.GetPortConnection(Port.Side.Front) is PatchCord)) ||
                                     (port.GetPortConnection(Port.Side.Back) != null))
                                {
                                    dataTable.Rows[port.PortNum - 1][channelIndx] = (port as CopperPort).EnableChannelScan;
                                    (port as CopperPort).ScannerStatus = (int)OutletStatus.Undefined;
                                }
                            }
                        }
                    }
                    if (panel.SupportsPortUse == true)
                    {
                        foreach (BasePanelPort port in panel.Ports)
                        {
                            // A null EnablePortUse counts as enabled.
                            bool isConnected = (port as IScannedPort).EnablePortUse.HasValue ? (port as IScannedPort).EnablePortUse.Value : true;
                            dataTable.Rows[port.PortNum - 1][portUseIndx] = isConnected;
                        }
                    }
                }

                // The command is only queued for the scanner; this method calls no SaveChanges.
                ScannerPortActivateCommand command = new ScannerPortActivateCommand(this.PortNum, (ScannerPortType)Type, isActive, dataTable);
                ScannerManager.Instance.AddCommand(command, this.Scanner.EquipID);
            }
        }

        public void ExecuteTempReport(WebEntities context)
        {
            // Loads the stored reports only if they are not already loaded, then replays each one
            // against this port's scanner in collection order.
            if (!this.TempReports.IsLoaded)
            {
                this.TempReports.Load();
            }

            foreach (TempReport tempReport in this.TempReports)
            {
                TempReport.DeserializeReport(tempReport.Report).Execute(this.Scanner);
            }

            // The port's reports are deleted only after all of them have run, and the caller's
            // context is then saved.
            TempReport.DeleteReports(this.ScannerPortID);
            context.SaveChanges();
        }

        /// <summary>
        /// Verifing that a scanner port and a panel are matching in hw(connector), and panel version
        /// </summary>
        /// <param name="panel">panel to verify</param>
        public void VerifyScannerPortAndPanelMatching(BasePanel panel)
        {
            //Verify that panel HW type and panel type is the same
            if (this.PanelHWType != panel.HwType)
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), ((PanelHWType)this.PanelHWType).ToString(), ((PanelHWType)panel.HwType).ToString()));
            }

            // PanelVersion must have a value; reading Value on null throws
            // InvalidOperationException before the comparison.
            if (this.PanelVersion.Value != panel.PanelVersion)
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), ((PanelVersion)(byte)this.PanelVersion).ToString(), ((PanelVersion)(byte)panel.PanelVersion).ToString()));
            }

            // The port's box type sets the required panel shape: Standard types need no cassettes,
            // Cassette types at least one, and each also fixes the connector code. Cassette_MPO
            // and Cassette_Mixed always throw, Undefined always passes, and values not listed pass
            // without checks.
            BoxType boxType = (BoxType)this.BoxType;

            switch (boxType)
            {
                case ServerLogic.BoxType.Standard_Copper:
                    // The cassette count relies on the caller loading Cassettes first, as
                    // AttachBasePanel does.
                    if (panel.Cassettes.Count == 0 && IsCopperConnectorType((ConnectorType)(panel.ConnectorType)))
                    {
                        break;
                    }
                    else
                    {
                        throw new InvalidOperationException((string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), boxType.ToString(), "")));
                    }
                case ServerLogic.BoxType.Cassette_SC:
                    // Example: a Cassette_SC port accepts a panel with 2 cassettes and
                    // ConnectorType 2, but throws for ConnectorType 1 or for a panel without
                    // cassettes.
                    if (panel.Cassettes.Count > 0 && panel.ConnectorType == 2)
                    {
                        break;
                    }
                    else
                    {
                        throw new InvalidOperationException((string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), boxType.ToString(), "")));
                    }
                case ServerLogic.BoxType.Cassette_LC:
                    if (panel.Cassettes.Count > 0 && panel.ConnectorType == 1)
                    {
                        break;
                    }
                    else
                    {
                        throw new InvalidOperationException((string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), boxType.ToString(), "")));
                    }
                case ServerLogic.BoxType.Cassette_MPO:
                    throw new InvalidOperationException((string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), boxType.ToString(), "")));
                case ServerLogic.BoxType.Cassette_Mixed:
                    throw new InvalidOperationException((string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), boxType.ToString(), "")));
                case ServerLogic.BoxType.Standard_LC:
                    if (panel.Cassettes.Count == 0 && panel.ConnectorType == 1)
                    {
                        break;
                    }
                    else
                    {
                        throw new InvalidOperationException((string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), boxType.ToString(), "")));
                    }
                case ServerLogic.BoxType.Standard_SC:
                    if (panel.Cassettes.Count == 0 && panel.ConnectorType == 2)
                    {
                        break;
                    }
                    else
                    {
                        throw new InvalidOperationException((string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), boxType.ToString(), "")));
                    }
                case ServerLogic.BoxType.Standard_MPO:
                    if (panel.Cassettes.Count == 0 && panel.ConnectorType == 0)
                    {
                        break;
                    }
                    else
                    {
                        throw new InvalidOperationException((string.Format(TranslationManager.GetException("Panel_CannotAttachInvalidTypes"), boxType.ToString(), "")));
                    }
                case ServerLogic.BoxType.Undefined:
                    break;
            }
        }

        /// <summary>
        /// True only for the four copper categories listed; any other connector type gives false.
        /// </summary>
        private bool IsCopperConnectorType(ConnectorType type)
        {
            if (type == ConnectorType.CAT3 || type == ConnectorType.CAT5e || type == ConnectorType.CAT6 || type == ConnectorType.CAT6A)
            {
                return true;
            }
            return false;
        }

    }
}
