/*
 * Applies edits to server equipment and deletes servers. UpdateServer re-reads the server with its
 * ports in the caller's context, pushes hardware-type and connector-type changes down to every
 * server port and saves after each change. It copies the descriptive fields without saving.
 * DeleteServer runs in its own context and removes the server's work orders, connections and ports
 * in one save.
 */
namespace ServerLogic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using System.Data.Objects;
    using CommonServersLib.Translations;
    using ServerLogic.Managers;
    using ServerLogic.Models;

    public class ServerManager
    {
        /// <summary>
        /// attachedServer is used only for its EquipID; the entity is re-read with Ports included.
        /// </summary>
        public static Server UpdateServer(Server serverToUpdate, Server attachedServer, WebEntities context)
        {
            attachedServer = context.RackEquipment.OfType<Server>().Include("Ports").FirstOrDefault(p => p.EquipID == attachedServer.EquipID);
            
            if (attachedServer.HwType != serverToUpdate.HwType)
            {
                // Hardware types 0 and 1 cannot meet across a front connection. Switching to 0
                // throws when any server port's front-attached port has type 1, and switching to 1
                // throws when one has type 0. Other target values skip this check.
                if (((serverToUpdate.HwType == 0) && (attachedServer.Ports.OfType<ServerPort>().Count(s => (s.GetAttachedPort(Port.Side.Front) != null) && s.GetAttachedPort(Port.Side.Front).HwType == 1) > 0)) ||
                    ((serverToUpdate.HwType == 1) && (attachedServer.Ports.OfType<ServerPort>().Count(s => (s.GetAttachedPort(Port.Side.Front) != null) && s.GetAttachedPort(Port.Side.Front).HwType == 0) > 0)))
                {
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Server_CannotUpdateHwType"), (PanelHWType)(byte)serverToUpdate.HwType));
                }
                
                var ports = attachedServer.Ports.OfType<ServerPort>();
                foreach (var serverPort in ports)
                {
                    serverPort.HwType = serverToUpdate.HwType;
                    // Hardware type 0 resets each port's connector type to 0.
                    if (serverPort.HwType == 0)
                    {
                        serverPort.ConnectorType = 0;
                    }
                    ChangeMonitor.Instance.SetChange(context, serverPort, ChangeStatus.Update);
                }
                
                attachedServer.HwType = serverToUpdate.HwType;
                if (attachedServer.HwType == 0)
                {
                    attachedServer.ConnectorType = 0;
                }
                context.SaveChanges();
            }
            
            // Runs after the hardware-type block, so the requested ConnectorType is what gets
            // stored, even when that block has just set it to 0.
            if (attachedServer.ConnectorType != serverToUpdate.ConnectorType)
            {
                attachedServer.ConnectorType = serverToUpdate.ConnectorType;
                var ports = attachedServer.Ports.OfType<ServerPort>();
                foreach (var serverPort in ports)
                {
                    serverPort.ConnectorType = serverToUpdate.ConnectorType;
                    ChangeMonitor.Instance.SetChange(context, serverPort, ChangeStatus.Update);
                }
                context.SaveChanges();
            }

            // These fields are not saved here; the caller's context stores them.
            attachedServer.Manufacturer = serverToUpdate.Manufacturer;
            attachedServer.ModelNumber = serverToUpdate.ModelNumber;
            attachedServer.SerialNumber = serverToUpdate.SerialNumber;
            attachedServer.IsCompatible = serverToUpdate.IsCompatible;
            
            return attachedServer;
        }

        public static void DeleteServer(int serverId)
        {
            using (WebEntityWrapper webEntity = new WebEntityWrapper())
            {
                WebEntities context = webEntity.Context;

                Server serverToDelete = context.RackEquipment.OfType<Server>().FirstOrDefault(p => p.EquipID == serverId);
                if (serverToDelete == null)
                {
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("RackEquip_NotExists"), serverId));
                }

                // Loads the ports into this context so DetachAllConnections and DeletePorts work
                // on loaded entities.
                serverToDelete.Ports.CreateSourceQuery().ToList();

                var rackEquipment = context.RackEquipment.FirstOrDefault(eq => eq.EquipID == serverId);
                var workOrders = WorkOrdersManager.Instance.DeleteWorkOrdersByRackEquipment(rackEquipment, context);
                PortConnectionManager.DetachAllConnections(serverToDelete.Ports, context);
                
                serverToDelete.DeletePorts(context);
                try
                {
                    context.SaveChanges();
                }
                catch (OptimisticConcurrencyException)
                {
                    // On a concurrency conflict, the removed work orders are refreshed from the
                    // store and the save is retried once; a second conflict propagates to the
                    // caller.
                    foreach (var workOrder in workOrders)
                    {
                        context.Refresh(RefreshMode.StoreWins, workOrder);
                    }
                    context.SaveChanges();
                }
            }
        }
    }
}
