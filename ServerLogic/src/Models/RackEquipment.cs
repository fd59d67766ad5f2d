/*
 * Entity Framework base entity for rack-mounted equipment such as panels, end devices and
 * scanners. It holds common scalar fields, navigation to its rack, ports, cassettes and alarms,
 * and helpers that read subtype fields according to EquipType. Port setup runs in two steps:
 * CalculateNumOfPorts sizes the port set, then AssignPortsToCassettes hands consecutive port
 * numbers to each cassette and applies per-cassette-type orientation and MPO grouping. Port state
 * refresh loads each port's connections once and passes them in as a cache. A timestamp set at
 * construction and again after deserialization travels with the object for client-side comparison.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(global::ServerLogic.Models.BasePanel))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(global::ServerLogic.Models.RackEndDevice))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(global::ServerLogic.Models.Scanner))]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="RackEquipment")]
    [Serializable()]
    public partial class RackEquipment : EntityObject
    {
        #region Factory Method

        /// <summary>
        /// Create a new RackEquipment object.
        /// </summary>
        /// <param name="equipID">Initial value of the EquipID property.</param>
        /// <param name="equipType">Initial value of the EquipType property.</param>
        public static RackEquipment CreateRackEquipment(global::System.Int32 equipID, global::System.Int32 equipType)
        {
            // Only the key and type are set. All other scalar fields stay null until assigned.
            RackEquipment rackEquipment = new RackEquipment();
            rackEquipment.EquipID = equipID;
            rackEquipment.EquipType = equipType;
            return rackEquipment;
        }

        #endregion

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public int EquipID
        {
            get
            {
                return _EquipID;
            }
            set
            {
                // As the entity key, EquipID skips the change notifications entirely when the
                // value is unchanged, unlike the other setters.
                if (_EquipID != value)
                {
                    OnEquipIDChanging(value);
                    ReportPropertyChanging("EquipID");
                    _EquipID = StructuralObject.SetValidValue(value, "EquipID");
                    ReportPropertyChanged("EquipID");
                    OnEquipIDChanged();
                }
            }
        }
        private int _EquipID;
        partial void OnEquipIDChanging(int value);
        partial void OnEquipIDChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int EquipType
        {
            get
            {
                return _EquipType;
            }
            set
            {
                OnEquipTypeChanging(value);
                ReportPropertyChanging("EquipType");
                _EquipType = StructuralObject.SetValidValue(value, "EquipType");
                ReportPropertyChanged("EquipType");
                OnEquipTypeChanged();
            }
        }
        private int _EquipType;
        partial void OnEquipTypeChanging(int value);
        partial void OnEquipTypeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string EquipName
        {
            get
            {
                return _EquipName;
            }
            set
            {
                OnEquipNameChanging(value);
                ReportPropertyChanging("EquipName");
                // The true argument lets this string property be null without failing validation.
                _EquipName = StructuralObject.SetValidValue(value, true, "EquipName");
                ReportPropertyChanged("EquipName");
                OnEquipNameChanged();
            }
        }
        private string _EquipName;
        partial void OnEquipNameChanging(string value);
        partial void OnEquipNameChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<int> Unum
        {
            get
            {
                return _Unum;
            }
            set
            {
                OnUnumChanging(value);
                ReportPropertyChanging("Unum");
                _Unum = StructuralObject.SetValidValue(value, "Unum");
                ReportPropertyChanged("Unum");
                OnUnumChanged();
            }
        }
        private Nullable<int> _Unum;
        partial void OnUnumChanging(Nullable<int> value);
        partial void OnUnumChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<int> Usize
        {
            get
            {
                return _Usize;
            }
            set
            {
                OnUsizeChanging(value);
                ReportPropertyChanging("Usize");
                _Usize = StructuralObject.SetValidValue(value, "Usize");
                ReportPropertyChanged("Usize");
                OnUsizeChanged();
            }
        }
        private Nullable<int> _Usize;
        partial void OnUsizeChanging(Nullable<int> value);
        partial void OnUsizeChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string AssetTag
        {
            get
            {
                return _AssetTag;
            }
            set
            {
                OnAssetTagChanging(value);
                ReportPropertyChanging("AssetTag");
                _AssetTag = StructuralObject.SetValidValue(value, true, "AssetTag");
                ReportPropertyChanged("AssetTag");
                OnAssetTagChanged();
            }
        }
        private string _AssetTag;
        partial void OnAssetTagChanging(string value);
        partial void OnAssetTagChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string ModelNumber
        {
            get
            {
                return _ModelNumber;
            }
            set
            {
                OnModelNumberChanging(value);
                ReportPropertyChanging("ModelNumber");
                _ModelNumber = StructuralObject.SetValidValue(value, true, "ModelNumber");
                ReportPropertyChanged("ModelNumber");
                OnModelNumberChanged();
            }
        }
        private string _ModelNumber;
        partial void OnModelNumberChanging(string value);
        partial void OnModelNumberChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string SerialNumber
        {
            get
            {
                return _SerialNumber;
            }
            set
            {
                OnSerialNumberChanging(value);
                ReportPropertyChanging("SerialNumber");
                _SerialNumber = StructuralObject.SetValidValue(value, true, "SerialNumber");
                ReportPropertyChanged("SerialNumber");
                OnSerialNumberChanged();
            }
        }
        private string _SerialNumber;
        partial void OnSerialNumberChanging(string value);
        partial void OnSerialNumberChanged();

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Manufacturer
        {
            get
            {
                return _Manufacturer;
            }
            set
            {
                OnManufacturerChanging(value);
                ReportPropertyChanging("Manufacturer");
                _Manufacturer = StructuralObject.SetValidValue(value, true, "Manufacturer");
                ReportPropertyChanged("Manufacturer");
                OnManufacturerChanged();
            }
        }
        private string _Manufacturer;
        partial void OnManufacturerChanging(string value);
        partial void OnManufacturerChanged();

        #endregion
        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_RackEquipment_Rack", "Rack")]
        public Rack Rack
        {
            get
            {
                // The rack is resolved through the relationship manager, so it is null until the
                // reference is loaded or assigned.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Rack>("ServerLogic.FK_RackEquipment_Rack", "Rack").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Rack>("ServerLogic.FK_RackEquipment_Rack", "Rack").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Rack> RackReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Rack>("ServerLogic.FK_RackEquipment_Rack", "Rack");
            }
            set
            {
                // A null assignment is ignored, leaving the existing reference in place.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Rack>("ServerLogic.FK_RackEquipment_Rack", "Rack", value);
                }
            }
        }

        #endregion
        #region XML Serialization Overrides
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Port_RackEquipment", "Port")]
        public System.Data.Objects.DataClasses.EntityCollection<Port> Ports
        {
            get
            {
                // The Ports collection is what the port helpers below iterate. It must be loaded
                // for them to see the equipment's ports.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Port>("ServerLogic.FK_Port_RackEquipment", "Port");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Port>("ServerLogic.FK_Port_RackEquipment", "Port", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Cassette_RackEquipment", "Cassette")]
        public System.Data.Objects.DataClasses.EntityCollection<Cassette> Cassettes
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Cassette>("ServerLogic.FK_Cassette_RackEquipment", "Cassette");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Cassette>("ServerLogic.FK_Cassette_RackEquipment", "Cassette", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_RackEquipment", "Alarm")]
        public System.Data.Objects.DataClasses.EntityCollection<Alarm> Alarms
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Alarm>("ServerLogic.FK_Alarm_RackEquipment", "Alarm");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Alarm>("ServerLogic.FK_Alarm_RackEquipment", "Alarm", value);
                }
            }
        }

        /// <summary>
        /// XmlSerializer consults ShouldSerialize methods by name, so returning false always leaves
        /// Alarms out. ShouldSerializeRack does the same for Rack.
        /// </summary>
        public bool ShouldSerializeAlarms()
        {
            return false;
        }
        public bool ShouldSerializeRack()
        {
            return false;
        }

        #endregion
        #region Foreign Keys

        [DataMemberAttribute()]
        public int? RackId
        {
            get
            {
                // The rack id comes from the first value of the reference's entity key, not from
                // the loaded Rack. For example, a key value of 17 becomes "17" and then 17. With
                // no key, the result is null.
                if (RackReference.EntityKey != null)
                    return int.Parse(RackReference.EntityKey.EntityKeyValues[0].Value.ToString());
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Returns the max number of port
        /// </summary>
        public virtual int MaxNumOfPorts
        {
            // Base equipment allows zero ports. Because CalculateNumOfPorts clamps to this value,
            // a subtype must override it to get any ports.
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the max number of cassettes
        /// </summary>
        public virtual int MaxNumOfCassettes
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Timestamp is not a data member, so it is replaced after deserialization rather than
        /// carried over.
        /// </summary>
        DateTime m_timestamp;
        /// <summary>
        /// The timestamp property is used as secondary key from the client to verify the server has or hasn't the data .
        /// If the server has not the data - the timestamp is set to the current datetime
        /// If the server has the data - the timestamp is set to the timestamp of the data on the server
        /// </summary>
        /// This property is also used on serialization
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        public RackEquipment()
        {
            // Stored in UTC, so clients in different time zones compare the same instant.
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }


        /// <summary>
        /// Returns null when no row matches. Scanners additionally get their license reference
        /// loaded and fields updated by ScannerManager. Smart panels get their scanner-port
        /// reference and ports loaded. The casts rely on EquipType matching the entity's runtime
        /// subtype.
        /// </summary>
        public static RackEquipment GetRackEquipment(int? id, WebEntities context)
        {
            var re = context.RackEquipment.FirstOrDefault(item => item.EquipID == id);
            if (re != null)
            {
                if (re.EquipType == (int)EquipmentType.Scanner)
                {
                    WebEntities.LoadReference((re as Scanner).ScannerLicenseReference);
                    ScannerManager.Instance.ReplaceFields(re as Scanner);
                }
                else if (re.EquipType == (int)EquipmentType.SmartPanel)
                {
                    WebEntities.LoadReference((re as SmartPanel).ScannerPortReference);                
                    (re as SmartPanel).Ports.Load();
                }
            }
            return re;
        }

        /// <summary>
        /// Each port's front and back connections are fetched once and passed in with isPreloaded
        /// set to true. Each refresh then uses that list instead of querying again.
        /// </summary>
        public void RefreshPortsStates(WebEntities context)
        {
            foreach (var port in Ports)
            {
                var frontConnections = port.GetPortConnections(Port.Side.Front, true);
                var backConnections = port.GetPortConnections(Port.Side.Back, true);
                port.RefreshFrontState(context, frontConnections, true);
                port.RefreshBackState(context, backConnections, true);
            }
        }

        public List<PortConnection> GetPortConnections(Port.Side side)
        {
            // Port ids are captured before the new context opens, because the query runs in that
            // other context.
            var portIds = Ports.Select(p => p.PortId).ToList();
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                // Loads all ports into this context first, so the Port1 and Port2 ends of the
                // returned connections can be resolved from tracked entities.
                context.Ports.ToList();
                // A connection matches if either end is one of this equipment's ports on the
                // requested side. Detached connections are excluded.
                return context.PortConnections.Where(con => ((portIds.Contains(con.Port1.PortId) && con.Port1Side == (int)side) ||
                                                            (portIds.Contains(con.Port2.PortId) && con.Port2Side == (int)side))
                                                            && con.Status != (int)PortConnection.ConnectionStatus.Detached).ToList();
            }
        }

        /// <summary>
        /// Obsolete connections are cleaned up first. The list is copied with ToList because
        /// DeleteObject removes each port from Ports while the loop runs. Nothing is saved here;
        /// the caller must call SaveChanges.
        /// </summary>
        public void DeletePorts(WebEntities context)
        {
            CleanupManager.Instance.DeleteObsoletePortConnections(context);
            foreach (var port in Ports.ToList())
            {
                context.DeleteObject(port);
            }
        }

        public PanelHWType? HwType
        {
            get
            {
                // Panel types read HwType from BasePanel; servers and switches read it from
                // RackEndDevice. Each value is truncated to a byte before the enum cast. Any other
                // equipment type returns null.
                switch ((EquipmentType)EquipType)
                {
                    case EquipmentType.ContactPanel:
                    case EquipmentType.PassivePanel:
                    case EquipmentType.SmartPanel:
                        return (PanelHWType)((byte)((this as BasePanel).HwType));
                    case EquipmentType.Server:
                    case EquipmentType.Switch:
                        return (PanelHWType)((byte)((this as RackEndDevice).HwType));
                }
                return null;
            }
        }

        public ConnectType? ConnectType
        {
            get
            {
                // Panels and scanners read Architecture from their own subtype. Any other
                // equipment type returns null.
                switch ((EquipmentType)EquipType)
                {
                    case EquipmentType.SmartPanel:
                    case EquipmentType.PassivePanel:
                    case EquipmentType.ContactPanel:
                        return (ConnectType)((byte)((this as BasePanel).Architecture));
                    case EquipmentType.Scanner:
                        return (ConnectType)((byte)((this as Scanner).Architecture));
                }
                return null;
            }
        }

        public virtual void AddPorts(WebEntities context)
        {
        }

        /// <summary>
        /// Without cassettes, the count is the subtype's NumOfPorts. With cassettes, it is the sum
        /// of their port counts. Either result is capped at MaxNumOfPorts; for example, cassettes
        /// of 12 and 12 with a maximum of 20 give 20.
        /// </summary>
        protected int CalculateNumOfPorts()
        {
            int count = 0;
            if (Cassettes == null || Cassettes.Count() == 0)
            {
                if (this is BasePanel) count = (this as BasePanel).NumOfPorts;
                else if (this is RackEndDevice) count = (this as RackEndDevice).NumOfPorts;
            }
            else
            {
                foreach (var cassette in Cassettes)
                {
                    count += cassette.NumOfPorts;
                }
            }
            if (count > MaxNumOfPorts) count = MaxNumOfPorts;
            return count;
        }
    
        /// <summary>
        /// Port numbers are handed out consecutively in cassette order. For example, cassettes of 6
        /// and 12 ports take ports 1–6 and 7–18. Each port also takes its cassette's
        /// PortOrientation before the per-type pass overrides some of them. Ports are looked up by
        /// PortNum, so numbers must run from 1 without gaps.
        /// </summary>
        public void AssignPortsToCassettes(WebEntities context)
        {
            // trivial check, if equipment cannot have cassettes ignore
            if (Cassettes == null || Cassettes.Count() == 0)
            {
                return;
            }
            
            // first assign each port to its cassettete
            int nextPortNum = 1;
            foreach (var cst in Cassettes)
            {
                for (int portIndex = 0 ; portIndex < cst.NumOfPorts ; portIndex++)
                {
                    // Thrown as soon as the cassettes need more ports than the equipment has.
                    if (nextPortNum > Ports.Count)
                        throw new InvalidOperationException("Cassettes port are greater than equipment ports");
            
                    Ports.First(p => p.PortNum == nextPortNum).Cassette = cst;
                    Ports.First(p => p.PortNum == nextPortNum).Orientation = cst.PortOrientation;
                    nextPortNum++;
                }
            }
            
            // End devices may keep ports outside any cassette. Every other equipment type must
            // match the cassette total exactly.
            if (!(this is RackEndDevice) && nextPortNum - 1 != Ports.Count)
                throw new InvalidOperationException("equipment port are greater than cassettes ports");

            // Saves the cassette links before the per-type pass builds MPOs on top of them.
            context.SaveChanges();

            // then for each cassette assign mpos and orientation
            foreach (var cst in Cassettes)
            {
                var castetteType = (CassetteType)cst.Type;
                switch (castetteType)
                {
                    //LCtoMPO-12x2 TypeA orientation 1 left to right, passive both
                    case CassetteType.LCtoMPO_12X2:
                        // Back MPOs are built first. Then the first six ports in the cassette's
                        // collection order get orientation 180.
                        AssignPortsToMPOBack(cst, context);
                        foreach (var port in cst.Ports.Take(6))
                            port.Orientation = 180;
                        break;
                    // MPOtoMPO and all its subtypes, must have MPO front (passive) MPO Back(Smart)
                    case CassetteType.MPOtoMPO_1X1:
                    case CassetteType.MPOtoMPO_2X1:
                    case CassetteType.MPOtoMPO_3X1:
                    case CassetteType.MPOtoMPO_2X2:
                    case CassetteType.MPOtoMPO_3X2:
                        // all ports are assigned to the smnart back (each 12)
                        AssignPortsToMPOBack(cst, context);
                        // all ports are assigned to the passive front (each 12)
                        AssignPortsToMPOFront(cst, context);
                        break;
                    //LCtoLC orientation odd=0 even=180, passive both
                    case CassetteType.Default:
                        // With Orientation 1, rows of 24 ports alternate. Indices 0–23 get 180,
                        // and at i=23 the index jumps by 24 so indices 24–47 are skipped, then
                        // 48–71 get 180, and so on. Otherwise every even index (0, 2, 4 …) gets
                        // 180. Untouched ports keep the orientation set earlier.
                        if (cst.Orientation == 1)
                        {
                            for (int i = 0; i < cst.Ports.Count; i++)
                            {
                                cst.Ports.ElementAt(i).Orientation = 180;
                                if (((i + 1) % MAX_NUM_OF_PORTS_IN_ROW) == 0) i += MAX_NUM_OF_PORTS_IN_ROW;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < cst.Ports.Count; i += 2)
                            {
                                cst.Ports.ElementAt(i).Orientation = 180;
                            }
                        }
                        break;

                    // Cassette types not listed throw. The LC-to-LC 6x6, 12x12 and Empty types
                    // keep only the earlier orientation assignment.
                    default:
                        throw new NotImplementedException();
                    case CassetteType.LCtoLC_6X6:
                        break;
                    case CassetteType.LCtoLC_12X12:
                      break;
                    case CassetteType.Empty:
                      break;
                }
            }
        }

        /// <summary>
        /// The row width used by the Default cassette's alternating-row pattern.
        /// </summary>
        const int MAX_NUM_OF_PORTS_IN_ROW = 24;

        /// <summary>
        /// The cassette's ports are sorted by PortNum and split evenly across its front MPOs. For
        /// example, 24 ports and 2 MPOs give 12 each: the first MPO takes ports N to N+11, the
        /// second N+12 to N+23. Each MPO is saved right after it is created. An empty cassette
        /// makes ports.First throw.
        /// </summary>
        private void AssignPortsToMPOFront(Cassette cst, WebEntities context)
        {
            var ports = Ports.Where(p => p.Cassette.Id == cst.Id).OrderBy(p => p.PortNum).ToList();
            int firstPortNum = ports.First().PortNum;
            int nextPortNum = firstPortNum;
            for (int mpoIndex = 0; mpoIndex < cst.NumOfMPOsFront; mpoIndex++)
            {
                MPO mpo = new MPO();
                mpo.Cassette = cst;
                context.AddToMPOes(mpo);
                context.SaveChanges();
                if (nextPortNum > firstPortNum + ports.Count)
                    throw new InvalidOperationException("mpo port are greater than equipment ports");
                
                // Integer division. With 24 ports and 5 MPOs, each takes 4, only 20 ports get
                // assigned, and the final check throws.
                int portsInMpo = ports.Count / cst.NumOfMPOsFront;
                for (int i = 0; i < portsInMpo; i++)
                {
                    Ports.First(p => p.PortNum == nextPortNum).MPOFront = mpo;
                    nextPortNum++;
                }
                context.SaveChanges();
            }

            // Fails unless the last assigned number is the cassette's last port. This also fails
            // when the cassette has zero front MPOs, since the loop then never runs.
            if (nextPortNum - 1 != ports.Last().PortNum)
                throw new InvalidOperationException("equipment port are greater than mpo ports");
        }

        /// <summary>
        /// Same even split as the front version, but sets MPOBack. The new MPOs are added without
        /// intermediate saves, and one SaveChanges persists them all after the loop.
        /// </summary>
        private void AssignPortsToMPOBack(Cassette cst, WebEntities context)
        {
            var ports = Ports.Where(p => p.Cassette.Id == cst.Id).OrderBy(p => p.PortNum).ToList();
            int firstPortNum = ports.First().PortNum;
            int nextPortNum = firstPortNum;
            for (int mpoIndex = 0; mpoIndex < cst.NumOfMPOsBack; mpoIndex++)
            {
                MPO mpo = new MPO();
                mpo.Cassette = cst;
                context.AddToMPOes(mpo);
                
                if (nextPortNum > firstPortNum + ports.Count)
                    throw new InvalidOperationException("mpo port are greater than equipment ports");

                int portsInMpo = ports.Count / cst.NumOfMPOsBack;
                for (int i = 0; i < portsInMpo; i++)
                {
                    Ports.First(p => p.PortNum == nextPortNum).MPOBack = mpo;
                    nextPortNum++;
                }
            }
            context.SaveChanges();

            if (nextPortNum - 1 != ports.Last().PortNum)
                throw new InvalidOperationException("equipment port are greater than mpo ports");
        }
    }
}
