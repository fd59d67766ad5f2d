/*
 * Models a contact panel port as an Entity Framework entity and drives the scanner that watches
 * it. Most operations first resolve the owning ContactPanel through GetContactPanel. They then
 * load that panel's ScannerPort and its Scanner, because the scanner's EquipID is where
 * ScannerManager commands are queued; port-use, LED and rescan requests all follow that path.
 * RefreshFrontState works out the displayed front state from three things: the front
 * PortConnection, the connection flags of both ends, and whether each end reports a scanner.
 * Update reloads the stored port, applies the incoming port use and hardware type, and saves and
 * logs only when port use changed.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Diagnostics;
using System.Runtime.Serialization;
using CommonServersLib.Translations;
using ServerLogic.Managers;
using ServerLogic.Security;

namespace ServerLogic.Models
{
    /// <summary>
    /// Entity type mapped as ContactPanelPort. Because it is also an IScannedPort, its own
    /// IsConnected flag feeds the missing and used checks in RefreshFrontState.
    /// </summary>
    [Serializable]
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "ContactPanelPort")]
    [DataContract(IsReference = true)]
    public class ContactPanelPort : BasePanelPort, IChannelScanned, IScannedPort
    {
        /// <summary>
        /// Backing field for LedStatus, mapped to a non-nullable column; it is written only through
        /// the property setter so the context sees each change.
        /// </summary>
        private bool _LedStatus;
        /// <summary>
        /// Local creation time in UTC. It has no EDM or data-member attribute, so it is neither
        /// stored nor part of the data contract, and it is reset on construction and after
        /// deserialization.
        /// </summary>
        private DateTime m_timestamp;

        /// <summary>
        /// Builds an unattached instance from the given values; the constructor also stamps
        /// Timestamp with the current UTC time.
        /// </summary>
        public static ContactPanelPort CreateContactPanelPort(int portId, int hwType, int connectorType, int portNum, int orientation, bool ledStatus)
        {
            ContactPanelPort ContactPanelPort = new ContactPanelPort
            {
                PortId = portId,
                HwType = hwType,
                ConnectorType = connectorType,
                PortNum = portNum,
                Orientation = orientation,
                LedStatus = ledStatus
            };
            return ContactPanelPort;
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public bool LedStatus
        {
            get { return _LedStatus; }
            set
            {
                // The Changing/Changed pair around the assignment lets the change tracker record
                // LedStatus as modified; writing _LedStatus directly would not mark it for saving.
                ReportPropertyChanging("LedStatus");
                _LedStatus = StructuralObject.SetValidValue(value, "LedStatus");
                ReportPropertyChanged("LedStatus");
            }
        }

        /// <summary>
        /// Recomputes _frontState from the front-side connection. When cachedFrontConns is
        /// supplied, its first element is taken as the front connection instead of querying, so it
        /// should hold only this port's front connections. An empty list behaves like having no
        /// connection.
        /// </summary>
        public override void RefreshFrontState(WebEntities context, List<PortConnection> cachedFrontConns = null, bool isPreloaded = false ) {
            // Starting from Unused means every path that finds no connection and no true
            // IsConnected flag ends there.
            _frontState = FrontState.Unused;
            var frontPc = (cachedFrontConns == null) ? GetPortConnection(Side.Front) : cachedFrontConns.FirstOrDefault();

            if (frontPc != null) {
                // GetContactPanel throws rather than returning null when RackEquipment is not a
                // ContactPanel, so a front connection on such a port aborts the refresh.
                WebEntities.LoadReference(GetContactPanel()
                    .ScannerPortReference); // Force loading reference to check if ContactPort is scanned

                // Despite its name, backPort is the port at the other end of the front connection:
                // whichever of Port1 and Port2 is not this port.
                var backPort = (frontPc.Port1.PortId == PortId) ? frontPc.Port2 : frontPc.Port1;

                Scanner attachedScanner = null;
                // With attachedScanner null and isGetScanner left false, this only tests for a
                // scanner port key on the panel and leaves attachedScanner null.
                var hasConnScanner = GetOrTestAttachedScanner(ref attachedScanner);
                
                var hasFrontScanner = false;
                // Only panel ports can report a scanner, so any other far-end port counts as
                // unscanned.
                if (backPort is BasePanelPort) {
                    hasFrontScanner = (backPort as BasePanelPort).GetOrTestAttachedScanner(ref attachedScanner);
                }
             
                // A side is missing when it has a scanner but its IsConnected flag is false or
                // null; for example, hasConnScanner true with IsConnected null gives isConnMissing
                // true.
                var isConnMissing = ((this is IScannedPort) && hasConnScanner && (this as IScannedPort).IsConnected != true);
                var isFrontMissing = ((backPort is IScannedPort) && hasFrontScanner && (backPort as IScannedPort).IsConnected != true);

                // Missing is reported only while the server is in online mode. Offline, a scanned
                // side without a confirmed connection still shows Connected.
                if (SiteLicenseService.LicensingManager.Instance.IsServerOnlineMode() && (isConnMissing || isFrontMissing)) {
                    _frontState = FrontState.Missing;
                } else {
                    _frontState = FrontState.Connected;
                }

                // Work-order statuses override the Connected or Missing result above. IsWoPastDue
                // must be exactly true, so null keeps the plain work-order state.
                if (frontPc.Status == (int)PortConnection.ConnectionStatus.AttachedWO) {
                    _frontState = FrontState.WoConnect;
                    if (frontPc.IsWoPastDue == true)
                        _frontState = FrontState.WoConnectPastDue;
                }

                if (frontPc.Status == (int)PortConnection.ConnectionStatus.DetachedWO) {
                    _frontState = FrontState.WoDisconnect;
                    if (frontPc.IsWoPastDue == true)
                        _frontState = FrontState.WoDisconnectPastDue;
                }
                return;
            }

            // With no front connection, the port shows Used only when its IsConnected flag is
            // true; otherwise it stays Unused.
            if (this is IScannedPort && (this as IScannedPort).IsConnected == true)
                _frontState = FrontState.Used;
        }

        /// <summary>
        /// Resolves the owning ContactPanel, loading RackEquipment first when it is not loaded. It
        /// never returns null: missing or non-ContactPanel rack equipment, and any exception from
        /// the load, all surface as NullReferenceException with the message DB ERROR.
        /// </summary>
        public ContactPanel GetContactPanel()
        {
            try
            {
                if(RackEquipment == null) 
                     WebEntities.LoadReference(RackEquipmentReference);

                ContactPanel p = RackEquipment as ContactPanel;
                
                if(p == null) throw new NullReferenceException("DB ERROR");
                return p;
            }
            catch (Exception)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }

        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        /// <summary>
        /// Every instance created through this constructor gets the current UTC time as Timestamp.
        /// </summary>
        public ContactPanelPort() {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context) {
            // Deserialization bypasses the constructor, so Timestamp is set here. It records when
            // the copy was rebuilt, not any earlier value.
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Hides the base GetPort to return a ContactPanelPort with its RackEquipment loaded and,
        /// when that is a ContactPanel, the panel's ScannerPort too, all fetched inside a
        /// short-lived WebEntityWrapper. Returns null when no contact panel port has the id. Throws
        /// NullReferenceException from GetContactPanel when the rack equipment is not a
        /// ContactPanel.
        /// </summary>
        public static new ContactPanelPort GetPort(int portID) {
            using (var entityWrapper = new WebEntityWrapper()) {
                var result = entityWrapper.Context.Ports.OfType<ContactPanelPort>()
                    .Include("RackEquipment").FirstOrDefault(p => p.PortId == portID);

                var contactPanel = (result == null) ? null : result.GetContactPanel();
                if (contactPanel != null) {
                    // ToList executes the reference's source query in the same context, so
                    // relationship fix-up links the loaded ScannerPort to the panel before the
                    // wrapper is disposed.
                    contactPanel.ScannerPortReference.CreateSourceQuery().ToList();
                }
                return result;
            }
        }

        /// <summary>
        /// Pushes this instance's EnablePortUse and HwType onto the stored port, which is reloaded
        /// through GetPort rather than taken from this object, and returns that reloaded port after
        /// RefreshState. The scanner command, context call, change notification, save and log run
        /// only when EnablePortUse differs from the stored value.
        /// </summary>
        public override Port Update() {
            using (var entityWrapper = new WebEntityWrapper()) {
                var context = entityWrapper.Context;
                var port = GetPort(PortId);
                if (port == null) {
                    // A missing port is reported as ArgumentNullException carrying the translated
                    // Port_NotExists message, formatted with the id.
                    throw new ArgumentNullException(
                        string.Format(TranslationManager.GetException("Port_NotExists"), PortId));
                }

                var evtWritePortUse = false;

                // The comparison is on nullable bools, so null versus false counts as a change.
                // EnablePortUseScan runs on the reloaded port and queues the scanner command
                // before the context call records the new value.
                if (port != null && this != null &&
                    port.EnablePortUse != EnablePortUse) {
                        port.EnablePortUseScan(EnablePortUse);
                        context.PanelPortUpdatePortUse(PortId, EnablePortUse, IsConnected);
                        evtWritePortUse = true;
                }

                // The hardware type may change only while nothing is attached on the front. This
                // check comes after the port-use command and context call above, so those have
                // already been issued when it throws.
                if (port.GetAttachedPort(Port.Side.Front) != null && port.HwType != HwType) {
                    throw new InvalidOperationException(
                        string.Format(TranslationManager.GetException("ContactPort_CannotUpdateHwType"),
                            (PanelHWType)HwType));
                }

                port.HwType = HwType;

                // Copies the reloaded port's scalar values onto the entity with the same key
                // tracked by this wrapper's context.
                context.ApplyCurrentValues("Ports", port);
                
                // SaveChanges runs only in this branch, after ChangeMonitor has recorded the
                // update; the log entry names the port by PortNum.
                if (evtWritePortUse) {
                    ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                    context.SaveChanges();
                    LogManager.AddLog(Category.User, LogCategory.ContactPort,
                        string.Format(TranslationManager.GetLog("Log_ContactPortUpdated"), PortNum),
                        UserManager.GetCurrentUser(context), TraceEventType.Information);
                }

                // State is refreshed on the reloaded port in every case, including when nothing
                // was saved.
                port.RefreshState(context);
                return port;
            }
        }

        /// <summary>
        /// Returns the terminal equipment attached on the front, otherwise on the back, otherwise
        /// null. A front attachment that is not terminal equipment does not stop the back side
        /// being checked.
        /// </summary>
        public ITerminalEquip AttachedTermEquipment(bool isPreloaded = false, WebEntities context = null) {
            var fPort = this.GetAttachedPort(Port.Side.Front, isPreloaded);
            if (fPort != null && fPort is ITerminalEquip)
                return fPort as ITerminalEquip;

            var rPort = GetAttachedPort(Port.Side.Back, isPreloaded);
            if (rPort != null && (rPort is ITerminalEquip))
                return rPort as ITerminalEquip;

            return null;
        }


        /// <summary>
        /// Queues a RescanOutletCommand for the smart panel port this contact port is attached to,
        /// addressed by that smart panel's scanner port and the smart port's number and sent to the
        /// scanner's EquipID. Nothing is queued when there is no attached smart port, smart panel,
        /// scanner port or loaded scanner.
        /// </summary>
        public void Rescan()
        {
            using (var entityWrapper = new WebEntityWrapper()) {
                var context = entityWrapper.Context;
                var backPort = GetAttachedPort(Port.Side.Back);

                // Get source smart panel port if all done at once - parent loaded with panel

                var sPort = GetAttachedSmartPort();
                if (sPort != null)
                {
                    sPort.LoadParent();
                    if (sPort.GetSmartPanel() != null)
                    {
                        // Loads the scanner port together with its Scanner, so the EquipID below
                        // is available.
                        sPort.GetSmartPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
                    }

                    if (sPort.GetSmartPanel() != null && sPort.GetSmartPanel().ScannerPort != null)
                    {
                        var scannerPort = sPort.GetSmartPanel().ScannerPort;
                        var cmd = new RescanOutletCommand(scannerPort.PortNum, (ScannerPortType)scannerPort.Type, sPort.PortNum);
                        if (scannerPort.Scanner != null)
                            ScannerManager.Instance.AddCommand(cmd, scannerPort.Scanner.EquipID);
                    }
                }
            }


        }

        /// <summary>
        /// Sets EnablePortUse and, when the contact panel has a scanner port, queues an
        /// EnablePortCommand for this port on that scanner. enablePortUse must be non-null in that
        /// case, since its Value is read. Disabling also removes this port from
        /// AutoDetectionManager for that scanner.
        /// </summary>
        private void EnablePortUseScan(bool? enablePortUse) {
            EnablePortUse = enablePortUse;

            if (RackEquipment == null)
                RackEquipmentReference.CreateSourceQuery().ToList();
            if (GetContactPanel() != null)
                if (GetContactPanel().ScannerPort == null)
                    GetContactPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
            var sPort = GetContactPanel().ScannerPort;
            if (sPort != null) {
                // In an unchecked context (byte)PortNum keeps only the low 8 bits, so 300 would
                // become 44.
                var cmd = new EnablePortCommand(sPort.PortNum, ((ScannerPortType) sPort.Type),
                    (byte) PortNum, enablePortUse.Value);
                if (sPort.Scanner == null)
                    sPort.ScannerReference.CreateSourceQuery().ToList();
                ScannerManager.Instance.AddCommand(cmd, sPort.Scanner.EquipID);
                if (enablePortUse == false)
                    Managers.AutoDetectionManager.Instance.RemovePort(this, sPort.Scanner.EquipID);
            }
        }

        /// <summary>
        /// Sends an LED on/off command for this port through the contact panel's scanner and
        /// returns whether it was queued; LedStatus itself is not changed here. When any port on
        /// the panel, including this one, already has LedStatus true and the LED is being turned
        /// on, a non-work-order request is refused with false. A work-order request first switches
        /// that LED off.
        /// </summary>
        public bool SendLedCommand(bool isLedOn, bool isWO)
      {
          // Returns false without loading anything when the panel has no scanner port key.
          if (GetContactPanel().ScannerPortReference.EntityKey == null) return false;
          if (GetContactPanel() != null)
              GetContactPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
          var sPort = GetContactPanel().ScannerPort;
          // A scanner port without a loaded Scanner cannot take commands, so the request fails
          // with false.
          if (sPort.Scanner == null)
              return false;
 

            /// Old implementation uses LEDs for each Contact panel on rack, new implementation uses one LED for entire rack
            var isAnotherContactLedOn = GetContactPanel().Ports.OfType<ContactPanelPort>()
                .FirstOrDefault(p => p.LedStatus == true);
            if (isAnotherContactLedOn != null && isLedOn) {
                if (!isWO) return false;

                var cmdOff = new SetPortLedCommand(sPort.PortNum, ((ScannerPortType) sPort.Type),
                    isAnotherContactLedOn.PortNum, false);
                ScannerManager.Instance.AddCommand(cmdOff, sPort.Scanner.EquipID);
            }

            // Queued after any switch-off command above, on the same scanner.
            var cmd = new SetPortLedCommand(sPort.PortNum, ((ScannerPortType) sPort.Type), PortNum,
                isLedOn);
            ScannerManager.Instance.AddCommand(cmd, sPort.Scanner.EquipID);

            return true;
        }

        /// <summary>
        /// Reports whether the contact panel has a scanner and, when isGetScanner is true, also
        /// loads it into scanner. Returns false when scanner is already set or the panel has no
        /// scanner port key. In test mode a present key alone gives true without loading. In get
        /// mode the result is false only when ScannerPort is null, so scanner can come back null
        /// alongside true.
        /// </summary>
        public override bool GetOrTestAttachedScanner( ref Scanner scanner, bool isGetScanner = false) {
            if (scanner == null) {

                // Get source scanner using ScannerPort field
                if (GetContactPanel().ScannerPortReference.EntityKey == null) return false;
                if (isGetScanner) {
                    GetContactPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
                    if (GetContactPanel().ScannerPort == null) return false;
                    scanner = GetContactPanel().ScannerPort.Scanner;
                }
                return true;
            }

            return false;
        }
    }
}
