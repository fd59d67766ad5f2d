/*
 * Models a network switch port as an Entity Framework entity and keeps its PoE mode, hardware type
 * and front-side patching in step with the owning switch, the patch panel attached to its front,
 * and the scanner that watches that panel. Update reloads the stored port by PortId in its own
 * context, validates the incoming values against it, copies them across, saves, logs and refreshes
 * state. AttachFrontPort and DetachFrontPort change the front connection through
 * PortConnectionManager. Every PoE change goes through SetPoE, which always queues a command for
 * the scanner reached through the attached smart panel and stores the mode only when asked to.
 */
using CommonServersLib;
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics;
using CommonServersLib.Translations;

using ServerLogic.Security;

namespace ServerLogic.Models
{
    /// <summary>
    /// Switch port entity. The mapped setters below have no equality check, so every assignment is
    /// reported to the change tracker, even one that repeats the current value.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "SwitchPort")]
    [DataContract(IsReference = true)]
    public class SwitchPort : RackEndDevicePort
    {
        /// <summary>
        /// Builds an unsaved instance from the required columns only; PoeType, PoeOption and Vlan
        /// stay null, and the constructor stamps Timestamp with the current UTC time.
        /// </summary>
        public static SwitchPort CreateSwitchPort(int portId, int hwType, int connectorType, 
            int portNum, int orientation, bool isCompatible)
        {
            return new SwitchPort()
            {
                PortId = portId,
                HwType = hwType,
                ConnectorType = connectorType,
                PortNum = portNum,
                Orientation = orientation,
                IsCompatible = isCompatible,
            };
        }

        /// <summary>
        /// Nullable PoE mode stored as an int. Update and AttachFrontPort read null as
        /// PoeMode.Default and cast through byte first, so under unchecked arithmetic only the low
        /// eight bits reach the enum: 258 becomes 2.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? PoeType
        {
            get
            {
                return _PoeType;
            }
            set
            {
                ReportPropertyChanging("PoeType");
                _PoeType = StructuralObject.SetValidValue(value, "PoeType");
                ReportPropertyChanged("PoeType");
            }
        }
        private Nullable<int> _PoeType;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? PoeOption
        {
            get
            {
                return _PoeOption;
            }
            set
            {
                ReportPropertyChanging("PoeOption");
                _PoeOption = StructuralObject.SetValidValue(value, "PoeOption");
                ReportPropertyChanged("PoeOption");
            }
        }
        private Nullable<int> _PoeOption;

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? Vlan
        {
            get
            {
                return _Vlan;
            }
            set
            {
                ReportPropertyChanging("Vlan");
                _Vlan = StructuralObject.SetValidValue(value, "Vlan");
                ReportPropertyChanged("Vlan");
            }
        }
        private Nullable<int> _Vlan;
		
		/// <summary>
		/// Returns the owning equipment as a Switch, loading RackEquipment first when it is not
		/// loaded yet. Any failure, whether the load throws or the equipment is not a Switch,
		/// surfaces as a NullReferenceException with the message DB ERROR, so a caller never gets
		/// null back.
		/// </summary>
		public Switch GetSwitch()
        {
            try
            {
                if (RackEquipment == null) WebEntities.LoadReference(this.RackEquipmentReference);
                var sw = this.RackEquipment as Switch;
                if (sw == null) throw new NullReferenceException("DB ERROR");
                return sw;
            }
            catch (Exception)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }

        /// <summary>
        /// in UTC
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        DateTime m_timestamp;

        /// <summary>
        /// Has no EdmScalarProperty or DataMember attribute, so it is neither a mapped column nor
        /// part of the data contract.
        /// </summary>
        public int DiscoveryPort { get; set; }

        /// <summary>
        /// Stamps creation time in UTC. OnDeserialized stamps it again, so a deserialized instance
        /// reports when it was rebuilt, not when it was sent.
        /// </summary>
        public SwitchPort()
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            this.m_timestamp = DateTime.Now.ToUniversalTime();
        }
        
