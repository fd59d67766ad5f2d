using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Collections;
using System.Data.Objects;
using System.Diagnostics;

using ServerLogic.SiteLicenseService;
using CommonServersLib.Translations;
using ServerLogic.Security;
using CommonServersLib;


namespace ServerLogic.Models
{
    [Serializable()]
    [DataContract(IsReference = true), KnownType(typeof(FiberPort)), KnownType(typeof(CopperPort))]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="SmartPanelPort")]
    public abstract class SmartPanelPort : BasePanelPort
    {
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public System.Nullable<bool> LedStatus
        {
            get
            {
                return _LedStatus;
            }
            set
            {
                this.ReportPropertyChanging("LedStatus");
                _LedStatus = StructuralObject.SetValidValue(value, "LedStatus");
                this.ReportPropertyChanged("LedStatus");
            }
        }
        private System.Nullable<bool> _LedStatus;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public int ChannelState
        {
            get
            {
                return _ChannelState;
            }
            set
            {
                this.ReportPropertyChanging("ChannelState");
                _ChannelState = StructuralObject.SetValidValue(value, "ChannelState");
                this.ReportPropertyChanged("ChannelState");
            }
        }
        private int _ChannelState;

        #endregion

        #region PreRefresh

        /// <summary>
        /// Fill up local cache with everything we need for refresh
        /// </summary>
        public override void RefreshFrontState(WebEntities context, List<PortConnection> cachedFrontConns = null, bool isPreloaded = false)
        {
            _frontState = FrontState.Unused;

            // Check EquipSubType and carry out RefreshFrontInterconnect if it's interconnect
            // Otherwise carry out crossconnect state refresk
            if(Architecture == (int)ConnectType.InterConnect)
                SetFrontForInterconnect(context,cachedFrontConns);
            else
                SetFrontForCrossconnect(context,cachedFrontConns);
        }

        /// <summary>
        /// Set FrontState for interconnect port
        /// </summary>
        private void SetFrontForInterconnect(WebEntities context, List<PortConnection> cachedFrontConns = null)
        {
            if(Architecture == (int)ConnectType.InterConnect)
            {
                // Default state is Unused
                _frontState = FrontState.Unused;

                // check general connection
                PortConnection frontPortConn = null;
                // A null cache means query the database for the front connection; a supplied list
                // is trusted and only its first entry is used, so callers must pass interconnect
                // connections already filtered to this port.
                if(cachedFrontConns == null)//used all the time except FindServer
                    frontPortConn = GetPortConnection(Side.Front, false);
                else
                    frontPortConn = cachedFrontConns.FirstOrDefault();
                if (frontPortConn != null)
                {
                    // We found a connection
                    Scanner scanner = null;
                    // Missing is only possible in online mode for a scanned port with a reachable
                    // scanner; GetOrTestAttachedScanner is called with isGetScanner false, so it
                    // only tests that the panel has a scanner port and leaves scanner null.
                    if (LicensingManager.Instance.IsServerOnlineMode() && (this is IScannedPort)
                        && GetOrTestAttachedScanner(ref scanner, false) && IsConnected != true)
                    {// Scanner attached port is disconnected
                        _frontState = FrontState.Missing;
                    }
                    else
                    {
                        _frontState = FrontState.Connected;
                    }

                    // Check if WO is take place for this connection
                    if (frontPortConn.Status == (int)PortConnection.ConnectionStatus.AttachedWO)
                    {// Connect WO
                        _frontState = FrontState.WoConnect;
                        // IsWoPastDue is nullable; only an explicit true upgrades to the past-due
                        // state.
                        if (frontPortConn.IsWoPastDue == true)
                        {// Past Due WO
                            _frontState = FrontState.WoConnectPastDue;
                        }
                    }
                    else if (frontPortConn.Status == (int)PortConnection.ConnectionStatus.DetachedWO)
                    {// Disconnect WO
                        _frontState = FrontState.WoDisconnect;
                        if (frontPortConn.IsWoPastDue == true)
                        {// Past Due WO
                            _frontState = FrontState.WoDisconnectPastDue;
                        }
                    }
                }
                else
                {// No connections found, what about attached copper
                    // With no connection record, a scanned port whose channel reports connected is
                    // shown as Used rather than Unused.
                    if(this is IScannedPort && (this as IScannedPort).IsConnected == true)
                    {// Check if cable is connected to CHANNEL, and if managed port > use it
                        _frontState = FrontState.Used;
                    }
                    else
                    {// scan attached copper, if available and is scanned report as Used in case 
                        // For interconnect the copper port is looked up on the back side; status 3
                        // is the only scanner status that marks the port Used.
                        Port attachedCopper = GetAttachedPort(Side.Back, false);
                        if(attachedCopper != null && attachedCopper is CopperPort)
                        {
                            if ((attachedCopper as CopperPort).ScannerStatus == (int)OutletStatus.DeviceAndSwitch)
                               _frontState = FrontState.Used;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set FrontState for Crossconnect port
        /// </summary>
        private void SetFrontForCrossconnect(WebEntities context, List<PortConnection> cachedFrontConns = null)
        {
            // Check general connection
            List<PatchCord> frontPortConns = null;
            // A null cache means load patch cords from the database; a supplied list is filtered
            // to PatchCord entries only, so other connection kinds are ignored.
            if(cachedFrontConns == null)//used in SVRM
                frontPortConns = GetPatchCords(false);
            else
                frontPortConns = cachedFrontConns.OfType<PatchCord>().ToList();
            // Two or more patch cords on one crossconnect port cannot be resolved to one state, so
            // Mixed is reported and work order status is not examined.
            if (frontPortConns.Count > 1)
            {// More than one attached patchcord, this is a Mixed state for cross riser
                _frontState = FrontState.Mixed;
            }
            else
            {
                // Default state is Unused
                _frontState = FrontState.Unused;

                if (frontPortConns.Count == 1)
                {// Get attached backport
                    PatchCord patchCord = frontPortConns[0];

                    // Get state
                    if (patchCord.IsConnected == true && patchCord.IsDesigned == true)
                    {// Connected
                        _frontState = FrontState.Connected;
                    }
                    else if (patchCord.IsConnected == true && patchCord.IsDesigned == false)
                    {// Detected
                        _frontState = FrontState.Detected;
                    }
                    else if (patchCord.IsConnected == false && patchCord.IsDesigned == true)
                    {// Missing
                        _frontState = FrontState.Missing;
                    }

                    // Check if WO is take place for this connection
                    if (patchCord.Status == (int)PortConnection.ConnectionStatus.AttachedWO)
                    {// Connect WO
                        _frontState = FrontState.WoConnect;
                        if (patchCord.IsWoPastDue == true)
                        {// Past Due WO
                            _frontState = FrontState.WoConnectPastDue;
                        }
                    }
                    else if (patchCord.Status == (int)PortConnection.ConnectionStatus.DetachedWO)
                    {// Disconnect WO
                        _frontState = FrontState.WoDisconnect;
                        if (patchCord.IsWoPastDue == true)
                        {// Past Due WO
                            _frontState = FrontState.WoDisconnectPastDue;
                        }
                    }
                }
                else
                {// no PCs attached
                    // what about attached copper
                    if(this is IScannedPort && (this as IScannedPort).IsConnected == true)
                    {
                        _frontState = FrontState.Used;
                    }
                    else
                    {// scan attached copper, if available and is scanned report as Used in case
                        // Unlike the interconnect path, the crossconnect path checks this port's
                        // own scanner status rather than an attached back port.
                        if(this is CopperPort)
                        {
                            if ((this as CopperPort).ScannerStatus == (int)OutletStatus.DeviceAndSwitch)
                                _frontState = FrontState.Used;
                        }
                    }
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Retrieves the attached SmartPanelPort (2)
        /// </summary>
        public SmartPanel GetSmartPanel()
        {
            try
            {
                // Lazy-loads the panel reference when it is not yet in memory.
                if (RackEquipment == null)
                {
                    WebEntities.LoadReference(RackEquipmentReference);
                }

                SmartPanel smartPanel = RackEquipment as SmartPanel;
                // Any failure, including a load error or equipment that is not a SmartPanel,
                // surfaces as the same NullReferenceException, so callers never receive null from
                // this method.
                if (smartPanel == null)
                {
                    throw new NullReferenceException("DB ERROR");
                }
                return smartPanel;
            }
            catch (Exception)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }

        /// <summary>
        /// Checks for the potential connection to ContactPanelPort via patch cord (toDelete!!)
        /// To have physical patch cord connection, port arch must be set to Crossconnect
        /// </summary>
        public ContactPanelPort GetContactPanelPort_toDelete()
        {
            try
            {
                Port attachedContactPanelPort = GetAttachedPort(Side.Back, false);
                if (attachedContactPanelPort == null || !(attachedContactPanelPort is ContactPanelPort))
                {
                    return null;
                }
                return attachedContactPanelPort as ContactPanelPort;
            }
            catch (Exception)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }
        #endregion

        #region Members
        /// <summary>
        /// Timestamp of panel port creation. Created for scan/sync duplication algorithm
        /// </summary>
        private DateTime m_timestamp = DateTime.Now.ToUniversalTime();
        /// <summary>
        /// Set to UTC creation time and reset on deserialization, so the value reflects when this
        /// instance was materialized in this process, not a stored value.
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        /// <summary>
        /// Indicates if this port is of interconnect type
        /// </summary>
        public bool IsInterconnect
        {
            get { return Architecture == (int)ConnectType.InterConnect; }
        }
        /// <summary>
        /// Indicates if is_connected from channel table is false
        /// </summary>
        public bool IsNotUsed
        {
            get
            {
                // Non-scanned ports are never reported as not used; a scanned port with a null
                // IsConnected counts as not used.
                if (this is IScannedPort)
                {
                    if ((this as IScannedPort).IsConnected != null)
                        return (this as IScannedPort).IsConnected == false;
                    
                    return true;
                }
                
                return false;
            }
        }
        /// <summary>
        /// Indicates if is_connected from channel table is true
        /// </summary>
        public bool IsUsed
        {
            get
            {
                if (this is IScannedPort)
                    return (this as IScannedPort).IsConnected == true;
                
                return false;
            }
        }
        /// <summary>
        /// Indicates if is_connected from channel table is null
        /// </summary>
        public bool IsUnknown
        {
            get
            {
                // Despite the name, this only reports whether the port is not scanned; it does not
                // look at IsConnected.
                return (!(this is IScannedPort));
            }
        }

        /// <summary>
        /// Creates entity
        /// </summary>
        public SmartPanelPort()
            : base()
        {
        }
        #endregion

        #region Serialization
        // Called during deserialization
        [OnDeserialized()]
        void OnDeserialized(StreamingContext context)
        {
            // Field initializers do not run during deserialization, so the timestamp is set here
            // instead.
            m_timestamp = DateTime.Now.ToUniversalTime();
        }
        #endregion

        #region Cached Queries
        /// <summary>
        /// Compiled once per app domain and shared; it eagerly includes RackEquipment so
        /// GetSmartPanel does not need a separate load.
        /// </summary>
        private static readonly Func<WebEntities, int, SmartPanelPort> m_queryGetPanelPort =
            CompiledQuery.Compile((WebEntities context, int portId) =>
                context.Ports.OfType<SmartPanelPort>()
                    .Include("RackEquipment")
                    .FirstOrDefault(p => p.PortId == portId));
        #endregion

        #region Utils: SmartPanelPort, FiberPort, Static
        /// <summary>
        /// Retrieves panel port by PortId
        /// </summary>
        public static SmartPanelPort GetPanelPort(int portID, WebEntities context)
        {
            var dt = DateTime.Now;
            return m_queryGetPanelPort(context, portID);
        }
        public static SmartPanelPort GetPanelPort(int portID)
        {
            using (WebEntityWrapper cw = new WebEntityWrapper())
            {
                WebEntities context = cw.Context;
                // The returned entity belongs to a context that is disposed on exit, so unloaded
                // navigation properties cannot be lazily loaded afterwards.
                return m_queryGetPanelPort(context, portID);
            }
        }
        
        /// <summary>
        /// This method returns FiberfPort type based on port Id
        /// </summary>
        public static FiberPort GetFiberPanelPort(int portID, WebEntities context)
        {
            return context.Ports
                .OfType<SmartPanelPort>()
                .OfType<FiberPort>()
                .Include("RackEquipment").FirstOrDefault(p => p.PortId == portID);
        }

        /// <summary>
        /// Retrieves panel port by port number
        /// </summary>
        public static SmartPanelPort GetPanelPort(int panelID, int portNum, int portType, WebEntities context)
        {
            return context.Ports
                .OfType<SmartPanelPort>()
                .Include("RackEquipment").FirstOrDefault(p => p.PortNum == portNum && (p.RackEquipment as SmartPanel).PanelType == portType && p.RackEquipment.EquipID == panelID);
        }

        /// <summary>
        /// This method returns track FiberfPort based on panel ID and port number
        /// </summary>
        public static FiberPort GetFiberPanelPort(int panelID, int portNum, int portType, WebEntities context)
        {
            return context.Ports
                .OfType<SmartPanelPort>()
                .OfType<FiberPort>()
                .Include("RackEquipment").FirstOrDefault(p => p.PortNum == portNum && (p.RackEquipment as SmartPanel).PanelType == portType && p.RackEquipment.EquipID == panelID);
        }
        #endregion // Utils

        #region Utils: Instance
        /// <summary>
        /// Retrieves a port port by id
        /// </summary>
        public static SmartPanelPort GetPort(int id)
        {
            using (WebEntityWrapper cw = new WebEntityWrapper())
            {
                WebEntities context = cw.Context;
                return context.Ports
                    .OfType<SmartPanelPort>()
                    .Include("RackEquipment").FirstOrDefault(pp => pp.PortId == id);
            }
        }

        /// <summary>
        /// Updates panel port in DB
        /// </summary>
        public override Port Update()
        {
            using (WebEntityWrapper cw = new WebEntityWrapper())
            {
                WebEntities context = cw.Context;

                // The stored copy is loaded through GetPort, which uses its own context, while
                // changes below are applied and saved through this method's context.
                SmartPanelPort pp = GetPort(PortId);
                if (pp == null)
                {
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), PortId));
                }

                var isChanged = false; 

                // Port-use enable is only synchronized when both copies are scanned ports and the
                // value differs; the scanner command is queued before the database procedure runs.
                if (pp is IScannedPort && this is IScannedPort)
                {
                    if ((pp as IScannedPort).EnablePortUse != (this as IScannedPort).EnablePortUse)
                    {
                        pp.EnablePortUseScan((this as IScannedPort).EnablePortUse);
                        context.PanelPortUpdatePortUse(pp.PortId, (this as IScannedPort).EnablePortUse, (pp as IScannedPort).IsConnected);
                        isChanged = true;
                    }
                }

                // GetSmartPanel throws rather than returning null, so a missing panel surfaces as
                // NullReferenceException; the inner comparison repeats the outer one and always
                // holds.
                if (pp.Architecture != this.Architecture)
                {
                    if (pp.GetSmartPanel() == null)
                    {
                        throw new ArgumentNullException("Smart Panel is missing");
                    }
                    if (this.Architecture != pp.Architecture)
                    {
                        pp.Architecture = this.Architecture;
                        context.ApplyCurrentValues("Ports", pp);
                        isChanged = true;
                    }
                }

                // Channel scanning is applied on every update of a copper port, so isChanged is
                // always true for copper ports; it assumes this instance is also a CopperPort with
                // EnableChannelScan set, otherwise it throws.
                if (pp is CopperPort) // assuming IScannedPort
                {
                    (pp as CopperPort).ManageChannelScanning((this as CopperPort).EnableChannelScan.Value, context);
                    isChanged = true;
                }

                if (isChanged)
                {
                    try
                    {
                        // A failed save clears duplicate change records and saves again; a second
                        // failure reaches the caller.
                        ChangeMonitor.Instance.SetChange(context, pp, ChangeStatus.Update);
                        context.SaveChanges();
                    }
                    catch { ChangeMonitor.Instance.DeleteDuplicateChanges(context); context.SaveChanges(); }
                    LogManager.AddLog(Category.User, LogCategory.SmartPanelPort, 
                        string.Format(TranslationManager.GetLog("Log_PanelPortUpdated"), PortNum), UserManager.GetCurrentUser(context), TraceEventType.Information);
                }

                // State is refreshed even when nothing changed, so callers always get a port with
                // a current computed state.
                pp.RefreshState(context,false);

                return pp;
            }
        }

        /// <summary>
        /// retrieves connected smart panel port if it's CROSSCONNECT
        /// Instance SmartPanelPort for CORSSCONNECT
        /// null - for INTERCONNECT
        /// </summary>
        public SmartPanelPort GetConnectedPatchCordPort()
        {
            // For interconnect, it's not valid path as we officially have only 2 ports
            if (Architecture == (int)ConnectType.InterConnect)
                return null;

            var frontAttachedPort = GetAttachedPort(Side.Front, false);
            if (frontAttachedPort == null || !(frontAttachedPort is SmartPanelPort))
            {
                return null;
            }
            return frontAttachedPort as SmartPanelPort;
        }

        /// <summary>
        /// retrieves patch cord port in PENDING PC WO if any, otherwise null
        /// </summary>
        public SmartPanelPort OfflineGetPCWorkOrderPort(WebEntities context)
        {
            // Not valid at online mode, as we have real connection
            if(LicensingManager.Instance.IsServerOnlineMode())
                return null;

            // get port that has worwork orders
            // For interconnect, it's not valid path as we officially have only 2 ports
            if (Architecture == (int)ConnectType.InterConnect)
                return null;

            // Ensures the panel reference is loaded before work orders are resolved to their
            // crossconnect port.
            WebEntities.LoadReference(RackEquipmentReference);

            // Only the first smart patch cord work order is used; any others on the port are
            // ignored.
            var frontWorkOrder = WorkOrdersManager.Instance.GetPortWorkOrders(PortId, context).OfType<WorkOrderFF_SmartPatchCord>().FirstOrDefault();
            if (frontWorkOrder != null)
            {
                return frontWorkOrder.GetCCPort();
            }

            // Done
            return null;
        }
       
        /// <summary>
        /// Trap full name of the port
        /// </summary>
        public string GetPanelPortTrapDetails()
        {
            // When the panel is found, the text is panel type, "smart panel", panel name, "port"
            // and the number, for example "<type> smart panel P1, port 5".
            return ((GetSmartPanel() != null) ? Helper.GetEnumValueName((ScannerPortType)GetSmartPanel().PanelType) + " " + Helper.GetEnumValueName(EquipmentType.SmartPanel).ToLower() : "")
                   + ((GetSmartPanel() != null) ? GetSmartPanel().EquipName + ", " : "")
                   + Helper.GetEnumValueName(EquipPortType.DefaultPort).ToLower()
                   + " "
                   + PortNum;
        }
        
        /// <summary>
        /// Turns on/off ScannerPortLed.
        /// </summary>
        public bool SendLedCommand(bool isLedOn)
        {
            // No scanner port key means the panel has no scanner link, so no command can be
            // routed.
            if (GetSmartPanel().ScannerPortReference.EntityKey == null)
            {
                return false; 
            }
            // Loads the scanner port together with its scanner so ledScanner.Scanner below is
            // populated.
            GetSmartPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();

            ScannerPort ledScanner = GetSmartPanel().ScannerPort;
            // At most one LED per panel may be on; turning one on is refused while any port
            // reports LedStatus true, including this port, but turning off is always sent.
            SmartPanelPort samePortLedisOn = GetSmartPanel().Ports.OfType<SmartPanelPort>().FirstOrDefault(p => p.LedStatus == true);
            if (samePortLedisOn != null && isLedOn)
            {
                return false;   // One LED is ON already, no additional commands are sent
            }
            
            if (ledScanner.Scanner == null) 
            {
                return false;   // Can not send LED command to panel with no attached scanners.
            }
                
            var newCommand = new SetPortLedCommand(ledScanner.PortNum, (ScannerPortType)ledScanner.Type, PortNum, isLedOn);
            ScannerManager.Instance.AddCommand(newCommand, ledScanner.Scanner.EquipID);
            return true;
        }

        public void EnablePortUseScan(bool? isEnabled)
        {
            // The flag is stored locally before any command is sent, even if no scanner port
            // exists.
            this.EnablePortUse = isEnabled;

            if (GetSmartPanel() == null)
            {
                // These source queries only bring related entities into the context so the
                // navigation properties read next are populated.
                this.RackEquipmentReference.CreateSourceQuery().ToList();
            }

            if (GetSmartPanel() != null && GetSmartPanel().ScannerPort == null)
            {
                GetSmartPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
            }

            ScannerPort portUseScanner = GetSmartPanel().ScannerPort;
            if (portUseScanner != null)
            {
                // The port number is cast to byte, so the command assumes port numbers from 0 to
                // 255; isEnabled must not be null here.
                EnablePortCommand newCommand = new EnablePortCommand(portUseScanner.PortNum, (ScannerPortType)portUseScanner.Type, (byte)this.PortNum, isEnabled.Value);

                if (portUseScanner.Scanner == null)
                {
                    portUseScanner.ScannerReference.CreateSourceQuery().ToList();
                }

                ScannerManager.Instance.AddCommand(newCommand, portUseScanner.Scanner.EquipID);
            }
        }

        /// <summary>
        /// attach port to panel port
        /// Allows creation of patch cord (this is a Frontside), if there is no "Side.Back" specified port
        /// While creating patch cord, it prevents side of the port from being set - default behavior
        /// </summary>
        public override PortConnection AttachFrontPort(Models.Port port, Side portSide, WebEntities context, bool isWo, bool isPreloaded = false)
        {
            PortConnection prtConn = null;
            // In online mode crossconnect patch cords come from the scanners, so manual attach is
            // refused unless it is part of a work order.
            if (LicensingManager.Instance.IsServerOnlineMode() && !isWo && GetSmartPanel().Architecture == (int)ConnectType.CrossConnect)
            {
                throw new System.InvalidOperationException(TranslationManager.GetException("PC_CreateFailed_AttachWhenOnline"));
            }

            if (port is SmartPanelPort)
            {
                PatchCord wantedPC = port.GetPatchCord(isPreloaded);
                PatchCord existingPC = GetPatchCord(isPreloaded);
                // Each port may take only one patch cord; an existing cord is tolerated only while
                // its status is a pending disconnect work order.
                if (wantedPC != null && existingPC != null)
                {//this port already has an attached PC
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_AttachedAlready"), port.PortId));
                }

                if (wantedPC != null && wantedPC.Status != (int)PortConnection.ConnectionStatus.DetachedWO)
                {//the wanted port has an attached open PC (Approved = yes)
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_AttachedAlready"), port.PortId));
                }
                if (existingPC != null && existingPC.Status != (int)PortConnection.ConnectionStatus.DetachedWO)
                {//this port has an attached open PC
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_AttachedAlready"), PortId));
                }

                PatchCord pc = PortConnectionManager.AttachPatchCordPorts(this, port, isWo, context);

                prtConn = pc;

                // A work order cord stays undesigned and unconnected until the order completes; a
                // direct attach is marked connected and designed and saved at once.
                if (!isWo)
                {
                    CompletePatchCordAttach(pc, context);
                }
            }
            else
            {
                // A non-smart port can only be attached to an interconnect port; for crossconnect
                // null is returned without an error.
                if (Architecture == (int)ConnectType.InterConnect)
                {
                    prtConn = base.AttachFrontPort(port, portSide, context, isWo, isPreloaded);
                }
            }

            return prtConn;
        }

        public void CompletePatchCordAttach(PatchCord pc, WebEntities context)
        {
            if (pc != null)
            {
                pc.IsConnected = true;
                pc.IsDesigned = true;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Trap full name of the port, WO provide different NSP, adding go to ... info
        /// </summary>
        public override string GetWoTrapDetails(bool includePortInfo = true)
        {
            // Unlike GetPanelPortTrapDetails, names are not lowercased and the equipment type
            // comes from the rack equipment itself.
            return string.Format("{0} {1} '{2}' {3} {4}",
                Helper.GetEnumValueName((ScannerPortType)GetSmartPanel().PanelType),
                Helper.GetEnumValueName((EquipmentType)this.RackEquipment.EquipType),
                this.RackEquipment.EquipName,
                Helper.GetEnumValueName(EquipPortType.DefaultPort),
                PortNum).ToString();
        }

        public override bool GetOrTestAttachedScanner(ref Scanner scanner, bool isGetScanner)
        {
            // A scanner already passed in short-circuits to false without any lookup.
            if (scanner == null)
            {                
                if (GetSmartPanel().ScannerPortReference.EntityKey == null)
                {
                    return false;//not available                                         
                }
                // With isGetScanner false the method only tests that a scanner port key exists and
                // leaves scanner null; true loads the scanner port and its scanner and returns it.
                if(isGetScanner)
                {
                    GetSmartPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
                    if (GetSmartPanel().ScannerPort == null)
                    {
                        return false;
                    }
                    scanner = GetSmartPanel().ScannerPort.Scanner;
                }
                return true;
            }
            return false;
        }
        #endregion

    }
}
