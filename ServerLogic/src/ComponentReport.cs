/*
 * Defines the reports a scanner sends about its ports, panel ports, patch cords, outlets and LEDs,
 * plus a small lock helper. Each report's Execute opens its own WebEntityWrapper context, finds
 * the scanner port named in the report and applies the reported state to the panel entities. It
 * then records changes with ChangeMonitor and raises alarms or completes work orders through the
 * managers. While the scanner is in NewInstallation or QuickNewInstallation, most reports are
 * serialized into TempReport rows tied to a scanner port instead. SyncToScanner writes a report
 * into a table of a DataSet that goes to the scanner, where port numbers are one less than in the
 * report. Locker ties a ReaderWriterLock acquisition to a using block.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Data.Objects;
using System.Data;
using ServerLogic.Models;

namespace ServerLogic
{
    /// <summary>
    /// Patch cord between two scanner ports: the pp side is looked up as scanner port type 0 and
    /// the cc side as type 1, each with its own panel port number.
    /// </summary>
    [Serializable]
    public class PatchcordReport : ScannerReport
    {
        public byte m_scannerPpPort;
        public byte m_panelPpPort;
        public byte m_scannerCcPort;
        public byte m_panelCcPort;
        /// <summary>
        /// For an existing patch cord this becomes its IsConnected value; when no cord exists, a
        /// new one is added only if this is true.
        /// </summary>
        public bool m_isConnected;

        /// <summary>
        /// Given to WorkOrderFF_SmartPatchCord.FindToComplete; only when that returns false is an
        /// Update change recorded for the cord.
        /// </summary>
        public int m_workOrderId;

        public override void Execute(Models.Scanner scanner)
        {
            if (scanner == null)
                return;

            using (var webEntities = new Models.WebEntityWrapper())
            {
                var context = webEntities.Context;
                int scannerID = scanner.EquipID;
                Models.PatchCord pc = null;
                // Both scanner ports must exist, otherwise the report is dropped and nothing is
                // saved.
                Models.ScannerPort scannerPpPort = Models.ScannerPort.GetScannerPort(m_scannerPpPort, 0/*RJ45*/, scannerID, context);
                Models.ScannerPort scannerCcPort = Models.ScannerPort.GetScannerPort(m_scannerCcPort, 1/*LC*/, scannerID, context);
                if (scannerPpPort == null || scannerCcPort == null)
                    return;

                // During installation the same serialized report is stored twice, once per scanner
                // port, and no panel data is touched.
                if (scanner.State == ScannerState.NewInstallation || scanner.State == ScannerState.QuickNewInstallation)
                {
                    var tempReport = new Models.TempReport();
                    tempReport.Report = Models.TempReport.SerializeReport(this);
                    tempReport.ScannerPort = scannerPpPort;
                    context.AddToTempReports(tempReport);
                    tempReport = new Models.TempReport();
                    tempReport.Report = Models.TempReport.SerializeReport(this);
                    tempReport.ScannerPort = scannerCcPort;
                    context.AddToTempReports(tempReport);
                    context.SaveChanges();
                    return;
                }

                // Panel references are loaded before BasePanel is read; both panels must exist and
                // be smart panels to go on.
                Models.WebEntities.LoadReference(scannerPpPort.BasePanelReference);
                Models.WebEntities.LoadReference(scannerCcPort.BasePanelReference);

                if (scannerPpPort.BasePanel == null || scannerCcPort.BasePanel == null)
                    return;

                if (!(scannerPpPort.BasePanel is Models.SmartPanel) || !(scannerCcPort.BasePanel is Models.SmartPanel))
                    return;

                // The panel type comes from the pp side's panel only and is used solely for the
                // smart patch cord alarm.
                var panelType = PanelHWType.Copper;
                if (scannerPpPort.BasePanel.HwType == (byte) PanelHWType.FiberOptics)
                    panelType = PanelHWType.FiberOptics;

                // Inter-connect is rejected first per panel and then per port; each rejection logs
                // at Information level and returns before any save.
                if ((scannerPpPort.BasePanel as Models.SmartPanel).Architecture == (int) ConnectType.InterConnect ||
                    (scannerCcPort.BasePanel as Models.SmartPanel).Architecture == (int) ConnectType.InterConnect)
                {
                    LogManager.AddLog(Category.General, LogCategory.PatchCord, "Cannot connect a patch cord to inter connect panel",
                        null, TraceEventType.Information);
                    return;
                }

                // The pp panel port is taken from the front side of its panel, the cc panel port
                // from the back side.
                var panelPpPort = Models.SmartPanelPort.GetPanelPort(scannerPpPort.BasePanel.EquipID, m_panelPpPort,
                    (int) Port.Side.Front, context);

                if (panelPpPort.Architecture.Value == (int) ConnectType.InterConnect)
                {
                    LogManager.AddLog(Category.General, LogCategory.PatchCord, "Cannot connect a patch cord to inter connect port",
                        null, TraceEventType.Information);
                    return;
                }

                var panelCcPort = Models.SmartPanelPort.GetPanelPort(scannerCcPort.BasePanel.EquipID, m_panelCcPort,
                    (int) Port.Side.Back, context);

                if (panelCcPort.Architecture.Value == (int) ConnectType.InterConnect)
                {
                    LogManager.AddLog(Category.General, LogCategory.PatchCord, "Cannot connect a patch cord to inter connect port",
                        null, TraceEventType.Information);
                    return;
                }

                // The cord is looked up by both panel ids and both panel port numbers.
                pc = PortConnectionManager.GetPatchCord(scannerPpPort.BasePanel.EquipID, scannerCcPort.BasePanel.EquipID,
                    m_panelPpPort, m_panelCcPort, context);

                if (pc != null)
                {
                    pc.IsConnected = m_isConnected;

                    // A cord that was not designed and is now reported disconnected is detached,
                    // then the front-side data of the panel ports is cleared.
                    if (!pc.IsDesigned && !pc.IsConnected)
                    {
                        PortConnectionManager.DetachPorts(pc, context, false);
                        //detach panel ports
                        panelPpPort.CompleteDataOnDetachFront(panelCcPort, Port.Side.Front, false, context);
                    }
                    // The cord is bound to the reporting scanner, loaded through this context so
                    // both entities share it.
                    pc.Scanner = (from s in context.RackEquipment.OfType<Models.Scanner>()
                                  where s.EquipID == scannerID
                                  select s).FirstOrDefault();
                    if (!Models.WorkOrderFF_SmartPatchCord.FindToComplete(pc.Id, m_workOrderId))
                        ChangeMonitor.Instance.SetChange(context, pc, ChangeStatus.Update);

                    // On an optimistic concurrency conflict, ClientWins keeps the in-memory values
                    // of the cord and saves them over the stored ones; a second conflict on the
                    // retry is not caught here.
                    try
                    {
                        context.SaveChanges();
                    }
                    catch (OptimisticConcurrencyException)
                    {
                        context.Refresh(RefreshMode.ClientWins, pc);
                        context.SaveChanges();
                    }
                }
                else
                {
                    // A disconnect report for an unknown cord adds nothing, so pc stays null and
                    // is passed as null to the alarm below.
                    if (m_isConnected)
                        pc = PortConnectionManager.AddPatchCordByScannerReport(scannerID, m_scannerPpPort, m_panelPpPort, m_scannerCcPort, m_panelCcPort);
                }

                // The alarm and outlet status run on both branches, followed by a final save.
                NotifyManager.Instance.RaiseSmartPcAlarm(scannerID, pc, panelPpPort, panelCcPort, context, panelType);
                ChannelManager.Instance.SetOutletServerStatus(true, panelPpPort);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Appends one row to the patchcord table unless a row with the same four port numbers
        /// already exists; in that case it returns without touching anything, the outlet table
        /// included.
        /// </summary>
        public override void SyncToScanner(System.Data.DataSet ds, Models.WebEntities context)
        {
            try
            {
                DataTable dt = ds.Tables["patchcord"];
                foreach(DataRow dr in dt.Rows)
                {
                    if (Convert.ToByte(dr["scanner_pp_port_num"]) == m_scannerPpPort - 1 &&
                        Convert.ToByte(dr["panel_pp_port_num"]) == m_panelPpPort - 1 &&
                        Convert.ToByte(dr["scanner_cc_port_num"]) == m_scannerCcPort - 1 &&
                        Convert.ToByte(dr["panel_cc_port_num"]) == m_panelCcPort - 1)
                        return;
                }
                // Columns by position: zero-based scanner pp, panel pp, scanner cc and panel cc
                // port, connection flag as 1 or 0, and 0 in column 5. Example: m_scannerPpPort 3
                // and m_panelPpPort 5 become 2 and 4.
                var row = dt.NewRow();
                row[0] = m_scannerPpPort - 1;
                row[1] = m_panelPpPort - 1;
                row[2] = m_scannerCcPort - 1;
                row[3] = m_panelCcPort - 1;
                row[4] = m_isConnected ? 1 : 0;
                row[5] = 0;
                dt.Rows.Add(row);
                // On connect, every fiber outlet row on the cc side is disabled; the row numbers
                // are compared plus 1, so row 2 matches report port 3.
                if (m_isConnected)
                {
                    foreach (DataRow dr in ds.Tables["outlet"].Rows)
                    {
                        if (Convert.ToByte(dr["type"]) == (byte)PanelHWType.FiberOptics && 
                            Convert.ToByte(dr["scanner_port_num"]) + 1 == m_scannerCcPort &&
                            Convert.ToByte(dr["panel_port_num"]) + 1 == m_panelCcPort) 
                        {
                            dr["is_enabled"] = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown; they go to LogDebug.Write with the debug-log
                // setting.
                CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
            }
        }

    }

    /// <summary>
    /// Connection state of one panel port, found on the panel behind the given scanner port.
    /// </summary>
    [Serializable]
    public class PortConnectionReport : PanelPortReport
    {
        public bool m_isConnected;

        public override void Execute(Models.Scanner scanner)
        {
            if (scanner == null)
                return;

            using (var webEntities = new Models.WebEntityWrapper())
            {
                var context = webEntities.Context;
                // The scanner port type serves both for the scanner port lookup and as the
                // PanelType the panel must have in the query below.
                byte type = (byte)m_scannerPortType;
                int scannerID = scanner.EquipID;
                Models.ScannerPort scannerPort = Models.ScannerPort.GetScannerPort(m_scannerPortNum, type, scannerID, context);
                if (scannerPort == null)
                    return;

                // While installing, the method returns before the panel port is looked up or
                // changed.
                if (scanner.State == ScannerState.NewInstallation || scanner.State == ScannerState.QuickNewInstallation)
                {
                    var tempReport = new Models.TempReport();
                    tempReport.Report = Models.TempReport.SerializeReport(this);
                    tempReport.ScannerPort = scannerPort;
                    context.SaveChanges();
                    return;
                }

                Models.WebEntities.LoadReference(scannerPort.BasePanelReference);

                if (scannerPort.BasePanel == null)
                    return;

                // The port must match the panel port number, the panel type and the panel attached
                // to the scanner port; RackEquipment is loaded with it.
                var port = context.Ports.OfType<Models.BasePanelPort>().Include("RackEquipment").
                    FirstOrDefault(p => p.PortNum == m_panelPortNum &&
                        (p.RackEquipment as Models.BasePanel).PanelType == type &&
                        p.RackEquipment.EquipID == scannerPort.BasePanel.EquipID);

                // Only ports implementing IScannedPort carry a connection state; other ports end
                // the report.
                if (port == null || !(port is Models.IScannedPort))
                    return;

                // A stored null counts as no change, so the first report for a port raises no
                // alarms: null to true gives false, false to true gives true.
                bool stateChanged = (port as Models.IScannedPort).IsConnected != null ? (port as Models.IScannedPort).IsConnected.Value != m_isConnected : false;
                (port as Models.IScannedPort).IsConnected = m_isConnected;
                // The stored procedure gets the port's current EnablePortUse together with the new
                // connection state.
                context.PanelPortUpdatePortUse(port.PortId, (port as Models.IScannedPort).EnablePortUse, m_isConnected);

                // The change is recorded for the port attached on the front side, not for this
                // port.
                ChangeMonitor.Instance.SetChange(context, port.GetAttachedPort(Port.Side.Front), ChangeStatus.Update);

                if (stateChanged)
                {
                    NotifyManager.Instance.RaisePanelPortAlarm(scannerID, port, context);

                    // Connect or disconnect alarms are raised only when the port has a front-side
                    // connection.
                    Models.PortConnection pc = port.GetPortConnection(Port.Side.Front);
                    if (pc != null)
                    {
                        if (m_isConnected)
                            NotifyManager.Instance.RaisePcConnectedAlarm(scannerID, pc, context);
                        else
                            NotifyManager.Instance.RaisePcDisconnectedAlarm(scannerID, pc, null, null, false, context);
                    }
                }
                // State and alarms are saved before work orders are looked up.
                context.SaveChanges();

                // Inter-connect ports complete end-device-to-panel work orders and update outlet
                // status; any other architecture completes panel-to-panel work orders.
                if (port.Architecture == (int)ConnectType.InterConnect)
                {
                    Models.WorkOrderFF_EndDevicePanel.FindToComplete(port, m_isConnected, null, false);
                    ChannelManager.Instance.SetOutletServerStatus(false, port);
                }
                else
                    Models.WorkOrderFF_PanelPanel.FindToComplete(port, m_isConnected, null, false);
                context.SaveChanges();

                // Cross-connect contact ports refresh their front state, then join auto-detection
                // only if connected and the front is Used; every other case removes them.
                if (port.Architecture == (int)ConnectType.CrossConnect && port is Models.ContactPanelPort)
                {
                    port.RefreshFrontState(context);
                    if (m_isConnected && port.Front == Port.FrontState.Used)
                        Managers.AutoDetectionManager.Instance.AddPort(port, scannerID);
                    else
                        Managers.AutoDetectionManager.Instance.RemovePort(port, scannerID);
                }

            }
        }

        /// <summary>
        /// Always appends a row, with no lookup of an existing one: scanner port type, zero-based
        /// scanner and panel port numbers, connection flag as 1 or 0, and 1 in column 4.
        /// </summary>
        public override void SyncToScanner(DataSet ds, Models.WebEntities context)
        {
            try
            {
                DataTable dt = ds.Tables["port_connector"];
                var row = dt.NewRow();
                row[0] = (byte)m_scannerPortType;
                row[1] = m_scannerPortNum - 1;
                row[2] = m_panelPortNum - 1;
                row[3] = m_isConnected ? 1 : 0;
                row[4] = 1;
                dt.Rows.Add(row);
            }
            catch (Exception)
            {

            }
        }
    }


    /// <summary>
    /// Identity of the panel plugged into a scanner port (hardware id, firmware, hardware, type,
    /// version, port count, box type), copied onto the ScannerPort.
    /// </summary>
    [Serializable]
    public class ScannerPortReport : ScannerReport
    {
        public ScannerPortType m_type;
        public byte m_number;
        public int m_id;
        public bool m_isConnected;
        public int m_fw;
        public int m_hw;
        public PanelVersion m_version;
        public PanelHWType m_hwType;
        public int m_numOfPorts;
        public BoxType m_boxType;

        /// <summary>
        /// The scanner is read without a null check. A missing scanner port only logs a warning.
        /// </summary>
        public override void Execute(Models.Scanner scanner)
        {
            using (var webEntities = new Models.WebEntityWrapper())
            {
                var context = webEntities.Context;

                byte type = (byte) m_type;
                int scannerID = scanner.EquipID;
                Models.ScannerPort port = Models.ScannerPort.GetScannerPort(m_number, type, scannerID, context);
                if (port != null)
                {
                    // Reported panel values are written first; the disconnect branch below may
                    // reset them.
                    port.PanelHWID = m_id;
                    port.PanelFW = m_fw;
                    port.PanelHW = m_hw;
                    port.PanelHWType = (byte) m_hwType;
                    port.PanelVersion = (byte) m_version;
                    port.PanelNumOfPort = m_numOfPorts;
                    port.BoxType = (byte) m_boxType;

                    Models.WebEntities.LoadReference(port.BasePanelReference);
                    if (port.BasePanel != null)
                    {
                        // Cassettes are loaded so the verification can see them. A mismatch throws
                        // InvalidOperationException, which is logged as a warning, and processing
                        // continues.
                        port.BasePanel.Cassettes.Load();

                        try
                        {
                            port.VerifyScannerPortAndPanelMatching(port.BasePanel);
                        }
                        catch (InvalidOperationException)
                        {
                            LogManager.AddLog(Category.General, LogCategory.ScannerPort, "Connected panel type is different from a real panel type",
                                null, TraceEventType.Warning);
                        }
                    }
                    // A stored null counts as false, so null to false is no change while null to
                    // true is one.
                    bool isConnectedChanged = (port.IsConnected.HasValue ? port.IsConnected.Value : false) != m_isConnected;
                    port.IsConnected = m_isConnected;

                    // True only when the reported hardware type is copper; it is passed to the
                    // scanner port alarm.
                    bool portPanelMatch = port.PanelHWType.Value == (byte)PanelHWType.Copper;
                    bool isPanelMoved = scanner.CheckPanelMove(m_number, (byte)m_type, m_id,
                        m_fw, m_hw);

                    // If the panel did not move, a disconnected port without a panel has its panel
                    // identity reset to zero or Undefined, and Update changes are recorded. If the
                    // panel moved, the values are saved without recorded changes.
                    if (!isPanelMoved)
                    {
                        if (!m_isConnected && port.BasePanel == null)
                        {
                            port.PanelHWID = 0;
                            port.PanelFW = 0;
                            port.PanelHW = 0;
                            port.PanelHWType = 0;
                            port.PanelVersion = (byte)PanelVersion.Undefined;
                            port.PanelNumOfPort = 0;
                            port.BoxType = (byte)BoxType.Undefined;
                        }

                        ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                        if (port.BasePanel != null)
                            ChangeMonitor.Instance.SetChange(context, port.BasePanel, ChangeStatus.Update);
                    }
                    context.SaveChanges();

                    // The alarm fires after the save and only when the connection state flipped.
                    if (isConnectedChanged)
                        NotifyManager.Instance.RaiseScannerPortAlarm(scannerID, port, portPanelMatch, m_isConnected, context);

                    // Panel work orders on this port are completed when the panel stayed and
                    // cancelled when it moved.
                    if (!isPanelMoved)
                    {
                        Models.ScannerPortPanelWorkOrder.FindToComplete(port);
                    }
                    else
                    {
                        Models.ScannerPortPanelWorkOrder.FindToCancel(port);
                    }
                }
                else
                    LogManager.AddLog(Category.General, LogCategory.ScannerPort, "Scanner port is not found", null, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Scanner port identity is not written back to the scanner.
        /// </summary>
        public override void SyncToScanner(DataSet ds, Models.WebEntities context)
        {
            
        }
    }

    /// <summary>
    /// Base of all reports: Execute applies a report for the scanner that sent it, and
    /// SyncToScanner writes it into the data set sent to the scanner.
    /// </summary>
    [Serializable]
    public abstract class ScannerReport
    {
        public DateTime m_time;

        public abstract void Execute(Models.Scanner scanner);
        public abstract void SyncToScanner(DataSet ds, Models.WebEntities context);
    }

    /// <summary>
    /// Names a panel port by scanner port type, scanner port number and panel port number on the
    /// panel behind that scanner port; the numbers are one more than the values in data set rows.
    /// </summary>
    [Serializable]
    public abstract class PanelPortReport : ScannerReport
    {
        public ScannerPortType m_scannerPortType;
        public byte m_scannerPortNum;
        public byte m_panelPortNum;
    }

    /// <summary>
    /// Execute and SyncToScanner are both empty, so this report changes nothing.
    /// </summary>
    [Serializable]
    public class ScannerConnectTypeReport : ScannerReport
    {
        public ConnectType m_connectType;

        public override void Execute(Models.Scanner scanner)
        {
            
        }

        public override void SyncToScanner(DataSet ds, Models.WebEntities context)
        {
            
        }      
    }

    /// <summary>
    /// Both methods are empty; the report has no effect.
    /// </summary>
    [Serializable]
    public class SwitchConnectionReport : ScannerReport
    {
        public override void Execute(Models.Scanner scanner)
        {
        }

        public override void SyncToScanner(DataSet ds, Models.WebEntities context)
        {
        }
    }

    /// <summary>
    /// Outlet (channel) state the scanner measured on one panel port. Only copper ports keep it,
    /// in ScannerStatus; the channel state, the alarm and outlet work orders follow from it.
    /// </summary>
    [Serializable]
    public class OutletReport : PanelPortReport
    {
        public OutletStatus m_status;

        public override void Execute(Models.Scanner scanner)
        {
            if (scanner == null)
                return;

            using (var webEntities = new Models.WebEntityWrapper())
            {
                var context = webEntities.Context;
                byte type = (byte)m_scannerPortType;
                int scannerID = scanner.EquipID;
                Models.ScannerPort scannerPort = Models.ScannerPort.GetScannerPort(m_scannerPortNum, type, scannerID, context);
                if (scannerPort == null)
                    return;

                // While the scanner is being installed the report is only stored, and sent back
                // to the scanner by SyncToScanner.
                if (scanner.State == ScannerState.NewInstallation || scanner.State == ScannerState.QuickNewInstallation)
                {
                    var tempReport = new Models.TempReport();
                    tempReport.Report = Models.TempReport.SerializeReport(this);
                    tempReport.ScannerPort = scannerPort;
                    context.AddToTempReports(tempReport);
                    context.SaveChanges();
                    return;
                }

                Models.WebEntities.LoadReference(scannerPort.BasePanelReference);
                if (scannerPort.BasePanel == null)
                    return;

                // The cast to CopperPort drops any other kind of port, so outlet status is stored
                // only on copper ports.
                var port = Models.SmartPanelPort.GetPanelPort(scannerPort.BasePanel.EquipID, m_panelPortNum, type, context) as Models.CopperPort;
                if (port == null)
                    return;

                // The alarm below fires only when the stored scanner status differs, and only
                // after the new value is saved.
                bool stateChanged = port.ScannerStatus != (int)m_status;
                port.ScannerStatus = (int)m_status;
                ChangeMonitor.Instance.SetChange(context, port, Models.ChangeStatus.Update);
                context.SaveChanges();

                if (stateChanged)
                    NotifyManager.Instance.RaisePortScannerStateAlarm(scannerID, port, context);

                // Outlet server status is set on every report, changed or not.
                ChannelManager.Instance.SetOutletServerStatus(true, port);
                context.SaveChanges();

                // Unstable and undefined readings complete nothing.
                if (m_status != OutletStatus.Unstable && m_status != OutletStatus.Undefined)
                    WorkOrdersManager.Instance.FindWorkOrdersToComplete(port, m_status != OutletStatus.Open, m_status, false);
            }
        }

        /// <summary>
        /// Updates outlet_status in the row for the same type and zero-based port numbers. If there
        /// is none, it appends a row with 1 in column 4 and 0 in column 5.
        /// </summary>
        public override void SyncToScanner(DataSet ds, Models.WebEntities context)
        {
            try
            {
                DataTable dt = ds.Tables["outlet"];
                foreach (DataRow dr in dt.Rows)
                {
                    if (Convert.ToByte(dr["type"]) == (byte)m_scannerPortType &&
                        Convert.ToByte(dr["scanner_port_num"]) == m_scannerPortNum - 1 &&
                        Convert.ToByte(dr["panel_port_num"]) == m_panelPortNum - 1)
                    {
                        dr["outlet_status"] = (byte)m_status;
                        return;
                    }
                }
                var row = dt.NewRow();
                row[0] = (byte)m_scannerPortType;
                row[1] = m_scannerPortNum - 1;
                row[2] = m_panelPortNum - 1;
                row[3] = (byte)m_status;
                row[4] = 1;
                row[5] = 0;
                dt.Rows.Add(row);
            }
            catch (Exception ex)
            {
                CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
            }
        }
    }

    /// <summary>
    /// LED state of one panel port as the scanner reports it.
    /// </summary>
    [Serializable]
    public class LedStateReport : PanelPortReport
    {
        public bool m_ledState;

        public override void Execute(Models.Scanner scanner)
        {
            if (scanner == null)
                return;

            using (var webEntities = new Models.WebEntityWrapper())
            {
                var context = webEntities.Context;
                // During installation the scanner port is looked up only to attach the stored
                // report; nothing else is changed.
                if (scanner.State == ScannerState.NewInstallation || scanner.State == ScannerState.QuickNewInstallation)
                {
                    Models.ScannerPort scannerPort = Models.ScannerPort.GetScannerPort(m_scannerPortNum, (byte)m_scannerPortType, scanner.EquipID, context);
                    if (scannerPort == null)
                        return;

                    var tempReport = new Models.TempReport();
                    tempReport.Report = Models.TempReport.SerializeReport(this);
                    tempReport.ScannerPort = scannerPort;
                    context.AddToTempReports(tempReport);
                    context.SaveChanges();
                    return;
                }

                // Outside installation the shared helper looks the ports up again in this context.
                SetPanelPortLed(scanner.EquipID, m_scannerPortType, m_scannerPortNum, m_panelPortNum, m_ledState, context);
            }
        }

        /// <summary>
        /// Stores the LED state of a smart or contact panel port, found by its number on the panel
        /// behind the given scanner port. Other ports are left alone.
        /// </summary>
        internal static void SetPanelPortLed(int scannerEquipId, ScannerPortType scannerPortType, int scannerPortNum, int panelPortNum, bool ledState, Models.WebEntities context)
        {
            Models.ScannerPort scannerPort = Models.ScannerPort.GetScannerPort(scannerPortNum, (byte)scannerPortType, scannerEquipId, context);
            if (scannerPort == null || scannerPort.BasePanel == null)
                return;

            int panelId = scannerPort.BasePanel.EquipID;
            // The port is matched only by number and panel id, not by side or type; the first
            // match is used.
            var port = context.Ports.OfType<Models.BasePanelPort>().Include("RackEquipment")
                .FirstOrDefault(p => p.PortNum == panelPortNum && p.RackEquipment.EquipID == panelId);

            // Smart and contact panel ports each have their own LedStatus property, so both are
            // checked.
            if (port is Models.SmartPanelPort)
                (port as Models.SmartPanelPort).LedStatus = ledState;
            else if (port is Models.ContactPanelPort)
                (port as Models.ContactPanelPort).LedStatus = ledState;
            else
                return;

            // Reached only after one of the two types was updated; otherwise nothing is recorded
            // or saved.
            ChangeMonitor.Instance.SetChange(context, port, Models.ChangeStatus.Update);
            context.SaveChanges();
        }

        public override void SyncToScanner(DataSet ds, Models.WebEntities context)
        {
            try
            {
                // The table lists the panel ports whose LED is on, 0-based.
                DataTable dt = ds.Tables["panel_port_led"];
                // The row set acts as a set of lit LEDs: on adds a missing row, off removes a
                // found one, and on with a row present or off with none changes nothing.
                DataRow found = null;
                foreach (DataRow dr in dt.Rows)
                {
                    if (Convert.ToByte(dr["type"]) == (byte)m_scannerPortType &&
                        Convert.ToByte(dr["scanner_port_num"]) == m_scannerPortNum - 1 &&
                        Convert.ToByte(dr["panel_port_num"]) == m_panelPortNum - 1)
                    {
                        found = dr;
                        break;
                    }
                }

                if (m_ledState && found == null)
                {
                    // Only the first three columns are filled; other columns keep their defaults.
                    var row = dt.NewRow();
                    row[0] = (byte)m_scannerPortType;
                    row[1] = m_scannerPortNum - 1;
                    row[2] = m_panelPortNum - 1;
                    dt.Rows.Add(row);
                }
                else if (!m_ledState && found != null)
                {
                    dt.Rows.Remove(found);
                }
            }
            catch (Exception ex)
            {
                CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
            }
        }
    }

    /// <summary>
    /// LED state of one scanner port as the scanner reports it.
    /// </summary>
    [Serializable]
    public class LedScannerPortReport : ScannerReport
    {
        public ScannerPortType m_type;
        public byte m_number;
        public bool m_ledState;

        public override void Execute(Models.Scanner scanner)
        {
            if (scanner == null)
                return;

            using (var webEntities = new Models.WebEntityWrapper())
            {
                var context = webEntities.Context;
                // An unknown scanner port is ignored without a log entry.
                Models.ScannerPort port = Models.ScannerPort.GetScannerPort(m_number, (byte)m_type, scanner.EquipID, context);
                if (port == null)
                    return;

                port.LedStatus = m_ledState;
                ChangeMonitor.Instance.SetChange(context, port, Models.ChangeStatus.Update);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Scanner port LEDs are not part of the data set sent back to the scanner.
        /// </summary>
        public override void SyncToScanner(DataSet ds, Models.WebEntities context)
        {
        }
    }

    /// <summary>
    /// Holds a reader or writer lock on a ReaderWriterLock from construction until Dispose, for use
    /// in a using block.
    /// </summary>
    public class Locker : IDisposable
    {
        ReaderWriterLock m_locker;
        LockerType m_lockerType;

        /// <summary>
        /// The timeout is in milliseconds; if it expires, ReaderWriterLock throws and no Locker is
        /// returned, so nothing needs releasing.
        /// </summary>
        public Locker(ReaderWriterLock locker, LockerType lockerType, int timeout)
        {
            m_locker = locker;
            m_lockerType = lockerType;

            if (m_lockerType == LockerType.Read)
    				m_locker.AcquireReaderLock(timeout);
    			else
    				m_locker.AcquireWriterLock(timeout);
        }

        /// <summary>
        /// Timeout -1 waits until the lock is granted.
        /// </summary>
        public Locker(ReaderWriterLock locker, LockerType lockerType) : this(locker, lockerType, -1)
        {

        }

        /// <summary>
        /// Releases by the current lock type, which Upgrade may have switched to Write.
        /// </summary>
        public void Dispose()
        {
            if (m_lockerType == LockerType.Read)
                m_locker.ReleaseReaderLock();
            else
                m_locker.ReleaseWriterLock();
        }

        /// <summary>
        /// Acts only if the calling thread holds a reader lock. It then marks the type Write, so
        /// Dispose calls ReleaseWriterLock.
        /// </summary>
        public void Upgrade(int timeout)
        {
            if (m_locker.IsReaderLockHeld)
            {
                m_locker.UpgradeToWriterLock(timeout);
                m_lockerType = LockerType.Write;
            }
        }
    }
}