		/// <summary>
		/// Opens its own context and returns the port with RackEquipment and MacIps eagerly
		/// included, so both can be read without going back to that context.
		/// </summary>
		public static SwitchPort GetSwitchPort(int portID)
        {
            using (WebEntityWrapper helper = new WebEntityWrapper())
            {
                WebEntities context = helper.Context;
                return GetSwitchPort(portID, context);
            }
        }

        /// <summary>
        /// Returns null when no switch port has this id.
        /// </summary>
        public static SwitchPort GetSwitchPort(int portID, WebEntities context)
        {
            return context.Ports.OfType<SwitchPort>().Include("RackEquipment").Include("MacIps")
                    .FirstOrDefault(s => s.PortId == portID);
        }
		
		/// <summary>
		/// Treats this instance as the incoming values and the freshly loaded row as the target. It
		/// checks PoE and hardware type before touching anything, then copies the remaining fields
		/// and saves. The row that was loaded here is returned, not this instance.
		/// </summary>
		public override Port Update()
        {
            using (WebEntityWrapper helper = new WebEntityWrapper())
            {
                WebEntities context = helper.Context;

                var port = context.Ports.OfType<SwitchPort>().Include("RackEquipment")
                    .FirstOrDefault(s => s.PortId == this.PortId);

                if (port == null)
                {
                    throw new ArgumentNullException(String.Format(TranslationManager.GetException("Port_NotExists")
                        , this.PortId));
                }

                // A null incoming PoeType while the stored one is set clears PoE, sending Default
                // to the scanner.
                if (port.PoeType != this.PoeType)
                {
                    var newMode = this.PoeType.HasValue ? (PoeMode)(byte)this.PoeType.Value : PoeMode.Default;
                    // CheckPoE runs first, so a rejected mode leaves both the scanner and the row
                    // unchanged. SetPoE then queues the scanner command and stores (int)newMode.
                    // The next line overwrites that, so a null incoming value stays null instead
                    // of becoming the number for Default.
                    port.CheckPoE(newMode);
                    port.SetPoE(newMode, false);
                    port.PoeType = this.PoeType;
                }

                // A hardware type change is refused while any port is attached to the front side;
                // the message shows the new type as a PanelHWType.
                if (port.HwType != this.HwType)
                {
                    if (port.GetAttachedPort(Port.Side.Front, false) != null)
                    {
                        throw new InvalidOperationException(String.Format(TranslationManager.GetException("SwitchPort_CannotUpdateHwType"),
                            (PanelHWType)(byte)(this.HwType)));
                    }

                    port.HwType = this.HwType;
                }
                // Vlan, PoeOption, connector and cable fields are copied as given, with no checks.
                port.Vlan = this.Vlan;
                port.PoeOption = this.PoeOption;

                port.ConnectorType = this.ConnectorType;
                port.CableColor = this.CableColor;
                port.CableType = this.CableType;
                port.CableLength = this.CableLength;

                // Pushes the values onto the tracked Ports entry and records the update with
                // ChangeMonitor before a single save.
                context.ApplyCurrentValues("Ports", port);
                ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                context.SaveChanges();

                // IsCompatible is committed in a second save, and the outlet server status is
                // updated only after that save succeeds.
                if (port.IsCompatible != this.IsCompatible)
                {
                    port.IsCompatible = this.IsCompatible;
                    context.SaveChanges();

                    ChannelManager.Instance.SetOutletServerStatus(true, port, false);
                }

                LogManager.AddLog(Category.User, LogCategory.SwitchPort,
                       String.Format(TranslationManager.GetLog("Log_SwitchPortUpdated"), this.PortNum), UserManager.GetCurrentUser(context), TraceEventType.Information);

                port.RefreshState(context, false);

                return port;
            }
        }

        /// <summary>
        /// Always sends the mode to the scanner. With setInScannerOnly true the stored PoeType is
        /// left as it is, which lets attach and detach resend or reset the scanner without losing
        /// the configured mode.
        /// </summary>
        public void SetPoE(PoeMode mode, bool setInScannerOnly)
        {
            SetPoeInScanner(mode);
            if (!setInScannerOnly)
            {
                this.PoeType = (int)mode;
            }
        }

