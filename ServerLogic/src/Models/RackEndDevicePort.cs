/*
 * Entity Framework entity for a port on rack end equipment. It extends Port with compatibility,
 * uplink and cable fields, works out the port's front-side state from its first front connection,
 * and exposes SNMP, IP and MAC details stored in a linked TerminalEquipmentData record. The
 * terminal-equipment getters return an empty string until that reference has a key. The setters
 * first call InitTerminalEquipmentData, which creates and saves the record in a separate
 * WebEntityWrapper context when none is linked. ClearMacIpOld deletes that record again.
 */
using System;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(global::ServerLogic.Models.ServerPort))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(global::ServerLogic.Models.SwitchPort))]
    [global::System.Runtime.Serialization.KnownTypeAttribute(typeof(global::ServerLogic.Models.LanPort))]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="RackEndDevicePort")]
    [Serializable()]
    public partial class RackEndDevicePort : Port, IChannelScanned, ITerminalEquip
    {
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool IsCompatible
        {
            get
            {
                return _IsCompatible;
            }
            set
            {
                // The order is fixed for every scalar setter: partial Changing hook,
                // ReportPropertyChanging, validation through SetValidValue, ReportPropertyChanged,
                // then the Changed hook. There is no equality check here, so assigning the current
                // value still reports a change to the context.
                OnIsCompatibleChanging(value);
                ReportPropertyChanging("IsCompatible");
                _IsCompatible = StructuralObject.SetValidValue(value, "IsCompatible");
                ReportPropertyChanged("IsCompatible");
                OnIsCompatibleChanged();
            }
        }
        private bool _IsCompatible;
        partial void OnIsCompatibleChanging(bool value);
        partial void OnIsCompatibleChanged();

        /// <summary>
        /// Identifies is the port is uplink port or not
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> IsUplinkPort
        {
            get
            {
                return _IsUplinkPort;
            }
            set
            {
                OnIsUplinkPortChanging(value);
                ReportPropertyChanging("IsUplinkPort");
                _IsUplinkPort = StructuralObject.SetValidValue(value, "IsUplinkPort");
                ReportPropertyChanged("IsUplinkPort");
                OnIsUplinkPortChanged();
            }
        }
        private Nullable<bool> _IsUplinkPort;
        partial void OnIsUplinkPortChanging(Nullable<bool> value);
        partial void OnIsUplinkPortChanged();
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> CableType
        {
            get
            {
                return _CableType;
            }
            set
            {
                OncableTypeChanging(value);
                ReportPropertyChanging("CableType");
                _CableType = StructuralObject.SetValidValue(value, "CableType");
                ReportPropertyChanged("CableType");
                OncableTypeChanged();
            }
        }
        private Nullable<int> _CableType;
        partial void OncableTypeChanging(Nullable<int> value);
        partial void OncableTypeChanged();
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> CableColor
        {
            get
            {
                return _CableColor;
            }
            set
            {
                OnCableColorChanging(value);
                ReportPropertyChanging("CableColor");
                _CableColor = StructuralObject.SetValidValue(value, "CableColor");
                ReportPropertyChanged("CableColor");
                OnCableColorChanged();
            }
        }
        private Nullable<int> _CableColor;
        partial void OnCableColorChanging(Nullable<int> value);
        partial void OnCableColorChanged();
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<double> CableLength
        {
            get
            {
                return _CableLength;
            }
            set
            {
                OnCableLengthChanging(value);
                ReportPropertyChanging("CableLength");
                _CableLength = StructuralObject.SetValidValue(value, "CableLength");
                ReportPropertyChanged("CableLength");
                OnCableLengthChanged();
            }
        }
        private Nullable<double> _CableLength;
        partial void OnCableLengthChanging(Nullable<double> value);
        partial void OnCableLengthChanged();

        #endregion

        #region Factory Method
    
        /// <summary>
        /// Create a new RackEndDevicePort object.
        /// </summary>
        /// <param name="portId">Initial value of the PortId property.</param>
        /// <param name="hwType">Initial value of the HwType property.</param>
        /// <param name="connectorType">Initial value of the ConnectorType property.</param>
        /// <param name="portNum">Initial value of the PortNum property.</param>
        /// <param name="orientation">Initial value of the Orientation property.</param>
        /// <param name="isCompatible">Initial value of the IsCompatible property.</param>
        public static RackEndDevicePort CreateRackEndDevicePort(global::System.Int32 portId, global::System.Int32 hwType, global::System.Int32 connectorType, global::System.Int32 portNum, global::System.Int32 orientation, global::System.Boolean isCompatible)
        {
            // Only the non-nullable fields are set here. IsUplinkPort and the cable fields stay
            // null until assigned.
            RackEndDevicePort rackEndDevicePort = new RackEndDevicePort();
            rackEndDevicePort.PortId = portId;
            rackEndDevicePort.HwType = hwType;
            rackEndDevicePort.ConnectorType = connectorType;
            rackEndDevicePort.PortNum = portNum;
            rackEndDevicePort.Orientation = orientation;
            rackEndDevicePort.IsCompatible = isCompatible;
            return rackEndDevicePort;
        }

        #endregion
        #region Front State
        /// <summary>
        /// The state is computed from the first front connection. With none, the port stays Unused.
        /// If either end's side is Undefined, the base Port logic decides instead. Otherwise the
        /// port is Connected, or Missing when the far end is an inter-connect scanned panel port
        /// reporting not connected. An attached or detached work order then overrides either
        /// result.
        /// </summary>
        public override void RefreshFrontState(WebEntities context, List<PortConnection> cachedFrontConns = null, bool isPreloaded = false)
        {
            // This reset is what leaves the port Unused when no front connection is found below.
            _frontState = FrontState.Unused;
            PortConnection firstChannel = null;
            // A null cache triggers a query. An empty cached list also gives null here, so the
            // port stays Unused without querying.
            if (cachedFrontConns == null) firstChannel = GetPortConnection(Side.Front);
            else firstChannel = cachedFrontConns.FirstOrDefault();
            if (firstChannel != null)
            {
                if (firstChannel.Port1Side == (int)Side.Undefined || firstChannel.Port2Side == (int)Side.Undefined)
                {
                    // Not sure this is the last port or it can get connected
                    base.RefreshFrontState(context, cachedFrontConns);
                    return;
                }

                // The connection may list this port as either end, so the far end is whichever
                // side does not match this PortId.
                var otherPort = (firstChannel.Port1.PortId == this.PortId) ? firstChannel.Port2 : firstChannel.Port1;
                otherPort.LoadParent();
                bool shouldCheck = false;
                if (otherPort is BasePanelPort)
                {
                    Scanner scanner = null;
                    // shouldCheck becomes true only for a panel port whose
                    // GetOrTestAttachedScanner call returns true. Every other kind of far port
                    // skips the online check and ends up Connected.
                    shouldCheck = (otherPort as BasePanelPort).GetOrTestAttachedScanner(ref scanner);
                    //for the "homeless" migrated panels - if the other port is basepanelport (smartport/passiveport), and missing scanner is an offline scanner
                    // this is an "offline" panel, if the check fails here, it means the port is "disconnected" since we dont know exatly what kind of "disconnected" use the "missing" state.
                }
                // All three conditions must hold. Because shouldCheck is only ever set inside the
                // BasePanelPort branch, the BasePanelPort casts below cannot be null.
                if (SiteLicenseService.LicensingManager.Instance.IsServerOnlineMode() && otherPort is IScannedPort && shouldCheck)
                {
                    // Only inter-connect panels can report Missing; a null IsConnected counts
                    // the same as false.
                    if ((otherPort as BasePanelPort).Architecture == (int)ConnectType.InterConnect && ((otherPort as IScannedPort).IsConnected == null 
                        || (otherPort as IScannedPort).IsConnected == false))
                    {
                        _frontState = FrontState.Missing;
                    }
                    else
                    {
                        _frontState = FrontState.Connected;
                    }
                }
                else _frontState = FrontState.Connected;
                // Work-order statuses take precedence over Missing or Connected. A null
                // IsWoPastDue counts as not past due.
                if (firstChannel.Status == (int)PortConnection.ConnectionStatus.AttachedWO)
                {
                    _frontState = FrontState.WoConnect;
                    if (firstChannel.IsWoPastDue == true) _frontState = FrontState.WoConnectPastDue;
                }
                else if (firstChannel.Status == (int)PortConnection.ConnectionStatus.DetachedWO)
                {
                    _frontState = FrontState.WoDisconnect;
                    if (firstChannel.IsWoPastDue == true) _frontState = FrontState.WoDisconnectPastDue;
                }
            }
        }

        #endregion

        #region TerminalEquipment
       
        /// <summary>
        /// The port itself implements ITerminalEquip, so it returns itself and both parameters are
        /// ignored.
        /// </summary>
        public ITerminalEquip AttachedTermEquipment(bool isPreloaded = false, WebEntities context = null)
        {
            return this;
        }

        public string SnmpContact
        {
            get
            {
                // The EntityKey test avoids loading a reference that does not exist. Without a
                // linked record, the getter returns an empty string rather than null.
                if (this.TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(this.TerminalEquipmentDataReference);
                    return this.TerminalEquipmentData.SnmpContact;
                }
                return "";
            }
            set
            {
                // This makes sure a TerminalEquipmentData instance exists and is loaded before the
                // assignment. Otherwise the property access would hit a null record.
                InitTerminalEquipmentData();
                this.TerminalEquipmentData.SnmpContact = value;
            }
        }

        public string SnmpDesc
        {
            get
            {
                if (this.TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(this.TerminalEquipmentDataReference);
                    return this.TerminalEquipmentData.SnmpDesc;
                }
                return "";
            }
            set
            {
                InitTerminalEquipmentData();
                this.TerminalEquipmentData.SnmpDesc = value;
            }
        }

        public string SnmpLocation
        {
            get
            {
                if (this.TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(this.TerminalEquipmentDataReference);
                    return this.TerminalEquipmentData.SnmpLocation;
                }
                return "";
            }
            set
            {
                InitTerminalEquipmentData();
                this.TerminalEquipmentData.SnmpLocation = value;
            }
        }

        public string SnmpName
        {
            get
            {
                if (this.TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(this.TerminalEquipmentDataReference);
                    return this.TerminalEquipmentData.SnmpName;
                }
                return "";
            }
            set
            {
                InitTerminalEquipmentData();
                this.TerminalEquipmentData.SnmpName = value;
            }
        }
        public string IP
        {
            get
            {
                if (this.TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(this.TerminalEquipmentDataReference);
                    return this.TerminalEquipmentData.IP;
                }
                return "";
            }
            set
            {
                InitTerminalEquipmentData();
                this.TerminalEquipmentData.IP = value;
            }
        }
        public string MAC
        {
            get
            {
                if (this.TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(this.TerminalEquipmentDataReference);
                    return this.TerminalEquipmentData.MAC;
                }
                return "";
            }
            set
            {
                InitTerminalEquipmentData();
                this.TerminalEquipmentData.MAC = value;
            }
        }

        /// <summary>
        /// With no key, a new record is added and saved at once in a separate context, so the
        /// reference gets a key. The getters then take their loading branch. With a key, the
        /// existing record is loaded instead.
        /// </summary>
        private void InitTerminalEquipmentData()
        {
            if (this.TerminalEquipmentDataReference.EntityKey == null)
            {
                this.TerminalEquipmentData = new TerminalEquipmentData();
                using (WebEntityWrapper wrapper = new WebEntityWrapper())
                {
                    var context = wrapper.Context;
                    context.AddToTerminalEquipmentDatas(this.TerminalEquipmentData);
                    context.SaveChanges();
                }
            }
            else
            {
                WebEntities.LoadReference(this.TerminalEquipmentDataReference);
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when no TerminalEquipmentData is linked. Otherwise the record is deleted in
        /// a new context, the port is flagged with ChangeMonitor as updated, and the deletion is
        /// saved.
        /// </summary>
        public override void ClearMacIpOld()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                WebEntities.LoadReference(this.TerminalEquipmentDataReference);
                if (this.TerminalEquipmentData != null)
                {
                    context.DeleteObject(this.TerminalEquipmentData);
                    ChangeMonitor.Instance.SetChange(context, this, ChangeStatus.Update);
                    context.SaveChanges();
                }
            }
        }

    }
}
