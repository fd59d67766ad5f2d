/*
 * Manages the connections between ports: patch cords between smart-panel ports and generic
 * connections between any port types. Most public methods open their own WebEntityWrapper context.
 * They load ports or connections, change Status and the IsConnected and IsDesigned flags, record
 * the change with ChangeMonitor, save, and refresh ChannelManager's cached channels for the
 * affected ports. Detaching only changes a row's status, and attaching reuses a Detached row
 * between the same ports and sides before adding a new one. Attach and detach by port ID check the
 * request, pass it to the port type's own attach or detach method, try the reverse direction if
 * that gives null, and can create a work order; bulk deletion goes through a stored procedure in
 * fixed-size batches.
 */
namespace ServerLogic
{
    using CommonServersLib.Translations;
    using ServerLogic.Managers;
    using ServerLogic.Models;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    public class PortConnectionManager
    {
        /// <summary>
        /// Number of IDs sent per stored procedure call in DeletePatchCordByIds; for example 12000
        /// IDs go out as batches of 5000, 5000 and 2000.
        /// </summary>
        private const int DELETE_BULK = 5000;

        /// <summary>
        /// Loads every port into the same context before the connections. Entity Framework then
        /// links each connection's Port1 and Port2 to those tracked ports without extra Include
        /// calls, while WorkOrders is included by name.
        /// </summary>
        public static List<PortConnection> GetPortConnections()
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var ports = context.Ports.ToList();
                var res = context.PortConnections.Include("WorkOrders").ToList();

                return res;
            }
        }

        /// <summary>
        /// Turns a scanner's report of a PP port and a CC port into a patch cord between the
        /// matching smart-panel ports. Returns null with nothing changed when AttachPatchCordPorts
        /// refuses, for example when a panel port lookup gave null or a non-detached cord already
        /// joins the two ports.
        /// </summary>
        public static PatchCord AddPatchCordByScannerReport(int scannerEquipID, int scannerPpPort, int panelPpPort, int scannerCcPort, int panelCcPort)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var scannerPpPorts = ScannerPort.GetScannerPort(scannerPpPort, (int)ScannerPortType.PP, scannerEquipID, context);
                var scannerCcPorts = ScannerPort.GetScannerPort(scannerCcPort, (int)ScannerPortType.CC, scannerEquipID, context);

                // Either scanner port missing aborts with the same translated "no panel ports"
                // exception as the panel check below.
                if (scannerPpPorts == null || scannerCcPorts == null)
                {
                    throw new ArgumentNullException(TranslationManager.GetException("PC_CreateFailed_NoPanelPorts"));
                }

                // Both scanner ports must have a base panel, and it must be a SmartPanel; a
                // missing panel or any other panel type aborts.
                if (scannerPpPorts.BasePanel == null || scannerCcPorts.BasePanel == null || (!(scannerPpPorts.BasePanel is SmartPanel)) || (!(scannerCcPorts.BasePanel is SmartPanel)))
                {
                    throw new ArgumentNullException(TranslationManager.GetException("PC_CreateFailed_NoPanelPorts"));
                }

                // Each panel port is looked up on the panel that owns the matching scanner port,
                // by panel port number and the same PP or CC type code used for the scanner port.
                var panelPpPorts = SmartPanelPort.GetPanelPort(scannerPpPorts.BasePanel.EquipID, panelPpPort, (int)ScannerPortType.PP, context);
                var panelCcPorts = SmartPanelPort.GetPanelPort(scannerCcPorts.BasePanel.EquipID, panelCcPort, (int)ScannerPortType.CC, context);

                var pc = AttachPatchCordPorts(panelPpPorts, panelCcPorts, false, context);
                if (pc != null)
                {
                    // AttachPatchCordPorts always resets IsConnected to false, so a cord reported
                    // by a scanner is set back to true here and tied to that scanner. If no
                    // Scanner has the ID, Scanner becomes null.
                    pc.IsConnected = true;
                    pc.Scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerEquipID);
                    context.SaveChanges();
                }

                return pc;
            }
        }
                
        /// <summary>
        /// Applies a list of user requests in order, each naming a PP and a CC smart-panel port by
        /// ID and whether to connect or disconnect their front sides. With isWo, each item also
        /// gets a WorkOrderFF_SmartPatchCord and is saved before the next item is read, so an
        /// exception on a later item leaves the earlier work orders stored.
        /// </summary>
        public static void AddPatchCordsByUserRequest(List<PatchCordWoValue> patchCordsValues, bool isWo)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                foreach (PatchCordWoValue wo in patchCordsValues)
                {
                    var ppPort = context.Ports.OfType<SmartPanelPort>().FirstOrDefault(p => p.PortId == wo.PpId);
                    var ccPort = context.Ports.OfType<SmartPanelPort>().FirstOrDefault(p => p.PortId == wo.CcId);

                    if (ppPort == null)
                    {
                        throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), wo.PpId));
                    }

                    if (ccPort == null)
                    {
                        throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), wo.CcId));
                    }

                    // Parents are loaded before the support check and the attach or detach call,
                    // so those calls see each port's owning equipment.
                    ppPort.LoadParent();
                    ccPort.LoadParent();

                    if (!AssetsManager.Instance.IsConnectionSupported(ppPort, Port.Side.Front, ccPort, Port.Side.Front))
                    {
                        throw new InvalidOperationException(TranslationManager.GetException("PortConnections_InvalidPortAttachment"));
                    }

                    // Any value other than true takes the detach branch.
                    if (wo.IsConnect == true)
                    {
                        ppPort.AttachFrontPort(ccPort, Port.Side.Front, context, isWo, false);
                    }
                    else
                    {
                        // Detaching works from the PP port alone; here the CC port only took part
                        // in the existence and support checks.
                        ppPort.DetachFrontPort(context, isWo, false);
                    }

                    if (isWo)
                    {
                        // The work order is saved once so it exists in the store before SetChanges
                        // records it as an insert, and the context is then saved again to keep
                        // that change record.
                        var woPc = new WorkOrderFF_SmartPatchCord(wo, context);
                        context.AddToWorkOrders(woPc);
                        context.SaveChanges();

                        woPc.SetChanges(context, ChangeStatus.Insert);
                        context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Records a cord found by auto detection. It attaches the two contact-panel ports front to
        /// front in work-order state, then creates a work order with the translated auto-detect
        /// text.
        /// </summary>
        public static void AddPatchCordsByAutoDetect(ContactPanelPort ppPort, ContactPanelPort ccPort)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                if (!AssetsManager.Instance.IsConnectionSupported(ppPort, Port.Side.Front, ccPort, Port.Side.Front))
                {
                    throw new InvalidOperationException(TranslationManager.GetException("PortConnections_InvalidPortAttachment"));
                }

                if (ppPort == null)
                {
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), ppPort.PortId));
                }

                if (ccPort == null)
                {
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), ccPort.PortId));
                }

                // The attach passes true for isWo, so the connection takes the work-order status.
                // CreateWorkOrder gets -1 for both user IDs and the same current time as start and
                // end.
                ppPort.AttachFrontPort(ccPort, Port.Side.Front, context, true, false);
                WorkOrdersManager.CreateWorkOrder(ppPort, Port.Side.Front, ccPort, Port.Side.Front, -1, -1, TranslationManager.GetMessage("WorkOrder_AutoDetect_Details"), true, DateTime.Now, DateTime.Now, true, false);
            }
        }

        /// <summary>
        /// Sets or clears the design flag of one patch cord through Design and saves. An unknown ID
        /// throws ArgumentNullException with an untranslated message.
        /// </summary>
        public static void DesignPatchCord(int id, bool isDesign)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var pc = GetPatchCord(id, context);
                if (pc != null)
                {
                    pc.Design(isDesign, true);
                }
                else
                {
                    throw new ArgumentNullException("Patch cord " + id + " is not found");
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Moves the design from one patch cord to another. The cord being released either has its
        /// open smart patch cord work order cancelled, if it is still in AttachedWO state, or loses
        /// its design. The other cord is then designed, and everything is saved in one call.
        /// </summary>
        public static void DesignMixedPatchCord(int designId, int detachId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                // WorkOrders is included only for the released cord, because only its work orders
                // are read below.
                var detachingPc = context.PortConnections.OfType<PatchCord>().Include("WorkOrders").FirstOrDefault(pc => pc.Id == detachId);
                var designingPc = context.PortConnections.OfType<PatchCord>().FirstOrDefault(pc => pc.Id == designId);

                if (detachingPc == null)
                {
                    throw new ArgumentNullException("Patch cord " + detachId + " is not found");
                }

                if (designingPc == null)
                {
                    throw new ArgumentNullException("Patch cord " + designId + " is not found");
                }

                if (detachingPc.Status == (int)PortConnection.ConnectionStatus.AttachedWO)
                {
                    // An open work order is the first smart patch cord order whose status is
                    // neither Done nor Cancelled.
                    var workOrder = detachingPc.WorkOrders.OfType<WorkOrderFF_SmartPatchCord>().FirstOrDefault(wo => wo.Status != (int)WoStatus.Done && wo.Status != (int)WoStatus.Cancelled);
                    WorkOrdersManager.Instance.Cancel(workOrder.WoID);
                }
                else
                {
                    detachingPc.Design(false, true);
                }

                designingPc.Design(true, true);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Confirms the design state of a scanner's patch cords. Only cords with status Attached
        /// are passed on, so AttachedWO and detached cords are neither changed nor counted. Nothing
        /// is saved when the scanner has no cords.
        /// </summary>
        public static void ConfirmPatchCordsInScanner(int scannerId, bool isDesign)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var patchCords = GetScannerPatchCords(scannerId, context);
                if (patchCords.Count > 0)
                {
                    ConfirmPatchCords(patchCords.Where(pc => pc.Status == (int)PortConnection.ConnectionStatus.Attached).ToList(), isDesign);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Same as the scanner version, but for cords that have either end on the given panel.
        /// </summary>
        public static void ConfirmPatchCordsInPanel(int panelId, bool isDesign)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var patchCords = GetPanelPatchCords(panelId, context);
                if (patchCords.Count > 0)
                {
                    ConfirmPatchCords(patchCords.Where(pc => pc.Status == (int)PortConnection.ConnectionStatus.Attached).ToList(), isDesign);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Changes the design only on cords that are connected, not yet designed and have no open
        /// smart patch cord work order, and whose ports are unique within the list. Port1 must be
        /// the Port1 of exactly one listed cord and Port2 the Port2 of exactly one. The count
        /// includes the cord itself. Example: cords A (10 to 20) and B (10 to 21) both count 2 for
        /// port 10, so neither is changed. A port that is Port1 of one cord and Port2 of another is
        /// not counted against either.
        /// </summary>
        private static void ConfirmPatchCords(List<PatchCord> patchCords, bool isDesign)
        {
            foreach (var patchCord in patchCords)
            {
                if (patchCord.IsConnected && !patchCord.IsDesigned)
                {
                    var patchCordsPort1Count = (from pc in patchCords
                                                where pc.Port1.PortId == patchCord.Port1.PortId
                                                select pc).Count();

                    var patchCordsPort2Count = (from pc in patchCords
                                                where pc.Port2.PortId == patchCord.Port2.PortId
                                                select pc).Count();

                    // The enum values are held as int constants because Status is stored and
                    // compared as an int.
                    const int WO_DONE_STATUS = (int)WoStatus.Done;
                    const int WO_CANCELLED_STATUS = (int)WoStatus.Cancelled;

                    var openWO = (from wo in patchCord.WorkOrders.OfType<WorkOrderFF_SmartPatchCord>()
                                  where wo.Status != WO_DONE_STATUS && wo.Status != WO_CANCELLED_STATUS
                                  select wo).Count();

                    if (openWO == 0)
                    {
                        if (patchCordsPort1Count == 1 && patchCordsPort2Count == 1)
                        {
                            patchCord.Design(isDesign, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows are not removed. Each of the scanner's cords is only marked Detached with its flags
        /// cleared, and DetachPorts saves and refreshes channels once per cord.
        /// </summary>
        public static void DeleteAllPatchCords(int scannerEquipID)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var patchCords = GetScannerPatchCords(scannerEquipID, context);
                foreach (var pc in patchCords)
                {
                    DetachPorts(pc, context, false);
                }
            }
        }

        /// <summary>
        /// Marks every cord with either end on the panel as Detached, one save per cord, without
        /// removing rows.
        /// </summary>
        public static void DeletePanelPatchCords(int panelId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var patchCords = GetPanelPatchCords(panelId, context);
                foreach (var pc in patchCords)
                {
                    DetachPorts(pc, context, false);
                }
            }
        }

        /// <summary>
        /// Deletes patch cords in the database by ID through the stored procedure
        /// PatchCordsDeleteByIDList, sending the IDs as a table-valued parameter in batches of
        /// DELETE_BULK. The caller's list is shortened in place batch by batch. Any exception is
        /// logged and swallowed, so later batches are skipped and the caller is not told. The
        /// finally block always closes the connection and refreshes the channel cache with null
        /// instead of a port list, even for an empty list.
        /// </summary>
        public static void DeletePatchCordByIds(List<int> ids)
        {
            string connectionString = ConfigurationManager.Instance.ConnectionString; 
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                command.CommandText = "PatchCordsDeleteByIDList";
                command.CommandType = CommandType.StoredProcedure;

                // The DataTable's single int column Id must match the table type that the
                // procedure declares for @IDs.
                SqlParameter param = new SqlParameter("@IDs", SqlDbType.Structured);
                DataTable tvpTable = new DataTable("DataType");
                tvpTable.Columns.Add("Id", typeof(int));

                try
                {
                    while (ids.Count > 0)
                    {
                        // The same SqlParameter instance is added again on every pass, so the
                        // collection and the rows are cleared first.
                        command.Parameters.Clear();
                        tvpTable.Rows.Clear();
                        // Takes at most DELETE_BULK IDs from the front of the list; duplicates are
                        // sent as given.
                        foreach (int Id in ids.Take(DELETE_BULK))
                        {
                            tvpTable.Rows.Add(Id);
                        }

                        param.Value = tvpTable;          
                        command.Parameters.Add(param);

                        command.ExecuteNonQuery();

                        // With 12000 IDs, the list drops to 7000 and then 2000, and the batch of
                        // 2000 ends the loop through the break. A list of exactly 5000 also ends
                        // after a single call.
                        if (ids.Count > DELETE_BULK)
                        {
                            ids.RemoveRange(0, DELETE_BULK);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                }
                finally
                {
                    connection.Close();
                    ChannelManager.Instance.UpdateCachedChannels(null);
                }
            }
        }

        /// <summary>
        /// Port1 and Port2 are included so they can be read after this method's context is
        /// disposed. Returns null when no row has the ID or that row is not a PatchCord.
        /// </summary>
        public static PatchCord GetPatchCord(int pcId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.PortConnections.OfType<PatchCord>().Include("Port1").Include("Port2").FirstOrDefault(pc => pc.Id == pcId);
            }
        }

        /// <summary>
        /// Like GetPatchCord, but returns a connection of any type.
        /// </summary>
        public static PortConnection GetPortConnection(int conId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.PortConnections.Include("Port1").Include("Port2").FirstOrDefault(c => c.Id == conId);
            }
        }

        /// <summary>
        /// Runs in the caller's context, so the cords stay tracked and later changes are saved with
        /// it. Cords with no scanner never match.
        /// </summary>
        public static List<PatchCord> GetScannerPatchCords(int scannerId, WebEntities context)
        {
            var patchCordsQuery = from pc in context.PortConnections.OfType<PatchCord>().Include("Port1").Include("Port2")
                                  where pc.Scanner.EquipID == scannerId
                                  select pc;

            return patchCordsQuery.ToList();
        }

        /// <summary>
        /// Matches a cord when either end belongs to the given equipment, so a cord between two
        /// ports of the same panel appears once.
        /// </summary>
        public static List<PatchCord> GetPanelPatchCords(int panelId, WebEntities context)
        {
            var patchCordsQuery = from pc in context.PortConnections.OfType<PatchCord>().Include("Port1").Include("Port2")
                                  where pc.Port1.RackEquipment.EquipID == panelId || pc.Port2.RackEquipment.EquipID == panelId
                                  select pc;

            return patchCordsQuery.ToList();
        }

        /// <summary>
        /// Returns the first patch cord with the port at either end, whatever its status. Detached
        /// rows are kept, so the result can be a detached cord.
        /// </summary>
        public static PortConnection GetPcByPanelPort(int portID)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.PortConnections.OfType<PatchCord>().Include("Port1").Include("Port2").FirstOrDefault(pc => pc.Port1.PortId == portID || pc.Port2.PortId == portID);
            }
        }

        /// <summary>
        /// Unlike GetPatchCord(int), Port1 and Port2 are not included.
        /// </summary>
        public static PatchCord GetPatchCordNoRef(int pcId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.PortConnections.OfType<PatchCord>().FirstOrDefault(pc => pc.Id == pcId);
            }
        }

        /// <summary>
        /// Looks the cord up in the caller's context without includes, so it can be changed and
        /// saved with that context.
        /// </summary>
        public static PatchCord GetPatchCord(int pcId, WebEntities context)
        {
            return context.PortConnections.OfType<PatchCord>().FirstOrDefault(pc => pc.Id == pcId);
        }

        /// <summary>
        /// Finds each smart-panel port by its owning equipment and port number. Returns null as
        /// soon as one is missing; otherwise the cord is searched for between the two ports.
        /// </summary>
        public static PatchCord GetPatchCord(int panelPpId, int panelCcId, int panelPpPortNum, int panelCcPortNum, WebEntities context)
        {
            var ppPort = context.Ports.OfType<SmartPanelPort>().FirstOrDefault(p => p.RackEquipment.EquipID == panelPpId && p.PortNum == panelPpPortNum);
            if (ppPort == null)
            {
                return null;
            }

            var ccPort = context.Ports.OfType<SmartPanelPort>().FirstOrDefault(p => p.RackEquipment.EquipID == panelCcId && p.PortNum == panelCcPortNum);
            if (ccPort == null)
            {
                return null;
            }

            return GetPatchCord(ppPort, ccPort, context);
        }

        /// <summary>
        /// Returns a cord listed on both ports, going through the PP port's cords in order and
        /// returning the CC port's copy of the first cord with the same Id. Returns null if either
        /// port is null or they share no cord.
        /// </summary>
        public static PatchCord GetPatchCord(SmartPanelPort ppPort, SmartPanelPort ccPort, WebEntities context)
        {
            if (ppPort == null || ccPort == null)
            {
                return null;
            }

            var ppPcs = ppPort.GetPatchCords(false);
            var ccPcs = ccPort.GetPatchCords(false);

            foreach (var pc in ppPcs)
            {
                PatchCord ccPc = ccPcs.FirstOrDefault(p => p.Id == pc.Id);
                if (ccPc != null)
                {
                    return ccPc;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the design of the scanner's designed, attached cords, detaching those that are
        /// not connected.
        /// </summary>
        public static void RemoveScannerDesignPatchCords(int scannerEquipID)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var patchCords = GetScannerPatchCords(scannerEquipID, context);
                RemoveDesignPatchCords(context, patchCords);
            }
        }

        /// <summary>
        /// Same as the scanner version, for cords with either end on the panel.
        /// </summary>
        public static void RemovePanelDesignPatchCords(int panelId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var patchCords = GetPanelPatchCords(panelId, context);
                RemoveDesignPatchCords(context, patchCords);
            }
        }

        /// <summary>
        /// For each cord that is designed and has status Attached, clears IsDesigned and records an
        /// Update change on each end port. Cords that are not physically connected are also
        /// detached, and DetachPorts saves each of those on its own. The final save writes the flag
        /// changes. A null or empty list returns without saving.
        /// </summary>
        private static void RemoveDesignPatchCords(WebEntities context, List<PatchCord> patchCords)
        {
            if (patchCords == null || patchCords.Count == 0)
            {
                return;
            }

            List<int> modifiedPortIds = new List<int>();

            foreach (var pc in patchCords.Where(pc => pc.IsDesigned && pc.Status == (int)PortConnection.ConnectionStatus.Attached))
            {
                pc.IsDesigned = false;

                if (pc.Port1 != null && !modifiedPortIds.Contains(pc.Port1.PortId))
                {
                    ChangeMonitor.Instance.SetChange(context, pc.Port1, ChangeStatus.Update);
                }

                if (pc.Port2 != null && !modifiedPortIds.Contains(pc.Port2.PortId))
                {
                    ChangeMonitor.Instance.SetChange(context, pc.Port2, ChangeStatus.Update);
                }

                if (!pc.IsConnected)
                {
                    DetachPorts(pc, context, false);
                }
            }

            context.SaveChanges();
        }

        /// <summary>
        /// Attaches two ports front to front as a patch cord. A cord between their front sides in
        /// either orientation is found first; a cord with Port1 7 and Port2 3 matches a call for
        /// ports 3 and 7. A found cord with any status but Detached, including AttachedWO and
        /// DetachedWO, makes the method return null with no change. A Detached cord is reused, and
        /// otherwise a new PatchCord is added. Both flags are reset and the status is set from
        /// isWo. The context is saved once before and once after ChangeMonitor records Insert or
        /// Update, and channels are then refreshed for both ports.
        /// </summary>
        public static PatchCord AttachPatchCordPorts(Port port1, Port port2, bool isWo, WebEntities context)
        {
            if (port1 == null || port2 == null)
            {
                return null;
            }

            var connection = context.PortConnections.OfType<PatchCord>().FirstOrDefault(c => (c.Port1.PortId == port1.PortId && c.Port1Side == (int)Port.Side.Front && c.Port2.PortId == port2.PortId && c.Port2Side == (int)Port.Side.Front) ||
                                                                                             (c.Port2.PortId == port1.PortId && c.Port2Side == (int)Port.Side.Front && c.Port1.PortId == port2.PortId && c.Port1Side == (int)Port.Side.Front));

            if(connection != null)
            {
                if(connection.Status != (int)PortConnection.ConnectionStatus.Detached)
                {
                    return null;
                }
            }

            bool isNew = false;

            if (connection == null)
            {
                connection = new PatchCord
                {
                    Port1 = port1,
                    Port1Side = (int)Port.Side.Front,
                    Port2 = port2,
                    Port2Side = (int)Port.Side.Front
                };
                context.AddToPortConnections(connection);
                isNew = true;
            }

            connection.IsConnected = false;
            connection.IsDesigned = false;

            if (isWo)
            {
                connection.Status = (int)PortConnection.ConnectionStatus.AttachedWO;
            }
            else
            {
                connection.Status = (int)PortConnection.ConnectionStatus.Attached;
            }

            context.SaveChanges();
            ChangeMonitor.Instance.SetChange(context, connection, isNew ? ChangeStatus.Insert : ChangeStatus.Update);

            context.SaveChanges();

            ChannelManager.Instance.UpdateCachedChannels(new List<Port>{port1, port2});  
            return connection;
        }

        /// <summary>
        /// The same reuse-or-add logic as AttachPatchCordPorts, for any sides and any connection
        /// type, using a context of its own. A newly added row is a plain PortConnection, and no
        /// IsConnected or IsDesigned flags are touched. With isPreloaded, the existing connection
        /// is found through port1.GetSpecificPortConnection instead of a query.
        /// </summary>
        public static PortConnection AttachPorts(Port port1, Port.Side port1Side, Port port2, Port.Side port2Side, bool isWo, bool isPreloaded = false)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                if (port1 == null || port2 == null)
                {
                    return null;
                }

                PortConnection connection = null;
                if (isPreloaded)
                {
                    connection = port1.GetSpecificPortConnection(port1Side, port2.PortId, port2Side);
                }
                else
                {
                    // The query is not limited to PatchCord, so a matching connection of any type
                    // counts, in either orientation with its sides swapped along.
                    connection = context.PortConnections.FirstOrDefault(c => 
                        (c.Port1.PortId == port1.PortId && c.Port1Side == (int)port1Side && c.Port2.PortId == port2.PortId && c.Port2Side == (int)port2Side) ||
                        (c.Port2.PortId == port1.PortId && c.Port2Side == (int)port1Side && c.Port1.PortId == port2.PortId && c.Port1Side == (int)port2Side));
                }

                if(connection != null)
                {
                    if(connection.Status != (int)PortConnection.ConnectionStatus.Detached)
                    {
                        return null;
                    }
                }

                bool isNew = false;
                if (connection == null)
                {
                    connection = new PortConnection
                    {
                        Port1 = port1,
                        Port1Side = (int)port1Side,
                        Port2 = port2,
                        Port2Side = (int)port2Side
                    };
                    context.AddToPortConnections(connection);
                    isNew = true;
                }

                if (isWo)
                {
                    connection.Status = (int)PortConnection.ConnectionStatus.AttachedWO;
                }
                else
                {
                    connection.Status = (int)PortConnection.ConnectionStatus.Attached;
                }

                context.SaveChanges();
                ChangeMonitor.Instance.SetChange(context, connection, isNew ? ChangeStatus.Insert : ChangeStatus.Update);

                context.SaveChanges();

                ChannelManager.Instance.UpdateCachedChannels(new List<Port>{port1, port2});

                return connection;
            }
        }

        /// <summary>
        /// Marks a connection Detached, or DetachedWO with isWo, and keeps the row. Returns false
        /// only for null. A connection already in the target status returns true without saving or
        /// refreshing channels. A Detached connection detached again with isWo becomes DetachedWO.
        /// Patch cords also lose IsConnected and IsDesigned.
        /// </summary>
        public static bool DetachPorts(PortConnection conn, WebEntities context, bool isWo)
        {
            if (conn == null)
            {
                return false;
            }

            var reqStatus = PortConnection.ConnectionStatus.Detached;
            if (isWo)
            {
                reqStatus = PortConnection.ConnectionStatus.DetachedWO;
            }

            if (conn.Status == (int)reqStatus)
            {
                return true;
            }

            conn.Status = (int)reqStatus;

            if (conn is PatchCord)
            {
                (conn as PatchCord).IsConnected = false;
                (conn as PatchCord).IsDesigned = false;
            }

            ChangeMonitor.Instance.SetChange(context, conn, ChangeStatus.Update);
            context.SaveChanges();

            ChannelManager.Instance.UpdateCachedChannels(new List<Port>{conn.Port1, conn.Port2});
            return true;
        }

        /// <summary>
        /// Detaches the front and back connection of each port in the caller's context. A side
        /// without a connection gives null, which DetachPorts skips by returning false. Each detach
        /// saves on its own.
        /// </summary>
        public static void DetachAllConnections(IEnumerable<Port> ports, WebEntities context)
        {
            foreach (var port in ports)
            {
                DetachPorts(port.GetPortConnection(Port.Side.Front, false), context, false);
                DetachPorts(port.GetPortConnection(Port.Side.Back, false), context, false);
            }
        }

        /// <summary>
        /// The port must exist and its parent is loaded before the scanner-connection check whose
        /// result is returned.
        /// </summary>
        public static bool ValidateScanner(int portId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var port = context.Ports.FirstOrDefault(p => p.PortId == portId);

                if (port == null)
                {
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), portId));
                }

                port.LoadParent();
                return WorkOrdersManager.ValidateScannerConnection(port);
            }
        }

        /// <summary>
        /// Attaches two ports given by ID and side. Both ports must exist and neither given side
        /// may already have a connection. The pair must be supported, and with isWo it must also
        /// pass the scanner-connection check. The type dispatcher is tried from source to target
        /// and, if that gives null, from target to source; both null throws. Contact-panel ports
        /// attached on the front are dropped from auto detection, and with isWo a work order is
        /// created.
        /// </summary>
        private static PortConnection AttachPorts(int sourcePortId, Port.Side sourcePortSide, int targetPortId, Port.Side targetPortSide,
            int createdUserId, int assignedUserId, string details, bool isWo, DateTime start, DateTime end, bool isPreloaded = false)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var now = DateTime.Now;
                var context = wrapper.Context;
                var sourcePort = context.Ports.FirstOrDefault(p => p.PortId == sourcePortId);
                var targetPort = context.Ports.FirstOrDefault(p => p.PortId == targetPortId);
                PortConnection connection = null;

                if (sourcePort == null)
                {
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), sourcePortId));
                }

                if (targetPort == null)
                {
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), targetPortId));
                }

                if (sourcePort.GetPortConnection(sourcePortSide, isPreloaded) != null)
                {
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Port_AttachedAlready"), sourcePort.PortId));
                }

                if (targetPort.GetPortConnection(targetPortSide, isPreloaded) != null)
                {
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Port_AttachedAlready"), targetPort.PortId));
                }

                sourcePort.LoadParent();
                targetPort.LoadParent();

                if (!AssetsManager.Instance.IsConnectionSupported(sourcePort, sourcePortSide, targetPort, targetPortSide))
                {
                    throw new InvalidOperationException(TranslationManager.GetException("PortConnections_InvalidPortAttachment"));
                }

                if (isWo)
                {
                    WorkOrdersManager.ValidateScannerConnection(sourcePort, sourcePortSide, targetPort, targetPortSide);
                }

                connection = AttachPorts(sourcePort, sourcePortSide, targetPort, targetPortSide, createdUserId, assignedUserId, details, isWo, start, end, context, isPreloaded);

                // The dispatcher gives null when the source's port type has no attach branch, so
                // the reverse call lets the target's type perform the attach.
                if (connection == null)
                {
                    connection = AttachPorts(targetPort, targetPortSide, sourcePort, sourcePortSide, createdUserId, assignedUserId, details, isWo, start, end, context, isPreloaded);

                    if (connection == null)
                    {
                        throw new InvalidOperationException(TranslationManager.GetException("PortConnections_InvalidPortAttachment"));
                    }
                }

                // Remove contact panel ports from Auto Detection list
                if (sourcePort is ContactPanelPort && sourcePortSide == Port.Side.Front)
                {
                    AutoDetectionManager.Instance.RemovePort(sourcePort as ContactPanelPort);
                }

                if (targetPort is ContactPanelPort && targetPortSide == Port.Side.Front)
                {
                    AutoDetectionManager.Instance.RemovePort(targetPort as ContactPanelPort);
                }

                if (isWo)
                {
                    // Uses the same argument order as the detach path's call, but with true as the
                    // eighth argument where that path passes false.
                    WorkOrdersManager.CreateWorkOrder(sourcePort, sourcePortSide, targetPort, targetPortSide, createdUserId, assignedUserId, details,
                        true, start, end, false, isPreloaded);
                }

                return connection;
            }
        }

        /// <summary>
        /// Attaches a list of port pairs and returns the connections in input order; a null list
        /// returns null. Every port and connection is loaded into one context first. Each item then
        /// goes through the ID-based overload with isPreloaded set to true. The first failing item
        /// throws, leaving earlier items attached and returning no list.
        /// </summary>
        public static List<PortConnection> AttachPorts(List<PortToAttach> portsToAttach,
            int createdUserId, int assignedUserId, string details, bool isWo)
        {
            List<PortConnection> pcList = new List<PortConnection>();

            var now = DateTime.Now;

            if (portsToAttach == null)
            {
                return null;
            }

            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var ports = context.Ports.ToList();

                var pcs = context.PortConnections.ToList();

                foreach (PortToAttach pta in portsToAttach)
                {
                    var connection = AttachPorts(pta.SourcePortId, pta.SourcePortSide, pta.TargetPortId, pta.TargetPortSide, createdUserId,
                                assignedUserId, details, isWo, pta.Start, pta.End, true);
                    pcList.Add(connection);
                }
            }

            return pcList;
        }

        /// <summary>
        /// Calls the attach method of the source port's type. Only BasePanelPort looks at the
        /// source side: Back uses AttachBackPort, Front uses AttachFrontPort, and any other value
        /// throws. The device, switch, server, LAN and outlet types always attach their front side.
        /// Any other source type returns null.
        /// </summary>
        private static PortConnection AttachPorts(Port source, Port.Side sourcePortSide, Port target, Port.Side targetPortSide,
            int createdUserId, int assignedUserId, string details, bool isWo, DateTime start, DateTime end, WebEntities context, bool isPreloaded = false)
        {
            PortConnection connection = null;

            if (source is BasePanelPort)
            {
                switch (sourcePortSide)
                {
                    case Port.Side.Back: 
                        connection = (source as BasePanelPort).AttachBackPort(target, targetPortSide, context, isWo, isPreloaded); 
                        break;

                    case Port.Side.Front: 
                        connection = (source as BasePanelPort).AttachFrontPort(target, targetPortSide, context, isWo, isPreloaded); 
                        break;   
                    default: throw new InvalidOperationException();
                }
            }

            else if (source is DevicePort)
            {
                connection = (source as DevicePort).AttachFrontPort(target, targetPortSide, context, isWo, isPreloaded);
            }

            else if (source is SwitchPort)
            {
                connection = (source as SwitchPort).AttachFrontPort(target, targetPortSide, context, isWo, isPreloaded);
            }

            else if (source is ServerPort)
            {
                connection = (source as ServerPort).AttachFrontPort(target, targetPortSide, context, isWo, isPreloaded);
            }

            else if (source is LanPort)
            {
                connection = (source as LanPort).AttachFrontPort(target, targetPortSide, context, isWo, isPreloaded);
            }

            else if (source is OutletPort)
            {
                connection = (source as OutletPort).AttachFrontPort(target, targetPortSide, context, isWo, isPreloaded);
            }

            return connection;
        }

        /// <summary>
        /// Detaches two ports given by ID. The source side must hold a connection whose status is
        /// exactly Attached, so an AttachedWO connection is refused. That connection must join the
        /// two ports in either orientation. The dispatcher is tried in both directions as in the
        /// attach path, and with isWo a detach work order is created.
        /// </summary>
        private static PortConnection DetachPorts(int sourcePortId, Port.Side sourcePortSide, int targetPortId, Port.Side targetPortSide,
            int createdUserId, int assignedUserId, string details, bool isWo, DateTime start, DateTime end, bool isPreloaded = false)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var now = DateTime.Now;
                var context = wrapper.Context;
                var sourcePort = context.Ports.FirstOrDefault(p => p.PortId == sourcePortId);
                var targetPort = context.Ports.FirstOrDefault(p => p.PortId == targetPortId);
                PortConnection connection = null;

                if (sourcePort == null)
                {
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), sourcePortId));
                }

                if (targetPort == null)
                {
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), targetPortId));
                }

                var pc = sourcePort.GetPortConnection(sourcePortSide, isPreloaded);
                if(pc == null || pc.Status != (int)PortConnection.ConnectionStatus.Attached)
                {
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Port_NotAttached"), sourcePort.PortId, targetPortId));
                }

                // Example: a connection from port 5 to port 9, with source 9 and target 5, fails
                // the first test. The swapped test then matches, so it is accepted; any other
                // pairing throws Port_NotAttached.
                if (pc.Port1.PortId != sourcePortId || pc.Port2.PortId != targetPortId)
                {
                    if (pc.Port2.PortId != sourcePortId || pc.Port1.PortId != targetPortId)
                    {
                        throw new InvalidOperationException(string.Format(TranslationManager.GetException("Port_NotAttached"), sourcePort.PortId, targetPortId));
                    }
                }

                sourcePort.LoadParent();
                targetPort.LoadParent();

                connection = DetachPorts(sourcePort, sourcePortSide, targetPort, targetPortSide, createdUserId, assignedUserId, details, isWo, start, end, context, isPreloaded);

                if (connection == null)
                {
                    connection = DetachPorts(targetPort, targetPortSide, sourcePort, sourcePortSide, createdUserId, assignedUserId, details, isWo, start, end, context, isPreloaded);

                    if (connection == null)
                    {
                        throw new InvalidOperationException("Unable to detach ports");
                    }
                }

                if (isWo)
                {
                    WorkOrdersManager.CreateWorkOrder(sourcePort, sourcePortSide, targetPort, targetPortSide, createdUserId, assignedUserId, details,
                        false, start, end, false, isPreloaded);
                }

                return connection;
            }
        }

        /// <summary>
        /// Detaches a list of port pairs in input order through the ID-based overload with
        /// isPreloaded set to true. A null list returns null. The first failure throws after
        /// earlier items are already detached.
        /// </summary>
        public static List<PortConnection> DetachPorts(List<PortToAttach> portsToDetach, int createdUserId, int assignedUserId, string details, bool isWo)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                List<PortConnection> pcList = new List<PortConnection>();
                var now = DateTime.Now;

                var context = wrapper.Context;
                if (portsToDetach == null)
                {
                    return null;
                }

                var ports = context.Ports.ToList();
                var pcs = context.PortConnections.ToList();

                foreach (PortToAttach pta in portsToDetach)
                {
                    var connection = DetachPorts(pta.SourcePortId, pta.SourcePortSide, pta.TargetPortId, pta.TargetPortSide, createdUserId,
                            assignedUserId, details, isWo, pta.Start, pta.End, true);
                    pcList.Add(connection);
                }
                return pcList;
            }
        }

        /// <summary>
        /// Calls the detach method of the source port's type. Only BasePanelPort uses the side.
        /// OutletPort has no branch here, unlike in the attach dispatcher, so an outlet source
        /// returns null and the caller retries from the target.
        /// </summary>
        private static PortConnection DetachPorts(Port source, Port.Side sourcePortSide, Port target, Port.Side targetPortSide,
            int createdUserId, int assignedUserId, string details, bool isWo, DateTime start, DateTime end, WebEntities context, bool isPreloaded = false)
        {
            PortConnection connection = null;

            if (source is BasePanelPort)
            {
                switch (sourcePortSide)
                {
                    case Port.Side.Back:
                        connection = (source as BasePanelPort).DetachBackPort(context, isWo, isPreloaded);
                        break;
                    case Port.Side.Front:
                        connection = (source as BasePanelPort).DetachFrontPort(context, isWo, isPreloaded);
                        break;
                    default: throw new InvalidOperationException();
                }
            }

            else if (source is DevicePort)
            {
                connection = (source as DevicePort).DetachFrontPort(context, isWo, isPreloaded);
            }

            else if (source is SwitchPort)
            {
                connection = (source as SwitchPort).DetachFrontPort(context, isWo, isPreloaded);
            }

            else if (source is ServerPort)
            {
                connection = (source as ServerPort).DetachFrontPort(context, isWo, isPreloaded);
            }

            else if (source is LanPort)
            {
                connection = (source as LanPort).DetachFrontPort(context, isWo, isPreloaded);
            }

            return connection;
        }

    }
}
