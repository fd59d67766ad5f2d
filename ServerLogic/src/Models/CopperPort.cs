/*
 * Models a copper port on a smart panel as an Entity Framework entity and turns its
 * channel-scanning setting into scanner commands. ManageChannelScanning records a changed
 * EnableChannelScan, calls EnableScanning or DisableScanning, and marks the back outlet and its
 * connections as updated in ChangeMonitor. Both scanning methods act only in server online mode.
 * They load the smart panel's ScannerPort and Scanner and queue an EnableOutletCommand to the
 * scanner's EquipID, depending on whether the port counts as connected. The attach and detach
 * hooks decide from Architecture and the side involved whether to call them.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using ServerLogic.SiteLicenseService;

namespace ServerLogic.Models
{
    [Serializable]
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "CopperPort")]
    [DataContract(IsReference = true)]
    [KnownType(typeof(G2Port))]
    public class CopperPort : SmartPanelPort
    {
        /// <summary>
        /// Nullable scanner status kept with the port; CompleteChannelScanOnDetach sets it to 255
        /// when it turns scanning off.
        /// </summary>
        private int? _ScannerStatus;
        /// <summary>
        /// Channel-scanning switch. EnableScanning and DisableScanning read its Value, so it must
        /// be non-null whenever they run in online mode.
        /// </summary>
        private bool? _EnableChannelScan;

        /// <summary>
        /// Builds an unattached copper port; the HwType given here replaces the 0 set by the
        /// constructor.
        /// </summary>
        public static CopperPort CreateCopperPort(int portId, int hwType, int connectorType, int portNum, int orientation)
        {
            return new CopperPort
                                {
                                    PortId = portId,
                                    HwType = hwType,
                                    ConnectorType = connectorType,
                                    PortNum = portNum,
                                    Orientation = orientation
                                };
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public int? ScannerStatus
        {
            get { return _ScannerStatus; }
            set
            {
                ReportPropertyChanging("ScannerStatus");
                _ScannerStatus = StructuralObject.SetValidValue(value, "ScannerStatus");
                ReportPropertyChanged("ScannerStatus");
            }
        }

        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? EnableChannelScan
        {
            get { return _EnableChannelScan; }
            set
            {
                ReportPropertyChanging("EnableChannelScan");
                _EnableChannelScan = StructuralObject.SetValidValue(value, "EnableChannelScan");
                ReportPropertyChanged("EnableChannelScan");
            }
        }

       /// <summary>
       /// Defaults HwType to 0 for every copper port created through this constructor.
       /// </summary>
       public CopperPort()
        {
            HwType = 0;
        }

        /// <summary>
        /// Acts only when the requested value differs from the stored one; a stored null differs
        /// from both true and false. Change notifications go to the first connection in each of the
        /// back outlet's PortConnections1 and PortConnections2 and to the outlet itself, on the
        /// supplied context. Nothing is saved here.
        /// </summary>
        public void ManageChannelScanning(bool enableChannelScan, WebEntities context) {
            if (EnableChannelScan != enableChannelScan) {
                EnableChannelScan = enableChannelScan;

                if (EnableChannelScan.Value)
                    EnableScanning();
                else
                    DisableScanning();

                // Update port connection (to update state machine connection) + backport

                var backPort = GetAttachedPort(Side.Back) as OutletPort;
                // Only an OutletPort on the back is notified; any other back attachment fails the
                // as cast and is skipped.
                if (backPort != null) {
                    if (backPort.PortConnections1.FirstOrDefault() != null) {
                        ChangeMonitor.Instance.SetChange(context, backPort.PortConnections1.FirstOrDefault(),
                            ChangeStatus.Update);
                    }
                    if (backPort.PortConnections2.FirstOrDefault() != null) {
                        ChangeMonitor.Instance.SetChange(context, backPort.PortConnections2.FirstOrDefault(),
                            ChangeStatus.Update);
                    }
                    ChangeMonitor.Instance.SetChange(context, backPort, ChangeStatus.Update);
                }
            }
        }


        /// <summary>
        /// Queues an EnableOutletCommand turning scanning on, but only when online, when
        /// EnableChannelScan is true, when the smart panel has a scanner port and when the port
        /// counts as connected.
        /// </summary>
        public void EnableScanning(bool isPreloaded = false) {
            if (!LicensingManager.Instance.IsServerOnlineMode() || !EnableChannelScan.Value)
                return;

            // Reloads RackEquipment when the smart panel, its scanner port or that scanner is not
            // yet available; the nested test reduces to any of those three being null.
            if ((GetSmartPanel() == null || (GetSmartPanel() != null
                && (GetSmartPanel().ScannerPort == null || GetSmartPanel() != null && GetSmartPanel().ScannerPort != null
                && GetSmartPanel().ScannerPort.Scanner == null))) )
                WebEntities.LoadReference(RackEquipmentReference);

            if (GetSmartPanel() != null)
                GetSmartPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();

            // GetSmartPanel must return a panel by this point, since ScannerPort is read without a
            // null check.
            var sPort = GetSmartPanel().ScannerPort;
            if (sPort != null) {
                var conn = GetPortConnection(Side.Front, isPreloaded);

                // A front connection counts only when it is not a PatchCord; otherwise any back
                // connection counts. For example, a front PatchCord with nothing on the back
                // leaves the port unconnected, and no command is sent.
                var isPortConnected = conn != null && !(conn is PatchCord);
                if (!isPortConnected) {
                    conn = GetPortConnection(Side.Back, isPreloaded);
                    isPortConnected = (conn != null);
                }
                if (isPortConnected)
                {
                    var cmd = new EnableOutletCommand(sPort.PortNum, (ScannerPortType)sPort.Type, (byte)PortNum, true);
                    ScannerManager.Instance.AddCommand(cmd, sPort.Scanner.EquipID);
                }
            }
        }

        /// <summary>
        /// Queues an EnableOutletCommand turning scanning off, but only when online and when
        /// scanning is disabled or the port is unconnected by the same rule as EnableScanning. With
        /// scanning still enabled and a connection present, nothing is sent.
        /// </summary>
        public void DisableScanning(bool isPreloaded = false) {
            if (!LicensingManager.Instance.IsServerOnlineMode())
                return;

            var conn = GetPortConnection(Side.Front, isPreloaded);

            var isPortConnected = conn != null && !(conn is PatchCord);
            if (!isPortConnected) {
                conn = GetPortConnection(Side.Back, isPreloaded);
                isPortConnected = (conn != null);
            }

            if (!EnableChannelScan.Value || !isPortConnected) {
                // Unlike in EnableScanning, RackEquipment is reloaded unconditionally before the
                // scanner port is read.
                WebEntities.LoadReference(RackEquipmentReference);

                if (GetSmartPanel() != null) 
                    GetSmartPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
            
                var sPort = GetSmartPanel().ScannerPort;

            if (sPort != null) {
                var cmd = new EnableOutletCommand(sPort.PortNum, (ScannerPortType) sPort.Type, (byte)PortNum, false);
                ScannerManager.Instance.AddCommand(cmd, sPort.Scanner.EquipID);
            }
            }
        }

        /// <summary>
        /// Queues a RescanOutletCommand for this port, working on a fresh copy fetched by
        /// GetPort(PortId) with its parent loaded. Nothing is queued when that copy, its smart
        /// panel, its scanner port or its Scanner is missing.
        /// </summary>
        public void Rescan()
        {
            using (var entityWrapper = new WebEntityWrapper()) {
                var context = entityWrapper.Context;
                var sPort = GetPort(PortId);
                if (sPort != null) {
                    // Get source smart panel port if all done at once - parent loaded with panel
                    sPort.LoadParent();
                    if (sPort.GetSmartPanel() != null) {
                        sPort.GetSmartPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
                    }

                    if (sPort.GetSmartPanel() != null && sPort.GetSmartPanel().ScannerPort != null) {
                        var scannerPort = sPort.GetSmartPanel().ScannerPort;
                        var cmd = new RescanOutletCommand(scannerPort.PortNum, (ScannerPortType)scannerPort.Type, sPort.PortNum);
                        if (scannerPort.Scanner != null)
                            ScannerManager.Instance.AddCommand(cmd, scannerPort.Scanner.EquipID);
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether to start scanning after an attach. Architecture 1 enables it on either
        /// side; other architectures only when the back side was attached. EnableScanning still
        /// applies its own online, flag and connection checks.
        /// </summary>
        public override void CompleteChannelScanOnAttach(Side side, WebEntities context, bool isPreloaded = false ) {
            // Independent Copper Port Scanning
            var enableChannelScan = false;

            // For standard G2 port - channel scanning if enabled in back port
            if (Architecture == 1) {
                enableChannelScan = true;
            } else if (side == Side.Back) {   // For other types - channel scanning only if one end is empty
                enableChannelScan = true;
            }

            if (enableChannelScan) {
                EnableScanning(isPreloaded);
            }
        }

        /// <summary>
        /// Decides whether to stop scanning after a detach. Architecture 0 does so only when the
        /// back side was detached. Other architectures do so only when the opposite side has no
        /// attached port; for example, detaching the front while the back stays attached leaves
        /// scanning alone.
        /// </summary>
        public override void CompleteChannelScanOnDetach(Side side, WebEntities context, bool isPreloaded = false ) {
            var disableChannelScanning = false;

            // For standard G2 port - channel scanning if enabled in back port - check back port state
            if (Architecture == 0) {
                if (side == Side.Back)
                    disableChannelScanning = true;
                // For other types - channel scanning only if one end is empty - check if other side has connection
            } else if (side == Side.Front && GetAttachedPort(Side.Back, isPreloaded) == null ||
                    side == Side.Back && GetAttachedPort(Side.Front, isPreloaded) == null)
                disableChannelScanning = true;

            if (disableChannelScanning) {
                DisableScanning(isPreloaded);
                // Used for UI display
                ChannelState = -1;
                // ChannelState and ScannerStatus are set even when DisableScanning returned early
                // or sent nothing because the port stayed connected.
                ScannerStatus = 255;
            }
        }
    }
}