        /// <summary>
        /// Follows front port, then SmartPanelPort, smart panel, ScannerPort and Scanner, loading
        /// each reference on the way. If any link is missing, no command is sent and nothing is
        /// thrown.
        /// </summary>
        public void SetPoeInScanner(PoeMode mode)
        {
            var panelPort = this.GetAttachedPort(Port.Side.Front, false);
            if (panelPort != null && panelPort is SmartPanelPort)
            {
                var patchPanelPort = panelPort as SmartPanelPort;
                if (patchPanelPort.GetSmartPanel() != null)
                {
                    WebEntities.LoadReference(patchPanelPort.GetSmartPanel().ScannerPortReference);
                    var scannerPort = patchPanelPort.GetSmartPanel().ScannerPort;

                    if (scannerPort != null)
                    {
                        WebEntities.LoadReference(scannerPort.ScannerReference);
                        if (scannerPort.Scanner != null)
                        {
                            // The command names the scanner port by number and type and the panel
                            // port by its PortNum, and is queued under the scanner's EquipID.
                            PortPoeModeCommand command = new PortPoeModeCommand(scannerPort.PortNum,
                                (ScannerPortType)(byte)scannerPort.Type, patchPanelPort.PortNum, mode);

                            ScannerManager.Instance.AddCommand(command, scannerPort.Scanner.EquipID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to the owning switch with this port's number; it throws through GetSwitch when
        /// the equipment is not a Switch.
        /// </summary>
        public void CheckPoE(PoeMode mode)
        {
            GetSwitch().CheckPoE(mode, this.PortNum);
        }

        /// <summary>
        /// Default skips the check. Otherwise Switch.GetInvalidPoe gives the conflicting mode, and
        /// the first panel port on the copper port's equipment whose attached switch port stores
        /// that mode causes rejection.
        /// </summary>
        public void CheckPanelPoE(CopperPort port, PoeMode switchPortPoe)
        {
            if (switchPortPoe != PoeMode.Default)
            {
                PoeMode modeToCheck = Switch.GetInvalidPoe(switchPortPoe);

                foreach (var panelPort in port.RackEquipment.Ports.OfType<BasePanelPort>())
                {
                    var swPort = panelPort.GetAttachedSwitchPort(false);
                    if (swPort != null && swPort.PoeType == (int)modeToCheck)
                    {
                        throw new InvalidOperationException(TranslationManager.GetException("Poe_InvalidType"));
                    }
                }
            }
        }

        /// <summary>
        /// IP must match exactly, while MAC is compared after lowercasing both sides, so AA-BB
        /// matches aa-bb. An empty MacIps collection gives false.
        /// </summary>
        public override bool IsMacIpExists(string ip, string mac)
        {
            var ipMac = this.MacIps.FirstOrDefault(mi => mi.IP == ip && mi.Mac.ToLower() == mac.ToLower());
            if (ipMac != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens a separate context, deletes every MacIp linked to this PortId and records each
        /// deletion with ChangeMonitor, then saves once.
        /// </summary>
        public override void ClearMacIpOld()
        {
            using (var helper = new WebEntityWrapper())
            {
                var context = helper.Context;
                // Loads every MacIp row together with its Ports into memory and filters there, so
                // the cost grows with the whole table.
                foreach (var macIp in context.MacIps.Include("Ports").ToList())
                {
                    if (macIp.Ports.FirstOrDefault(p => p.PortId == this.PortId) != null)
                    {
                        context.DeleteObject(macIp);
                        ChangeMonitor.Instance.SetChange(context, macIp, ChangeStatus.Delete);
                    }
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Produces text such as SW1, port5 from the switch name and PortNum. GetSwitch is called
        /// twice and throws rather than returning null.
        /// </summary>
        public string GetSwitchPortTrapDetails()
        {
            return (this.GetSwitch() != null ? this.GetSwitch().EquipName + ", " : "") + "port" + this.PortNum;
        }

        /// <summary>
        /// Returns null when the front side has no connection. Otherwise it returns the connection
        /// whether or not it was actually detached.
        /// </summary>
        public override PortConnection DetachFrontPort(WebEntities context, bool isWo, bool isPreloaded = false)
        {
            PortConnection portConnection = GetPortConnection(Port.Side.Front, isPreloaded);
            if (portConnection == null)
            {
                return null;
            }

            // The far end is whichever side of the connection does not carry this PortId.
            var port = portConnection.Port1.PortId == this.PortId ? portConnection.Port2 : portConnection.Port1;
            // The connection is broken only when isWo is false or the far end is a cross-connect
            // panel port; otherwise nothing changes.
            if (!isWo || (port is BasePanelPort && (port as BasePanelPort).Architecture == (int)ConnectType.CrossConnect))
            {
                // Resets the scanner to Default while keeping the stored PoeType, then saves
                // before the detach.
                this.SetPoE(PoeMode.Default, true);
                context.SaveChanges();

                Port.Side port2side = (Port.Side)(portConnection.Port1.PortId == this.PortId ? portConnection.Port2Side : portConnection.Port1Side);
                PortConnectionManager.DetachPorts(portConnection, context, isWo);

                CompleteDataOnDetachFront(port, port2side, isWo, context, isPreloaded);
            }

            return portConnection;
        }

        /// <summary>
        /// Throws if either end is already attached or the smart panel combination is not allowed.
        /// Copper panels are PoE-checked before the link is made, and afterwards the stored PoE
        /// mode is pushed to the scanner that is now reachable.
        /// </summary>
        public override PortConnection AttachFrontPort(Port port, Port.Side portSide, WebEntities context, bool isWo, bool isPreloaded = false)
        {
            BasePanelPort panelPort = port as BasePanelPort;
            Port attachedPort = GetAttachedPort(Port.Side.Front, isPreloaded);

            if (attachedPort != null)
            {
                throw new ArgumentNullException(String.Format(TranslationManager.GetException("Port_AttachedAlready")
                    , this.PortId));
            }

            var conn = panelPort.GetAttachedPort(portSide, isPreloaded);
            if (conn != null)
            {
                throw new ArgumentNullException(String.Format(TranslationManager.GetException("Port_AttachedAlready")
                    , panelPort.PortId));
            }

            var ports = panelPort.RackEquipmentReference.CreateSourceQuery().Include("Ports").ToList();

            // Smart panel ports whose panel type equals ScannerPortType.PP and whose architecture
            // is cross-connect cannot be attached to a switch port at all.
            if (panelPort is SmartPanelPort && panelPort.GetPanel().PanelType == (byte)ScannerPortType.PP && panelPort.Architecture == (byte)ConnectType.CrossConnect)
            {
                throw new InvalidOperationException(TranslationManager.GetException("PanelPort_CannotAttachPpCrossToSwitch"));
            }

            // Cross-connect smart panel ports cannot take the switch on their front side.
            if (panelPort is SmartPanelPort && portSide == Port.Side.Front && panelPort.Architecture == (byte)ConnectType.CrossConnect)
            {
                throw new InvalidOperationException("Cannot attach switch port to requested panel side");
            }

            if (panelPort is CopperPort)
            {
                var copperPort = panelPort as CopperPort;

                // Copper panels are checked against the PoE of the other switch ports sharing the
                // panel. An unset PoeType is treated as Default.
                this.CheckPanelPoE(copperPort, this.PoeType.HasValue ? (PoeMode)(byte)this.PoeType.Value : PoeMode.Default);
            }

            var pc = PortConnectionManager.AttachPorts(this, Port.Side.Front, panelPort, portSide, isWo, false);

            // Completion data is written unless isWo is true and the panel side is not the front.
            if (!isWo || portSide == Port.Side.Front)
            {
                CompleteDataOnAttachFront(panelPort, portSide, context, isPreloaded);
            }

            // Resends the stored mode, or Default when it is unset, to the scanner only, then
            // saves.
            this.SetPoE(this.PoeType.HasValue ? (PoeMode)(byte)this.PoeType.Value : PoeMode.Default, true);
            context.SaveChanges();

            return pc;
        }

    }
}
