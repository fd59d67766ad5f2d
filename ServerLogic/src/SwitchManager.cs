/*
 * Applies edits to a switch entity tracked by an Entity Framework context, and deletes, loads and
 * lists switches and their subnets. UpdateSwitch copies plain fields first, then handles each
 * changed group (uplink layout, hardware type, PoE mode, compatibility, connector type) in turn.
 * Each group pushes the value to the switch's ports and records an update in ChangeMonitor. Only
 * the compatibility and connector branches call SaveChanges, so the caller's context must save the
 * rest. The other methods each open their own WebEntityWrapper, so the entities they return come
 * from a context that is already closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerLogic.Models;
using CommonServersLib;
using CommonServersLib.Translations;

namespace ServerLogic
{
    public class SwitchManager
    {
        /// <summary>
        /// Updates switch parameters and monitors changes
        /// </summary>
        /// <param name="switchToUpdate">Switch used to update switch parameters</param>
        /// <param name="attachedSwitch">Switch in context used to make updates</param>
        /// <param name="context">Service context</param>
        /// <returns>The updated switch in context</returns>
        public static Switch UpdateSwitch(Switch switchToUpdate, Switch attachedSwitch, WebEntities context)
        {
            // These four fields are copied before any check below can throw, so a rejected update
            // still leaves them changed on the attached entity.
            attachedSwitch.ManagementPort = switchToUpdate.ManagementPort;
            attachedSwitch.Manufacturer = switchToUpdate.Manufacturer;
            attachedSwitch.ModelNumber = switchToUpdate.ModelNumber;
            attachedSwitch.SerialNumber = switchToUpdate.SerialNumber;
            // GetSwitches opens a separate context and loads every switch, so this reads stored
            // names only. Renaming "A" to "B" throws when another switch named "B" exists, while
            // keeping the name "A" skips the lookup.
            if (attachedSwitch.EquipName != switchToUpdate.EquipName && GetSwitches(false).Exists(sw => sw.EquipName == switchToUpdate.EquipName))
            {
                throw new InvalidOperationException(TranslationManager.GetMessage("WorkArea_SameSwitchName"));
            }

                // Runs when either the port offset or the uplink count differs, and then re-marks
                // every port of the switch.
                if ((attachedSwitch.PortOffset != switchToUpdate.PortOffset) || (attachedSwitch.NumOfUplinkPorts != switchToUpdate.NumOfUplinkPorts))
                {

                    // A null incoming offset becomes 0 before it is copied, so the attached switch
                    // never receives a null offset from this branch.
                    switchToUpdate.PortOffset = switchToUpdate.PortOffset ?? 0;
                    attachedSwitch.NumOfUplinkPorts = switchToUpdate.NumOfUplinkPorts;
                    attachedSwitch.PortOffset = switchToUpdate.PortOffset;
                    if (!attachedSwitch.Ports.IsLoaded)
                        attachedSwitch.Ports.Load();
                    foreach (SwitchPort switchPort in attachedSwitch.Ports)
                    {
                        // A port is an uplink when its number is above NumOfPorts. With NumOfPorts
                        // 24, ports 25 and 26 become uplinks and ports 1 to 24 do not.
                        if (switchPort.PortNum > attachedSwitch.NumOfPorts)
                            switchPort.IsUplinkPort = true;
                        else
                        {
                            switchPort.IsUplinkPort = false;
                        }
                        ChangeMonitor.Instance.SetChange(context, switchPort, ChangeStatus.Update);
                    }
                }


            if (attachedSwitch.HwType != switchToUpdate.HwType)
            {
                // The port collection must be loaded before the counts below can inspect attached
                // front ports.
                if (!attachedSwitch.Ports.IsLoaded)
                    attachedSwitch.Ports.Load();
                // A Copper type is refused while any port has a fiber port attached at the front,
                // and Fiber is refused while any has a copper port there.
                if ((switchToUpdate.HwType == (int)PanelHWType.Copper 
                        && attachedSwitch.Ports.OfType<SwitchPort>().Count(s => s.GetAttachedPort(Port.Side.Front, false) != null && s.GetAttachedPort(Port.Side.Front, false) is FiberPort) > 0)
                    || (switchToUpdate.HwType == (int)PanelHWType.FiberOptics 
                        && attachedSwitch.Ports.OfType<SwitchPort>().Count(s => s.GetAttachedPort(Port.Side.Front, false) != null && s.GetAttachedPort(Port.Side.Front, false) is CopperPort) > 0))
                {
                    // The message is formatted with the requested type's enum name.
                    throw new System.InvalidOperationException(string.Format(TranslationManager.GetException("Swtich_CannotUpdateHwType"), (PanelHWType)switchToUpdate.HwType));
                }

                
                // Every port takes the new type and gets a change record; the switch itself is
                // updated only after all ports.
                foreach (SwitchPort port in attachedSwitch.Ports)
                {
                    port.HwType = switchToUpdate.HwType;
                    ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                }
                attachedSwitch.HwType = switchToUpdate.HwType;
            }

            if (attachedSwitch.PoeMode != switchToUpdate.PoeMode)
            {
                // CheckPoE runs before the new mode is stored, so it still sees the switch's old
                // PoeMode.
                attachedSwitch.CheckPoE((PoeMode)switchToUpdate.PoeMode);
                attachedSwitch.PoeMode = switchToUpdate.PoeMode;
                // Ports are queried from the context with RackEquipment included, so the filter on
                // the owning switch's EquipID can run.
                var swPorts = context.Ports.OfType<SwitchPort>().Include("RackEquipment").Where(sp => sp.RackEquipment.EquipID == attachedSwitch.EquipID).ToList();
                foreach (var swPort in swPorts)
                {
                    swPort.PoeType = switchToUpdate.PoeMode;
                    ChangeMonitor.Instance.SetChange(context, swPort, ChangeStatus.Update);
                }
                // This is a deferred query over the port list, so GetAttachedSmartPort and
                // GetSmartPanel run again each time it is enumerated, here and at FirstOrDefault.
                var smartPanels = swPorts.Where(sp => sp.GetAttachedSmartPort() != null).Select(sp => sp.GetAttachedSmartPort().GetSmartPanel());

                foreach (var smartPanel in smartPanels)
                {
                    if (smartPanel.ScannerPortReference.EntityKey != null)
                    {
                        // For each panel that has a scanner port key, the scanner port and its
                        // Scanner are loaded into the context. The Scanner's EquipID is read when
                        // the command is queued below.
                        var scannerPorts = smartPanel.ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
                    }
                }
                // Only the first smart panel that has a scanner port gets a PoE command, addressed
                // to that port's scanner.
                var panel = smartPanels.FirstOrDefault(sp => sp.ScannerPort != null);
                if (panel != null && panel.ScannerPort != null)
                {
                    var scannerManager = ScannerManager.Instance;
                    var poeModeCommand = new PoeModeCommand(panel.ScannerPort.PortNum, (ScannerPortType)panel.ScannerPort.Type, (PoeMode)switchToUpdate.PoeMode);
                    scannerManager.AddCommand(poeModeCommand, panel.ScannerPort.Scanner.EquipID);
                }
            }
            if (attachedSwitch.IsCompatible != switchToUpdate.IsCompatible)
            {
                attachedSwitch.IsCompatible = switchToUpdate.IsCompatible;
                // Queries the switch's ports from the store before the loop walks the Ports
                // collection.
                var attachedSwPorts = attachedSwitch.Ports.CreateSourceQuery().ToList(); // get all ports related to the updated swtich
                foreach (var port in attachedSwitch.Ports)
                {
                    SwitchPort sp = (SwitchPort)port;
                    sp.IsCompatible = attachedSwitch.IsCompatible; // update the compatibility attribute for all ports attached to the switch
                }
                // The new compatibility flags are saved before the outlet server status is set for
                // each port that has something attached at the front.
                context.SaveChanges(); // save the changes
                var  attachedSwPortsWithSmartPorts = attachedSwitch.Ports.OfType<SwitchPort>().Where(p => p.GetAttachedPort(Models.Port.Side.Front, false) != null).ToList();
                foreach (var sp in attachedSwPortsWithSmartPorts)
                {
                    ChannelManager.Instance.SetOutletServerStatus(true, sp, false);
                }
            }
                if (attachedSwitch.ConnectorType != switchToUpdate.ConnectorType)
                {
                    // Loads the switch's ports from the store so that the loop below covers all of
                    // them.
                    var attachedSwPorts = attachedSwitch.Ports.CreateSourceQuery().ToList();

                    attachedSwitch.ConnectorType = switchToUpdate.ConnectorType;
                    foreach (SwitchPort port in attachedSwitch.Ports)
                    {
                      
                        port.ConnectorType = switchToUpdate.ConnectorType;

                        ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                    }
                    // Any failure while saving is caught and handled by deleting duplicate change
                    // records. The exception is not rethrown and the save is not retried.
                    try
                    {
                        context.SaveChanges();
                    }
                    catch (Exception e)
                    {
                        ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                    }
                }
            
                    // The same attached instance is returned; changes from branches that did not
                    // save are still pending in the context.
                    return attachedSwitch;
                }

            /// <summary>
            /// Deleting switch from the database if it exists
            /// </summary>
            /// <param name="switchId">Switch to delete</param>
            public static void DeleteSwitch(int switchId)
        {
            // The deletion uses its own wrapper context, separate from the caller's.
            using (var context = new WebEntityWrapper())
            {
                var contextEntity = context.Context;
                var rackEq =
                    contextEntity.RackEquipment.FirstOrDefault(eq => eq.EquipID == switchId);
                if (rackEq == null)
                {
                    // An unknown id throws before anything is removed.
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("RackEquip_NotExists"), switchId));
                }
                var ports = rackEq.Ports.CreateSourceQuery().ToList();

                // Work orders are deleted first, then connections are detached, then the ports are
                // deleted, and everything is committed in one SaveChanges.
                var woToDelete = WorkOrdersManager.Instance.DeleteWorkOrdersByRackEquipment(rackEq, contextEntity);
                PortConnectionManager.DetachAllConnections(rackEq.Ports, contextEntity);
                rackEq.DeletePorts(contextEntity);

                try
                {
                    contextEntity.SaveChanges();
                }
                catch (System.Data.OptimisticConcurrencyException e)
                {
                    foreach (var workOrder in woToDelete)
                    {
                        contextEntity.Refresh(System.Data.Objects.RefreshMode.StoreWins, workOrder);
                    }
                    contextEntity.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Gets switch by id with/without full load
        /// </summary>
        /// <param name="swId">Switch to get</param>
        /// <param name="isFullLoad">Is full load or only minimal parameters</param>
        /// <returns>Switch from DB</returns>
        public static Switch GetSwitch(int swId, bool isFullLoad)
        {
            // Returns null when no switch has this id, in both load modes.
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                if (isFullLoad)
                {
                    var now = DateTime.Now;
                    // A full load brings in the ports with their MacIps; a minimal load fetches
                    // only the switch row.
                    var sw =
                    context.RackEquipment.OfType<Switch>().Include("Ports.MacIps")
                         .FirstOrDefault(
                             s => s.EquipID == swId);

                    if (sw != null)
                    {
                        // Loads the switch's ports through a separate source query when the switch
                        // was found.
                        var ports = sw.Ports.CreateSourceQuery().ToList();
                    }
                    return sw;
                }
                else
                {
                    return context.RackEquipment.OfType<Switch>().FirstOrDefault(s => s.EquipID == swId);
                }
            }

        }
        /// <summary>
        /// Gets a list of switches with/without full load
        /// </summary>
        /// <param name="isFullLoad">if the switch has full parameters</param>
        /// <returns>List of the switches</returns>
        public static List<Switch> GetSwitches(bool isFullLoad)
        {
            using (var wrapper = new WebEntityWrapper())
            {

                var context = wrapper.Context;
                if (isFullLoad)
                {
                    var now = DateTime.Now;
                    // The second query includes Subnets. The object context resolves it to the
                    // same switch instances, so the returned list also carries subnets.
                    var sws =
                    context.RackEquipment.OfType<Switch>().Include("Ports.MacIps").ToList();
                    var swSub = context.RackEquipment.OfType<Switch>().Include("Subnets").ToList();
                    return sws;
                }
                else
                {
                    // A minimal load includes the Cluster and sorts switches by EquipName.
                    return context.RackEquipment.OfType<Switch>().Include("Cluster").OrderBy(sw => sw.EquipName).ToList();
                }
            }
        }

        /// <summary>
        /// Gets the ids of the subnets assigned to the given Switch
        /// </summary>
        /// <param name="swId">id of the Switch</param>
        /// <returns>List of subnet ids</returns>
        public static List<int> GetSubnets(int swId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var sw =
                    wrapper.Context.RackEquipment.OfType<Switch>().Include("Subnets")
                        .FirstOrDefault(s => s.EquipID == swId);
                // An unknown id leaves sw null, so reading Subnets throws a
                // NullReferenceException.
                return sw.Subnets.Select(s => s.Id).ToList();
            }
        }

        /// <summary>
        /// Re-assigns subnets to the given Switch
        /// </summary>
        /// <param name="swId">id of the Switch</param>
        /// <param name="subnetIds">list of subnet ids that will be assigned to the Switch</param>
        public static void UpdateSubnets(int swId, List<int> subnetIds)
        {
            using (var wrapper = new WebEntityWrapper())
            {

                var context = wrapper.Context;
                // Subnets are included so that UpdateSubnets works on the switch's current subnet
                // set; an unknown id leaves sw null and the call throws.
                var sw =
                    context.RackEquipment.OfType<Switch>().Include("Subnets")
                        .FirstOrDefault(s => s.EquipID == swId);
                sw.UpdateSubnets(subnetIds);
            }
        }
    }
}
