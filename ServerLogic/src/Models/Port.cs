using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CommonServersLib;
using CommonServersLib.Translations;

namespace ServerLogic.Models
{
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "Port")]
    [DataContract(IsReference = true)]
    [KnownType(typeof(BasePanelPort))]
    [KnownType(typeof(RackEndDevicePort))]
    [KnownType(typeof(OutletPort))]
    [KnownType(typeof(DevicePort))]
    [Serializable()]
    public class Port : EntityObject
    {
        protected BackState _backState;
        protected FrontState _frontState;

        #region Factory Method

        /// <summary>
        /// Create a new Port object.
        /// </summary>
        /// <param name="portId">Initial value of the PortId property.</param>
        /// <param name="hwType">Initial value of the HwType property.</param>
        /// <param name="connectorType">Initial value of the ConnectorType property.</param>
        /// <param name="portNum">Initial value of the PortNum property.</param>
        /// <param name="orientation">Initial value of the Orientation property.</param>
        public static Port CreatePort(global::System.Int32 portId, global::System.Int32 hwType, global::System.Int32 connectorType, global::System.Int32 portNum, global::System.Int32 orientation)
        {
            Port port = new Port();
            port.PortId = portId;
            port.HwType = hwType;
            port.ConnectorType = connectorType;
            port.PortNum = portNum;
            port.Orientation = orientation;
            return port;
        }

        #endregion

        #region Primitive Properties
        int _PortId;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 PortId
        {
            get
            {
                return _PortId;
            }
            set
            {
                if (_PortId != value)
                {
                    ReportPropertyChanging("PortId");
                    _PortId = StructuralObject.SetValidValue(value, "PortId");
                    ReportPropertyChanged("PortId");
                }
            }
        }

        int _HwType;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 HwType
        {
            get
            {
                return _HwType;
            }
            set
            {
                ReportPropertyChanging("HwType");
                _HwType = StructuralObject.SetValidValue(value, "HwType");
                ReportPropertyChanged("HwType");
            }
        }
    
        int _ConnectorType;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 ConnectorType
        {
            get
            {
                return _ConnectorType;
            }
            set
            {
                ReportPropertyChanging("ConnectorType");
                _ConnectorType = StructuralObject.SetValidValue(value, "ConnectorType");
                ReportPropertyChanged("ConnectorType");
            }
        }

        int _PortNum;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 PortNum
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

        int _Orientation;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public global::System.Int32 Orientation
        {
            get
            {
                return _Orientation;
            }
            set
            {
                ReportPropertyChanging("Orientation");
                _Orientation = StructuralObject.SetValidValue(value, "Orientation");
                ReportPropertyChanged("Orientation");
            }
        }

        #endregion
        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_PortConnection1_Port", "PortConnection")]
        public EntityCollection<PortConnection> PortConnections1
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PortConnection>("ServerLogic.FK_PortConnection1_Port", "PortConnection");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PortConnection>("ServerLogic.FK_PortConnection1_Port", "PortConnection", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_PortConnection2_Port", "PortConnection")]
        public EntityCollection<PortConnection> PortConnections2
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PortConnection>("ServerLogic.FK_PortConnection2_Port", "PortConnection");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PortConnection>("ServerLogic.FK_PortConnection2_Port", "PortConnection", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_Port_Location", "Location")]
        public Location Location
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_Port_Location", "Location").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_Port_Location", "Location").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<Location> LocationReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_Port_Location", "Location");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Location>("ServerLogic.FK_Port_Location", "Location", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_Port_RackEquipment", "RackEquipment")]
        public RackEquipment RackEquipment
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RackEquipment>("ServerLogic.FK_Port_RackEquipment", "RackEquipment").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RackEquipment>("ServerLogic.FK_Port_RackEquipment", "RackEquipment").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<RackEquipment> RackEquipmentReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RackEquipment>("ServerLogic.FK_Port_RackEquipment", "RackEquipment");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<RackEquipment>("ServerLogic.FK_Port_RackEquipment", "RackEquipment", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ServerLogic", "MacIpsToPorts", "MacIp")]
        public EntityCollection<MacIp> MacIps
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MacIp>("ServerLogic.MacIpsToPorts", "MacIp");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MacIp>("ServerLogic.MacIpsToPorts", "MacIp", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_PortBack_MPO", "MPO")]
        public MPO MPOBack
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MPO>("ServerLogic.FK_PortBack_MPO", "MPO").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MPO>("ServerLogic.FK_PortBack_MPO", "MPO").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<MPO> MPOBackReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MPO>("ServerLogic.FK_PortBack_MPO", "MPO");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MPO>("ServerLogic.FK_PortBack_MPO", "MPO", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_PortFront_MPO", "MPO")]
        public MPO MPOFront
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MPO>("ServerLogic.FK_PortFront_MPO", "MPO").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MPO>("ServerLogic.FK_PortFront_MPO", "MPO").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<MPO> MPOFrontReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MPO>("ServerLogic.FK_PortFront_MPO", "MPO");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MPO>("ServerLogic.FK_PortFront_MPO", "MPO", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_Port_Cassette", "Cassette")]
        public Cassette Cassette
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Cassette>("ServerLogic.FK_Port_Cassette", "Cassette").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Cassette>("ServerLogic.FK_Port_Cassette", "Cassette").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<Cassette> CassetteReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Cassette>("ServerLogic.FK_Port_Cassette", "Cassette");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Cassette>("ServerLogic.FK_Port_Cassette", "Cassette", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_Port_TerminalEquipmentData", "TerminalEquipmentData")]
        public TerminalEquipmentData TerminalEquipmentData
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TerminalEquipmentData>("ServerLogic.FK_Port_TerminalEquipmentData", "TerminalEquipmentData").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TerminalEquipmentData>("ServerLogic.FK_Port_TerminalEquipmentData", "TerminalEquipmentData").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<TerminalEquipmentData> TerminalEquipmentDataReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TerminalEquipmentData>("ServerLogic.FK_Port_TerminalEquipmentData", "TerminalEquipmentData");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TerminalEquipmentData>("ServerLogic.FK_Port_TerminalEquipmentData", "TerminalEquipmentData", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_Alarm_Port", "Alarm")]
        public EntityCollection<Alarm> Alarms
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Alarm>("ServerLogic.FK_Alarm_Port", "Alarm");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Alarm>("ServerLogic.FK_Alarm_Port", "Alarm", value);
                }
            }
        }

        #endregion

        #region Custom Attributes

        /// <summary>
        /// use customize serialization method for the serializer customization
        /// </summary>
        public bool ShouldSerializePortConnections1()
        {
            return false;
        }

        /// <summary>
        /// use customize serialization method for the serializer customization
        /// </summary>
        public bool ShouldSerializePortConnections2()
        {
            return false;
        }

        /// <summary>
        /// use customize serialization method for the serializer customization
        /// </summary>
        public bool ShouldSerializeAlarms()
        {
            return false;
        }

        /// <summary>
        /// use customize serialization method for the serializer customization
        /// </summary>
        public bool ShouldSerializeRackEquipment()
        {
            return false;
        }

        /// <summary>
        /// RackEquipment parent ID.
        /// </summary>
        [DataMember()]
        public int? RackEquipmentParentId
        {
            get
            {
                // The key is read from the reference first so the ID is available without loading
                // RackEquipment; the loaded entity is only a fallback, for example for a newly
                // added relation with no key yet.
                if (RackEquipmentReference.EntityKey != null)
                    return int.Parse(RackEquipmentReference.EntityKey.EntityKeyValues[0].Value.ToString());
                else if (RackEquipment != null)
                    return RackEquipment.EquipID;
                else
                    return null;
            }
        }

        /// <summary>
        /// use customize serialization method for the serializer customization
        /// </summary>
        public bool ShouldSerializeLocation()
        {
            return false;
        }

        /// <summary>
        /// Room parent ID.
        /// </summary>
        [DataMember()]
        public int? LocationParentId
        {
            get
            {
                // Same pattern as RackEquipmentParentId: key first, loaded Location second, null
                // when neither exists.
                if (LocationReference.EntityKey != null)
                    return int.Parse(LocationReference.EntityKey.EntityKeyValues[0].Value.ToString());
                else if (Location != null)
                    return Location.LocationID;
                else
                    return null;
            }
        }

        /// <summary>
        /// use customize serialization method for the serializer customization
        /// </summary>
        public bool ShouldSerializeCassette()
        {
            return false;
        }

        /// <summary>
        /// Cassette parent ID.
        /// </summary>
        [DataMember()]
        public int? CassetteId
        {
            get
            {
                if (CassetteReference.EntityKey != null)
                    return int.Parse(CassetteReference.EntityKey.EntityKeyValues[0].Value.ToString());
                else if (Cassette != null)
                    return Cassette.Id;
                else
                    return null;
            }
        }

        /// <summary>
        /// use customize serialization method for the serializer customization
        /// </summary>
        public bool ShouldSerializeMPOFront()
        {
            return false;
        }

        /// <summary>
        /// MPO Front parent ID.
        /// </summary>
        [DataMember()]
        public int? MpoFrontId
        {
            get
            {
                if (MPOFrontReference.EntityKey != null)
                    return int.Parse(MPOFrontReference.EntityKey.EntityKeyValues[0].Value.ToString());
                else if (MPOFront != null)
                    return MPOFront.Id;
                else
                    return null;
            }
        }

        /// <summary>
        /// use customize serialization method for the serializer customization
        /// </summary>
        public bool ShouldSerializeMPOBack()
        {
            return false;
        }

        /// <summary>
        /// MPO Back parent ID.
        /// </summary>
        [DataMember()]
        public int? MpoBackId
        {
            get
            {
                if (MPOBackReference.EntityKey != null)
                    return int.Parse(MPOBackReference.EntityKey.EntityKeyValues[0].Value.ToString());
                else if (MPOBack != null)
                    return MPOBack.Id;
                else
                    return null;
            }
        }

        /// <summary>
        /// Back port state.
        /// </summary>
        [DataMember()]
        public BackState Back
        {
            get { return _backState; }
            set { _backState = value; }
        }

        /// <summary>
        /// Front port state.
        /// </summary>
        [DataMember()]
        public FrontState Front
        {
            get { return _frontState; }
            set { _frontState = value; }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Result side.
        /// </summary>
        public enum Side
        {
            /// <summary>
            /// Back port side.
            /// </summary>
            Back = 0,

            /// <summary>
            /// Front port side.
            /// </summary>
            Front = 1,

            /// <summary>
            /// Side not known yet.
            /// </summary>
            Undefined = 2,

            /// <summary>
            /// Ports apart, not joined on any side.
            /// </summary>
            Close = 3
        }

        /// <summary>
        /// Back port state.
        /// </summary>
        public enum BackState
        {
            /// <summary>
            /// Not used port.
            /// </summary>
            Unused,

            /// <summary>
            /// Connected port.
            /// </summary>
            Connected,

            /// <summary>
            /// Disconnected port.
            /// </summary>
            Missing,

            /// <summary>
            /// Connected, not reported by the discovery
            /// </summary>
            Detected
        }

        /// <summary>
        /// Front port state.
        /// </summary>
        public enum FrontState
        {
            /// <summary>
            /// Unused port.
            /// </summary>
            Unused,

            /// <summary>
            /// Used port.
            /// </summary>
            Used,

            /// <summary>
            /// Missing port.
            /// </summary>
            Missing,

            /// <summary>
            /// Connected.
            /// </summary>
            Connected,

            /// <summary>
            /// Work order connect.
            /// </summary>
            WoConnect,

            /// <summary>
            /// Work order disconnect.
            /// </summary>
            WoDisconnect,

            /// <summary>
            /// Work order connect past due.
            /// </summary>
            WoConnectPastDue,

            /// <summary>
            /// Work order disconnect past due.
            /// </summary>
            WoDisconnectPastDue,

            /// <summary>
            /// Mixed history of porst
            /// </summary>
            Mixed,

            /// <summary>
            /// Added, not reported by the discovery
            /// </summary>
            Detected
        }

        #endregion
        #region Methods

        /// <summary>
        /// Refreshes port state.
        /// </summary>
        /// <param name="context">Data context.</param>
        /// <param name="isPreloaded">Indicated if the COllection is pre loaded.</param>
        public void RefreshState(WebEntities context, bool isPreloaded = false)
        {
            // Front is refreshed before back; the two calls are independent and each queries
            // separately unless isPreloaded is set.
            RefreshFrontState(context, null, isPreloaded);
            RefreshBackState(context, null, isPreloaded);
        }

        /// <summary>
        /// Refreshes front state.
        /// </summary>
        /// <param name="context">Data context.</param>
        /// <param name="cachedFrontConns">Cached list of front connections. Can be null if not preloaded.</param>
        /// <param name="isPreloaded">Indicated if the front connections collection is pre loaded.</param>
        public virtual void RefreshFrontState(WebEntities context, List<PortConnection> cachedFrontConns = null, bool isPreloaded = false)
        {
            _frontState = FrontState.Unused;
            PortConnection conn = null;
            // With no cached list the connection comes from GetPortConnection, which excludes
            // status 1, so a port whose only connections are disconnected ends as Unused.
            if (cachedFrontConns == null)                                                  // pure db request
            {
                conn = GetPortConnection(Side.Front, isPreloaded);
            }
            else
            {
                conn = cachedFrontConns.FirstOrDefault();
            }

            if (conn != null)
            {
                // Any remaining status other than 2 or 3 (for example 0) is shown as Connected.
                _frontState = FrontState.Connected;

                // Status 2 is a pending connect work order and 3 a pending disconnect; a null
                // IsWoPastDue counts as not past due.
                if (conn.Status == (int)PortConnection.ConnectionStatus.AttachedWO)
                    _frontState = conn.IsWoPastDue == true ? FrontState.WoConnectPastDue : FrontState.WoConnect;
                else if (conn.Status == (int)PortConnection.ConnectionStatus.DetachedWO)
                    _frontState = conn.IsWoPastDue == true ? FrontState.WoDisconnectPastDue : FrontState.WoDisconnect;
            }
        }

        /// <summary>
        /// Refreshes back state.
        /// </summary>
        /// <param name="context">Data context.</param>
        /// <param name="cachedBackConns">Cached list of back connections. Can be null if not preloaded.</param>
        /// <param name="isPreloaded">Indicated if the back connections collection is pre loaded.</param>
        public virtual void RefreshBackState(WebEntities context, List<PortConnection> cachedBackConns = null, bool isPreloaded = false)
        {
            // Back state starts as Unused and becomes Connected only for status 0 or 2; a status 3
            // connection leaves it Unused, unlike the front side, which shows it as a work order.
            _backState = BackState.Unused;
            PortConnection conn = null;
            if (cachedBackConns == null)                                                  // pure db request
            {
                conn = GetPortConnection(Side.Back, isPreloaded);
            }
            else
            {
                conn = cachedBackConns.FirstOrDefault();
            }

            if (conn != null)
            {
                if (conn.Status == (int)PortConnection.ConnectionStatus.Attached || conn.Status == (int)PortConnection.ConnectionStatus.AttachedWO)
                    _backState = BackState.Connected;
            }
        }

        /// <summary>
        /// Gets the parent's name of the port (Location or RackEquipment).
        /// </summary>
        /// <returns>The parent's name of the port.</returns>
        public string ParentName
        {
            get
            {
                // Rack equipment takes priority over location; a port with both keys is named
                // after its equipment.
                if (RackEquipmentReference.EntityKey != null)
                {
                    WebEntities.LoadReference(RackEquipmentReference);
                    string eqpType = "";
                    // Subclass checks run in order and the first match wins; a port type matching
                    // none gets an empty caption, giving a name with a leading space.
                    if (this is SmartPanelPort)
                        eqpType = TranslationManager.GetCaption("SMARTPANEL");
                    else if (this is ContactPanelPort)
                        eqpType = TranslationManager.GetCaption("CONTACTPANEL");
                    else if (this is PassivePort)
                        eqpType = TranslationManager.GetCaption("PASSIVEPANEL");
                    else if (this is ServerPort)
                        eqpType = TranslationManager.GetCaption("SERVER");
                    else if (this is SwitchPort)
                        eqpType = TranslationManager.GetCaption("SWITCH");
                    else if (this is LanPort)
                        eqpType = TranslationManager.GetCaption("SCANNER");

                    return eqpType + " " + RackEquipment.EquipName;
                }
                else if (LocationReference.EntityKey != null)
                {
                    WebEntities.LoadReference(LocationReference);
                    string eqpType = "";
                    if (this is OutletPort)
                        eqpType = TranslationManager.GetCaption("OUTLET");
                    else if (this is DevicePort)
                        eqpType = TranslationManager.GetCaption("DEVICE");

                    return eqpType + " " + Location.Name;
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Gets the port label.
        /// Ex: DEVICE name, LAN port 1
        /// </summary>
        public virtual string PortLabel
        {
            get
            {
                // Device and outlet ports have no label of their own; a LAN port has one fixed
                // label with no number; all others use "port" plus PortNum, for example "port 12".
                if (this is DevicePort || this is OutletPort)
                    return "";
                if (this is LanPort)
                    return TranslationManager.GetCaption("LAN") + " " + TranslationManager.GetCaption("PORT").ToLower();
                return TranslationManager.GetCaption("PORT").ToLower() + " " + PortNum;
            }
        }

        /// <summary>
        /// Gets a list of Active Work Orders for the port.
        /// </summary>
        /// <param name="side">The port's side</param>
        /// <returns>A list of active work orders for this port</returns>
        public List<WorkOrder> GetActiveWorkOrders(Side? side = null)
        {
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities context = ctx.Context;
                // Without a side, any open work order on either end of the connection matches;
                // with a side, the end must be this port and use that side.
                if (side == null)
                    return context.WorkOrders.Where(wo => wo.Status != (int)WoStatus.Done &&
                        wo.Status != (int)WoStatus.Cancelled &&
                        (wo.PortConnection.Port1.PortId == this.PortId ||
                        wo.PortConnection.Port2.PortId == this.PortId)).ToList();
                else
                    return context.WorkOrders.Where(wo => wo.Status != (int)WoStatus.Done &&
                        wo.Status != (int)WoStatus.Cancelled &&
                        ((wo.PortConnection.Port1.PortId == this.PortId && wo.PortConnection.Port1Side == (int)side) ||
                        (wo.PortConnection.Port2.PortId == this.PortId && wo.PortConnection.Port2Side == (int)side))).ToList();
            }
        }

        /// <summary>
        /// Loads Panel reference if port is for panel.
        /// </summary>
        public void LoadRelativeScannerPort()
        {
            BasePanelPort panelPort = null;
            var fp = GetAttachedPort(Side.Front);
            if (fp != null)
            {
                if (fp is BasePanelPort)
                    panelPort = fp as BasePanelPort;
            }
            // The back side is checked after the front, so if both attached ports are panel ports
            // the back one is used.
            var bp = GetAttachedPort(Side.Back);
            if (bp != null)
            {
                if (bp is BasePanelPort)
                    panelPort = bp as BasePanelPort;
            }

            if (panelPort == null)
                return;

            if (panelPort is ContactPanelPort || panelPort is SmartPanelPort)
            {
                // ToList runs the include query so the ScannerPort reference is loaded.
                panelPort.RackEquipmentReference.CreateSourceQuery().OfType<BasePanel>().Include(@"ScannerPort").ToList();
            }
        }

        /// <summary>
        /// Gets a patch cord.
        /// </summary>
        /// <param name="isPreloaded">Indicates if the port connection collection is pre loaded.</param>
        /// <returns>Returns port's relative patch cord (or empty list if not applicable)</returns>
        public List<PatchCord> GetPatchCords(bool isPreloaded = false)
        {
            List<PatchCord> result = new List<PatchCord>();

            // Only smart panel ports carry patch cords; every other port gets an empty list
            // without a query.
            if (!(this is SmartPanelPort))
                return result;

            result = GetPortConnections(Side.Front, isPreloaded).OfType<PatchCord>().ToList();
            return result;
        }

        /// <summary>
        /// Gets latest patch cord.
        /// </summary>
        /// <param name="isPreloaded">Indicates if the port connection collection is pre loaded.</param>
        /// <returns>Returns port's relative patch cord (or null if not applicable)</returns>
        public PatchCord GetPatchCord(bool isPreloaded = false)
        {
            PatchCord result = null;

            if (!(this is SmartPanelPort))
                return result;

            // Only status 0 or 3 counts here; a status 2 connect-pending cord is not returned.
            result = GetPortConnections(Side.Front, isPreloaded).OfType<PatchCord>().FirstOrDefault(pc => pc.Status == (int)PortConnection.ConnectionStatus.Attached || pc.Status == (int)PortConnection.ConnectionStatus.DetachedWO);
            return result;
        }

        /// <summary>
        /// Gets a specific port connection.
        /// </summary>
        /// <param name="side">Port's side.</param>
        /// <param name="otherPortId">Other port identifier.</param>
        /// <param name="otherPortSide">Other port side.</param>
        /// <returns>Specific port connection or null.</returns>
        public PortConnection GetSpecificPortConnection(Side side, int otherPortId, Side otherPortSide)
        {
            // PortConnections1 is searched before PortConnections2, and the first match in either
            // wins.
            var result = PortConnections1.FirstOrDefault(con =>
                (con.Port1.PortId == otherPortId && con.Port1Side == (int)otherPortSide && con.Port2Side == (int)side) ||
                (con.Port2.PortId == otherPortId && con.Port2Side == (int)otherPortSide && con.Port1Side == (int)side));

            if (result != null)
                return result;

            result = PortConnections2.FirstOrDefault(con =>
                (con.Port1.PortId == otherPortId && con.Port1Side == (int)otherPortSide && con.Port2Side == (int)side) ||
                (con.Port2.PortId == otherPortId && con.Port2Side == (int)otherPortSide && con.Port1Side == (int)side));

            return result;
        }

        /// <summary>
        /// Gets a port connection.
        /// </summary>
        /// <param name="side">Port's side.</param>
        /// <param name="isPreloaded">Indicates if the port connection collection is pre loaded.</param>
        /// <returns>Port's relative connection or null.</returns>
        public PortConnection GetPortConnection(Side side, bool isPreloaded = false)
        {
            return GetPortConnections(side, isPreloaded).FirstOrDefault();
        }

        /// <summary>
        /// Gets active port connections (at most two: on the current port side and the other one).
        /// </summary>
        /// <param name="side">Port's side.</param>
        /// <param name="isPreloaded">Indicates if the port connection collection is pre loaded.</param>
        /// <returns>List of active port's connections.</returns>
        public List<PortConnection> GetPortConnections(Side side, bool isPreloaded = false)
        {
            // The wrapper context is disposed when this method returns, so entities from the
            // database branch are detached from it; their navigation properties beyond Port1 and
            // Port2 are not loaded.
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities context = ctx.Context;
                // When isPreloaded is true no query is sent; the result depends entirely on what
                // PortConnections1 and PortConnections2 already hold, so an unloaded collection
                // yields an empty list rather than an error.
                if (isPreloaded)                                                   // get pre loaded, not requesting DB
                {
                    // The preloaded path filters both navigation collections with the same
                    // predicate, so a connection present in both would be returned twice; the
                    // database path returns each row once and eager-loads Port1 and Port2 so
                    // callers can read them after the context is disposed.
                    List<PortConnection> prefiltered = PortConnections1
                                           .Where(con => (con.Port1.PortId == PortId && con.Port1Side == (int)side
                                               || con.Port2.PortId == PortId && con.Port2Side == (int)side)
                                               && con.Status != (int)PortConnection.ConnectionStatus.Detached)
                                           .ToList();
                    prefiltered.AddRange(PortConnections2
                                           .Where(con => (con.Port1.PortId == PortId && con.Port1Side == (int)side
                                               || con.Port2.PortId == PortId && con.Port2Side == (int)side)
                                               && con.Status != (int)PortConnection.ConnectionStatus.Detached)
                                           .ToList());
                    return prefiltered;
                }
                else
                    return context.PortConnections
                                                 .Include("Port1")
                                                 .Include("Port2")
                                                 .Where(con => (con.Port1.PortId == PortId && con.Port1Side == (int)side
                                                        || con.Port2.PortId == PortId && con.Port2Side == (int)side)
                                                        && con.Status != (int)PortConnection.ConnectionStatus.Detached)
                                                 .ToList();
            }
        }

        /// <summary>
        /// Gets the port that attached to current port using specific connection.
        /// If connection is NULL then return NULL. 
        /// Use this method for multiple port return (by multiple connections)
        /// </summary>
        /// <returns>Attached port.</returns>
        private Port GetAttachedPort(PortConnection connection)
        {
            if (connection == null)
                return null;

            // A connection that names neither end as this port is a caller error and throws,
            // rather than returning either end.
            if (connection.Port1.PortId == PortId)
                return connection.Port2;
            else if (connection.Port2.PortId == PortId)
                return connection.Port1;
            else
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Gets the port attached to the current port.
        /// </summary>
        /// <param name="side">Port's side.</param>
        /// <param name="isPreloaded">Indicates if the port connections collection is pre loaded.</param>
        /// <returns>Attached port.</returns>
        public Port GetAttachedPort(Side side, bool isPreloaded = false)
        {
            return GetAttachedPort(GetPortConnection(side, isPreloaded));
        }

        /// <summary>
        /// Gets the port attached to the current port.
        /// Including this port, it can be SP (B or F), CP (B or F) or Device port.
        /// </summary>
        /// <returns>Attached channel port.</returns>
        public IChannelScanned GetAttachedChannelScannedPort()
        {
            // if IChannelScanned port
            if (this is IChannelScanned)
                return this as IChannelScanned;

            // else if in a channel on back or front
            var port = GetAttachedPort(Side.Front);
            // The front attached port is preferred over the back one when both are
            // channel-scanned.
            if (port != null && port is IChannelScanned)
                return port as IChannelScanned;
            var backPort = GetAttachedPort(Side.Back);
            if (backPort != null && backPort is IChannelScanned)
                return backPort as IChannelScanned;

            // else if in a L1
            if (port != null && port is SmartPanelPort)
            {
                var sp = (port as SmartPanelPort).GetSmartPanel();
                // GetSmartPanel is assumed to return a panel here; a null result would throw.
                if (sp.PanelType == (byte)ScannerPortType.PP)
                {
                    if (sp.Architecture == (int)ConnectType.CrossConnect)
                        return port.GetAttachedChannelScannedPort();
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the port attached to the specified port port.
        /// Not including this port, it can be SP (B or F), CP (B or F) or Device port.
        /// </summary>
        /// <param name="side">Port's side.</param>
        /// <returns>Attached channel port.</returns>
        public IChannelScanned GetAttachedChannelScannedPort(Side side)
        {
            // return a channel port on back side
            if (side == Side.Back)
            {
                var port = GetAttachedPort(Side.Back);
                if (port != null && port is IChannelScanned)
                    return port as IChannelScanned;
            }
            // if front return a channel port or port in a L1
            else
            {
                var port = GetAttachedPort(Side.Front);
                if (port != null && port is IChannelScanned)
                    return port as IChannelScanned;

                if (port != null && port is SmartPanelPort)
                {
                    var sp = (port as SmartPanelPort).GetSmartPanel();
                    if (sp.PanelType == (byte)ScannerPortType.PP)
                    {
                        if (sp.Architecture == (int)ConnectType.CrossConnect)
                            return port.GetAttachedChannelScannedPort();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the smart port in the channel, related to the port.
        /// </summary>
        /// <param name="channelPorts">Channel ports if already loaded from other source.</param>
        /// <returns>Attached smart port.</returns>
        public SmartPanelPort GetAttachedSmartPortInChannel(List<Port> channelPorts = null)
        {
            // Without supplied ports the channel is fetched by PortId from ChannelManager.
            if (channelPorts == null)
                channelPorts = ChannelManager.Instance.GetChannelPorts(PortId);

            List<SmartPanelPort> smartPanelPorts = channelPorts.OfType<SmartPanelPort>().ToList();
            if (smartPanelPorts.Count == 0)
                return null;

            // With two smart panel ports in a channel, the one on a data panel is chosen; if
            // neither is a data panel the result is null.
            if (smartPanelPorts.Count == 1)
                return smartPanelPorts.First();

            // else if 2 ports:
            return smartPanelPorts.FirstOrDefault(p => p.GetSmartPanel().PanelType == (byte)ScannerPortType.CC);
        }

        /// <summary>
        /// Gets the SmartPanelPort attached to the port in the channel.
        /// </summary>
        /// <returns>Attached SmartPanelPort.</returns>
        public SmartPanelPort GetAttachedSmartPort()
        {
            // The back side is checked before the front, the reverse of
            // GetAttachedChannelScannedPort.
            Port port = GetAttachedPort(Side.Back);
            if (port is SmartPanelPort)
                return port as SmartPanelPort;

            port = GetAttachedPort(Side.Front);
            if (port is SmartPanelPort)
                return port as SmartPanelPort;

            return null;
        }

        /// <summary>
        /// Get or test the connected scanner from port's channel.
        /// </summary>
        /// <param name="scanner">Scanner instance and in/out parameter.</param>
        /// <param name="isGetScanner">Indicates if get scanner or only test it.</param>
        /// <returns>Returns true if the port has a connected scanner.</returns>
        public bool GetOrTestConnectedScannerFromChannel(ref Scanner scanner, bool isGetScanner)
        {
            // A scanner already passed in ends the search at once and returns false, even if the
            // channel has one.
            if (scanner != null)
                return false;

            // the port is in a channel on a front or back side
            List<Port> channelPorts = ChannelManager.Instance.GetChannelPorts(PortId);

            // A smart panel with a scanner port key is preferred over a contact panel; the key
            // check avoids loading the reference.
            var spPanel = channelPorts.OfType<SmartPanelPort>()
                                      .FirstOrDefault(port => port.GetSmartPanel().ScannerPortReference.EntityKey != null);
            if (spPanel != null)
            {
                if (isGetScanner)
                {
                    // ToList runs the include query so Scanner is loaded before
                    // ScannerPort.Scanner is read.
                    spPanel.GetSmartPanel().ScannerPortReference.CreateSourceQuery().Include(@"Scanner").ToList();
                    scanner = spPanel.GetSmartPanel().ScannerPort.Scanner;
                }
                return true;
            }

            var cpPanel = channelPorts.OfType<ContactPanelPort>()
                                      .FirstOrDefault(port => port.GetContactPanel().ScannerPortReference.EntityKey != null);
            if (cpPanel != null)
            {
                if (isGetScanner)
                {
                    cpPanel.GetContactPanel().ScannerPortReference.CreateSourceQuery().Include(@"Scanner").ToList();
                    scanner = cpPanel.GetContactPanel().ScannerPort.Scanner;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears IP and MAC.
        /// </summary>
        public virtual void ClearMacIpOld()
        {
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities context = ctx.Context;

                if (this is ITerminalEquip)
                {
                    var port = this as ITerminalEquip;

                    port.IP = "";
                    port.MAC = "";
                    ChangeMonitor.Instance.SetChange(context, port as Port, ChangeStatus.Update);
                    context.SaveChanges();
                }
                else if (this is IChannelScanned)
                {
                    if (!MacIps.IsLoaded)
                        MacIps.Load();
                    // Items are removed one at a time from the start because the collection cannot
                    // be changed while it is being iterated.
                    while (MacIps.Count > 0)
                        MacIps.Remove(MacIps.First());

                    ChangeMonitor.Instance.SetChange(context, this, ChangeStatus.Update);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Clears MAC and IPs.
        /// </summary>
        public void ClearMacIp()
        {
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities context = ctx.Context;

                // Terminal equipment data is deleted as an entity rather than blanked, unlike
                // ClearMacIpOld, which sets IP and MAC to empty strings.
                if (this is ITerminalEquip && this is ITerminalEquip)
                {
                    WebEntities.LoadReference(TerminalEquipmentDataReference);
                    if (TerminalEquipmentData != null)
                        context.DeleteObject(TerminalEquipmentData);
                }
                // A port can be both terminal equipment and channel-scanned; both blocks then run.
                if (this is IChannelScanned) // clear MAC/IPs both for Voice and Data channel port
                {
                    if (!MacIps.IsLoaded)
                        MacIps.Load();
                    while (MacIps.Count > 0)
                        MacIps.Remove(MacIps.First());
                }
                // The change is recorded and saved on every call, even when the port is neither
                // kind and nothing was cleared.
                ChangeMonitor.Instance.SetChange(context, this, ChangeStatus.Update);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Verifies if MAC and IPs already exist in the port.
        /// </summary>
        /// <param name="ip">IP to find.</param>
        /// <param name="mac">MAC to find.</param>
        /// <returns>Returns true if both IP and MAC found (MAC address not case sensitive).</returns>
        public virtual bool IsMacIpExists(string ip, string mac)
        {
            if (!MacIps.IsLoaded)
                MacIps.Load();

            // Only the MAC is compared without case; the IP must match exactly. A null mac
            // argument or stored Mac would throw.
            if (MacIps.FirstOrDefault(mi => mi.IP == ip && mi.Mac.ToLower() == mac.ToLower()) != null)
                return true;

            return false;
        }

        /// <summary>
        /// Load direct parent entity.
        /// </summary>
        public void LoadParent()
        {
            // Each reference is loaded only when its key is set and the entity is not yet in
            // memory, so calling this twice does not query again.
            if (RackEquipmentReference.EntityKey != null)
            {
                if (RackEquipment == null)
                    RackEquipmentReference.Load();
            }
            if (LocationReference.EntityKey != null)
            {
                if (Location == null)
                    LocationReference.Load();
            }
        }

        /// <summary>
        /// Gets wo details for traps.
        /// </summary>
        /// <param name="includePortInfo">Indicates if need to include "port" word.</param>
        /// <returns></returns>
        public virtual string GetWoTrapDetails(bool includePortInfo = true)
        {
            if (RackEquipmentReference.EntityKey != null)
            {
                // The reference is reloaded on every call, unlike LoadParent.
                RackEquipmentReference.Load();

                if (includePortInfo)
                    return string.Format("{0} '{1}' {2} {3}", Helper.GetEnumValueName((EquipmentType)RackEquipment.EquipType), RackEquipment.EquipName, Helper.GetEnumValueName(EquipPortType.DefaultPort), PortNum);
                else
                    return string.Format("{0} {1} '{2}'", Helper.GetEnumValueName((ScannerPortType)(RackEquipment as BasePanel).PanelType), Helper.GetEnumValueName((EquipmentType)RackEquipment.EquipType), RackEquipment.EquipName);
            }
            else if (LocationReference.EntityKey != null)
            {
                LocationReference.Load();
                return string.Format("{0} {1}", Helper.GetEnumValueName((LocationType)Location.Type), Location.Name);
            }
            else
                throw new InvalidOperationException();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Creates specific Port instance.
        /// </summary>
        /// <param name="t">Type or base type.</param>
        /// <param name="hwType">Hw type.</param>
        /// <returns>Specific or base port instance.</returns>
        public static Port CreateInstance(Type t, PanelHWType hwType)
        {
            if (t == typeof(SwitchPort))
                return new SwitchPort();
            if (t == typeof(ServerPort))
                return new ServerPort();
            if (t == typeof(RackEndDevicePort))
                return new RackEndDevicePort();
            if (t == typeof(OutletPort))
                return new OutletPort();
            if (t == typeof(DevicePort))
                return new DevicePort();
            if (t == typeof(BasePanelPort))
                return new BasePanelPort();
            // A smart panel port request is mapped to a concrete subtype by hardware: copper for
            // CuHW, fiber for any other value.
            if (t == typeof(SmartPanelPort))
            {
                if (hwType == PanelHWType.Copper)
                    return new CopperPort();
                else
                    return new FiberPort();
            }
            // Types not listed here, including other panel port subtypes, are not created.
            throw new NotImplementedException();
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Detaches front port from patch cord/permanent link.
        /// </summary>
        /// <param name="context">Data context.</param>
        /// <param name="isWo">Indicates if operation is from WO.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        /// <returns>Returns port connection or null.</returns>
        public virtual PortConnection DetachFrontPort(WebEntities context, bool isWo, bool isPreloaded = false)
        {
            return null;
        }

        /// <summary>
        /// Attaches front port.
        /// </summary>
        /// <param name="otherPort">Other port instance.</param>
        /// <param name="otherPortSide">Other port's side.</param>
        /// <param name="context">Data context.</param>
        /// <param name="isWo">Indicates if operation is from WO.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        /// <returns>Returns port connection or null.</returns>
        public virtual PortConnection AttachFrontPort(Port otherPort, Port.Side otherPortSide, WebEntities context, bool isWo, bool isPreloaded = false)
        {
            return null;
        }

        /// <summary>
        /// Detaches back port from patch cord/permanent link.
        /// </summary>
        /// <param name="context">Data context.</param>
        /// <param name="isWo">Indicates if operation is from WO.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        /// <returns>Returns port connection or null.</returns>
        public virtual PortConnection DetachBackPort(WebEntities context, bool isWo, bool isPreloaded = false)
        {
            return null;
        }

        /// <summary>
        /// Attaches back port.
        /// </summary>
        /// <param name="otherPort">Other port instance.</param>
        /// <param name="otherPortSide">Other port's side.</param>
        /// <param name="context">Data context.</param>
        /// <param name="isWo">Indicates if operation is from WO.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        /// <returns>Returns port connection or null.</returns>
        public virtual PortConnection AttachBackPort(Port otherPort, Port.Side otherPortSide, WebEntities context, bool isWo, bool isPreloaded = false)
        {
            return null;
        }

        /// <summary>
        /// Common method to updates scanning data if port was attached with detachFront method.
        /// </summary>
        /// <param name="context">Data context.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        public void CompleteDataOnAttachFront(Port attachedPort, Port.Side side, WebEntities context, bool isPreloaded = false)
        {
            try
            {
                // +++ complete discovery data
                List<Port> channelPorts = ChannelManager.Instance.GetChannelPorts(PortId, isPreloaded);
                CompleteDiscoveryDataOnAttach(channelPorts, context);

                // +++ complete free/used state
                CompleteChannelStateOnAttach(channelPorts, context, isPreloaded);
                try
                {
                    context.SaveChanges();
                }
                catch (Exception)
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                    context.SaveChanges();
                }

                // +++ complete channel scan data
                CompleteChannelScanOnAttach(Side.Front, context, isPreloaded);
                // The attached port updates its own scan data for the side it was connected on,
                // which may differ from this port's side.
                attachedPort.CompleteChannelScanOnAttach(side, context, isPreloaded);

                // +++ raise PC attach alarm
                if (side == Port.Side.Front)
                    NotifyManager.Instance.RaisePcConnectedAlarm(null, GetPortConnection(Side.Front, isPreloaded), context);

                // update all changes
                try
                {
                    context.SaveChanges();
                }
                catch (Exception)
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
            }
        }

        /// <summary>
        /// Common method to updates scanning data if port was attached with detachBack method.
        /// </summary>
        /// <param name="context">Data context.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        public void CompleteDataOnAttachBack(Port attachedPort, Port.Side side, WebEntities context, bool isPreloaded = false)
        {
            try
            {
                // +++ complete discovery data
                List<Port> channelPorts = ChannelManager.Instance.GetChannelPorts(PortId, isPreloaded);
                CompleteDiscoveryDataOnAttach(channelPorts, context);

                // +++ complete free/used state
                CompleteChannelStateOnAttach(channelPorts, context, isPreloaded);
                try
                {
                    context.SaveChanges();
                }
                catch (Exception)
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                    context.SaveChanges();
                }

                // +++ complete channel scan data
                CompleteChannelScanOnAttach(Side.Back, context, isPreloaded);
                attachedPort.CompleteChannelScanOnAttach(side, context, isPreloaded);

                // update all changes
                try
                {
                    context.SaveChanges();
                }
                catch (Exception)
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
            }
        }

        /// <summary>
        /// Common method to updates scanning data if port was detached with detachFront method.
        /// </summary>
        /// <param name="detachedPort">Detached port.</param>
        /// <param name="context">Data context.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        public void CompleteDataOnDetachFront(Port detachedPort, Port.Side side, bool isWo, WebEntities context, bool isPreloaded = false)
        {
            try
            {
                // +++ complete discovery data
                List<Port> channelPorts = ChannelManager.Instance.GetChannelPorts(PortId, isPreloaded);
                // Both channels are read before any update, because after detaching the two ports
                // belong to different channels.
                List<Port> detachedChannelPorts = ChannelManager.Instance.GetChannelPorts(detachedPort.PortId, isPreloaded);
                CompleteDiscoveryDataOnDetach(channelPorts, context);
                detachedPort.CompleteDiscoveryDataOnDetach(detachedChannelPorts, context);

                // +++ complete free/used state
                CompleteChannelStateOnDetach(channelPorts, context, isPreloaded);
                detachedPort.CompleteChannelStateOnDetach(detachedChannelPorts, context, isPreloaded);
                try
                {
                    context.SaveChanges();
                }
                catch (Exception)
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                    context.SaveChanges();
                }

                // +++ complete channel scan data
                CompleteChannelScanOnDetach(Side.Front, context, isPreloaded);
                detachedPort.CompleteChannelScanOnDetach(side, context, isPreloaded);

                // +++ raise PC detach alarm
                if (side == Port.Side.Front)
                    NotifyManager.Instance.RaisePcDisconnectedAlarm(null, null, this, detachedPort, isWo, context);

                // update all changes
                try
                {
                    context.SaveChanges();
                }
                catch (Exception)
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
            }
        }

        /// <summary>
        /// Common method to updates scanning data if port was detached with detachBack method.
        /// </summary>
        /// <param name="detachedPort">Detached port.</param>
        /// <param name="context">Data context.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        public void CompleteDataOnDetachBack(Port detachedPort, Port.Side side, WebEntities context, bool isPreloaded = false)
        {
            try
            {
                // +++ complete discovery data
                List<Port> channelPorts = ChannelManager.Instance.GetChannelPorts(PortId, isPreloaded);
                List<Port> detachedChannelPorts = ChannelManager.Instance.GetChannelPorts(detachedPort.PortId, isPreloaded);
                CompleteDiscoveryDataOnDetach(channelPorts, context);
                detachedPort.CompleteDiscoveryDataOnDetach(detachedChannelPorts, context);

                // +++ complete free/used state
                CompleteChannelStateOnDetach(channelPorts, context, isPreloaded);
                detachedPort.CompleteChannelStateOnDetach(detachedChannelPorts, context, isPreloaded);
                try
                {
                    context.SaveChanges();
                }
                catch (Exception)
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                    context.SaveChanges();
                }

                // +++ complete channel scan data
                CompleteChannelScanOnDetach(Side.Back, context, isPreloaded);
                detachedPort.CompleteChannelScanOnDetach(side, context, isPreloaded);

                // update all changes
                try
                {
                    context.SaveChanges();
                }
                catch (Exception)
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
            }
        }

        /// <summary>
        /// Updates discovery data if port was attached with detachFront or detachBack methods.
        /// </summary>
        /// <param name="channelPorts">Champs of ports.</param>
        /// <param name="context">Data context.</param>
        public virtual void CompleteDiscoveryDataOnAttach(List<Port> channelPorts, WebEntities context)
        {
            // Ports with PortId 0 or less are skipped as not yet saved; only the first saved
            // switch port is used.
            Port switchPort = channelPorts.FirstOrDefault(s => s.PortId > 0 /*not postponed*/ && s is SwitchPort);
            if (switchPort != null)
            {
                if (!switchPort.MacIps.IsLoaded)
                    switchPort.MacIps.Load();
                if (switchPort.MacIps.Count > 0)
                {
                    foreach (var scannedPort in channelPorts.Where(p => p.PortId > 0 && p.PortId != switchPort.PortId))
                    {
                        if (scannedPort is ITerminalEquip)
                        {
                            (scannedPort as ITerminalEquip).IP = switchPort.MacIps.FirstOrDefault().IP;
                            (scannedPort as ITerminalEquip).MAC = switchPort.MacIps.FirstOrDefault().Mac;
                            ChangeMonitor.Instance.SetChange(context, scannedPort, ChangeStatus.Update);
                        }
                        else if (scannedPort is IChannelScanned)
                        {
                            foreach (var macip in switchPort.MacIps)
                            {
                                if (!(scannedPort as IChannelScanned).IsMacIpExists(macip.IP, macip.Mac))
                                {
                                    (scannedPort as IChannelScanned).MacIps.Add(macip);
                                    ChangeMonitor.Instance.SetChange(context, scannedPort, ChangeStatus.Update);
                                }
                            }
                        }
                    }
                }
                else
                // 9690 - don't make ICMP for L1, L3:
                if (channelPorts.FirstOrDefault(s => s.PortId > 0 /*not postponed*/ && s is SmartPanelPort) == null)
                {
                    if (channelPorts.Count(c => c.PortId > 0 /*not postponed*/ && (c is RackEndDevicePort || c is DevicePort)) == 2)
                        DiscoveryManager.Instance.AddSwitchRequest((switchPort as SwitchPort).GetSwitch(), RequestType.Manual);
                }
            }
        }

        /// <summary>
        /// Updates discovery data if port was detached with detachFront or detachBack methods.
        /// </summary>
        /// <param name="channelPorts">Champs of ports.</param>
        /// <param name="context">Data context.</param>
        public virtual void CompleteDiscoveryDataOnDetach(List<Port> channelPorts, WebEntities context)
        {
            Port switchPort = channelPorts.FirstOrDefault(s => s.PortId > 0 /*not postponed*/ && s is SwitchPort);
            // Without a switch in the channel every channel port loses its MAC/IP data; with a
            // switch they are left in place and ICMP monitoring starts for each switch IP, unless
            // a smart panel port is present.
            if (switchPort == null)                                                  // clear MAC/IPs (only for non-SW ports)
            {
                foreach (var scannedPort in channelPorts)
                    scannedPort.ClearMacIp();
            }
            else
            // 9690 - don't make ICMP for L1, L3:
            if (channelPorts.FirstOrDefault(s => s.PortId > 0 /*not postponed*/ && s is SmartPanelPort) == null)
            {
                // icmp monitoring for switch port
                if (!switchPort.MacIps.IsLoaded)
                    switchPort.MacIps.Load();
                foreach (var macip in switchPort.MacIps)
                    DiscoveryManager.Instance.StartIcmp(macip.IP, switchPort.PortId, false);
            }
        }

        /// <summary>
        /// Updates channel scans data if port was attached with detachFront or detachBack methods.
        /// </summary>
        /// <param name="side">Port's side.</param>
        /// <param name="context">Data context.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        public virtual void CompleteChannelScanOnAttach(Port.Side side, WebEntities context, bool isPreloaded = false)
        {
        }

        /// <summary>
        /// Updates channel scans data if port was detached with detachFront or detachBack methods.
        /// </summary>
        /// <param name="side">Port's side.</param>
        /// <param name="context">Data context.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        public virtual void CompleteChannelScanOnDetach(Port.Side side, WebEntities context, bool isPreloaded = false)
        {
        }

        /// <summary>
        /// Updates 'free/used' channel state.
        /// </summary>
        /// <param name="channelPorts">Champs of ports.</param>
        /// <param name="context">Data context.</param>
        /// <param name="isPreloaded">Indicates if collection is pre loaded.</param>
        public virtual void CompleteChannelStateOnAttach(List<Port> channelPorts, WebEntities context, bool isPreloaded = false)
        {
            // The outlet/server status is set to true on attach as well as detach, using the first
            // smart panel port, which may be null.
            ChannelManager.Instance.SetOutletServerStatus(true, channelPorts.OfType<SmartPanelPort>().FirstOrDefault(), isPreloaded);
            ChannelManager.Instance.UpdateChannelOnOutlet(context, channelPorts);
        }

        /// <summary>
        /// Updates 'free/used' channel state.
        /// </summary>
        /// <param name="channelPorts">Champs of ports.</param>
        /// <param name="context">Data context.</param>
        public virtual void CompleteChannelStateOnDetach(List<Port> channelPorts, WebEntities context, bool isPreloaded = false)
        {
            ChannelManager.Instance.SetOutletServerStatus(true, channelPorts.OfType<SmartPanelPort>().FirstOrDefault(), isPreloaded);

            // On detach the outlet channel is updated only when an outlet is still in the channel;
            // attach updates it unconditionally.
            if (channelPorts.Any(p => p is OutletPort))
                ChannelManager.Instance.UpdateChannelOnOutlet(context, channelPorts);
        }

        #endregion

        public static Port GetPortNoRef(int portID)
        {
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities context = ctx.Context;

                // The port is read first to find its parent type; scanner ports are read again
                // with MacIps and TerminalEquipmentData loaded, because the context is disposed on
                // return and they cannot be loaded later.
                Port p = (from port in context.Ports
                          where port.PortId == portID
                          select port).FirstOrDefault();

                if (p == null)
                    return null;

                p.LoadParent();

                if (p.RackEquipment != null && p.RackEquipment.EquipType == (int)EquipmentType.Scanner)
                {
                    return (from port in context.Ports.Include("MacIps").Include("TerminalEquipmentData")
                            where port.PortId == portID
                            select port).FirstOrDefault();
                }

                return p;
            }

        }

        /// <summary>
        /// update the port switch history
        /// </summary>
        public virtual Port Update()
        {
            throw new NotImplementedException();
        }
    }
}
