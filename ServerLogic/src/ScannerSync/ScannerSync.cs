/*
 * Builds the data set that is sent to one scanner, describing its scanner ports, the panel ports
 * behind them, patch cords, pending work orders and LED requests. GenerateDataSet first creates
 * eight empty, named tables. It then walks the scanner's ports in one entity context and adds rows
 * to those tables according to which features the panel version and hardware type support. Patch
 * cord rows are paired across the scanner's copper and fibre ports through a dictionary local to
 * the call. Stored temp reports then get the finished data set. Any exception makes the whole call
 * return null instead of a partial set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ServerLogic.Models;
using System.Data.SqlClient;

namespace ServerLogic.ScannerSync
{
    /// <summary>
    /// Holds no fields, so every call starts from empty tables and shares nothing with other calls.
    /// </summary>
    public class ScannerSync
    {
        
        /// <summary>
        /// scannerID is compared with Scanner.EquipID, not a scanner port id. Callers must handle a
        /// null result, which means some step threw and all collected rows were dropped.
        /// </summary>
        public static DataSet GenerateDataSet(int scannerID)
        {
            DataSet dataToSync = new DataSet();
            try
            {
                //scanner_port info
                DataTable scannerPort = new DataTable("scanner_port");
                // Columns.Add with only a name creates string columns, so the ints and bools
                // written later are stored as text. Rows below are filled by column index, so this
                // order (type = 0 … panel_num_of_ports = 11) must match the indexes used for
                // newRow.
                scannerPort.Columns.Add("type");
                scannerPort.Columns.Add("scanner_port_num");
                scannerPort.Columns.Add("panel_id");
                scannerPort.Columns.Add("is_enabled");
                scannerPort.Columns.Add("is_attached");
                scannerPort.Columns.Add("is_connected");
                scannerPort.Columns.Add("connect_type");
                scannerPort.Columns.Add("hardware");
                scannerPort.Columns.Add("firmware");
                scannerPort.Columns.Add("hw_type");
                scannerPort.Columns.Add("box_type");
                scannerPort.Columns.Add("panel_num_of_ports");
                dataToSync.Tables.Add(scannerPort);

                //outlet info

                //explicit outlets
                DataTable outlets = new DataTable("outlet");
                // Outlet rows are filled by index 0 to 5 in this column order, for both copper and
                // fibre scanner ports.
                outlets.Columns.Add("type");
                outlets.Columns.Add("scanner_port_num");
                outlets.Columns.Add("panel_port_num");
                outlets.Columns.Add("outlet_status");
                outlets.Columns.Add("is_enabled");
                outlets.Columns.Add("poe");
                dataToSync.Tables.Add(outlets);

                //connector info
                DataTable portConnectors = new DataTable("port_connector");
                portConnectors.Columns.Add("type");
                portConnectors.Columns.Add("scanner_port_num");
                portConnectors.Columns.Add("panel_port_num");
                portConnectors.Columns.Add("is_connected");
                portConnectors.Columns.Add("is_enabled");
                dataToSync.Tables.Add(portConnectors);

                //patchcord info
                DataTable patchCords = new DataTable("patchcord");
                // The pp pair (columns 0 and 1) is written only from a copper scanner port, and
                // the cc pair (2 and 3) only from a fibre one, so a complete row needs both sides.
                patchCords.Columns.Add("scanner_pp_port_num");
                patchCords.Columns.Add("panel_pp_port_num");
                patchCords.Columns.Add("scanner_cc_port_num");
                patchCords.Columns.Add("panel_cc_port_num");
                patchCords.Columns.Add("is_connected");
                patchCords.Columns.Add("is_designed");
                dataToSync.Tables.Add(patchCords);

                //workorder's patch cord info
                DataTable patchCordWorkOrder = new DataTable("patchcord_workorder");
                // Holds at most one row, at index 0. It is created lazily by the patch cord work
                // order steps below and overwritten by each later matching scanner port.
                patchCordWorkOrder.Columns.Add("scanner_pp_port_num");
                patchCordWorkOrder.Columns.Add("panel_pp_port_num");
                patchCordWorkOrder.Columns.Add("scanner_cc_port_num");
                patchCordWorkOrder.Columns.Add("panel_cc_port_num");
                patchCordWorkOrder.Columns.Add("do_connect");
                patchCordWorkOrder.Columns.Add("workorderid");
                patchCordWorkOrder.Columns.Add("is_full_disconnect");
                dataToSync.Tables.Add(patchCordWorkOrder);

                //workorder's outlet info
                DataTable scannerPortScan = new DataTable("scanner_port_scan");
                // Receives at most one row, because the work order loop near the end stops after
                // its first item.
                scannerPortScan.Columns.Add("type");
                scannerPortScan.Columns.Add("scanner_port_num");
                dataToSync.Tables.Add(scannerPortScan);

                //patchcord port info
                DataTable patchcordPort = new DataTable("patchcord_port");
                patchcordPort.Columns.Add("type");
                patchcordPort.Columns.Add("scanner_port_num");
                patchcordPort.Columns.Add("panel_port_num");
                patchcordPort.Columns.Add("is_enabled");
                dataToSync.Tables.Add(patchcordPort);

                //panel port led status
                DataTable portLedStatus = new DataTable("panel_port_led");
                portLedStatus.Columns.Add("type");
                portLedStatus.Columns.Add("scanner_port_num");
                portLedStatus.Columns.Add("panel_port_num");
                dataToSync.Tables.Add(portLedStatus);


                // Maps a patch cord Id to the index of its row in the patchcord table. An entry is
                // removed once the cord has been seen a second time, so entries left after the
                // port loop are cords seen only once.
                Dictionary<int, int> patchCordConDict = new Dictionary<int, int>();

                // Every query below runs through this one context, which the using block disposes
                // once the temp reports have been applied.
                using (WebEntityWrapper wrapper = new WebEntityWrapper())
                {
                    //fill table rows

                    WebEntities db = wrapper.Context;


                    // The Include calls load BasePanel and Scanner, which the loop body reads for
                    // every port (Architecture, EquipID, panel type checks).
                    var scannerPorts = db.ScannerPorts.Include("BasePanel").Include("Scanner").Where(sp => sp.Scanner.EquipID == scannerID);
                    foreach (ScannerPort port in scannerPorts)
                    {
                        // A port is skipped if any hardware field needed later is null, or if it
                        // has no base panel and is not connected. A port with a base panel passes
                        // even when disconnected.
                        if ((port.IsAttached == null) ||
                            (port.IsActive == null) ||
                            (port.IsConnected == null) ||
                            (port.PanelHWID == null) ||
                            (port.PanelHW == null) ||
                            (port.PanelFW == null) ||
                            (port.PanelVersion == null) ||
                            (port.PanelHWType == null) ||
                            ((port.BasePanel == null) && (port.IsConnected.Value != true)))
                        {
                            continue;
                        }
                        else if ((port.IsAttached.Value == false) &&
                            (port.IsConnected.Value == false) &&
                            (port.IsActive.Value == false))
                        {
                            continue;
                        }


                        DataRow newRow = scannerPort.NewRow();
                        newRow[0] = (int)port.Type;//0-rj45, 1-lc
                        // Port numbers are sent zero based everywhere in this method, so scanner
                        // port 1 is written as 0.
                        newRow[1] = port.PortNum - 1;



                        newRow[2] = port.PanelHWID.Value;
                        newRow[3] = (port.IsActive.Value) ? 1 : 0;


                        // is_attached comes from whether a base panel is loaded, not from the
                        // IsAttached flag checked above.
                        newRow[4] = (port.BasePanel == null) ? 0 : 1;
                        newRow[5] = (port.IsConnected.Value) ? 1 : 0;

                        // These support checks dereference PanelVersion.Value and
                        // PanelHWType.Value, which the skip filter above ensures are set.
                        if (BasePanel.IsPortUseSupported((PanelVersion)port.PanelVersion.Value, (PanelHWType)port.PanelHWType.Value) == true)
                        {
                            // connect_type starts as the scanner's architecture here. The outlet
                            // scan branch below may overwrite it, and if neither branch runs the
                            // column stays DBNull.
                            newRow[6] = port.Scanner.Architecture;



                            if (port.BasePanel != null)
                            {
                                // The panel version decides which port subclass is queried. Both
                                // kinds go through fillPortConnectorTableRow as IScannedPort.
                                if ((port.PanelVersion == (int)PanelVersion.G2Contact) || (port.PanelVersion == (int)PanelVersion.G3Contact))
                                {
                                    // The contact panel versions (G2Contact, G3Contact) expose contact panel ports.
                                    // Other panel versions go through smart panel ports.
                                    foreach (ContactPanelPort panelPort in db.Ports.OfType<ContactPanelPort>().Where(fp => port.BasePanel.EquipID == fp.RackEquipment.EquipID))
                                    {
                                        // One connector row is added per panel port of the
                                        // attached panel, with both port numbers shifted to zero
                                        // based inside the helper.
                                        DataRow connectorRow = fillPortConnectorTableRow(port.Type, port.PortNum, panelPort.PortNum, panelPort, portConnectors.NewRow());
                                        portConnectors.Rows.Add(connectorRow);
                                    }
                                }
                                else
                                {
                                    foreach (SmartPanelPort panelPort in db.Ports.OfType<SmartPanelPort>().Where(fp => port.BasePanel.EquipID == fp.RackEquipment.EquipID))
                                    {
                                        DataRow connectorRow = fillPortConnectorTableRow(port.Type, port.PortNum, panelPort.PortNum, (IScannedPort)panelPort as IScannedPort, portConnectors.NewRow());
                                        portConnectors.Rows.Add(connectorRow);
                                    }
                                }
                            }
                        }

                        // This check is separate from the port use check, so one scanner port can
                        // add both connector and outlet rows. Its connect_type assignments replace
                        // the one made above.
                        if (BasePanel.IsOutletScanSupported((PanelVersion)port.PanelVersion.Value, (PanelHWType)port.PanelHWType.Value))
                        {

                            // The scanner port type is compared with the PanelHWType values, so
                            // Copper here marks a copper scanner port.
                            if ((byte)port.Type == (byte)PanelHWType.Copper)
                            {

                                if ((port.BasePanel != null) && (port.BasePanel is SmartPanel))
                                {
                                    // A smart base panel supplies its own architecture; otherwise
                                    // the scanner's is used.
                                    newRow[6] = (port.BasePanel as SmartPanel).Architecture;
                                }
                                else
                                {
                                    newRow[6] = port.Scanner.Architecture;
                                }


                                if (port.BasePanel != null)
                                {
                                    // A copper scanner port gets outlet rows only when a base
                                    // panel is present, one per smart panel port on it.
                                    foreach (SmartPanelPort panelPort in db.Ports.OfType<SmartPanelPort>().Where(pp => port.BasePanel.EquipID == pp.RackEquipment.EquipID))
                                    {
                                        DataRow outletRow = outlets.NewRow();
                                        outletRow[0] = (int)PanelHWType.Copper;
                                        outletRow[1] = port.PortNum - 1;
                                        outletRow[2] = panelPort.PortNum - 1;
                                        // outlet_status is the copper port's ScannerStatus when
                                        // set, else 0. Non-copper panel ports always give 0.
                                        outletRow[3] = ((panelPort is CopperPort) && (panelPort as CopperPort).ScannerStatus.HasValue) ? (panelPort as CopperPort).ScannerStatus : 0;
                                        // Enabled only for a copper port with channel scanning on
                                        // that also has an attached channel-scanned port. In every
                                        // other case it is false.
                                        outletRow[4] = ((panelPort is CopperPort) && (panelPort as CopperPort).EnableChannelScan.Value) ? (panelPort.GetAttachedChannelScannedPort() != null) : false;

                                        // The switch port found here only sets the poe column. No
                                        // switch port, or no PoeType, gives 0.
                                        var sPort = panelPort.GetAttachedSwitchPort(false);

                                        if (sPort != null)
                                        {
                                            outletRow[5] = sPort.PoeType == null ? 0 : sPort.PoeType.Value;
                                        }
                                        else
                                        {
                                            outletRow[5] = 0;
                                        }

                                        outlets.Rows.Add(outletRow);
                                    }
                                }
                            }
                            else if ((port.BasePanel != null) && (port.BasePanel is SmartPanel))
                            {

                                // For a non-copper scanner port, outlet rows are written only for
                                // smart base panels and are typed FiberOptics. Other base panels
                                // just take the scanner architecture below.
                                foreach (SmartPanelPort panelPort in db.Ports.OfType<SmartPanelPort>().Where(pp => port.BasePanel.EquipID == pp.RackEquipment.EquipID))
                                {
                                    DataRow outletRow = outlets.NewRow();
                                    outletRow[0] = (int)PanelHWType.FiberOptics;
                                    outletRow[1] = port.PortNum - 1;
                                    outletRow[2] = panelPort.PortNum - 1;
                                    outletRow[3] = ((panelPort is CopperPort) && (panelPort as CopperPort).ScannerStatus.HasValue) ? (panelPort as CopperPort).ScannerStatus : 0;
                                    outletRow[4] = ((panelPort is CopperPort) && (panelPort as CopperPort).EnableChannelScan.Value) ? (panelPort.GetAttachedChannelScannedPort() != null) : false;

                                    var sPort = panelPort.GetAttachedSwitchPort(false);

                                    if (sPort != null)
                                    {
                                        outletRow[5] = sPort.PoeType == null ? 0 : sPort.PoeType.Value;
                                    }
                                    else
                                    {
                                        outletRow[5] = 0;
                                    }


                                    outlets.Rows.Add(outletRow);
                                }
                                newRow[6] = (port.BasePanel as SmartPanel).Architecture;
                            }
                            else
                            {
                                newRow[6] = port.Scanner.Architecture;
                            }
                        }
                        // Patch cord data is sent only for smart panels whose architecture is
                        // cross-connect. Other panels add nothing to the patchcord, patchcord_port
                        // or patchcord_workorder tables.
                        if (BasePanel.IsPatchCordSupported((PanelVersion)port.PanelVersion.Value, (PanelHWType)port.PanelHWType.Value))
                        {
                            if ((port.BasePanel != null) && (port.BasePanel is SmartPanel) && ((port.BasePanel as SmartPanel).Architecture == (int)ConnectType.CrossConnect))
                            {
                                foreach (SmartPanelPort panelPort in db.Ports.OfType<SmartPanelPort>().Where(p => port.BasePanel.EquipID == p.RackEquipment.EquipID))
                                {
                                    // Only cords with status Detached or Attached are kept. The
                                    // list is built once per panel port and shared by the copper
                                    // and fibre branches.
                                    List<PatchCord> panelPatchCords = panelPort.GetPatchCords(false).Where(pc => (pc.Status == (int)PortConnection.ConnectionStatus.Detached) || (pc.Status == (int)PortConnection.ConnectionStatus.Attached)).ToList();

                                    //scanner's copper port 
                                    if (port.Type == (int)PanelHWType.Copper)
                                    {
                                        foreach (PatchCord pc in panelPatchCords)
                                        {
                                            // Cords are used only when the panel holding their CC
                                            // port refers to a scanner port. The fibre branch
                                            // checks the PP port's panel instead.
                                            if (pc.PortCC.GetSmartPanel().ScannerPortReference.EntityKey != null)
                                            {

                                                //ports of the patch cord are not attached to any available scanner then omit updating info
                                                if ((pc.IsDesigned == true) || (pc.IsConnected == true))
                                                {
                                                    DataRow patchCordRow;
                                                    // The second sighting of a cord reuses its row and
                                                    // drops the id, marking the pair complete. For
                                                    // example, cord 7 seen on copper port 3, panel port
                                                    // 5 creates row 0 with values 2 and 4. Seen again
                                                    // from fibre port 1, panel port 9, row 0 gets 0 and
                                                    // 8 in the cc columns, and 7 leaves the dictionary.
                                                    if (patchCordConDict.ContainsKey(pc.Id))
                                                    {
                                                        patchCordRow = patchCords.Rows[patchCordConDict[pc.Id]];
                                                        patchCordConDict.Remove(pc.Id);
                                                    }
                                                    else
                                                    {
                                                        patchCordRow = patchCords.NewRow();
                                                        patchCords.Rows.Add(patchCordRow);
                                                        // Rows are only appended while the loop runs, so the
                                                        // stored index stays valid until the removal pass
                                                        // after the loop.
                                                        patchCordConDict[pc.Id] = patchCords.Rows.Count - 1;
                                                    }
                                                    patchCordRow[0] = port.PortNum - 1;
                                                    patchCordRow[1] = panelPort.PortNum - 1;
                                                    // The connected and designed flags are written only
                                                    // from the copper side. A fibre sighting leaves them
                                                    // as the copper sighting set them.
                                                    patchCordRow[4] = (pc.IsConnected == true) ? 1 : 0;
                                                    patchCordRow[5] = (pc.IsDesigned == true) ? 1 : 0;
                                                }
                                            }
                                        }
                                    }

                                    //sender's PP port
                                    if (port.Type == (int)PanelHWType.FiberOptics)
                                    {
                                        foreach (PatchCord pc in panelPatchCords)
                                        {
                                            if (pc.PortPP.GetSmartPanel().ScannerPortReference.EntityKey != null)
                                            {

                                                //ports of the patch cord are not attached to any available scanner then omit updating info
                                                if ((pc.IsDesigned == true) || (pc.IsConnected == true))
                                                {
                                                    DataRow patchCordRow;
                                                    // Same pairing as the copper branch: whichever side
                                                    // sees the cord first creates the row, and the other
                                                    // side completes it.
                                                    if (patchCordConDict.ContainsKey(pc.Id))
                                                    {
                                                        patchCordRow = patchCords.Rows[patchCordConDict[pc.Id]];
                                                        patchCordConDict.Remove(pc.Id);
                                                    }
                                                    else
                                                    {
                                                        patchCordRow = patchCords.NewRow();
                                                        patchCords.Rows.Add(patchCordRow);
                                                        patchCordConDict[pc.Id] = patchCords.Rows.Count - 1;
                                                    }

                                                    //scanner's PP
                                                    patchCordRow[2] = port.PortNum - 1;

                                                    //panel's CC
                                                    patchCordRow[3] = panelPort.PortNum - 1;
                                                }
                                            }
                                        }
                                    }

                                    //set patchcord port info
                                    DataRow pcpNewRow = patchcordPort.NewRow();
                                    // One patchcord_port row is added for every panel port of a
                                    // cross-connect smart panel, always enabled, whether or not it
                                    // has patch cords.
                                    pcpNewRow[0] = (int)port.Type;
                                    pcpNewRow[1] = port.PortNum - 1;
                                    pcpNewRow[2] = panelPort.PortNum - 1;
                                    pcpNewRow[3] = 1;
                                    patchcordPort.Rows.Add(pcpNewRow);
                                }
                                //set and fill workorder

                                if (port.Type == (byte)PanelHWType.Copper)
                                {
                                    // Takes the first current, in-scanner smart patch cord work
                                    // order of this scanner whose connection touches this base
                                    // panel on either port.
                                    var smWO = db.WorkOrders.OfType<WorkOrderFF_SmartPatchCord>()
                                                       .Include("PortConnection")
                                                       .FirstOrDefault(wo => (wo.Scanner.EquipID == scannerID) && ((wo.PortConnection.Port1.RackEquipment.EquipID == port.BasePanel.EquipID) || (wo.PortConnection.Port2.RackEquipment.EquipID == port.BasePanel.EquipID)) && (wo.Status == (int)WoStatus.Current) && (wo.StatusInScanner == (int)WoInScanner.InScanner));

                                    if (smWO != null)
                                    {
                                        // The connection's ports are loaded before GetPPPort and
                                        // GetCCPort read them.
                                        smWO.PortConnection.LoadPorts();

                                        // The single work order row is created by whichever side,
                                        // copper or fibre, finds an order first. Each side then
                                        // fills only its own columns.
                                        if (patchCordWorkOrder.Rows.Count == 0)
                                        {
                                            patchCordWorkOrder.Rows.Add(patchCordWorkOrder.NewRow());
                                        }

                                        // Row 0 is overwritten rather than appended, so when
                                        // several scanner ports match, the last one processed
                                        // wins.
                                        patchCordWorkOrder.Rows[0][0] = port.PortNum - 1;
                                        patchCordWorkOrder.Rows[0][1] = smWO.GetPPPort().PortNum - 1;
                                        patchCordWorkOrder.Rows[0][4] = (smWO.IsConnect.Value) ? 1 : 0;
                                        patchCordWorkOrder.Rows[0][5] = smWO.WoID;
                                        // A null FullDisconnect is sent as 0, just like false.
                                        if (smWO.FullDisconnect != null)
                                        {
                                            patchCordWorkOrder.Rows[0][6] = (smWO.FullDisconnect.Value) ? 1 : 0;
                                        }
                                        else
                                        {
                                            patchCordWorkOrder.Rows[0][6] = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    // Like the copper query, this one filters on
                                    // Current, so the fibre half comes from a pending
                                    // work order.
                                    var smWO = db.WorkOrders.OfType<WorkOrderFF_SmartPatchCord>()
                                                       .Include("PortConnection")
                                                       .FirstOrDefault(wo => (wo.Scanner.EquipID == scannerID) && ((wo.PortConnection.Port1.RackEquipment.EquipID == port.BasePanel.EquipID) || (wo.PortConnection.Port2.RackEquipment.EquipID == port.BasePanel.EquipID)) && (wo.Status == (int)WoStatus.Current) && (wo.StatusInScanner == (int)WoInScanner.InScanner));

                                    if (smWO != null)
                                    {
                                        smWO.PortConnection.LoadPorts();

                                        if (patchCordWorkOrder.Rows.Count == 0)
                                        {
                                            patchCordWorkOrder.Rows.Add(patchCordWorkOrder.NewRow());
                                        }

                                        // The fibre side fills only the cc columns. The
                                        // do_connect, workorderid and is_full_disconnect columns
                                        // come from the copper side.
                                        patchCordWorkOrder.Rows[0][2] = port.PortNum - 1;
                                        patchCordWorkOrder.Rows[0][3] = smWO.GetCCPort().PortNum - 1;
                                    }
                                }
                            }
                        }



                        // LED rows list only panel ports whose LedStatus is true, one row per such
                        // port, for both smart and contact panels.
                        if (port.BasePanel != null)
                        {
                            if (port.BasePanel is SmartPanel)
                            {
                                var panelPortsLed = db.Ports.OfType<SmartPanelPort>().Where(pp => port.BasePanel.EquipID == pp.RackEquipment.EquipID && pp.LedStatus == true);

                                foreach (var p in panelPortsLed)
                                {
                                    DataRow ledRow = portLedStatus.NewRow();
                                    ledRow[0] = port.Type;
                                    ledRow[1] = port.PortNum - 1;
                                    ledRow[2] = p.PortNum - 1;
                                    portLedStatus.Rows.Add(ledRow);
                                }
                            }
                            else if (port.BasePanel is ContactPanel)
                            {
                                var panelPortsLed = db.Ports.OfType<ContactPanelPort>().Where(pp => port.BasePanel.EquipID == pp.RackEquipment.EquipID && pp.LedStatus == true);

                                foreach (var p in panelPortsLed)
                                {
                                    DataRow ledRow = portLedStatus.NewRow();
                                    ledRow[0] = port.Type;
                                    ledRow[1] = port.PortNum - 1;
                                    ledRow[2] = p.PortNum - 1;
                                    portLedStatus.Rows.Add(ledRow);
                                }
                            }
                            else
                            {
                                // This exception is caught by the outer handler, so a single base
                                // panel of another type makes the whole method return null.
                                throw new InvalidOperationException("panel type is not supported");
                            }
                        }






                        // These values are read only now. The skip filter above guarantees PanelHW
                        // and PanelFW are set.
                        newRow[7] = port.PanelHW.Value;
                        newRow[8] = port.PanelFW.Value;
                        newRow[9] = port.PanelHWType;
                        newRow[10] = port.BoxType;
                        newRow[11] = port.PanelNumOfPort;

                        // The scanner port row is added last, after any connector, outlet, patch
                        // cord and LED rows for the same port.
                        scannerPort.Rows.Add(newRow);
                    }

                    // Leftover rows are collected before any are removed, because removing a row
                    // shifts the indexes stored in the dictionary.
                    List<DataRow> filteredPCRows = new List<DataRow>();

                    foreach (int index in patchCordConDict.Values)
                    {
                        filteredPCRows.Add(patchCords.Rows[index]);
                    }
                    foreach (DataRow row in filteredPCRows)
                    {
                        // This removes every cord seen from only one side, so only cords reported
                        // by both a copper and a fibre scanner port remain.
                        patchCords.Rows.Remove(row);
                    }

                    //filling workorder's info
                    var pendingScannerPortWorkOrders = db.WorkOrders.OfType<ScannerPortPanelWorkOrder>()
                                                        .Include("ScannerPort")
                                                        .Where(wo => (wo.Scanner.EquipID == scannerID) && (wo.Status == (int)WoStatus.Current) && (wo.StatusInScanner == (int)WoInScanner.InScanner));

                    // Only the first matching work order is written; the break ends the loop after
                    // one row.
                    foreach (ScannerPortPanelWorkOrder o in pendingScannerPortWorkOrders)
                    {
                        DataRow row = scannerPortScan.NewRow();
                        // The work order's own scanner port supplies the type and zero-based port
                        // number.
                        row[0] = o.ScannerPort.Type;
                        row[1] = o.ScannerPort.PortNum - 1;
                        scannerPortScan.Rows.Add(row);
                        break;
                    }

                    // Temp reports are applied after every table is filled. Each one gets the
                    // whole data set and the open context.
                    var tempDatas = db.TempReports.Where(report => report.ScannerPort.Scanner.EquipID == scannerID);
                    foreach(var t in tempDatas)
                    {
                        // If deserialising or syncing a report throws, the outer handler discards
                        // everything and null is returned.
                        ScannerReport report = TempReport.DeserializeReport(t.Report);
                        report.SyncToScanner(dataToSync, db);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including the unsupported panel exception, gives null. The data
                // set built so far is discarded.
                return null;
            }
            return dataToSync;
        }

        /// <summary>
        /// Fills the given row in place and returns it. The caller must still add it to the
        /// port_connector table. Port numbers are converted to zero based here, so callers pass
        /// them one based.
        /// </summary>
        private static DataRow fillPortConnectorTableRow(int portType, int portNum, int panelPortNum, IScannedPort port, DataRow connectorRow)
        {
            connectorRow[0] = portType;
            connectorRow[1] = portNum - 1;
            connectorRow[2] = panelPortNum - 1;
            // An unknown connected state is sent as 0, not connected.
            if (port.IsConnected != null)
            {
                connectorRow[3] = (port.IsConnected.Value) ? 1 : 0;
            }
            else
            {
                connectorRow[3] = 0;
            }

            // An unknown EnablePortUse is sent as 1, so ports without a setting count as enabled.
            // For example, null gives 1 and false gives 0.
            if (port.EnablePortUse != null)
            {

                connectorRow[4] = (port.EnablePortUse.Value) ? 1 : 0;
            }
            else
            {
                connectorRow[4] = 1;
            }

            return connectorRow;
        }
    }
}
